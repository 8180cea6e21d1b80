using System;
using System.IO;
using Jalvavel.Agent.Configuration;

namespace Jalvavel.Agent.Local.Example
{
    /// <summary>
    /// Configures a local store as an application does, then plays the Agent's part on the stand-in core:
    /// prepares the store folder, writes a licence document into it and opens its access.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Entry point: store kind and paths come from the arguments.
        /// </summary>
        public static int Main(string[] args)
        {
            var agent = new AgentConfiguration();
            try
            {
#pragma warning disable CS0618
                // No arguments gives null and so the usage text. Each kind also needs its exact
                // argument count, or the usage is shown and 2 is returned.
                switch (args.Length > 0 ? args[0] : null)
                {
                    case "single-user" when args.Length == 3: agent.WithSingleUserStore(args[1], args[2]); break;
                    case "external" when args.Length == 2: agent.WithExternallyInitializedStore(args[1]); break;
                    case "application" when args.Length == 2: agent.WithApplicationInitializedStore(args[1], LocalStoreInitialization.EnsureExistsAndConfigureAccessFor); break;
                    case "shared" when args.Length == 2: agent.WithLocalSharedStore(args[1]); break;
                    default:
                        Console.WriteLine("usage: single-user ROOT SUBFOLDER | external ROOT | application ROOT | shared ROOT");
                        return 2;
                }
#pragma warning restore CS0618
            }
            catch (ArgumentException e)
            {
                // Rejected arguments, such as an external root that does not exist, exit with 1,
                // apart from 2 for bad usage.
                Console.WriteLine(e.Message);
                return 1;
            }

            // what the Agent does with the store it was handed
            var root = new DirectoryInfo((string)agent.CoreParameters["localLicenseStoreRootPath"]);
            // A missing action casts to null. The folder is then created here, and Create does
            // nothing if it already exists.
            var initialize = (Action<DirectoryInfo>)agent.CoreParameters["localFileStoreDirectoryInitializationAction"];
            if (initialize != null)
            {
                initialize(root);
            }
            else
            {
                root.Create();
            }

            var license = Path.Combine(root.FullName, "example.slf");
            File.WriteAllText(license, "licence document written by the example" + Environment.NewLine);
            ((Action<string>)agent.CoreParameters["localFileStoreCBAccess"])(license);

            Console.WriteLine($"store type: {agent.StoreTypeId}");
            Console.WriteLine($"root:       {root.FullName} {Mode(root.FullName)}");
            Console.WriteLine($"licence:    {license} {Mode(license)}");
            return 0;
        }

        /// <summary>
        /// Gives the octal permission bits, such as 777 for a folder open to all. It is empty on
        /// Windows, where Unix modes are not supported.
        /// </summary>
        private static string Mode(string path)
        {
            return OperatingSystem.IsWindows() ? "" : Convert.ToString((int)File.GetUnixFileMode(path), 8);
        }
    }
}
