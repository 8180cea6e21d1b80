using System;
using System.IO;
using System.ComponentModel;
using Jalvavel.Agent.Configuration;
using Jalvavel.Agent.Configuration.Internal;

namespace Jalvavel.Agent.Configuration
{
    /// <summary>
    /// Entry points that choose where the agent keeps license files. Every public method ends in
    /// WithLocalFileStoreCore.
    /// </summary>
    public static class LocalStoreConfigurationExtensions
    {
        /// <summary>
        /// Keys under which the path, initializer and file access callback are handed to
        /// WithCoreParameter.
        /// </summary>
        private const string CoreFactoryParamName = "localLicenseStoreRootPath";
        private const string CoreInitializerParamName = "localFileStoreDirectoryInitializationAction";
        private const string CoreCbAccessParamName = "localFileStoreCBAccess";
        /// <summary>
        /// Fixed identifier passed to WithStoreTypeId for every configuration built by this class.
        /// </summary>
        private static readonly Guid StoreType = new Guid("4957cfda-e595-4cfc-9838-91582a6f7126");

        /// <summary>
        /// Configures the Licensing Client to store licensing documents in an alternate location 
        /// the licensing store exists, but does not initialize them, nor does it ensure exclusive ownership.
        /// </summary>
        /// <remarks>
        /// Be aware that if using this package to read Machine provisioned licensing data that
        /// this configuration may not grant your user read access to licenses stored locally in the Machine Wide Licenses folder
        /// 
        /// Each windows installer deploying an Agent against this type of configuration should:
        /// 1. Create the target directory as desired using WixCreateFolder before re-enabling inheritance if disabled (SDDL_INHERITED [ID])
        /// 2. Talk to Core Team about an MSI custom action to ensure adequate access via windows ACLS
        /// </remarks>
        /// <param name="licenseStoreRootPath">New Local License Store Point</param>  
        [ObsoleteAttribute("Please use WithExternallyInitializedStore or select an alternate store configuration", error: false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public static IAgentHardwareBoundStorageConfigurationPhase WithLocalSharedStore(this IAgentCommenceConfigurationPhase that, string licenseStoreRootPath)
        {
            // Forwards unchanged, so the directory must already exist, exactly as for
            // WithExternallyInitializedStore.
            return WithExternallyInitializedStore(that, licenseStoreRootPath);
        }

        /// <summary>
        /// Configures the Licensing Client to store licensing documents locally to the machine for a single user.
        /// 
        /// The agent will attempt to create the path provided if it does not already exist, but it will not train nor verify
        /// the existence of the parent directory.
        /// </summary>
        /// <param name="rootPath">Parent License Store Point</param>
        /// <param name="applicationSubfolder">subdirectory under the provided root path</param>
        public static IAgentHardwareBoundStorageConfigurationPhase WithSingleUserStore(
            this IAgentCommenceConfigurationPhase that, 
            string rootPath,
            string applicationSubfolder)
        {
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));
            // An empty subfolder would make Path.Combine return rootPath itself, for example
            // "/data" plus "" gives "/data", so applications would share one folder.
            if (String.IsNullOrEmpty(applicationSubfolder)) throw new ArgumentException($"Please supply a non-empty sub directory to be used for your application's Licenses under the base folder: {rootPath}", nameof(applicationSubfolder));

            // An absolute applicationSubfolder replaces rootPath in Path.Combine, for example
            // "/data" plus "/etc" gives "/etc". No initializer is registered.
            return that.WithLocalFileStoreCore(Path.Combine(rootPath, applicationSubfolder), null);
        }

