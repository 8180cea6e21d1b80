using System.IO;

namespace Jalvavel.Agent.Configuration
{
    public static class LocalStoreInitialization
    {
        /// <summary>
        /// Performs initialization of the root directory in which the Agent can store licensing data.
        /// Grants local users read, write and delete access to this directory.
        /// </summary>
        /// <param name="directory">Directory in which we will write Licensing Data.</param>
        public static void EnsureExistsAndConfigureAccessFor(DirectoryInfo directory)
        {
            // Public wrapper around the internal helper. It fits the Action<DirectoryInfo>
            // expected by WithApplicationInitializedStore.
            PlatformDirectoryAccess.EnsureExistsWithAccess(directory);
        }
    }
}
