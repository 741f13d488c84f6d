/*
 * Builds the gateway panel from per-adapter data. It also handles hover, press and release styling
 * for several second-level tab strips and two pairs of download/upload sort toggles.
 * getGatewayData clears gateway_panel and holds networkcardinfoFlag while it walks
 * NetWorkCardInfo. For each entry it adds one fixed-layout Grid showing a colour swatch, a
 * numbered title, an adapter-type icon, the shortened name, a gateway icon with its address, and
 * an internet icon joined by line images. Each tab or toggle has down, enter and leave handlers
 * that swap the image under dir and the label colour only while that item is not the selection
 * stored in a string field. The up handlers store the new selection in that field and then call a
 * shared function that reads it, so the assignment has to come before the call.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GameFirst_IV_4
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds gateway_panel from scratch on each call: existing children are removed before
        /// anything is added, so a second call replaces the rows instead of appending duplicates.
        /// Every element is placed by a left/top Margin inside a 230-high Grid, so the x offsets
        /// below form one horizontal chain per row, from swatch at 73 to internet caption at 740.
        /// </summary>
        private void getGatewayData()
        {
            #region colors
            // Swatch colours are chosen by row index through Math.Min, so rows 0 to 4 each get
            // their own entry and every later row reuses the last one; for example a sixth adapter
            // (i = 5) gets colors[Math.Min(5, 4)] = colors[4], the same as the fifth.
            string[] colors = { "#FF00FF00", "#FFFF0101", "#FFA400FF", "#FF00EAFF", "#FFFFFF00" };
            #endregion

            // One-based row counter appended to the localized title, so rows read title1, title2
            // and so on. It is incremented once at the end of each loop pass, after the row is
            // added.
            int GatewayInt = 1;
            this.gateway_panel.Children.Clear();
            // Blocks until networkcardinfoFlag is acquired, so the whole loop reads
            // NetWorkCardInfo while holding it. The matching ReleaseMutex at the end sits outside
            // the if, so it runs whether or not any rows were built.
            this.networkcardinfoFlag.WaitOne();
            // With an empty list nothing is added, and the panel is left cleared.
            if (this.NetWorkCardInfo.Count > 0)
            {
                for (int i = 0; i < this.NetWorkCardInfo.Count; i++)
                {
                    #region gateway_branch
                    // Row container. Only Height is set, so its width comes from the panel layout,
                    // and all children anchor top-left by Margin.
                    Grid gateway_branch = new Grid();
                    gateway_branch.Height = 230;
                    gateway_branch.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_branch.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    #endregion

                    #region network_color
                    Grid network_color = new Grid();
                    // ConvertFromString returns object, hence the cast to Color before wrapping it
                    // in a brush. The string is in #AARRGGBB form.
                    network_color.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(colors[Math.Min(i, colors.Length - 1)]));
                    network_color.Width = 13;
                    network_color.Height = 13;
                    network_color.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    network_color.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    network_color.Margin = new System.Windows.Thickness(73, 35, 0, 0);
                    #endregion

                    #region gateway_title
                    Label gateway_text = new Label();
                    // FindResource throws if the key cannot be found. Its value is turned into
                    // text and the counter is concatenated, so the first row shows the resource
                    // text followed by 1.
                    gateway_text.Content = this.FindResource("gateway_title").ToString() + GatewayInt;
                    gateway_text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                    gateway_text.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    gateway_text.FontSize = 16;
                    gateway_text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_text.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    gateway_text.Margin = new System.Windows.Thickness(108, 28, 0, 0);
                    #endregion

                    Image wireless_icon = new Image();
                    // Column 1 of each entry picks the adapter icon. Any value other than the
                    // three handled strings falls to default and leaves Source unset, so the Image
                    // keeps its 36x36 slot but draws nothing.
                    switch (this.NetWorkCardInfo[i][1])
                    {
                        case "wifi":
                            // Every image path is dir plus a fixed suffix.
                            // UriKind.RelativeOrAbsolute lets the same code accept dir as either
                            // an absolute or a relative location.
                            wireless_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/wifi.png", UriKind.RelativeOrAbsolute));
                            break;
                        case "wire":
                            wireless_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/lan.png", UriKind.RelativeOrAbsolute));
                            break;
                        case "bluetooth":
                            wireless_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/bluetooth.png", UriKind.RelativeOrAbsolute));
                            break;
                        default:
                            break;
                    }
                    wireless_icon.Width = 36;
                    wireless_icon.Height = 36;
                    wireless_icon.Margin = new System.Windows.Thickness(264, 100, 0, 0);
                    wireless_icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    wireless_icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    #region gateway_name
                    Label gateway_name = new Label();
                    // Column 0 is displayed through cutGatewayString. The tooltip Label below
                    // carries the full, uncut value so it can still be read on hover.
                    gateway_name.Content = cutGatewayString(this.NetWorkCardInfo[i][0]);
                    Label tooltip_name = new Label();
                    tooltip_name.Content = this.NetWorkCardInfo[i][0];
                    gateway_name.ToolTip = tooltip_name;
                    gateway_name.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                    gateway_name.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    gateway_name.FontSize = 14;
                    gateway_name.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_name.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    gateway_name.Margin = new System.Windows.Thickness(330, 108, 0, 0);
                    #endregion

                    #region gateway_to_router
                    // First connector: it starts at x 413 and is 131 wide, so it ends at 544, just
                    // before the gateway icon at 557. Both connectors use the same branch_4 image.
                    Image gateway_wire = new Image();
                    gateway_wire.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/branch_4.png", UriKind.RelativeOrAbsolute));
                    gateway_wire.Width = 131;
                    gateway_wire.Height = 2;
                    gateway_wire.Margin = new System.Windows.Thickness(413, 115, 0, 0);
                    gateway_wire.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_wire.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    Image gateway_icon = new Image();
                    gateway_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/gateway.png", UriKind.RelativeOrAbsolute));
                    gateway_icon.Width = 36;
                    gateway_icon.Height = 36;
                    gateway_icon.Margin = new System.Windows.Thickness(557, 100, 0, 0);
                    gateway_icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    #region gateway_ip
                    // Column 2 is shown under the gateway icon. It starts at x 530, 27 left of the
                    // icon at 557, and at y 135, below the icon that spans 100 to 136.
                    Label gateway_ip = new Label();
                    gateway_ip.Content = this.NetWorkCardInfo[i][2];
                    gateway_ip.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                    gateway_ip.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    gateway_ip.FontSize = 14;
                    gateway_ip.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_ip.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    gateway_ip.Margin = new System.Windows.Thickness(530, 135, 0, 0);
                    #endregion
                    #endregion

                    #region gateway_to_internet
                    // Second connector: 606 + 131 = 737, ending before the internet icon at 751.
                    // Together the two lines run adapter, gateway, internet across the row.
                    Image gateway_wire_2 = new Image();
                    gateway_wire_2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/branch_4.png", UriKind.RelativeOrAbsolute));
                    gateway_wire_2.Width = 131;
                    gateway_wire_2.Height = 2;
                    gateway_wire_2.Margin = new System.Windows.Thickness(606, 115, 0, 0);
                    gateway_wire_2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    gateway_wire_2.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    Image internet_icon = new Image();
                    internet_icon.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/information/gateway/internet.png", UriKind.RelativeOrAbsolute));
                    internet_icon.Width = 36;
                    internet_icon.Height = 36;
                    internet_icon.Margin = new System.Windows.Thickness(751, 100, 0, 0);
                    internet_icon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    internet_icon.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                    #region internet_text
                    Label internet_text = new Label();
                    // Localized caption under the internet icon, fetched the same way as the row
                    // title, so a missing key throws here too.
                    internet_text.Content = this.FindResource("gateway_internet").ToString();
                    internet_text.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#C8C8C8"));
                    internet_text.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    internet_text.FontSize = 14;
                    internet_text.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    internet_text.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // Content alignment centres the text inside the Label. With no Width set and
                    // left alignment, the label sizes to its text.
                    internet_text.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                    internet_text.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                    internet_text.Margin = new System.Windows.Thickness(740, 135, 0, 0);
                    #endregion
                    #endregion

                    #region branch_add
                    // Children are added in this order, which also sets their drawing order in the
                    // Grid, with later ones on top wherever margins make them overlap.
                    gateway_branch.Children.Add(network_color);
                    gateway_branch.Children.Add(gateway_text);
                    gateway_branch.Children.Add(wireless_icon);
                    gateway_branch.Children.Add(gateway_name);
                    gateway_branch.Children.Add(gateway_wire);
                    gateway_branch.Children.Add(gateway_icon);
                    gateway_branch.Children.Add(gateway_ip);
                    gateway_branch.Children.Add(gateway_wire_2);
                    gateway_branch.Children.Add(internet_icon);
                    gateway_branch.Children.Add(internet_text);
                    #region gateway_panel_add
                    //gateway panel add
                    this.gateway_panel.Children.Add(gateway_branch);
                    #endregion
                    // Advances the number shown in the next row's title; the loop index i is still
                    // used separately for colours and data.
                    GatewayInt++;
                    #endregion
                }
            }
            // Releases the lock taken before the loop. ReleaseMutex has to run on the thread that
            // called WaitOne, which holds because both calls are in this one method.
            this.networkcardinfoFlag.ReleaseMutex();
        }

        #region information_function
        /// <summary>
        /// Press look for the network sub-tab: pressed image tab2_d and bright label #ff3326. The
        /// guard skips it when network is already selected, so the selected tab's look is not
        /// overwritten.
        /// </summary>
        private void network_info_down(object sender, MouseButtonEventArgs e)
        {
            if (this.information_tab2 != "network")
            {
                this.network_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                this.network_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Hover uses the tab2_o image with the same bright colour as press; only the image differs
        /// between hover and press.
        /// </summary>
        private void network_info_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.information_tab2 != "network")
            {
                this.network_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                this.network_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Leaving restores the normal tab2_n image and the darker #96120b label. Because of the
        /// guard, leaving the selected tab keeps its current styling.
        /// </summary>
        private void network_info_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.information_tab2 != "network")
            {
                this.network_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                this.network_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// Release commits the choice: information_tab2 is set before click_info_network_function
        /// runs, so that function sees the new value. Releasing an already-selected tab still calls
        /// it again.
        /// </summary>
        private void network_info_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.information_tab2 = "network";
            this.click_info_network_function();
        }

        /// <summary>
        /// Same pattern as the network sub-tab but keyed on gateway. Both tabs share
        /// information_tab2, so selecting one lets the other's guards pass again and its hover
        /// styling comes back.
        /// </summary>
        private void gateway_info_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.information_tab2 != "gateway")
            {
                this.gateway_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                this.gateway_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Hover image tab2_o and bright colour, skipped while gateway is the selected sub-tab.
        /// </summary>
        private void gateway_info_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.information_tab2 != "gateway")
            {
                this.gateway_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                this.gateway_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Restores the normal image and dark label colour unless gateway is selected.
        /// </summary>
        private void gateway_info_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.information_tab2 != "gateway")
            {
                this.gateway_info.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                this.gateway_info_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// Stores gateway as the selection and then runs the same click_info_network_function as
        /// the network tab; information_tab2 is what tells the two apart.
        /// </summary>
        private void gateway_info_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.information_tab2 = "gateway";
            this.click_info_network_function();
        }
        #endregion

        //monitor_tab2_function
        //top5
        private void top5_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // monitor_tab2 holds the selected monitor sub-tab. top5, appusage and lanusage each
            // guard on their own value, so only unselected tabs react to press, hover and leave.
            if (this.monitor_tab2 != "top5")
            {
                this.top5_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                this.top5_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Hover look for top5: tab2_o image and #ff3326 label, skipped when top5 is selected.
        /// </summary>
        private void top5_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "top5")
            {
                this.top5_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                this.top5_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Back to tab2_n and #96120b, except on the selected tab, which keeps its look.
        /// </summary>
        private void top5_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "top5")
            {
                this.top5_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                this.top5_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// Sets monitor_tab2 before click_Monitor_function so the shared function reads top5 as the
        /// current tab.
        /// </summary>
        private void top5_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.monitor_tab2 = "top5";
            this.click_Monitor_function();
        }

        //APP Usage Monitor
        private void appusage_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Press look for the application usage tab; same images and colours as the other
            // sub-tabs.
            if (this.monitor_tab2 != "appusage")
            {
                this.appusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                this.appusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Hover look, guarded by the same appusage comparison as press and leave.
        /// </summary>
        private void appusage_enter(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "appusage")
            {
                this.appusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                this.appusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Restores the normal look unless appusage is the selected tab.
        /// </summary>
        private void appusage_leave(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "appusage")
            {
                this.appusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                this.appusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// All three monitor tabs end in click_Monitor_function; only the value written to
        /// monitor_tab2 differs.
        /// </summary>
        private void appusage_up(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.monitor_tab2 = "appusage";
            this.click_Monitor_function();
        }

        //lanusage
        private void lanusage_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Press look for the LAN usage tab, guarded on lanusage.
            if (this.monitor_tab2 != "lanusage")
            {
                this.lanusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_d.png", UriKind.RelativeOrAbsolute));
                this.lanusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Hover image and bright colour for an unselected lanusage tab.
        /// </summary>
        private void lanusage_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "lanusage")
            {
                this.lanusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_o.png", UriKind.RelativeOrAbsolute));
                this.lanusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#ff3326"));
            }
        }

        /// <summary>
        /// Normal image and dark label for an unselected lanusage tab.
        /// </summary>
        private void lanusage_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_tab2 != "lanusage")
            {
                this.lanusage_tab2.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/tabs/level2/tab2_n.png", UriKind.RelativeOrAbsolute));
                this.lanusage_tab2_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#96120b"));
            }
        }

        /// <summary>
        /// Stores lanusage and then runs the shared monitor refresh, in that order.
        /// </summary>
        private void lanusage_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.monitor_tab2 = "lanusage";
            this.click_Monitor_function();
        }

        //monitor_appusage_sort
        private void appusage_download_mouse_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Sort toggles use a different image set and colours from the tabs: pressed _d with
            // light #c8c8c8 text, while hover _o and normal _n both use #525252. monitor_appusage
            // records which toggle is selected.
            if (this.monitor_appusage != "download")
            {
                this.monitor_select_download.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_d.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }

        /// <summary>
        /// Hover changes only the image to _o; the label colour stays #525252, the same as in the
        /// normal state.
        /// </summary>
        private void appusage_download_mouse_enter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_appusage != "download")
            {
                this.monitor_select_download.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_o.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Back to the normal _n image unless download is the selected sort.
        /// </summary>
        private void appusage_download_mouse_leave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_appusage != "download")
            {
                this.monitor_select_download.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_n.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Selecting download sets monitor_appusage, retitles app_title from the localized
        /// resource, and then lets appusage_selected_function restyle both toggles. The field has
        /// to be set first because that function switches on it.
        /// </summary>
        private void appusage_download_mouse_up(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.monitor_appusage = "download";
            this.app_title.Content = this.FindResource("monitor_appusage_download_title").ToString();
            this.appusage_selected_function();
        }

        /// <summary>
        /// Press look for the upload toggle, skipped when upload is already selected.
        /// </summary>
        private void appusage_upload_mouse_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.monitor_appusage != "upload")
            {
                this.monitor_select_upload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_d.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }

        /// <summary>
        /// Hover image _o for the upload toggle; the text colour does not change.
        /// </summary>
        private void appusage_upload_mouse_enter(System.Object sender, MouseEventArgs e)
        {
            if (this.monitor_appusage != "upload")
            {
                this.monitor_select_upload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_o.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Restores the upload toggle's normal image unless it is selected.
        /// </summary>
        private void appusage_upload_mouse_leave(object sender, MouseEventArgs e)
        {
            if (this.monitor_appusage != "upload")
            {
                this.monitor_select_upload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_n.png", UriKind.RelativeOrAbsolute));
                this.monitor_select_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Upload counterpart of the download release. Here app_title.Content is given the object
        /// returned by FindResource directly, and the Label displays it as content.
        /// </summary>
        private void appusage_upload_mouse_up(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.monitor_appusage = "upload";
            this.app_title.Content = this.FindResource("monitor_appusage_upload_title");
            this.appusage_selected_function();
        }

       
        /// <summary>
        /// Paints both toggles from monitor_appusage alone: the selected one gets the pressed _d
        /// look and the other the normal _n look, so any leftover hover styling on either is
        /// overwritten. A value other than download or upload matches no case and leaves both
        /// unchanged.
        /// </summary>
        private void appusage_selected_function()
        {
            switch (this.monitor_appusage)
            {
                case "download":
                    this.monitor_select_download.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_d.png", UriKind.RelativeOrAbsolute));
                    this.monitor_select_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));

                    this.monitor_select_upload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_n.png", UriKind.RelativeOrAbsolute));
                    this.monitor_select_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
                    break;
                case "upload":
                    this.monitor_select_upload.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_d.png", UriKind.RelativeOrAbsolute));
                    this.monitor_select_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));

                    this.monitor_select_download.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_n.png", UriKind.RelativeOrAbsolute));
                    this.monitor_select_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
                    break;
            }
        }

        //monitor_lanusage_sort
        private void lan_download_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // LAN sort toggles mirror the application ones but use lanusage_download_btn,
            // lanusage_upload_btn and their own field monitor_lanusage. The two sort choices are
            // therefore independent.
            if (this.monitor_lanusage != "download")
            {
                this.lanusage_download_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_d.png", UriKind.RelativeOrAbsolute));
                this.lanusage_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }

        /// <summary>
        /// Hover image for the LAN download toggle; the label stays #525252.
        /// </summary>
        private void lan_download_enter(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_lanusage != "download")
            {
                this.lanusage_download_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_o.png", UriKind.RelativeOrAbsolute));
                this.lanusage_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Normal image for the LAN download toggle unless it is selected.
        /// </summary>
        private void lan_download_leave(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_lanusage != "download")
            {
                this.lanusage_download_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_n.png", UriKind.RelativeOrAbsolute));
                this.lanusage_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// lan_title is filled from the same monitor_appusage_download_title resource used for the
        /// application list title.
        /// </summary>
        private void lan_download_up(object sender, MouseButtonEventArgs e)
        {
            this.monitor_lanusage = "download";
            this.lan_title.Content = this.FindResource("monitor_appusage_download_title").ToString();
            this.lanusage_selected_function();
        }

        /// <summary>
        /// Press look for the LAN upload toggle, skipped when upload is the selected LAN sort.
        /// </summary>
        private void lan_upload_down(System.Object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (this.monitor_lanusage != "upload")
            {
                this.lanusage_upload_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_d.png", UriKind.RelativeOrAbsolute));
                this.lanusage_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));
            }
        }

        /// <summary>
        /// Hover image for the LAN upload toggle with unchanged text colour.
        /// </summary>
        private void lan_upload_enter(System.Object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (this.monitor_lanusage != "upload")
            {
                this.lanusage_upload_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_o.png", UriKind.RelativeOrAbsolute));
                this.lanusage_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Restores the LAN upload toggle's normal image unless it is selected.
        /// </summary>
        private void lan_upload_leave(object sender, MouseEventArgs e)
        {
            if (this.monitor_lanusage != "upload")
            {
                this.lanusage_upload_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_n.png", UriKind.RelativeOrAbsolute));
                this.lanusage_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
            }
        }

        /// <summary>
        /// Stores upload, sets the title text, and then restyles both LAN toggles; the field is
        /// written before the call that reads it.
        /// </summary>
        private void lan_upload_up(object sender, MouseButtonEventArgs e)
        {
            this.monitor_lanusage = "upload";
            this.lan_title.Content = this.FindResource("monitor_appusage_upload_title").ToString();
            lanusage_selected_function();
        }

        /// <summary>
        /// Same two-way painting as appusage_selected_function, driven by monitor_lanusage. The
        /// chosen toggle gets _d with #c8c8c8 text, and the other gets _n with #525252; any other
        /// value leaves both as they are.
        /// </summary>
        private void lanusage_selected_function()
        {
            switch (this.monitor_lanusage)
            {
                case "download":
                    this.lanusage_download_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_d.png", UriKind.RelativeOrAbsolute));
                    this.lanusage_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));

                    this.lanusage_upload_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_n.png", UriKind.RelativeOrAbsolute));
                    this.lanusage_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
                    break;
                case "upload":
                    this.lanusage_upload_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/upload/sort_upload_d.png", UriKind.RelativeOrAbsolute));
                    this.lanusage_upload_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#c8c8c8"));

                    this.lanusage_download_btn.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(this.dir + "/images/application/sort/download/sort_download_n.png", UriKind.RelativeOrAbsolute));
                    this.lanusage_download_label.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#525252"));
                    break;
            }
        }
    }
}