        /// <summary>
        /// Configures the Licensing Client to store licensing documents in an alternate location where 
        /// the licensing storage externally initialized and exists with proper access permissions.
        /// </summary>
        /// <remarks>
        /// Be aware that if using this package to read Machine provisioned licensing data that
        /// this configuration may not grant your user read access to licenses stored locally in the Machine Wide Licenses folder
        /// 
        /// Each windows installer deploying an Agent against this type of configuration should:
        /// 1. Create the target directory as desired using WixCreateFolder before re-enabling inheritance if disabled (SDDL_INHERITED [ID])
        /// 2. Talk to Core Team about an MSI custom action to ensure adequate access via windows ACLS
        /// </remarks>
        /// <param name="rootPath">Root Folder for Licensing Document files (.slf) - must exist at time of execution.</param> 
        public static IAgentHardwareBoundStorageConfigurationPhase WithExternallyInitializedStore(this IAgentCommenceConfigurationPhase that, string rootPath)
        {
            // Checked once at configuration time. A null or empty rootPath also lands here,
            // because Directory.Exists returns false for it, so callers get ArgumentException
            // rather than ArgumentNullException.
            if (!Directory.Exists(rootPath)) { 
                throw new ArgumentException("The externally initialized directory must be present prior to Application Startup", nameof(rootPath), new DirectoryNotFoundException(rootPath)); 
            }

            return that.WithLocalFileStoreCore(rootPath, null);
        }

        /// <summary>
        /// Configures the Licensing Client to store licensing documents in an alternate location where 
        /// the licensing store will be initialized by the agent using the function provided.
        /// It will be your responsibility to ensure the rootPath is usable.
        /// </summary>
        /// <remarks>
        /// Be aware that if using this package to read Machine provisioned licensing data that
        /// this configuration may not grant your user read access to licenses stored locally in the Machine Wide Licenses folder
        /// 
        /// Each windows installer deploying an Agent against this type of configuration should:
        /// 1. Create the target directory as desired using WixCreateFolder before re-enabling inheritance if disabled (SDDL_INHERITED [ID])
        /// 2. Talk to Core Team about an MSI custom action to ensure adequate access via windows ACLS
        /// </remarks>
        /// <param name="initialize">Initialization Logic. Use of Jalvavel.Agent.Configuration.LocalStoreInitialization.EnsureExistsAndConfigureAccessFor() is highly recommended </param>
        public static IAgentHardwareBoundStorageConfigurationPhase WithApplicationInitializedStore(this IAgentCommenceConfigurationPhase that, string rootPath, Action<DirectoryInfo> initialize)
        {
            // rootPath is not checked for existence here, since the initializer is expected to
            // make it usable. A null rootPath is rejected in WithLocalFileStoreCore.
            if (initialize == null) throw new ArgumentNullException(nameof(initialize));

            return that.WithLocalFileStoreCore(rootPath, initialize);
        }

        private static IAgentHardwareBoundStorageConfigurationPhase WithLocalFileStoreCore(
            this IAgentCommenceConfigurationPhase that,
            string rootPath, 
            Action<DirectoryInfo> optionalInitializationAction)
        {
            // All public entry points funnel through here, so these checks cover each of them.
            if (that == null) throw new ArgumentNullException(nameof(that));
            if (rootPath == null) throw new ArgumentNullException(nameof(rootPath));

            return 
                that.WithCoreParameter(CoreFactoryParamName, rootPath)
                    .WithCoreParameter(CoreInitializerParamName, optionalInitializationAction)
                    .WithCoreParameter(CoreCbAccessParamName, new Action<string>(PlatformDirectoryAccess.SetFileAccess))
                    .WithStoreTypeId(StoreType)
                    .NextPhase();
        }
    }
}

/// <summary>
/// Keeps the old method name compiling by forwarding to DisableExternalStorage.
/// </summary>
internal static class EmbeddedLicensesPhaseExtensions
{
    [Obsolete("This method has been deprecated. To disable all external storage (Removable+Distributor), use DisableExternalStorage. If using the Jalvavel.Agent.Removable store package, its configuration needs to precede that of Jalvavel.Agent.Distributor.")]
    [EditorBrowsable(EditorBrowsableState.Never)]
    public static IAgentEmbeddedLicensesConfigurationPhase ToEmbeddedLicensesPhase(this IAgentExternalStorageConfigurationPhase that)
    {
        return that.DisableExternalStorage();
    }
}
