/*
 * Scans nearby Wi-Fi networks and draws them on a chart, drives the hover, press and select look
 * of the top-level and second-level tab images, and lists the machine's network adapters as info
 * cards. getwifiData runs a batch file, parses its text output into signal and channel entries,
 * sorts them into 2.4, 5 or 802.11ad buckets, and plots the bucket picked by wifimode. The tab
 * handlers share the tabselect, monitor_tab2 and information_tab2 strings: MouseUp handlers set
 * them, and click_Monitor_function, click_info_network_function and wifiBtncontrol read them to
 * choose the page and to decide whether to reload data. getNetworkData collects one string array
 * per adapter and passes them two at a time to shownetwork_function, which builds one row of cards
 * per call.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Media;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;


using Microsoft.Win32;

using System.Windows.Resources;
using System.Timers;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using C1.WPF.C1Chart;
using System.Text.RegularExpressions;
namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        /*wifi list*/
        private void getwifiData()
        {
            // Old series are removed first so that a refresh never stacks new networks on top of
            // the previous scan.
            wifi_chart.Data.Children.Clear();
            string[] wifioutput = null;
            // The batch file runs hidden with its output redirected, so its text can be read back
            // here instead of showing in a console window.
            Process process = new Process();
            process.StartInfo.FileName = dir + "\\database\\test.bat";
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardInput = true;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.StartInfo.CreateNoWindow = true;
            try
            {
                process.Start();
                // Output is read to the end before WaitForExit, so the child never stalls on a
                // full output pipe while this thread waits for it to exit.
                wifioutput = process.StandardOutput.ReadToEnd().Split('\n');
                process.WaitForExit();
                process.Close();
            }
            catch (Exception e1) { }

            // If the start or the read throws, the exception is ignored and wifioutput stays null.
            // Swapping it for an empty array lets the parse loop run zero times, so the method
            // falls through to the no_wifi message.
            if (wifioutput == null)
            {
                wifioutput = new string[0];
            }

            // Each bucket is a chain of "ssid:signal:channel;" entries built by string
            // concatenation. It stays null until its first entry, and the display code later tests
            // for that null.
            string wifidata_2_4 = null;
            string wifidata_5 = null;

            string wifidata_ad = null;


            // Holds the last parsed channel. The band test reads it when an entry is completed.
            int channel = 0;

            // isssid is set by a signal line and ischannel by a channel line. An entry is moved
            // into a bucket only once both are true, and then both are cleared again.
            bool isssid = false;
            bool ischannel = false;

            // Set by an 802.11ad radio-type line. It only affects an entry if that line comes
            // before the line that completes the signal and channel pair, because it is read at
            // that moment.
            bool isadData = false;

            // Collects the pieces of the entry now being built. It is set back to null after every
            // flush, including when the channel falls in no band.
            string wifidata_temp = null;
            string ssid_name = null;
            string ssid;

            for (int i = 0; i < wifioutput.Length; i++)
            {
                // Each line is split at ':' with the label in plist[0] and the value in plist[1].
                // Lines without a colon are skipped entirely.
                string[] plist = wifioutput[i].Split(':');
                if (plist.Length > 1)
                {
                    // nospace removes spaces from the label, and nonumber also removes digits. The
                    // SSID and channel checks compare nonumber, so a label such as "SSID 1"
                    // reduces to "SSID". The signal and radio-type checks compare nospace.
                    string nospace = Regex.Replace(plist[0], " ", string.Empty);
                    string nonumber = Regex.Replace(nospace, "[0-9]", string.Empty);

                    // The SSID value, with spaces and the trailing carriage return removed, is
                    // kept in ssid_name until a signal line uses it. A name such as "Home Net" is
                    // therefore stored as "HomeNet".
                    if (nonumber == "SSID" || nonumber == "SSIDÂ\u00A0" || nonumber == "SSID?")
                    {
                        ssid = Regex.Replace(plist[1], " ", string.Empty);
                        ssid = Regex.Replace(ssid, @"\r", string.Empty);
                        ssid_name = ssid;
                    }

                    // The label is matched against a fixed set of spellings. The value has spaces,
                    // the carriage return and '%' removed, then "ssid:signal:" is appended to the
                    // entry. For example, ssid_name "HomeNet" and " 80%" produce "HomeNet:80:".
                    if (nospace == "訊號" || nospace == "Signal" || nospace == "信号" || nospace == "Se¤al" || nospace == "Signalÿ" || nospace == "シグナル" || nospace == "Señal" || nospace == "Se簽al" ||nospace== "SignalÂ\u00A0" || nospace == "Signal?")
                    {
                        string signal = Regex.Replace(plist[1], " ", string.Empty);
                        signal = Regex.Replace(signal, @"\r", string.Empty);
                        signal = Regex.Replace(signal, "%", string.Empty);
                        wifidata_temp += ssid_name + ":" + signal + ":";
                        isssid = true;
                    }

                    // Only the exact value "802.11ad" (after removing spaces and the carriage
                    // return) marks the entry as 802.11ad. Any other radio type leaves isadData
                    // unchanged.
                    if (nospace == "無線電波類型" || nospace == "Radiotype" || nospace == "タイプ" || nospace == "Typederadio" || nospace == "无线电类型" || nospace == "シグナル" || nospace == "Tipoderadio" || nospace == "Funktyp")
                    {
                        string radioType = Regex.Replace(plist[1], " ", string.Empty);
                        radioType = Regex.Replace(radioType, @"\r", string.Empty);
                        if (radioType == "802.11ad")
                        {
                            isadData = true;
                        }
                    }

                    // The channel text is parsed with Convert.ToInt32 and appended with a ';'
                    // terminator. A non-numeric value throws here, and no handler in this method
                    // catches it.
                    if (nonumber == "通道" || nonumber == "Channel" || nonumber == "Kanal" || nonumber == "频道" || nonumber == "Canal" || nonumber == "Canalÿ" || nonumber == "チャネル" || nonumber == "CanalÂ\u00A0" || nonumber == "Canal?")
                    {
                        string channelName = Regex.Replace(plist[1], " ", string.Empty);
                        channelName = Regex.Replace(channelName, @"\r", string.Empty);
                        channel = Convert.ToInt32(channelName);
                        wifidata_temp += channel + ";";
                        ischannel = true;
                    }

                    // Flushing the entry only when both the signal and the channel have been seen
                    // keeps every bucket entry in the three-field form that the chart code splits
                    // on ':'. For example, "HomeNet:80:" plus channel 6 gives "HomeNet:80:6;".
                    if (isssid && ischannel)
                    {
                        if (isadData)
                        {
                            wifidata_ad += wifidata_temp;
                            wifidata_temp = null;
                        }
                        else
                        {
                            // Non-802.11ad entries are sorted by channel. Channel 1 to 14 goes to
                            // 2.4, channel 35 to 165 goes to 5 (for example 36 or 165), and
                            // anything else, such as 34 or 200, is discarded.
                            if (channel <= 14)
                            {
                                wifidata_2_4 += wifidata_temp;
                                wifidata_temp = null;
                            }
                            else if (channel > 34 && channel < 166)
                            {
                                wifidata_5 += wifidata_temp;
                                wifidata_temp = null;
                            }
                            else
                            {
                                wifidata_temp = null;
                            }
                        }
                        // All three flags are cleared after each flush, so the next network starts
                        // with no signal, channel or 802.11ad state left over.
                        isssid = false;
                        ischannel = false;
                        isadData = false;
                    }
                }
            }


            wifi_chart.ChartType = ChartType.Line;
            var bc = new BrushConverter();

            // Fifteen fixed colours are set as the chart's custom palette for the series added
            // below.
            Brush[] sampleBrushes = { (Brush)bc.ConvertFrom("#FEE43B"), (Brush)bc.ConvertFrom("#00FF00"), (Brush)bc.ConvertFrom("#FF0000"), (Brush)bc.ConvertFrom("#0000FF"), (Brush)bc.ConvertFrom("#EC008C"),
                                     (Brush)bc.ConvertFrom("#00FFFF"), (Brush)bc.ConvertFrom("#39B54A"), (Brush)bc.ConvertFrom("#5F0055"), (Brush)bc.ConvertFrom("#7800FF"), (Brush)bc.ConvertFrom("#008AFF"),
                                     (Brush)bc.ConvertFrom("#FFBA00"), (Brush)bc.ConvertFrom("#FF6C00"), (Brush)bc.ConvertFrom("#BAFF00"), (Brush)bc.ConvertFrom("#EEFFB2"), (Brush)bc.ConvertFrom("#EAB2FF")
            };
            this.wifi_chart.CustomPalette = sampleBrushes;



            // Stays null when the chosen bucket is empty. The plotting block below is then skipped
            // and only the no_wifi message is shown.
            string[] plist2 = null;

            // wifimode "2.4" and "5" pick their own bucket. Any other value, including "60", uses
            // the 802.11ad bucket.
            if (wifimode == "2.4")
            {
                if (wifidata_2_4 != null)
                {
                    // Because every entry ends with ';', the split leaves a trailing empty string.
                    // The plotting loops skip it with their != "" test.
                    plist2 = wifidata_2_4.Split(';');
                    wifi_chart.Visibility = Visibility.Visible;
                    wifi_message.Content = "";
                }
                else
                {
                    wifi_chart.Visibility = Visibility.Hidden;
                    wifi_message.Content = this.FindResource("no_wifi").ToString();
                }
            }
            else if (wifimode == "5")
            {
                if (wifidata_5 != null)
                {
                    plist2 = wifidata_5.Split(';');
                    wifi_chart.Visibility = Visibility.Visible;
                    wifi_message.Content = "";
                }
                else
                {
                    wifi_chart.Visibility = Visibility.Hidden;
                    wifi_message.Content = this.FindResource("no_wifi").ToString();
                }
            }
            else
            {
                if (wifidata_ad != null)
                {
                    plist2 = wifidata_ad.Split(';');
                    wifi_chart.Visibility = Visibility.Visible;
                    wifi_message.Content = "";
                }
                else
                {
                    wifi_chart.Visibility = Visibility.Hidden;
                    wifi_message.Content = this.FindResource("no_wifi").ToString();
                }
            }

            ChartData chartData = new ChartData();
            if (plist2 != null)
            {
                if (wifimode == "2.4")
                {
                    for (int i = 0; i < plist2.Length; i++)
                    {
                        if (plist2[i] != "")
                        {
                            // After the split, wifilist[0] is the SSID, [1] is the signal
                            // percentage and [2] is the channel.
                            string[] wifilist = plist2[i].Split(':');
                            DataSeries dataSeries1 = new DataSeries
                            {
                                Label = wifilist[0]
                            };
                            dataSeries1.ToolTip = wifilist[0];
                            List<double> value1 = new List<double>();
                            // Builds 15 values for x positions 0 to 14. Only the network's own
                            // channel carries the signal, so "HomeNet:80:6" gives zeros everywhere
                            // except 80 at index 6, which draws a spike in the line chart.
                            for (int j = 0; j <= 14; j++)
                            {
                                if (j == Convert.ToInt32(wifilist[2]))
                                {
                                    value1.Add(Convert.ToDouble(wifilist[1]));
                                }
                                else
                                {
                                    value1.Add(0);
                                }
                            }
                            dataSeries1.ValuesSource = value1;
                            dataSeries1.Opacity = 0.5;
                            chartData.Children.Add(dataSeries1);
                        }
                    }
                    // The whole ChartData is assigned at once, which replaces any data object the
                    // chart had before.
                    wifi_chart.Data = chartData;
                }
                else if (wifimode == "5")
                {
                    for (int i = 0; i < plist2.Length; i++)
                    {
                        if (plist2[i] != "")
                        {
                            string[] wifilist = plist2[i].Split(':');
                            // A 5 GHz network is drawn as five points around its channel, from
                            // channel-2 to channel+2, with the signal only in the middle. Channel
                            // 36 at signal 70 gives x 34, 35, 36, 37, 38 and y 0, 0, 70, 0, 0.
                            XYDataSeries xyDataSeries1 = new XYDataSeries();
                            xyDataSeries1.ToolTip = wifilist[0];
                            List<List<double>> xValues = new List<List<double>>();
                            List<List<double>> yValues = new List<List<double>>();
                            List<double> tempXvalue = new List<double>();
                            List<double> tempYvalue = new List<double>();
                            tempXvalue.Add(Convert.ToDouble(wifilist[2]) - 2);
                            tempXvalue.Add(Convert.ToDouble(wifilist[2]) - 1);
                            tempXvalue.Add(Convert.ToDouble(wifilist[2]));
                            tempXvalue.Add(Convert.ToDouble(wifilist[2]) + 1);
                            tempXvalue.Add(Convert.ToDouble(wifilist[2]) + 2);
                            tempYvalue.Add(0);
                            tempYvalue.Add(0);
                            tempYvalue.Add(Convert.ToDouble(wifilist[1]));
                            tempYvalue.Add(0);
                            tempYvalue.Add(0);
                            xyDataSeries1.XValuesSource = tempXvalue;
                            xyDataSeries1.ValuesSource = tempYvalue;
                            xyDataSeries1.Opacity = 0.5;
                            // This series goes straight into wifi_chart.Data, whose children were
                            // cleared at the top of the method, instead of into the local
                            // chartData.
                            wifi_chart.Data.Children.Add(xyDataSeries1);
                        }
                    }
                }
                else
                {
                    // 802.11ad entries use the same 15-point layout as the 2.4 branch, with the
                    // signal placed at the index equal to the channel number.
                    for (int i = 0; i < plist2.Length; i++)
                    {
                        if (plist2[i] != "")
                        {
                            string[] wifilist = plist2[i].Split(':');
                            DataSeries dataSeries1 = new DataSeries
                            {
                                Label = wifilist[0]
                            };
                            dataSeries1.ToolTip = wifilist[0];
                            List<double> value1 = new List<double>();
                            for (int j = 0; j <= 14; j++)
                            {
                                if (j == Convert.ToInt32(wifilist[2]))
                                {
                                    value1.Add(Convert.ToDouble(wifilist[1]));
                                }
                                else
                                {
                                    value1.Add(0);
                                }
                            }
                            dataSeries1.ValuesSource = value1;
                            dataSeries1.Opacity = 0.5;
                            chartData.Children.Add(dataSeries1);
                        }
                    }
                    wifi_chart.Data = chartData;
                }
            }
        }

        /*information*/
        private void application_tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Pressing shows the pressed image and white text. MouseUp then selects the tab.
            application_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
            application_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        private void application_tab_MouseEnter(object sender, MouseEventArgs e)
        {
            // The hover image is only applied when this tab is not the selected one, so the
            // selected tab keeps its own look while the pointer passes over it.
            if (tabselect != "app")
            {
                application_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_o.png", UriKind.RelativeOrAbsolute));
                application_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }
        private void application_tab_MouseLeave(object sender, MouseEventArgs e)
        {
            // Leaving restores the normal image and grey text, again only for a tab that is not
            // selected.
            if (tabselect != "app")
            {
                application_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                application_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a9a9a9"));
            }
        }
        private void application_tab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // tabselect is set before resettab is called, so resettab receives the new selection.
            // The tab page is switched afterwards.
            tabselect = "app";
            resettab(tabselect);
            main_tabcontrol.SelectedItem = application_controltab;
        }
        private void monitor_tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            monitor_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
            monitor_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        private void monitor_tab_MouseEnter(object sender, MouseEventArgs e)
        {
            if (tabselect != "monitor")
            {
                monitor_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_o.png", UriKind.RelativeOrAbsolute));
                monitor_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }
        private void monitor_tab_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tabselect != "monitor")
            {
                monitor_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                monitor_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a9a9a9"));
            }
        }
        private void monitor_tab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            tabselect = "monitor";
            resettab(tabselect);
            main_tabcontrol.SelectedItem = monitor_controltab;
            // After switching pages, the monitor sub-tab recorded in monitor_tab2 is highlighted
            // and shown again.
            click_Monitor_function();
        }
        private void bendwidth_tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            bandwidth_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
            bandwidth_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        private void bendwidth_tab_MouseEnter(object sender, MouseEventArgs e)
        {
            if (tabselect != "bendwidth")
            {
                bandwidth_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_o.png", UriKind.RelativeOrAbsolute));
                bandwidth_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }
        private void bendwidth_tab_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tabselect != "bendwidth")
            {
                bandwidth_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                bandwidth_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a9a9a9"));
            }
        }
        private void bendwidth_tab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The key "bendwidth" is the same string that the enter and leave handlers above
            // compare against, so the spelling has to stay the same in all of them.
            tabselect = "bendwidth";
            resettab(tabselect);
            main_tabcontrol.SelectedItem = bandwidth_controltab;
        }
        private void information_tab_MouseDown(object sender, MouseButtonEventArgs e)
        {
            information_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_d.png", UriKind.RelativeOrAbsolute));
            information_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFFFF"));
        }
        private void information_tab_MouseEnter(object sender, MouseEventArgs e)
        {
            if (tabselect != "information")
            {
                information_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_o.png", UriKind.RelativeOrAbsolute));
                information_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }
        private void information_tab_MouseLeave(object sender, MouseEventArgs e)
        {
            if (tabselect != "information")
            {
                information_tab.Source = new BitmapImage(new Uri(dir + "/images/tabs/level1/tab_n.png", UriKind.RelativeOrAbsolute));
                information_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#a9a9a9"));
            }
        }
        private void information_tab_MouseUp(object sender, MouseButtonEventArgs e)
        {
            tabselect = "information";
            // Opening the information tab always resets the sub-tab to "network" before it is
            // drawn, so the gateway sub-tab is never the first one shown.
            information_tab2 = "network";
            resettab(tabselect);
            main_tabcontrol.SelectedItem = information_controltab;
            click_info_network_function();
        }
        //information

        private void click_info_network_function()
        {
            // Highlights one of the two sub-tab images, dims the other, selects the matching page
            // and reloads its data. Any information_tab2 value other than "network" or "gateway"
            // changes nothing.
            switch (information_tab2)
            {
                case "network":
                    network_info.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    network_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    gateway_info.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                    gateway_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
                    information_tabcontrol.SelectedItem = info_tab;
                    // Adapter data is rebuilt every time the network sub-tab is shown, so the
                    // cards reflect the current addresses and link state.
                    getNetworkData();
                    break;
                case "gateway":
                    network_info.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                    network_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
                    gateway_info.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    gateway_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    information_tabcontrol.SelectedItem = gateway_tab;
                    getGatewayData();
                    break;
            }
        }

        //monitor
        private void click_Monitor_function()
        {
            // All four sub-tabs are first reset to the normal image and dark red text, so only the
            // case chosen below ends up highlighted.
            top5_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
            top5_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            appusage_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
            appusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            lanusage_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
            lanusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            wifi_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
            wifi_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            switch (monitor_tab2)
            {
                case "top5":
                    top5_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    top5_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    monitor_tabcontrol.SelectedItem = top5_tab;
                    break;
                case "appusage":
                    appusage_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    appusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    monitor_tabcontrol.SelectedItem = appusage_tab;
                    break;
                case "lanusage":
                    lanusage_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    lanusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    monitor_tabcontrol.SelectedItem = lanusage_tab;
                    break;
                case "wifi":
                    wifi_tab2.Source = new BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                    wifi_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
                    monitor_tabcontrol.SelectedItem = wifi_tab;
                    // The Wi-Fi page also updates the band buttons, which can then trigger a
                    // rescan.
                    wifiBtncontrol();
                    break;
            }
        }

        /// <summary>
        /// Shows the pressed image on the band button that matches wifimode and the normal image on
        /// the other two, then reloads the Wi-Fi chart if its page is visible.
        /// </summary>
        private void wifiBtncontrol()
        {
            if (wifimode == "2.4")
            {
                wifi_24_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/24g/24_d.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                wifi_24_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/24g/24_n.png", UriKind.RelativeOrAbsolute));
            }
            if (wifimode == "5")
            {
                wifi_5_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/5g/5_d.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                wifi_5_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/5g/5_n.png", UriKind.RelativeOrAbsolute));
            }
            if (wifimode == "60")
            {
                wifi_60_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/60g/60_d.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                wifi_60_btn.Source = new BitmapImage(new Uri(dir + "/images/monitor/wifi/60g/60_n.png", UriKind.RelativeOrAbsolute));
            }
            // The scan runs only when the monitor tab and its wifi sub-tab are both selected, so
            // changing wifimode elsewhere does not launch the batch file.
            if (tabselect == "monitor" && monitor_tab2 == "wifi")
            {
                getwifiData();
            }
        }

        /// <summary>
        /// Rebuilds information_panel with one card per Ethernet, Wi-Fi, Gigabit Ethernet or PPP
        /// adapter, two cards per row.
        /// </summary>
        private void getNetworkData()
        {
            information_panel.Children.Clear();
            List<string[]> arraynetwork = new List<string[]> { };

            foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Card layout by index: 0 is the icon path, 1 is the name, and 3 to 9 are the
                // description, speed, MAC, IPv4, mask, gateway and IPv6. shownetwork_function
                // reads these positions.
                string[] datainfo = new string[10];
                // Interfaces of any other type, such as loopback or tunnel adapters, are left out
                // of the panel.
                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211 ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.GigabitEthernet ||
                    networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp
                    )
                {
                    IPInterfaceProperties properties = networkInterface.GetIPProperties();
                    GatewayIPAddressInformationCollection GatewayAddress = properties.GatewayAddresses;

                    // Each byte of the MAC address becomes two uppercase hex digits joined by ':',
                    // so bytes 0x00 and 0x1A give "00:1A". An interface with no address bytes
                    // gives an empty string.
                    string physicaladdres = string.Join(":", (from z in networkInterface.GetPhysicalAddress().GetAddressBytes() select z.ToString("X2")).ToArray());
                    string networkspeed = null;

                    // Speed is reported in bits per second and is shown in megabits, rounded to a
                    // whole number. For example, 1,000,000,000 becomes "1000Mbps". A link that is
                    // down, or one that is up with a speed of 0, shows "Unplugged".
                    if (networkInterface.OperationalStatus.ToString() == "Up")
                    {
                        if (networkInterface.Speed > 0)
                        {
                            networkspeed = Math.Round(Convert.ToDouble(networkInterface.Speed) / 1000 / 1000, 0) + "Mbps";
                        }
                        else
                        {
                            networkspeed = "Unplugged";
                        }
                    }
                    else
                    {
                        networkspeed = "Unplugged";
                    }
                    string ipv4 = null;
                    string ipv6 = null;
                    string submentMask = null;
                    try
                    {
                        // When an interface has several addresses of one family, each one
                        // overwrites the last, so the card shows the last IPv4 address (with its
                        // mask) and the last IPv6 address found.
                        foreach (UnicastIPAddressInformation ip in networkInterface.GetIPProperties().UnicastAddresses)
                        {
                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                            {
                                ipv4 = ip.Address.ToString();
                                submentMask = ip.IPv4Mask.ToString();
                            }

                            if (ip.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetworkV6)
                            {
                                ipv6 = ip.Address.ToString();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // On an error the message is shown to the user, and the card is still
                        // added with whatever addresses were read before the failure.
                        MessageBox.Show("[16612]: " + ex.Message);
                    }

                    string gateway = System.String.Empty;
                    // Like the addresses above, only the last gateway in the collection is kept.
                    // With no gateway the field stays an empty string.
                    foreach (GatewayIPAddressInformation Gateway in GatewayAddress)
                    {
                        gateway = Gateway.Address.ToString();
                    }

                    string ico_information = null;
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        ico_information = "images/information/network/ico_wifi.png";
                        // For Wi-Fi adapters the "Unplugged" text from the speed check is replaced
                        // with "Not connected".
                        if (networkspeed == "Unplugged")
                        {
                            networkspeed = "Not connected";
                        }
                    }
                    else if (networkInterface.Name == "Bluetooth 網路連線")
                    {
                        ico_information = "images/information/network/ico_bluetooth.png";
                    }
                    else
                    {
                        ico_information = "images/information/network/ico_lan.png";
                    }

                    datainfo[0] = ico_information;
                    datainfo[1] = networkInterface.Name;
                    datainfo[2] = "corpnet.example";
                    datainfo[3] = networkInterface.Description.ToString();
                    datainfo[4] = networkspeed;
                    datainfo[5] = physicaladdres;
                    datainfo[6] = ipv4;
                    datainfo[7] = submentMask;
                    datainfo[8] = gateway;
                    datainfo[9] = ipv6;

                    arraynetwork.Add(datainfo);
                }
            }

            // Adapters are shown two per row. An odd count leaves one adapter over, which gets a
            // row of its own after the loop.
            bool isodd = false;
            if (arraynetwork.Count % 2 == 1)
            {
                isodd = true;
            }

            bool one = false;
            bool two = false;

            string[] NetworkTemp = null;
            string[] NetworkTemp2 = null;

            // Even indices fill NetworkTemp and odd indices fill NetworkTemp2, and each completed
            // pair is drawn. With three adapters, indices 0 and 1 form one row, index 2 is left
            // unpaired here, and the odd check then shows it alone.
            for (int i = 0; i < arraynetwork.Count; i++)
            {
                if ((i + 1) % 2 == 1)
                {
                    NetworkTemp = arraynetwork[i];
                    one = true;
                }
                if ((i + 1) % 2 == 0)
                {
                    NetworkTemp2 = arraynetwork[i];
                    two = true;
                }

                if (one == true && two == true)
                {
                    shownetwork_function(NetworkTemp, NetworkTemp2, true);
                    one = false;
                    two = false;
                    NetworkTemp2 = null;
                    NetworkTemp = null;
                }
            }

            if (isodd == true)
            {
                shownetwork_function(arraynetwork[arraynetwork.Count - 1], null, false);
            }

        }

        private void shownetwork_function(string[] first, string[] second, bool two)
        {
            //one row of one or two adapter cards: icon, name, then description, speed, MAC, IPv4, mask, gateway, IPv6 (datainfo[3..9])
            string[] captions = { "info_description", "info_speed", "info_mac", "info_ipv4", "info_mask", "info_gateway", "info_ipv6" };
            // Holds one card when two is false. second is only read when two is true, so it may be
            // null in the single-card case.
            string[][] cards;
            if (two)
            {
                cards = new string[][] { first, second };
            }
            else
            {
                cards = new string[][] { first };
            }
            // The row has a fixed height of 230, which fits the header plus seven detail lines
            // starting at offset 64 with 22 between them. The last line sits at 64 + 6 * 22 = 196.
            Grid row = new Grid();
            row.Height = 230;
            row.HorizontalAlignment = HorizontalAlignment.Left;
            row.VerticalAlignment = VerticalAlignment.Top;
            for (int i = 0; i < cards.Length; i++)
            {
                // The first card starts 60 from the left edge and the second one 470 further, at
                // 530.
                double left = 60 + i * 470;

                Image icon = new Image();
                icon.Source = new BitmapImage(new Uri(cards[i][0], UriKind.RelativeOrAbsolute));
                icon.Width = 36;
                icon.Height = 36;
                icon.Margin = new Thickness(left, 20, 0, 0);
                icon.HorizontalAlignment = HorizontalAlignment.Left;
                icon.VerticalAlignment = VerticalAlignment.Top;
                row.Children.Add(icon);

                Label name = new Label();
                name.Content = cutLanString(cards[i][1]);
                name.FontFamily = new FontFamily("Arial");
                name.FontSize = 16;
                name.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                name.Margin = new Thickness(left + 46, 24, 0, 0);
                name.HorizontalAlignment = HorizontalAlignment.Left;
                name.VerticalAlignment = VerticalAlignment.Top;
                row.Children.Add(name);

                for (int j = 0; j < captions.Length; j++)
                {
                    Label caption = new Label();
                    caption.Content = this.FindResource(captions[j]).ToString();
                    caption.FontFamily = new FontFamily("Arial");
                    caption.FontSize = 13;
                    caption.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888888"));
                    // Captions sit at the card's left edge, and their values are placed 110 to the
                    // right on the same line. Line j is at 64 + j * 22, so the mask line (j = 4)
                    // is at 152.
                    caption.Margin = new Thickness(left, 64 + j * 22, 0, 0);
                    caption.HorizontalAlignment = HorizontalAlignment.Left;
                    caption.VerticalAlignment = VerticalAlignment.Top;
                    row.Children.Add(caption);

                    Label value = new Label();
                    // Caption j pairs with datainfo[j + 3], so "info_description" shows index 3
                    // and "info_ipv6" shows index 9.
                    value.Content = cards[i][j + 3];
                    value.FontFamily = new FontFamily("Arial");
                    value.FontSize = 13;
                    value.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                    value.Margin = new Thickness(left + 110, 64 + j * 22, 0, 0);
                    value.HorizontalAlignment = HorizontalAlignment.Left;
                    value.VerticalAlignment = VerticalAlignment.Top;
                    row.Children.Add(value);
                }
            }
            // Each call appends one row, so getNetworkData has to clear the panel first or the
            // rows from an earlier refresh would remain.
            information_panel.Children.Add(row);
        }
    }
}
