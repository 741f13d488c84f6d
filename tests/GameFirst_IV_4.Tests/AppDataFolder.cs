using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GameFirst_IV_4.Tests
{
    // Points the user's AppData folder (XDG_CONFIG_HOME on Linux) at a new temporary folder.
    public static class AppDataFolder
    {
        /// <summary>
        /// Process-wide setting, so the assembly attribute above keeps tests from running in
        /// parallel.
        /// </summary>
        public static string UseNew()
        {
            string root = Path.Combine(Path.GetTempPath(), "gf4-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(root);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", root);
            return Path.Combine(root, "GameFirst IV");
        }
    }
}
