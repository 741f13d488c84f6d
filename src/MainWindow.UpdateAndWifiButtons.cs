/*
 * Checks a downloaded web page for a newer release, downloads the update on a worker thread, and
 * handles the look of the Wi-Fi tab, the 2.4/5/60 GHz band buttons and the four top-level tabs.
 * The update check reads the page's "version" and "file" elements, stores the file address in
 * DownLoadPath, compares the version with VerID, and passes the result to addUpdateGrid. Updating
 * then runs getUpdateData, which shows the "download" grid and starts startdownload, which fetches
 * DownLoadPath and, only if that succeeds, starts program_close_function on another thread. The
 * hover handlers share the selection strings monitor_tab2 and wifimode, so a selected button keeps
 * its image.
 */
using System;

namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : System.Windows.Window
    {

        /// <summary>
        /// Runs when the page finishes loading, and does nothing unless the machine reports a
        /// network. A missing "version" element counts as no connection. Otherwise the dotted
        /// server version is compared part by part with VerID over the parts both share, and then
        /// any extra server parts are checked. For example, server "1.3" against local "1.2.9"
        /// updates at the second part (3 &gt; 2), and server "1.1.5" against "1.2" stops as older.
        /// Every part must parse as an integer, or Convert.ToInt32 throws.
        /// </summary>
        private void checkUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            Microsoft.VisualBasic.Devices.Computer myComputer = new Microsoft.VisualBasic.Devices.Computer();
            if (myComputer.Network.IsAvailable == true)
            {

                // The sender is the WebBrowser that raised the event, so its Document is the page
                // that just loaded.
                System.Windows.Forms.WebBrowser renderEngine = (System.Windows.Forms.WebBrowser)sender;

                if (renderEngine.Document.GetElementById("version") != null)
                {
                    string get_version = renderEngine.Document.GetElementById("version").InnerText;
                    // DownLoadPath is stored here even when no update is found. startdownload
                    // later reads it.
                    DownLoadPath = renderEngine.Document.GetElementById("file").InnerText;
                    int now_id = Convert.ToInt32(get_version.Split('.')[get_version.Split('.').Length - 1]);
                    if (get_version != null)
                    {
                        string[] compare_new_version = get_version.Split('.');
                        string[] compare_old_version = VerID.Split('.');

                        // Only the parts both versions have are compared one to one, so the
                        // shorter length is used. Server "1.2.3" against local "1.2" compares two
                        // parts.
                        int compare_length = 0;
                        if (compare_new_version.Length > compare_old_version.Length)
                        {
                            compare_length = compare_old_version.Length;
                        }
                        else
                        {
                            compare_length = compare_new_version.Length;
                        }

                        bool need_update = false;
                        bool is_older = false;

                        // The first differing part decides the result, and the loop stops there.
                        // If all shared parts are equal, neither flag is set.
                        for (int k = 0; k < compare_length; k++)
                        {
                            if (Convert.ToInt32(compare_new_version[k]) > Convert.ToInt32(compare_old_version[k]))
                            {
                                need_update = true;
                                break;
                            }
                            else
                            {
                                if (Convert.ToInt32(compare_new_version[k]) < Convert.ToInt32(compare_old_version[k]))
                                {
                                    is_older = true;
                                    break;
                                }
                            }

                        }
                        //same common part: a further non-zero part of the server's version is newer
                        for (int k = compare_length; k < compare_new_version.Length; k++)
                        {
                            // Continuing the "1.2.3" against "1.2" example, the extra part 3 is
                            // above zero, so an update is needed. Server "1.2.0" against "1.2"
                            // stays "noupdate". When the local version has more parts, this loop
                            // does not run, so "1.2" against "1.2.1" is also "noupdate".
                            if (!is_older && Convert.ToInt32(compare_new_version[k]) > 0)
                            {
                                need_update = true;
                            }
                        }

                        // Exactly one grid is added per successful check: "update" or "noupdate".
                        if (need_update)
                        {
                            addUpdateGrid("update");
                        }
                        else
                        {
                            addUpdateGrid("noupdate");
                        }
                    }
                    else
                    {
                        addUpdateGrid("noupdate");
                    }
                }
                else
                {
                    // haveadd makes sure the "nointernet" grid is added at most once if this
                    // handler runs again with no "version" element.
                    if (haveadd == false)
                    {
                        addUpdateGrid("nointernet");
                    }
                    haveadd = true;
                }
            }
        }

        /// <summary>
        /// The update flag is set before Close(), so it already holds true while the window is
        /// closing.
        /// </summary>
        public void startUpdateFunction()
        {
            update = true;
            Close();
        }

        /// <summary>
        /// The "download" grid is added on the calling thread before the worker starts. The
        /// download itself is blocking and must not run on the UI thread. The thread is kept in the
        /// field t1.
        /// </summary>
        public void getUpdateData()
        {
            showupdating();
            t1 = new System.Threading.Thread(startdownload);
            t1.Start();
        }

        void showupdating()
        {
            addUpdateGrid("download");
        }

        /// <summary>
        /// Runs on the worker thread. DownloadFile blocks until the file is written or an exception
        /// is thrown.
        /// </summary>
        public void startdownload()
        {
            System.Net.WebClient myWebClient = new System.Net.WebClient();

            try
            {
                // The target is a relative path, so it resolves against the process's current
                // directory. The "file" folder must exist there for the write to succeed.
                myWebClient.DownloadFile(DownLoadPath, @"file\updatefile.exe");
            }
            catch (Exception ex)
            {
                // On any failure, the exception message is shown with the class name and the
                // method returns. The closing step then never starts, and the application stays
                // open.
                System.Windows.MessageBox.Show("[startdownload]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                return;
            }

            // This local t1 hides the field of the same name, so the field still refers to the
            // download thread. The closing step runs on its own thread only after a successful
            // download.
            System.Threading.Thread t1 = new System.Threading.Thread(program_close_function);
            t1.Start();
        }

        /// <summary>
        /// The Wi-Fi tab shows the _d image with the #ff3326 label colour while pressed, unless it
        /// is already the selected second-level tab. The check keeps the selected tab's look from
        /// being overwritten.
        /// </summary>
        private void wifi_down(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (monitor_tab2 != "wifi")
            {
                wifi_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                wifi_tab2_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// On mouse enter, the unselected Wi-Fi tab switches to the _o image and the #ff3326 label
        /// colour.
        /// </summary>
        private void wifi_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (monitor_tab2 != "wifi")
            {
                wifi_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                wifi_tab2_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// On mouse leave, the unselected tab goes back to the _n image and the darker #96120b
        /// label colour, which undoes the enter and press looks.
        /// </summary>
        private void wifi_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (monitor_tab2 != "wifi")
            {
                wifi_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                wifi_tab2_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// Releasing the button selects the Wi-Fi tab before calling click_Monitor_function. From
        /// then on, the hover handlers above leave its image alone.
        /// </summary>
        private void wifi_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            monitor_tab2 = "wifi";
            click_Monitor_function();
        }

        /// <summary>
        /// The three band buttons follow one pattern, keyed on wifimode ("2.4", "5" or "60"). The
        /// press, enter and leave handlers swap the _d, _o and _n images only while that band is
        /// not selected.
        /// </summary>
        private void _24_down(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (wifimode != "2.4")
            {
                wifi_24_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/24g/24_d.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _24_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "2.4")
            {
                wifi_24_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/24g/24_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _24_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "2.4")
            {
                wifi_24_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/24g/24_n.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Release sets wifimode and the title text together, then calls wifiBtncontrol. Any new
        /// band must use a matching wifimode string in all four of its handlers.
        /// </summary>
        private void _24_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            wifimode = "2.4";
            wifi_title.Content = "2.4 GHz";
            wifiBtncontrol();
        }

        private void _5_down(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (wifimode != "5")
            {
                wifi_5_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/5g/5_d.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _5_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "5")
            {
                wifi_5_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/5g/5_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _5_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "5")
            {
                wifi_5_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/5g/5_n.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Selects the 5 GHz band. The "5" string must match the check in the 5 GHz hover handlers.
        /// </summary>
        private void _5_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            wifimode = "5";
            wifi_title.Content = "5 GHz";
            wifiBtncontrol();
        }

        private void _60_down(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (wifimode != "60")
            {
                wifi_60_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/60g/60_d.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _60_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "60")
            {
                wifi_60_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/60g/60_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void _60_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (wifimode != "60")
            {
                wifi_60_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/monitor/wifi/60g/60_n.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Selects the 60 GHz band, in the same way as the other two.
        /// </summary>
        private void _60_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            wifimode = "60";
            wifi_title.Content = "60 GHz";
            wifiBtncontrol();
        }

        /// <summary>
        /// Gives the named top-level tab the _d image and a white label, and gives the other three
        /// the _n image and a grey #a9a9a9 label. The bandwidth tab is matched by the exact string
        /// "bendwidth", so callers must pass that spelling. Any unmatched string changes nothing.
        /// </summary>
        private void resettab(string tab)
        {
            switch (tab)
            {   
                case "app":
                    application_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
                    application_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                    monitor_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    monitor_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    bandwidth_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    bandwidth_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    information_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    information_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    break;
                case "monitor":
                    application_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    application_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    monitor_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
                    monitor_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                    bandwidth_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    bandwidth_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    information_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    information_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    break;
                case "bendwidth":
                    application_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    application_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    monitor_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    monitor_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    bandwidth_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
                    bandwidth_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                    information_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    information_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    break;
                case "information":
                    application_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    application_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    monitor_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    monitor_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    bandwidth_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                    bandwidth_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#a9a9a9"));
                    information_tab.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
                    information_label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#FFFFFFFF"));
                    break;
            }
        }
    }
}
