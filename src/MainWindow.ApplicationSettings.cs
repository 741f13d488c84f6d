/*
 * Handlers for one row per application in a settings panel: a download-speed slider, a
 * network-card combo box, a priority combo box and a block button, plus helpers that shorten
 * labels. Each row is a Grid in app_list_panel whose Tag identifies the application, and each
 * control carries the same Tag, so handlers find their row by comparing Tags. Each setting is kept
 * in an in-memory list and rewritten as semicolon-separated lines to a .log file in the database
 * folder under user_app_data_dir. The shared lists and the panel are guarded by mutexes
 * (processListFlag, app_list_panel_flag, teamingdataFlag, qosdataflag, blockflag,
 * blocklistReadSession, LanColorListFlag), each taken with WaitOne and given back with
 * ReleaseMutex. speedControl rereads its file before every change, so the file on disk, not the
 * list, is the lasting state.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Security.Principal;
using System.Windows.Threading;
using System.Windows.Markup;
using System.Xml.Serialization;
using System.Runtime.Serialization.Json;
using System.Management;
using System.Diagnostics.Eventing.Reader;
using System.Windows.Media.Animation;

using WshShell = IWshRuntimeLibrary.WshShell;
using C1.WPF.C1Chart;

using System.Windows.Interop;


namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {
        /// <summary>
        /// Rounds the slider to a whole number, mirrors it into the row's setMaxDSpeed text box,
        /// and pushes it as a download limit for every process tagged with that application. The
        /// (int) cast truncates: 57.8 becomes 57. Setting Value to the number it already holds does
        /// not raise ValueChanged again, so the reassignment settles after one extra pass.
        /// </summary>
        private void setDownloadMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((System.Windows.Controls.Slider)sender).Value = (int)((System.Windows.Controls.Slider)sender).Value;
            // The panel mutex is held for the whole row scan and given back only after the loop.
            app_list_panel_flag.WaitOne();
            for (int i = 0; i < app_list_panel.Children.Count; i++)
            {
                if (app_list_panel.Children[i] is Grid)
                {
                    // A row matches when its Tag text equals the slider's Tag text; more than one
                    // row can match.
                    Grid SettingRow = (Grid)app_list_panel.Children[i];
                    if (SettingRow.Tag.ToString() == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                    {

                        for (int j = 0; j < SettingRow.Children.Count; j++)
                        {
                            // Only the download pair reacts: a TextBox named setMaxDSpeed in the
                            // row together with a slider named slider_d.
                            if (SettingRow.Children[j] is TextBox && ((TextBox)SettingRow.Children[j]).Name == "setMaxDSpeed" && ((System.Windows.Controls.Slider)sender).Name == "slider_d")
                            {
                                //back at the maximum: a program that has a limit gets it raised to the maximum
                                bool limited = false;
                                // An application counts as limited when some entry in
                                // speedcontrollist_down has at least three fields and its third
                                // field equals the slider's Tag. That list holds whatever
                                // speedControl last read from setspeed_list_down.log.
                                for (int k = 0; k < speedcontrollist_down.Count; k++)
                                {
                                    if (speedcontrollist_down[k].Length > 2 && speedcontrollist_down[k][2] == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                                    {
                                        limited = true;
                                    }
                                }
                                // A limit is written when the slider is below its maximum, or at
                                // the maximum while an entry already exists. Example with Maximum
                                // 100: value 80 writes 80; value 100 with no entry writes nothing;
                                // value 100 with an entry raises that entry to 100.
                                if (((System.Windows.Controls.Slider)sender).Value < ((System.Windows.Controls.Slider)sender).Maximum || limited)
                                {
                                    // processListFlag guards processData while its rows are read.
                                    processListFlag.WaitOne();
                                    try
                                    {
                                        ((TextBox)SettingRow.Children[j]).Text = ((System.Windows.Controls.Slider)sender).Value.ToString("0");

                                        for (int k = 0; k < processData.Count; k++)
                                        {
                                            // processData rows hold a process id in [0] and the
                                            // application Tag in [1]. Every row with a matching
                                            // Tag gets its own speedControl call, and each call
                                            // rereads and rewrites the download file.
                                            if (processData[k][1] == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                                            {
                                                speedControl(processData[k][0], ((System.Windows.Controls.Slider)sender).Value.ToString(), "download");
                                            }
                                        }
                                    }
                                    catch { }
                                    finally
                                    {
                                        // The catch above swallows any error from this block, and
                                        // the finally gives back processListFlag even then.
                                        processListFlag.ReleaseMutex();
                                    }
                                }
                                ((TextBox)SettingRow.Children[j]).Text = ((System.Windows.Controls.Slider)sender).Value.ToString("0");
                            }
                        }
                    }
                }
            }
            // Set again outside the if, so the text box follows the slider even when no limit was
            // written.
            app_list_panel_flag.ReleaseMutex();
        }

        /// <summary>
        /// Stores a speed limit for process id in setspeed_list_up.log when type is "upload" and in
        /// setspeed_list_down.log for any other type. Each line is id;value;tag. Each call reloads
        /// the list from the file, updates or adds the entry, then rewrites the whole file.
        /// </summary>
        public void speedControl(string id, string val, string type)
        {
            //for up
            if (type == "upload")
            {
                // The list is emptied and refilled from disk, so it always mirrors the file rather
                // than earlier in-memory edits.
                speedcontrollist.Clear();
                try
                {
                    // If the file cannot be opened, the error is shown and the list stays empty,
                    // which sends control to the add-new branch further down.
                    StreamReader sr = new StreamReader(user_app_data_dir + "\\database\\" + "setspeed_list_up.log");
                    // Splits on '\n' and strips '\r', so CRLF lines parse; blank pieces, such as
                    // the one after the final WriteLine, are skipped.
                    string[] data = sr.ReadToEnd().Split('\n');
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i] != "")
                        {
                            speedcontrollist.Add(Regex.Replace(data[i], "\r", System.String.Empty).Split(';'));
                        }
                    }
                    sr.Close();
                }
                catch (Exception err) { System.Windows.MessageBox.Show("[8376]" + this.GetType().ToString() + Environment.NewLine + err.Message); }


                // An existing entry for the id is updated in place; otherwise the id must be found
                // in processData to create a new one.
                if (speedcontrollist.Count > 0)
                {
                    bool exist = false;
                    for (int i = 0; i < speedcontrollist.Count; i++)
                    {
                        if (id == speedcontrollist[i][0])
                        {
                            // val is parsed as a double and rounded with Math.Round's default
                            // to-even rule, so "12.5" gives 12 and "12.6" gives 13; a non-numeric
                            // val throws here.
                            int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                            // On the upload side an updated limit never goes below 20: "12.6"
                            // rounds to 13 and is stored as 20. New entries added below get no
                            // such floor.
                            if (int_val < 20)
                            {
                                int_val = 20;
                            }
                            speedcontrollist[i][1] = int_val.ToString(); ;
                            exist = true;
                            break;
                        }
                    }
                    // With no entry for the id, the limit is added only if the id is present in
                    // processData, and the application Tag from processData[i][1] becomes the
                    // third field. If the id is absent, nothing is added and the file is rewritten
                    // unchanged.
                    if (exist == false)
                    {

                        processListFlag.WaitOne();
                        try
                        {
                            for (int i = 0; i < processData.Count; i++)
                            {
                                if (id == processData[i][0])
                                {
                                    int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                                    speedcontrollist.Add(new string[] { id, int_val.ToString(), processData[i][1] });
                                    break;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            System.Windows.MessageBox.Show("[8418]" + this.GetType().ToString() + Environment.NewLine + err.Message);
                        }
                        finally
                        {
                            processListFlag.ReleaseMutex();
                        }
                    }

                }
                else
                {
                    // Same add path as above, used when the file gave no entries at all.
                    processListFlag.WaitOne();
                    try
                    {
                        for (int i = 0; i < processData.Count; i++)
                        {
                            if (id == processData[i][0])
                            {
                                int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                                speedcontrollist.Add(new string[] { id, int_val.ToString(), processData[i][1] });
                                break;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        System.Windows.MessageBox.Show("[1038]" + this.GetType().ToString() + Environment.NewLine + err.Message);
                    }
                    finally
                    {
                        processListFlag.ReleaseMutex();
                    }
                }

                // Every path through the body ends in break, so this loop runs once.
                while (true)
                {
                    System.IO.StreamWriter _wFlowSpeedLimitList = null;
                    try
                    {
                        // Opens with append set to false, which truncates the file before the
                        // entries are written back.
                        _wFlowSpeedLimitList = new System.IO.StreamWriter(user_app_data_dir + "\\database\\setspeed_list_up.log", false);
                        if (_wFlowSpeedLimitList != null)
                        {
                            for (int i = 0; i < speedcontrollist.Count; i++)
                            {
                                // Only entries with at least three fields are written, so a
                                // malformed line read from the file is dropped on rewrite.
                                if (speedcontrollist[i].Length > 2)
                                {
                                    _wFlowSpeedLimitList.WriteLine(speedcontrollist[i][0] + ";" + speedcontrollist[i][1] +";"+ speedcontrollist[i][2]);
                                }
                            }
                            _wFlowSpeedLimitList.Close();
                            break;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Failed to write setspeed_list_up.log [2]");
                            break;
                        }
                    }
                    catch (System.Exception err) { System.Windows.MessageBox.Show("[8481]" + this.GetType().ToString() + Environment.NewLine + err.Message); break; }
                    finally
                    {
                        // The finally closes the writer on the error path as well; after the
                        // normal Close this second call has no further effect.
                        if (_wFlowSpeedLimitList != null)
                        {
                            _wFlowSpeedLimitList.Close();
                        }
                    }
                }
            }
            //for down
            else
            {
                // Download branch: same read, update, add and rewrite steps on
                // setspeed_list_down.log and speedcontrollist_down.
                speedcontrollist_down.Clear();
                try
                {
                    StreamReader sr = new StreamReader(user_app_data_dir + "\\database\\" + "setspeed_list_down.log");
                    string[] data = sr.ReadToEnd().Split('\n');
                    for (int i = 0; i < data.Length; i++)
                    {
                        if (data[i] != "")
                        {
                            speedcontrollist_down.Add(Regex.Replace(data[i], "\r", System.String.Empty).Split(';'));
                        }
                    }
                    sr.Close();
                }
                catch (Exception err) { System.Windows.MessageBox.Show("[8504]" + this.GetType().ToString() + Environment.NewLine + err.Message); }


                if (speedcontrollist_down.Count > 0)
                {
                    bool exist = false;
                    for (int i = 0; i < speedcontrollist_down.Count; i++)
                    {
                        if (id == speedcontrollist_down[i][0])
                        {
                            // Unlike the upload branch, an updated download limit has no lower
                            // bound.
                            int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                            speedcontrollist_down[i][1] = int_val.ToString(); ;
                            exist = true;
                            break;
                        }
                    }
                    if (exist == false)
                    {
                        processListFlag.WaitOne();
                        try
                        {
                            for (int i = 0; i < processData.Count; i++)
                            {
                                if (id == processData[i][0])
                                {
                                    int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                                    speedcontrollist_down.Add(new string[] { id, int_val.ToString(), processData[i][1] });
                                    break;
                                }
                            }
                        }
                        catch (Exception err)
                        {
                            System.Windows.MessageBox.Show("[8542]" + this.GetType().ToString() + Environment.NewLine + err.Message);
                        }
                        finally
                        {
                            processListFlag.ReleaseMutex();
                        }
                    }

                }
                else
                {
                    processListFlag.WaitOne();
                    try
                    {
                        for (int i = 0; i < processData.Count; i++)
                        {
                            if (id == processData[i][0])
                            {
                                int int_val = Convert.ToInt32(Math.Round(Convert.ToDouble(val), 0));

                                speedcontrollist_down.Add(new string[] { id, int_val.ToString(), processData[i][1] });
                                break;
                            }
                        }
                    }
                    catch (Exception err)
                    {
                        System.Windows.MessageBox.Show("[8571]" + this.GetType().ToString() + Environment.NewLine + err.Message);
                    }
                    finally
                    {
                        processListFlag.ReleaseMutex();
                    }
                }

                // Runs once, like the upload writer loop.
                while (true)
                {
                    System.IO.StreamWriter _wFlowSpeedLimitList = null;
                    try
                    {
                        _wFlowSpeedLimitList = new System.IO.StreamWriter(user_app_data_dir + "\\database\\setspeed_list_down.log", false);
                        if (_wFlowSpeedLimitList != null)
                        {
                            for (int i = 0; i < speedcontrollist_down.Count; i++)
                            {
                                if (speedcontrollist_down[i].Length > 2)
                                {
                                    _wFlowSpeedLimitList.WriteLine(speedcontrollist_down[i][0] + ";" + speedcontrollist_down[i][1] + ";"+ speedcontrollist_down[i][2]);
                                }
                            }
                            _wFlowSpeedLimitList.Close();
                            break;
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Failed to write setspeed_list_down.log [2]");
                            break;
                        }
                    }
                    catch (System.Exception err) { System.Windows.MessageBox.Show("[8604]" + this.GetType().ToString() + Environment.NewLine + err.Message); break; }
                    finally
                    {
                        if (_wFlowSpeedLimitList != null)
                        {
                            _wFlowSpeedLimitList.Close();
                        }
                    }
                }
            }
        }        

        /// <summary>
        /// When the user picks a network card for an application, looks up that card's gateway and
        /// interface index, recolours the row's colour strip, and rewrites the teaming files.
        /// Changes made while uiControl is true are ignored, so the handler runs only when
        /// uiControl is false.
        /// </summary>
        private void netCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool action = !uiControl;
            if (action)
            {
                string gateway = null;
                string interfaceIndex = null;
                string netname = null;
                string appname = null;
                // NetWorkCardInfo rows hold the card name in [0], the gateway in [2] and, when
                // present, the interface index in [3].
                networkcardinfoFlag.WaitOne();
                try
                {
                    netname = ((ComboBox)sender).SelectedItem.ToString();
                    appname = ((ComboBox)sender).Tag.ToString();
                    //gateway and interface index from networkcardlist
                    if (NetWorkCardInfo.Count > 1)
                    {
                        for (int i = 0; i < NetWorkCardInfo.Count; i++)
                        {
                            if (NetWorkCardInfo[i][0] == netname)
                            {
                                gateway = NetWorkCardInfo[i][2];
                                if (NetWorkCardInfo[i].Length > 3)
                                {
                                    interfaceIndex = NetWorkCardInfo[i][3];
                                }
                                else
                                {
                                    interfaceIndex = null;
                                }
                            }
                        }
                    }
                }
                catch
                {
                    // On an exception only interfaceIndex is reset, so a gateway already found is
                    // kept.
                    interfaceIndex = null;
                }
                finally
                {
                    networkcardinfoFlag.ReleaseMutex();
                }

                // Recolouring needs at least one item in the combo box.
                ComboBox netCombox = (ComboBox)sender;
                if (netCombox.Items.Count > 0)
                {
                    app_list_panel_flag.WaitOne();
                    for (int i = 0; i < app_list_panel.Children.Count; i++)
                    {
                        if (app_list_panel.Children[i] is Grid)
                        {
                            Grid SettingRow = (Grid)app_list_panel.Children[i];
                            if (SettingRow.Tag.ToString() == netCombox.Tag.ToString())
                            {
                                for (int j = 0; j < SettingRow.Children.Count; j++)
                                {
                                    if (SettingRow.Children[j] is Grid)
                                    {
                                        Grid netcolor = (Grid)SettingRow.Children[j];
                                        // The Grid named netcolor in the matching row gets the
                                        // colour listed for the selected card.
                                        if (netcolor.Name == "netcolor")
                                        {
                                            LanColorListFlag.WaitOne();
                                            for (int k = 0; k < LanColorList.Count; k++)
                                            {
                                                if (LanColorList[k][0] == netCombox.SelectedItem.ToString())
                                                {
                                                    // LanColorList rows pair a card name [0] with a
                                                    // colour string [1] parsed by ColorConverter, for
                                                    // example "#FF00FF00" or a named colour; a bad
                                                    // string throws.
                                                    netcolor.Background = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(LanColorList[k][1]));
                                                    break;
                                                }
                                            }
                                            LanColorListFlag.ReleaseMutex();
                                        }
                                    }
                                }
                            }
                        }
                    }
                    app_list_panel_flag.ReleaseMutex();
                }

                // Opens teaming_list.log and usermodeteaming_list.log, retrying each up to 1000
                // times while an IOException is thrown, for example while another handle holds the
                // file. Opening with append false truncates each file at once.
                try
                {
                    StreamWriter wteamingqosList = null;
                    int i = 0;
                    while (wteamingqosList == null && i < 1000)
                    {
                        i++;
                        try
                        {
                            wteamingqosList = new StreamWriter(user_app_data_dir + "\\database\\teaming_list.log", false);
                        }
                        catch (IOException) { }
                    }
                    StreamWriter wUserteamingqosList = null;
                    i = 0;
                    while (wUserteamingqosList == null && i < 1000)
                    {
                        i++;
                        try
                        {
                            wUserteamingqosList = new StreamWriter(user_app_data_dir + "\\database\\usermodeteaming_list.log", false);
                        }
                        catch (IOException) { }
                    }
                    bool err = false;
                    List<string[]> teamingData2 = new List<string[]>();
                    // If only one writer opened, that file has already been truncated. An open
                    // teaming_list.log gets the current teamingData written back; an open
                    // usermodeteaming_list.log is closed empty.
                    if (wteamingqosList == null || wUserteamingqosList == null)
                    {
                        err = true;
                        if (wteamingqosList == null)
                        {
                            System.Windows.MessageBox.Show("Failed to write teaming_list.log");
                        }
                        else
                        {
                            //opening truncated the file: put the saved teaming lines back
                            teamingdataFlag.WaitOne();
                            try
                            {
                                for (int j = 0; j < teamingData.Count; j++)
                                {
                                    wteamingqosList.WriteLine(string.Join(";", teamingData[j]));
                                }
                            }
                            finally
                            {
                                teamingdataFlag.ReleaseMutex();
                            }
                            wteamingqosList.Close();
                        }
                        if (wUserteamingqosList == null)
                        {
                            System.Windows.MessageBox.Show("Failed to write usermodeteaming_list.log");
                        }
                        else
                        {
                            wUserteamingqosList.Close();
                        }
                    }
                    // Both files are rebuilt from a copy of teamingData with this application's
                    // entry set or added.
                    if (!err)
                    {
                        bool find = false;
                        teamingdataFlag.WaitOne();
                        try
                        {
                            if (teamingData.Count > 0)
                            {
                                for (int j = 0; j < teamingData.Count; j++)
                                {
                                    // The copy holds the same arrays as teamingData, so the
                                    // in-place edit below also changes teamingData's row; a row
                                    // appended to the copy is not added to teamingData.
                                    teamingData2.Add(teamingData[j]);
                                }

                                for (int j = 0; j < teamingData2.Count; j++)
                                {
                                    if (teamingData2[j][0] == appname)
                                    {
                                        find = true;
                                        teamingData2[j][1] = gateway;
                                        teamingData2[j][2] = interfaceIndex;
                                        break;
                                    }
                                }
                                if (find == false)
                                {
                                    teamingData2.Add(new string[] { appname, gateway, interfaceIndex });
                                }
                            }
                            else
                            {
                                teamingData2.Add(new string[] { appname, gateway, interfaceIndex });
                            }
                        }
                        finally
                        {
                            teamingdataFlag.ReleaseMutex();
                        }

                        // Both files get identical lines of name;gateway;index. A null gateway or
                        // index is written as an empty field, for example "app;;".
                        for (int j = 0; j < teamingData2.Count; j++)
                        {
                            wteamingqosList.WriteLine(teamingData2[j][0] + ";" + teamingData2[j][1] + ";" + teamingData2[j][2]);
                            wUserteamingqosList.WriteLine(teamingData2[j][0] + ";" + teamingData2[j][1] + ";" + teamingData2[j][2]);
                        }
                        wteamingqosList.Close();
                        wUserteamingqosList.Close();
                    }
                }
                catch (Exception err)
                {
                    // Any other error is shown as its bare message.
                    System.Windows.MessageBox.Show(err.Message);
                }

            }
        }

        /// <summary>
        /// Saves the chosen priority for the application in the combo box's Tag as level =
        /// SelectedIndex + 1, so the first item is "1". In the "user" profile the entries are
        /// "tag;level" strings in usermode_List, written to both Userqos_list.log and qos_list.log.
        /// In any other profile they are arrays in qosData, written only to qos_list.log. Nothing
        /// is saved while changeTab is true.
        /// </summary>
        private void priorityCombox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (profileselect == "user")
            {
                if (!changeTab)
                {
                    if (usermode_List.Count > 0)
                    {
                        bool exist = false;
                        int exist_num = -1;
                        // The first entry whose text before ';' equals the Tag is replaced;
                        // otherwise a new entry is appended, so each Tag appears once.
                        for (int i = 0; i < usermode_List.Count; i++)
                        {
                            string[] data = usermode_List[i].Split(';');
                            if (data[0] == ((ComboBox)sender).Tag.ToString())
                            {
                                exist = true;
                                exist_num = i;
                                break;
                            }
                        }
                        if (exist)
                        {
                            usermode_List[exist_num] = ((ComboBox)sender).Tag.ToString() + ";" + (((ComboBox)sender).SelectedIndex + 1).ToString();
                        }
                        else
                        {
                            usermode_List.Add(((ComboBox)sender).Tag.ToString() + ";" + (((ComboBox)sender).SelectedIndex + 1).ToString());
                        }
                    }
                    else
                    {
                        usermode_List.Add(((ComboBox)sender).Tag.ToString() + ";" + (((ComboBox)sender).SelectedIndex + 1).ToString());
                    }
                    //write

                    try
                    {
                        // Both files are fully rewritten with the same lines; an exception from
                        // either is reported once by the catch below.
                        System.IO.StreamWriter wUserqosList = new System.IO.StreamWriter(user_app_data_dir + "\\database\\Userqos_list.log", false);
                        if (wUserqosList != null)
                        {
                            for (int i = 0; i < usermode_List.Count; i++)
                            {
                                wUserqosList.WriteLine(usermode_List[i]);
                            }
                            wUserqosList.Close();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Failed to write Userqos_list.log");
                        }

                        System.IO.StreamWriter wqosList = new System.IO.StreamWriter(user_app_data_dir + "\\database\\qos_list.log", false);
                        if (wqosList != null)
                        {
                            for (int i = 0; i < usermode_List.Count; i++)
                            {
                                wqosList.WriteLine(usermode_List[i]);
                            }
                            wqosList.Close();
                        }
                        else
                        {
                            System.Windows.MessageBox.Show("Failed to write qos_list.log");
                        }
                    }
                    catch (Exception err) { System.Windows.MessageBox.Show("[8858]" + this.GetType().ToString() + Environment.NewLine + err.Message); }
                }
            }
            else
            {
                if (!changeTab)
                {
                    // qosdataflag is held across both the update and the file write, and is given
                    // back in the finally even if the write fails.
                    qosdataflag.WaitOne();
                    try
                    {
                        if (qosData.Count > 0)
                        {
                            bool exist = false;
                            int exist_num = -1;
                            for (int i = 0; i < qosData.Count; i++)
                            {
                                // qosData rows are [tag, level]; the first row with this Tag is
                                // updated, otherwise a row is appended.
                                if (qosData[i][0] == ((ComboBox)sender).Tag.ToString())
                                {
                                    exist = true;
                                    exist_num = i;
                                    break;
                                }
                            }
                            if (exist)
                            {
                                qosData[exist_num][1] = (((ComboBox)sender).SelectedIndex + 1).ToString();
                            }
                            else
                            {
                                qosData.Add(new string[] { ((ComboBox)sender).Tag.ToString(), (((ComboBox)sender).SelectedIndex + 1).ToString() });
                            }
                        }
                        else
                        {
                            qosData.Add(new string[] { ((ComboBox)sender).Tag.ToString(), (((ComboBox)sender).SelectedIndex + 1).ToString() });
                        }

                        try
                        {
                            // Rewrites qos_list.log with one tag;level line per qosData row.
                            System.IO.StreamWriter wqosList = new System.IO.StreamWriter(user_app_data_dir + "\\database\\qos_list.log", false);
                            if (wqosList != null)
                            {
                                for (int i = 0; i < qosData.Count; i++)
                                {
                                    wqosList.WriteLine(qosData[i][0] + ";" + qosData[i][1]);
                                }
                                wqosList.Close();
                            }
                            else
                            {
                                System.Windows.MessageBox.Show("Failed to write qos_list.log [2]");
                            }
                        }
                        catch (Exception err) { System.Windows.MessageBox.Show("[8919]" + this.GetType().ToString() + Environment.NewLine + err.Message); }
                    }
                    finally
                    {
                        qosdataflag.ReleaseMutex();
                    }
                }
            }
        }

        /// <summary>
        /// Toggles blocking for the application whose key follows the first '_' in the image name;
        /// "block_3" gives key "3", and a name without '_' throws. applicatinListData rows hold the
        /// key in [0], the executable name in [1] and the blocked flag in [3]. The block_d image
        /// shows a blocked application and block_n an unblocked one.
        /// </summary>
        private void blockbtn_MouseUp(object sender, MouseButtonEventArgs e)
        {
            string name = ((System.Windows.Controls.Image)sender).Name.Split('_')[1];
            for (int i = 0; i < applicatinListData.Count; i++)
            {
                if (applicatinListData[i][0].ToString() == name)//find the app
                {
                    // The two executable names checked here are always blocked or unblocked
                    // together, whichever of them was clicked.
                    if (applicatinListData[i][1].ToString() == "Thunder.exe" || applicatinListData[i][1].ToString() == "ThunderPlatform.exe")
                    {
                        if (Convert.ToBoolean(applicatinListData[i][3]) == false)
                        {
                            applicatinListData[i][3] = true;
                            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_d.png", UriKind.RelativeOrAbsolute));
                            blockAppFunction(true, "Thunder.exe");
                            blockAppFunction(true, "ThunderPlatform.exe");
                        }
                        else
                        {
                            applicatinListData[i][3] = false;
                            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_n.png", UriKind.RelativeOrAbsolute));
                            blockAppFunction(false, "Thunder.exe");
                            blockAppFunction(false, "ThunderPlatform.exe");
                        }
                    }
                    else
                    {
                        if (Convert.ToBoolean(applicatinListData[i][3]) == false)
                        {
                            applicatinListData[i][3] = true;
                            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_d.png", UriKind.RelativeOrAbsolute));
                            blockAppFunction(Convert.ToBoolean(applicatinListData[i][3]), applicatinListData[i][1].ToString());
                        }
                        else
                        {
                            applicatinListData[i][3] = false;
                            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_n.png", UriKind.RelativeOrAbsolute));
                            blockAppFunction(Convert.ToBoolean(applicatinListData[i][3]), applicatinListData[i][1].ToString());
                        }
                    }

                    // Only the first row with the key is handled.
                    break;
                }
            }
        }

        /// <summary>
        /// Restores the normal image on leave, but only while unblocked, so a blocked application
        /// keeps block_d.
        /// </summary>
        private void blockbtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            string name = ((System.Windows.Controls.Image)sender).Name.Split('_')[1];
            for (int i = 0; i < applicatinListData.Count; i++)
            {
                if (applicatinListData[i][0].ToString() == name)//find the app
                {
                    if (Convert.ToBoolean(applicatinListData[i][3]) == false)
                    {
                        ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_n.png", UriKind.RelativeOrAbsolute));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Shows the hover image block_o only while the application is unblocked.
        /// </summary>
        private void blockbtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

            string name = ((System.Windows.Controls.Image)sender).Name.Split('_')[1];
            for (int i = 0; i < applicatinListData.Count; i++)
            {
                if (applicatinListData[i][0].ToString() == name)//find the app
                {
                    if (Convert.ToBoolean(applicatinListData[i][3]) == false)
                    {
                        ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_o.png", UriKind.RelativeOrAbsolute));
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Shows the pressed image on mouse down while unblocked; MouseUp then decides the final
        /// image.
        /// </summary>
        private void blockbtn_MouseDown(object sender, MouseButtonEventArgs e)
        {
            string name = ((System.Windows.Controls.Image)sender).Name.Split('_')[1];
            for (int i = 0; i < applicatinListData.Count; i++)
            {
                if (applicatinListData[i][0].ToString() == name)//find the app
                {
                    if (Convert.ToBoolean(applicatinListData[i][3]) == false)
                    {
                        ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/application/block/block_d.png", UriKind.RelativeOrAbsolute));
                    }

                    break;
                }
            }

        }


        /// <summary>
        /// Marks an executable as blocked ("1") or unblocked ("0") in blockList, shows or hides the
        /// "mask" image on rows whose Tag is that executable name, and publishes a copy of
        /// blockList as NFblocklist. blockflag is held for the whole call.
        /// </summary>
        private void blockAppFunction(bool isblock, string blockname)
        {
            blockflag.WaitOne();
            try
            {
                if (isblock)
                {
                    // Blocking sets the flag on an existing entry or appends [name, "1"], so each
                    // name appears once.
                    bool find = false;
                    if (blockList.Count > 0)
                    {
                        for (int i = 0; i < blockList.Count; i++)
                        {
                            if (blockList[i][0] == blockname)
                            {
                                blockList[i][1] = "1";
                                find = true;
                                break;
                            }
                        }
                        if (find == false)
                        {
                            blockList.Add(new string[] { blockname, "1" });
                        }
                    }
                    else
                    {
                        blockList.Add(new string[] { blockname, "1" });
                    }

                    // draw the block pic
                    app_list_panel_flag.WaitOne();
                    for (int i = 0; i < app_list_panel.Children.Count; i++)
                    {
                        if (app_list_panel.Children[i] is Grid)
                        {
                            Grid SettingRow = (Grid)app_list_panel.Children[i];
                            if (SettingRow.Tag.ToString() == blockname)
                            {
                                for (int j = 0; j < SettingRow.Children.Count; j++)
                                {
                                    if (SettingRow.Children[j] is System.Windows.Controls.Image && ((System.Windows.Controls.Image)SettingRow.Children[j]).Name == "mask")
                                    {
                                        ((System.Windows.Controls.Image)SettingRow.Children[j]).Visibility = Visibility.Visible;
                                    }
                                }
                            }
                        }
                    }
                    app_list_panel_flag.ReleaseMutex();
                }
                else
                {
                    // Unblocking only sets an existing entry to "0"; entries are never removed,
                    // and an unknown name adds nothing.
                    bool find = false;
                    if (blockList.Count > 0)
                    {
                        for (int i = 0; i < blockList.Count; i++)
                        {
                            if (blockList[i][0] == blockname)
                            {
                                blockList[i][1] = "0";
                                find = true;
                                break;
                            }
                        }
                    }
                    // draw the block pic
                    app_list_panel_flag.WaitOne();
                    for (int i = 0; i < app_list_panel.Children.Count; i++)
                    {
                        if (app_list_panel.Children[i] is Grid)
                        {
                            Grid SettingRow = (Grid)app_list_panel.Children[i];
                            if (SettingRow.Tag.ToString() == blockname)
                            {
                                for (int j = 0; j < SettingRow.Children.Count; j++)
                                {
                                    if (SettingRow.Children[j] is System.Windows.Controls.Image && ((System.Windows.Controls.Image)SettingRow.Children[j]).Name == "mask")
                                    {
                                        ((System.Windows.Controls.Image)SettingRow.Children[j]).Visibility = Visibility.Hidden;
                                    }
                                }
                            }
                        }
                    }
                    app_list_panel_flag.ReleaseMutex();
                }
                // blocklistReadSession guards NFblocklist while it is swapped.
                if (blockList.Count > 0)
                {
                    blocklistReadSession.WaitOne();
                    try
                    {
                        // The old NFblocklist object is emptied before being replaced, so any
                        // holder of the old reference sees an empty list. The new list is a fresh
                        // List holding the same row arrays as blockList.
                        NFblocklist.Clear();
                        NFblocklist = blockList.ToList();
                    }
                    finally
                    {
                        blocklistReadSession.ReleaseMutex();
                    }
                }
                else
                {
                    blocklistReadSession.WaitOne();
                    try
                    {
                        NFblocklist.Clear();
                    }
                    finally
                    {
                        blocklistReadSession.ReleaseMutex();
                    }
                }
            }
            finally
            {
                blockflag.ReleaseMutex();
            }
        }


        /// <summary>
        /// Shortens text longer than 9 characters to its first 8 plus "...", so the result is 11
        /// characters. "HighPriority" (12) becomes "HighPrio..."; a 9-character string is returned
        /// unchanged; null throws.
        /// </summary>
        private string cutPriorityString(string obj)
        {
            string returnstring = null;
            if (obj.Length > 9)
            {
                // Indexes 0 to 7 copy characters and index 8 adds the ellipsis.
                for (int i = 0; i <= 8; i++)
                {
                    if (i <= 7)
                    {
                        returnstring = returnstring + obj[i].ToString();
                    }
                    else
                    {
                        returnstring = returnstring + "...";
                    }
                }
            }
            else
            {
                returnstring = obj;
            }
            return returnstring;
        }

        /// <summary>
        /// Text longer than 20 characters becomes its first 19 plus "..."; shorter text is returned
        /// as is, and null throws.
        /// </summary>
        private string cutAppNameString(string obj)
        {
            string returnstring = null;
            if (obj.Length > 20)
            {
                for (int i = 0; i <= 19; i++)
                {
                    if (i <= 18)
                    {
                        returnstring = returnstring + obj[i].ToString();
                    }
                    else
                    {
                        returnstring = returnstring + "...";
                    }
                }
            }
            else
            {
                returnstring = obj;
            }
            return returnstring;
        }

        /// <summary>
        /// Text longer than 15 characters becomes its first 14 plus "..."; shorter text is returned
        /// as is.
        /// </summary>
        private string cutAppNameMonString(string obj)
        {
            string returnstring = null;
            if (obj.Length > 15)
            {
                for (int i = 0; i <= 14; i++)
                {
                    if (i <= 13)
                    {
                        returnstring = returnstring + obj[i].ToString();
                    }
                    else
                    {
                        returnstring = returnstring + "...";
                    }
                }
            }
            else
            {
                returnstring = obj;
            }
            return returnstring;
        }

        /// <summary>
        /// Text longer than 40 characters becomes its first 39 plus "..."; shorter text is returned
        /// as is.
        /// </summary>
        private string cutLanString(string obj)
        {
            string returnstring = null;
            if (obj.Length > 40)
            {
                for (int i = 0; i <= 39; i++)
                {
                    if (i <= 38)
                    {
                        returnstring = returnstring + obj[i].ToString();
                    }
                    else
                    {
                        returnstring = returnstring + "...";
                    }
                }
            }
            else
            {
                returnstring = obj;
            }
            return returnstring;
        }

        private string cutGatewayString(string obj)
        {
            string returnstring = null;
            if (obj.Length > 8)
            {
                for (int i = 0; i <= 7; i++)
                {
                    if (i <= 6)
                    {
                        returnstring = returnstring + obj[i].ToString();
                    }
                    else
                    {
                        returnstring = returnstring + "...";
                    }
                }
            }
            else
            {
                returnstring = obj;
            }
            return returnstring;
        }




    }
}
