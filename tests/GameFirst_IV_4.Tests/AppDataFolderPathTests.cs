using System;
using System.IO;
using System.Linq;
using Xunit;

namespace GameFirst_IV_4.Tests
{
    public class AppDataFolderPathTests
    {
        [Fact]
        public void FirstUseSeedsEveryDefaultAndLaterUsesKeepTheUsersFiles()
        {
            string expected = AppDataFolder.UseNew();
            string defaults = Path.Combine(AppContext.BaseDirectory, "defaults");

            string path = getGF4path.AppDataFolderPath();

            Assert.Equal(expected, path);
            Assert.True(Directory.Exists(Path.Combine(path, "database", "tmp")));
            string[] shipped = Directory.GetFiles(defaults, "*", SearchOption.AllDirectories);
            // Keeps an empty defaults folder from letting the loop below pass without checking
            // anything.
            Assert.Contains(shipped, f => f.EndsWith(Path.Combine("database", "onoff.log")));
            foreach (string file in shipped)
            {
                string seeded = Path.Combine(path, Path.GetRelativePath(defaults, file));
                Assert.Equal(File.ReadAllText(file), File.ReadAllText(seeded));
            }

            // Edit one seeded file and delete another; the second call must neither overwrite the
            // edit nor restore the deleted file.
            File.WriteAllText(Path.Combine(path, "database", "onoff.log"), "off");
            File.Delete(Path.Combine(path, "database", "qos_list.log"));
            getGF4path.AppDataFolderPath();

            Assert.Equal("off", File.ReadAllText(Path.Combine(path, "database", "onoff.log")));
            Assert.False(File.Exists(Path.Combine(path, "database", "qos_list.log")));
        }
    }
}
