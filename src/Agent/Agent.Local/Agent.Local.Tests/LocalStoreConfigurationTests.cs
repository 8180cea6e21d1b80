using System;
using System.IO;
using Jalvavel.Agent.Configuration;
using Xunit;

namespace Jalvavel.Agent.Local.Tests
{
    public class LocalStoreConfigurationTests : IDisposable
    {
        /// <summary>
        /// Read and write for user, group and others (octal 666), the mode the access callback must
        /// leave on a licence file.
        /// </summary>
        private const UnixFileMode ReadWriteForAll = UnixFileMode.UserRead | UnixFileMode.UserWrite
            | UnixFileMode.GroupRead | UnixFileMode.GroupWrite | UnixFileMode.OtherRead | UnixFileMode.OtherWrite;
        /// <summary>
        /// Adds execute for everyone (octal 777), the mode expected on a store folder.
        /// </summary>
        private const UnixFileMode AllForAll = ReadWriteForAll | UnixFileMode.UserExecute | UnixFileMode.GroupExecute | UnixFileMode.OtherExecute;
        private readonly AgentConfiguration agent = new AgentConfiguration();
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so the folder name is unique and
        /// does not yet exist.
        /// </summary>
        private readonly string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Some tests never create the root, so deletion must be guarded; the recursive delete
            // also removes licence files written inside.
            if (Directory.Exists(root))
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void SingleUserStoreHandsOnRootJoinedWithSubfolder()
        {
            // Checks that the fluent call returns the same configuration instance.
            Assert.Same(agent, agent.WithSingleUserStore(root, "app"));

            Assert.Equal(Path.Combine(root, "app"), agent.CoreParameters["localLicenseStoreRootPath"]);
            // A null action leaves folder creation to the Agent, as Program shows with
            // root.Create().
            Assert.Null(agent.CoreParameters["localFileStoreDirectoryInitializationAction"]);
            Assert.IsType<Action<string>>(agent.CoreParameters["localFileStoreCBAccess"]);
            Assert.Equal(new Guid("4957cfda-e595-4cfc-9838-91582a6f7126"), agent.StoreTypeId);
            Assert.Throws<ArgumentNullException>(() => agent.WithSingleUserStore(null, "app"));
            // Assert.Throws matches the exact type, so an empty subfolder must raise a plain
            // ArgumentException.
            Assert.Throws<ArgumentException>(() => agent.WithSingleUserStore(root, ""));
        }

        [Fact]
        public void ExternallyInitializedStoreMustExist()
        {
            // A missing folder is reported as an ArgumentException that wraps a
            // DirectoryNotFoundException.
            var missing = Assert.Throws<ArgumentException>(() => agent.WithExternallyInitializedStore(root));
            Assert.IsType<DirectoryNotFoundException>(missing.InnerException);

            Directory.CreateDirectory(root);
            agent.WithExternallyInitializedStore(root);
            Assert.Equal(root, agent.CoreParameters["localLicenseStoreRootPath"]);
        }

        [Fact]
        public void ApplicationInitializedStoreHandsOnItsAction()
        {
            Action<DirectoryInfo> initialize = LocalStoreInitialization.EnsureExistsAndConfigureAccessFor;
            agent.WithApplicationInitializedStore(root, initialize);

            Assert.Same(initialize, agent.CoreParameters["localFileStoreDirectoryInitializationAction"]);
            Assert.Throws<ArgumentNullException>(() => agent.WithApplicationInitializedStore(root, null));
        }

#pragma warning disable CS0618
        [Fact]
        public void SharedStoreBehavesAsExternallyInitializedStore()
        {
            // The obsolete shared store follows the same existence rule.
            Assert.Throws<ArgumentException>(() => agent.WithLocalSharedStore(root));

            Directory.CreateDirectory(root);
            agent.WithLocalSharedStore(root);
            Assert.Equal(root, agent.CoreParameters["localLicenseStoreRootPath"]);
        }
#pragma warning restore CS0618

        [Fact]
        public void EnsureExistsCreatesFolderOpenToAll()
        {
            LocalStoreInitialization.EnsureExistsAndConfigureAccessFor(new DirectoryInfo(root));

            Assert.True(Directory.Exists(root));
            if (OperatingSystem.IsLinux())
            {
                Assert.Equal(AllForAll, new DirectoryInfo(root).UnixFileMode);
            }

            Assert.Throws<ArgumentNullException>(() => LocalStoreInitialization.EnsureExistsAndConfigureAccessFor(null));
        }

        [Fact]
        public void FileAccessCallbackOpensLicenceFile()
        {
            Directory.CreateDirectory(root);
            agent.WithExternallyInitializedStore(root);
            var license = Path.Combine(root, "product.slf");
            File.WriteAllText(license, "licence");
            if (OperatingSystem.IsLinux())
            {
                // Narrowing the file to 600 first means a 666 result proves the callback widened
                // it.
                File.SetUnixFileMode(license, UnixFileMode.UserRead | UnixFileMode.UserWrite);
            }

            ((Action<string>)agent.CoreParameters["localFileStoreCBAccess"])(license);

            if (OperatingSystem.IsLinux())
            {
                Assert.Equal(ReadWriteForAll, File.GetUnixFileMode(license));
            }
        }
    }
}
