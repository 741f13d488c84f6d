using System.Collections.Generic;
using Xunit;

namespace GameFirst_IV_4.Tests
{
    public class ModeTableTests
    {
        [Fact]
        public void RowsStoredFromAnUpdatePageComeBackAsProfileEntries()
        {
            AppDataFolder.UseNew();
            // "name,priority;name,priority;" split as the Db*Update_Navigated handlers do, with a trailing empty record
            List<string[]> rows = new List<string[]>();
            // The trailing ';' yields a last record of one empty field, which the expected list
            // shows is not stored.
            foreach (string record in "League of Legends.exe,1;chrome.exe,3;".Split(';'))
            {
                rows.Add(record.Split(','));
            }

            // Clear the table first so the read-back holds only the two rows inserted here.
            defualtValue.deleteallData("gamemode", defualtValue.dbconn());
            defualtValue.insertData(rows, "gamemode", defualtValue.dbconn());

            // Rows come back as "name;priority" strings in insertion order.
            Assert.Equal(new List<string> { "League of Legends.exe;1", "chrome.exe;3" }, defualtValue.selectallData("gamemode", defualtValue.dbconn()));
        }

        [Fact]
        public void DeletingOneTableLeavesTheOthers()
        {
            AppDataFolder.UseNew();
            defualtValue.insertData(new List<string[]> { new[] { "uTorrent.exe", "5" } }, "automode", defualtValue.dbconn());
            defualtValue.insertData(new List<string[]> { new[] { "vlc.exe", "1" } }, "mediamode", defualtValue.dbconn());

            defualtValue.deleteallData("automode", defualtValue.dbconn());

            Assert.Empty(defualtValue.selectallData("automode", defualtValue.dbconn()));
            Assert.Equal(new List<string> { "vlc.exe;1" }, defualtValue.selectallData("mediamode", defualtValue.dbconn()));
        }
    }
}
