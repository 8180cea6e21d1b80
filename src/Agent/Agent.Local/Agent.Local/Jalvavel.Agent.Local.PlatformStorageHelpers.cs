using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;

/// <summary>
/// Offers helpers to deal with platform specific differences in file system access and permission policy.
/// </summary>
internal static class PlatformDirectoryAccess
{
    /// <summary>
    /// Performs initialization of the root directory into which the Agent can store licensing data.
    /// Grants local users read, write and delete access to this directory.
    /// </summary>
    /// <param name="directory">Directory into which we will write Licensing Data.</param>
    public static void EnsureExistsWithAccess(DirectoryInfo directory)
    {
        if (directory == null)
        {
            throw new ArgumentNullException(nameof(directory));
        }

        // create directory if needed
        if (!directory.Exists)
        {
            // Access rules can only be applied to a directory that exists, so creation must come
            // before them.
            directory.Create();
        }

        // now set Access Rules
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            SetWindowsDirectoryAccess(directory);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.Linux) || RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Platforms other than Windows, Linux and macOS keep whatever permissions the
            // directory was created with.
            SetUnixDirectoryPermissions(directory);
        }
    }

    public static void SetWindowsDirectoryAccess(DirectoryInfo directory)
    {
        DirectorySecurity directoryUsersAccess = new DirectorySecurity();
        // The inheritance flags carry this rule to files and subdirectories created inside the
        // directory later.
        directoryUsersAccess.AddAccessRule(new FileSystemAccessRule(UsersSid, FileSystemRights.Delete | FileSystemRights.Read | FileSystemRights.Write,
            InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit, PropagationFlags.None, AccessControlType.Allow));

        directory.SetAccessControl(directoryUsersAccess);
    }

    private static SecurityIdentifier UsersSid
    {
        get
        {
            return new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null);
        }
    }

    public static void SetUnixDirectoryPermissions(DirectoryInfo directory)
    {
        var di = new Mono.Unix.UnixDirectoryInfo(directory.FullName);
        // Read, write and execute for owner, group and others, so every local account can list and
        // modify the store.
        di.FileAccessPermissions = Mono.Unix.FileAccessPermissions.AllPermissions;
    }

    public static void SetFileAccess(string licenseLocalPath)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            WindowsFileAccess(licenseLocalPath);
            return;
        }

        // Every non-Windows platform lands here, unlike EnsureExistsWithAccess, which handles only
        // Linux and macOS.
        UnixFileAccess(licenseLocalPath);
    }

    private static void UnixFileAccess(string licenseLocalPath)
    {
        var fileInfo = new Mono.Unix.UnixFileInfo(licenseLocalPath);
        // Read and write for owner, group and others, with no execute bit on license files.
        fileInfo.FileAccessPermissions = Mono.Unix.FileAccessPermissions.DefaultPermissions;
    }

    private static void WindowsFileAccess(string licenseLocalPath)
    {
        FileSecurity fileSecurityUsersAccess = new FileSecurity();
        // Unlike the directory rule, this grants no delete right and carries no inheritance flags.
        fileSecurityUsersAccess.AddAccessRule(
            new FileSystemAccessRule(
                UsersSid,
                FileSystemRights.Read | FileSystemRights.Write,
                AccessControlType.Allow));

        new FileInfo(licenseLocalPath).SetAccessControl(fileSecurityUsersAccess);
    }
}
