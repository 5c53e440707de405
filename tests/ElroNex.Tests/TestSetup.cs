using System;
using System.IO;
using System.Runtime.CompilerServices;
using Xunit;

// Settings.Default and the cache are process-wide, so test classes run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElroNex.Tests
{
    internal static class TestSetup
    {
        internal static readonly string Root = Path.Combine(Path.GetTempPath(), "elronex-tests-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// Utils.GetAppDataPath reads the ApplicationData folder (XDG_CONFIG_HOME here), and
        /// OfflineDatabase fixes its path from it at type init, so it is set before any test runs.
        /// </summary>
        [ModuleInitializer]
        internal static void Init()
        {
            // GetFolderPath gives "" for a folder that does not exist.
            string config = Directory.CreateDirectory(Path.Combine(Root, "config")).FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            AppDomain.CurrentDomain.ProcessExit += (s, e) =>
            {
                try
                {
                    Directory.Delete(Root, true);
                }
                catch (IOException)
                {
                }
            };
        }
    }
}
