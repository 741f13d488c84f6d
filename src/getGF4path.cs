/*
 * Returns the GameFirst IV folder under the user's roaming AppData. The first call that finds it
 * missing creates the database\tmp subfolders and copies every file under the program's defaults
 * folder into it, keeping relative paths.
 */
using System;
using System.IO;
using System.Reflection;
using System.Threading;

namespace GameFirst_IV_4
{
    /// <summary>
    /// The user's GameFirst IV folder in AppData, created on first use from the defaults shipped with the program.
    /// </summary>
    public class getGF4path
    {
        /// <summary>
        /// An unnamed mutex, so it serializes folder creation only between threads of this process.
        /// </summary>
        private static readonly Mutex createFlag = new Mutex();

        public static String AppDataFolderPath()
        {
            String path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "GameFirst IV");
            createFlag.WaitOne();
            try
            {
                if (!Directory.Exists(path))
                {
                    Directory.CreateDirectory(Path.Combine(path, "database", "tmp"));

                    //copy in the defaults (autostart.log, database\onoff.log, database\qos_list.log, ...)
                    String defaults = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "defaults");
                    foreach (String file in Directory.GetFiles(defaults, "*", SearchOption.AllDirectories))
                    {
                        // Cutting off the defaults prefix and its separator keeps the relative
                        // path, so defaults\database\onoff.log becomes database\onoff.log in the
                        // AppData folder.
                        String target = Path.Combine(path, file.Substring(defaults.Length + 1));
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        File.Copy(file, target);
                    }
                }
            }
            finally
            {
                createFlag.ReleaseMutex();
            }
            return path;
        }
    }
}
