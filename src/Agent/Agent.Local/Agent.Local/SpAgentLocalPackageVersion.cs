/// <summary>
/// Holds this package's version string as a compile-time constant.
/// </summary>
internal static class VersionInfo
{
    /// <summary>
    /// As a const, callers in other assemblies compile in this value.
    /// </summary>
    public const string Version = "4.1.2080.28";
}
