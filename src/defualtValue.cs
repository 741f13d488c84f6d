/*
 * Supplies default tables for the UI and wraps the SQLite store of the four mode tables. The
 * colour and board lists are built fresh on each call as lists of string rows. dbconn opens the
 * database file in the AppData folder from getGF4path, creating the tables if absent, and returns
 * the open connection. deleteallData, insertData and selectallData each run one operation on that
 * connection and then close it, so each call needs a fresh connection from dbconn.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Data.Sqlite;

namespace GameFirst_IV_4
{
    /// <summary>
    /// Default tables: monitor/LAN colours, board backgrounds, and the mode tables (automode, gamemode, mediamode, filemode).
    /// </summary>
    public class defualtValue
    {
        //{name (index), colour box image, used, line colour}
        public static List<String[]> setDefaultColorArray()
        {
            // Twelve ARGB colours, so row i gets index i, image color_(i+1).png, used flag "false"
            // and colour i; for example, row 0 is {"0", "images/monitor/color/color_1.png",
            // "false", "#FF00FF00"}.
            String[] colors = { "#FF00FF00", "#FFFF0101", "#FFA400FF", "#FF00EAFF", "#FFFFFF00", "#FFFF6C00",
                                "#FF008AFF", "#FFEC008C", "#FF39B54A", "#FFFFBA00", "#FF7800FF", "#FFBAFF00" };
            List<String[]> colorArray = new List<String[]>();
            for (int i = 0; i < colors.Length; i++)
            {
                colorArray.Add(new String[] { i.ToString(), "images/monitor/color/color_" + (i + 1) + ".png", "false", colors[i] });
            }
            return colorArray;
        }

        public static List<String[]> setDefaultLanColorArray()
        {
            // Returns a separate list built by the same code, so changing one list leaves the
            // other as it is.
            return setDefaultColorArray();
        }

        //{background name, board maker}
        public static List<String[]> setDefaultBasebordType()
        {
            List<String[]> basebordType = new List<String[]>();
            basebordType.Add(new String[] { "rog", "ASUSTeK COMPUTER INC." });
            return basebordType;
        }

        //the mode tables (name, priority) in database\gamefirst.db
        public static SqliteConnection dbconn()
        {
            // Calling AppDataFolderPath first also builds the folder tree, including database,
            // when the AppData folder does not yet exist.
            SqliteConnection conn = new SqliteConnection("Data Source=" + Path.Combine(getGF4path.AppDataFolderPath(), "database", "gamefirst.db"));
            conn.Open();
            SqliteCommand create = conn.CreateCommand();
            create.CommandText = "CREATE TABLE IF NOT EXISTS automode (name TEXT, priority TEXT);"
                               + "CREATE TABLE IF NOT EXISTS gamemode (name TEXT, priority TEXT);"
                               + "CREATE TABLE IF NOT EXISTS mediamode (name TEXT, priority TEXT);"
                               + "CREATE TABLE IF NOT EXISTS filemode (name TEXT, priority TEXT);";
            create.ExecuteNonQuery();
            return conn;
        }

        public static void deleteallData(String table, SqliteConnection conn)
        {
            SqliteCommand delete = conn.CreateCommand();
            delete.CommandText = "DELETE FROM " + table;
            delete.ExecuteNonQuery();
            conn.Close();
        }

        //rows are {name, priority}; a row without a priority is skipped
        public static void insertData(List<String[]> data, String table, SqliteConnection conn)
        {
            // One transaction around all rows makes the batch commit at once, so a failure partway
            // leaves none of the batch stored.
            SqliteTransaction transaction = conn.BeginTransaction();
            try
            {
                SqliteCommand insert = conn.CreateCommand();
                insert.Transaction = transaction;
                insert.CommandText = "INSERT INTO " + table + " (name, priority) VALUES ($name, $priority)";
                // The command and its two parameters are set up once, and only the values change
                // per row; {"a","1"} then {"b","2"} run the same INSERT twice.
                SqliteParameter name = insert.Parameters.Add("$name", SqliteType.Text);
                SqliteParameter priority = insert.Parameters.Add("$priority", SqliteType.Text);
                for (int i = 0; i < data.Count; i++)
                {
                    if (data[i].Length > 1)
                    {
                        name.Value = data[i][0];
                        priority.Value = data[i][1];
                        insert.ExecuteNonQuery();
                    }
                }
                transaction.Commit();
            }
            finally
            {
                //an insert that throws leaves the transaction open: disposing it rolls it back
                transaction.Dispose();
                conn.Close();
            }
        }

        //"name;priority" in the order stored
        public static List<String> selectallData(String table, SqliteConnection conn)
        {
            List<String> data = new List<String>();
            SqliteCommand select = conn.CreateCommand();
            // Ordering by rowid gives insertion order, and a stored row ("x", "1") comes back as
            // "x;1".
            select.CommandText = "SELECT name, priority FROM " + table + " ORDER BY rowid";
            SqliteDataReader reader = select.ExecuteReader();
            while (reader.Read())
            {
                data.Add(reader.GetString(0) + ";" + reader.GetString(1));
            }
            reader.Close();
            conn.Close();
            return data;
        }
    }
}
