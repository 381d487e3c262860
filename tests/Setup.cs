using System;
using System.IO;
using System.Runtime.CompilerServices;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TCF_S.Tests
{
    internal static class Setup
    {
        /// <summary>
        /// Before any test touches DeviceInstanceManager: settings and logs go to a folder of the
        /// test run's own, not the user's.
        /// </summary>
        [ModuleInitializer]
        internal static void Initialize()
        {
            string folder = Path.Combine(Path.GetTempPath(), "tcfs-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(folder, "config"));
            Environment.SetEnvironmentVariable("HOME", Directory.CreateDirectory(folder).FullName);
        }
    }
}
