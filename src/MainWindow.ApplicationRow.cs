using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using MessageBox = System.Windows.MessageBox;

namespace GameFirst_IV_4
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Registers one application and, when an icon can be read from its path, builds a 60-pixel
        /// row of controls for it and appends that row to app_list_panel. The entry goes into
        /// applicatinListData before the icon check. An application with no readable icon, or whose
        /// path is the default icon image, is still recorded but gets no row. The row Grid and its
        /// searchable controls carry appname as their Tag, and later handlers find rows by that
        /// string, so two rows with the same appname are both matched.
        /// </summary>
        private void ApplicationAddList(string processID, string appname, string path)
        {
            // block is true only when appname exactly equals an entry of tmpBlockList. Any
            // exception while reading the list is swallowed and leaves block false.
            bool block = false;
            try
            {
                for (int i = 0; i < tmpBlockList.Count; i++)
                {
                    if (tmpBlockList[i] == appname)
                    {
                        block = true;
                        break;
                    }
                }
            }
            catch
            {

            }
            // blockdefalt just copies block. It is stored as the fourth element of the
            // applicatinListData entry, after processID, appname and path.
            bool blockdefalt = false;
            if (block)
            {
                blockdefalt = true;
            }
            else
            {
                blockdefalt = false;
            }
            applicatinListData.Add(new object[] { processID, appname, path, blockdefalt });

            // The row container. Its Width follows app_list_panel.Width as read at this moment and
            // is not rebound later.
            Grid lGrid = new Grid();
            lGrid.Tag = appname;
            lGrid.Height = 60;
            lGrid.Width = app_list_panel.Width;
            lGrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;

            // getappicon gates everything below: without an icon, the method ends right after
            // recording the data entry.
            bool getappicon = false;

            Image pico = new Image();
            pico.Width = 40;
            pico.Height = 40;
            pico.Margin = new Thickness(0, 0, 0, 0);

            // The default icon image path is skipped outright, so rows are built only for paths
            // that FileToImageIconConverter turns into a non-null icon.
            if (path != (dir + "/images/application/ico_default.png"))
            {
                FileToImageIconConverter converter = new FileToImageIconConverter(path);
                // The calling thread pauses 10 ms before Icon is read. A null Icon leaves pico
                // without a source and getappicon false.
                Thread.Sleep(10);
                ImageSource theIconConverted = converter.Icon;
                if (theIconConverted != null)
                {
                    pico.Source = theIconConverted;
                    getappicon = true;
                }
            }

            pico.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            pico.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            if (getappicon)
            {
                Label pName = new Label();
                pName.FontFamily = new System.Windows.Media.FontFamily("Arial");
                pName.FontSize = 13;
                // The visible label shows cutAppNameString's result, while its tooltip, pchName,
                // holds the full appname unchanged.
                pName.Content = cutAppNameString(appname);

                Label pchName = new Label();
                pchName.Content = appname;
                pName.ToolTip = pchName;

                pName.Margin = new Thickness(pico.Margin.Left + pico.Width + 10, pico.Margin.Top - 5, 0, 0);
                pName.Foreground = System.Windows.Media.Brushes.White;
                pName.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                pName.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // The priority chooser. Its Tag is appname, so priorityCombox_SelectionChanged can
                // tell which application it belongs to.
                ComboBox priorityCB = new ComboBox();
                priorityCB.Name = "priorityCB";
                priorityCB.Tag = appname;
                priorityCB.Width = 105;
                priorityCB.Height = 26;
                priorityCB.FontFamily = new System.Windows.Media.FontFamily("Arial");
                priorityCB.FontSize = 13;
                priorityCB.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                priorityCB.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Controls are placed by left margins inside one Grid, each computed from its
                // neighbour's margin and width. pico is 40 wide at 0, so pName starts at 50 and
                // this box at 45.
                priorityCB.Margin = new Thickness(pico.Margin.Left + pico.Width + 5, 16, 0, 0);
                priorityCB.Foreground = System.Windows.Media.Brushes.White;

                // In auto mode the box holds a single item, which is selected at once. Otherwise
                // it holds five level items, and the current profile's list decides which one is
                // selected.
                if (modeselect == "auto")
                {
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_auto").ToString()));
                    priorityCB.SelectedItem = priorityCB.Items[0];
                }
                else
                {
                    // The five items keep this order, so index 0 to 4 corresponds to stored levels
                    // "1" to "5" in the switches below.
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_0").ToString()));
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_1").ToString()));
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_2").ToString()));
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_3").ToString()));
                    priorityCB.Items.Add(cutPriorityString(this.FindResource("priority_4").ToString()));
                    // Each profile list entry is read as name;level. Levels "1" to "5" select
                    // Items[0] to Items[4], and any other level selects Items[2]. Example: the
                    // entry "app.exe;4" for appname "app.exe" selects Items[3]. A profileselect
                    // other than the four names, or an empty list, leaves no item selected.
                    switch (profileselect)
                    {
                        case "game":
                            for (int i = 0; i < gamemode_List.Count; i++)
                            {
                                string[] arrTxt = gamemode_List[i].Split(';');

                                if (arrTxt[0] == appname)
                                {
                                    switch (arrTxt[1])
                                    {
                                        case "1":
                                            priorityCB.SelectedItem = priorityCB.Items[0];
                                            break;
                                        case "2":
                                            priorityCB.SelectedItem = priorityCB.Items[1];
                                            break;
                                        case "3":
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                        case "4":
                                            priorityCB.SelectedItem = priorityCB.Items[3];
                                            break;
                                        case "5":
                                            priorityCB.SelectedItem = priorityCB.Items[4];
                                            break;
                                        default:
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                    }
                                    break;
                                }
                                else
                                {
                                    // Each non-matching entry before the first match resets the
                                    // selection to Items[2], and the first match ends the scan. So
                                    // an application that no entry names keeps the middle item.
                                    priorityCB.SelectedItem = priorityCB.Items[2];
                                }
                            }
                            break;
                        // Same lookup as the game branch, against mediamode_List.
                        case "media":
                            for (int i = 0; i < mediamode_List.Count; i++)
                            {
                                string[] arrTxt = mediamode_List[i].Split(';');

                                if (arrTxt[0] == appname)
                                {
                                    switch (arrTxt[1])
                                    {
                                        case "1":
                                            priorityCB.SelectedItem = priorityCB.Items[0];
                                            break;
                                        case "2":
                                            priorityCB.SelectedItem = priorityCB.Items[1];
                                            break;
                                        case "3":
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                        case "4":
                                            priorityCB.SelectedItem = priorityCB.Items[3];
                                            break;
                                        case "5":
                                            priorityCB.SelectedItem = priorityCB.Items[4];
                                            break;
                                        default:
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                    }
                                    break;
                                }
                                else
                                {
                                    priorityCB.SelectedItem = priorityCB.Items[2];
                                }
                            }
                            break;
                        // Same lookup as the game branch, against filemode_List.
                        case "file":
                            for (int i = 0; i < filemode_List.Count; i++)
                            {
                                string[] arrTxt = filemode_List[i].Split(';');

                                if (arrTxt[0] == appname)
                                {
                                    switch (arrTxt[1])
                                    {
                                        case "1":
                                            priorityCB.SelectedItem = priorityCB.Items[0];
                                            break;
                                        case "2":
                                            priorityCB.SelectedItem = priorityCB.Items[1];
                                            break;
                                        case "3":
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                        case "4":
                                            priorityCB.SelectedItem = priorityCB.Items[3];
                                            break;
                                        case "5":
                                            priorityCB.SelectedItem = priorityCB.Items[4];
                                            break;
                                        default:
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                    }
                                    break;
                                }
                                else
                                {
                                    priorityCB.SelectedItem = priorityCB.Items[2];
                                }
                            }
                            break;
                        // Same lookup as the game branch, against usermode_List.
                        case "user":
                            for (int i = 0; i < usermode_List.Count; i++)
                            {
                                string[] arrTxt = usermode_List[i].Split(';');

                                if (arrTxt[0] == appname)
                                {
                                    switch (arrTxt[1])
                                    {
                                        case "1":
                                            priorityCB.SelectedItem = priorityCB.Items[0];
                                            break;
                                        case "2":
                                            priorityCB.SelectedItem = priorityCB.Items[1];
                                            break;
                                        case "3":
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                        case "4":
                                            priorityCB.SelectedItem = priorityCB.Items[3];
                                            break;
                                        case "5":
                                            priorityCB.SelectedItem = priorityCB.Items[4];
                                            break;
                                        default:
                                            priorityCB.SelectedItem = priorityCB.Items[2];
                                            break;
                                    }
                                    break;
                                }
                                else
                                {
                                    priorityCB.SelectedItem = priorityCB.Items[2];
                                }
                            }
                            break;
                    }

                }
                // The handler is attached only after the initial selection, so building the row
                // does not raise priorityCombox_SelectionChanged.
                priorityCB.SelectionChanged += priorityCombox_SelectionChanged;

                // The network card chooser. Its items are field 0 of each NetWorkCardInfo entry,
                // and its Tag is appname.
                ComboBox networkcardCB = new ComboBox();
                networkcardCB.Name = "networkcardCB";
                networkcardCB.Width = 105;
                networkcardCB.Height = 26;
                networkcardCB.FontFamily = new System.Windows.Media.FontFamily("Arial");
                networkcardCB.FontSize = 13;
                networkcardCB.Tag = appname;
                networkcardCB.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                networkcardCB.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Continuing the layout chain: 105 + 45 + 5 = 155.
                networkcardCB.Margin = new Thickness(priorityCB.Width + priorityCB.Margin.Left + 5, 16, 0, 0);
                networkcardCB.Foreground = System.Windows.Media.Brushes.White;
                // networkcardinfoFlag is held while NetWorkCardInfo is read. The teaming lookup
                // below takes the same mutex once per combo item.
                networkcardinfoFlag.WaitOne();
                if (NetWorkCardInfo.Count > 0)
                {


                    for (int i = 0; i < NetWorkCardInfo.Count; i++)
                    {
                        networkcardCB.Items.Add(NetWorkCardInfo[i][0]);
                    }
                }
                networkcardinfoFlag.ReleaseMutex();
                // With no cards the box stays empty and unselected. Otherwise the first card is
                // preselected, still before the handler is attached, so this choice raises no
                // event.
                if (networkcardCB.Items.Count > 0)
                {
                    networkcardCB.SelectedItem = networkcardCB.Items[0];
                }
                // From here on, any selection change raises netCombox_SelectionChanged, including
                // one the teaming lookup below may make.
                networkcardCB.SelectionChanged += new System.Windows.Controls.SelectionChangedEventHandler(this.netCombox_SelectionChanged);

                // A 4 by 20 strip named "netcolor", placed at the card box's left margin and
                // starting green.
                Grid netstate = new Grid();
                netstate.Name = "netcolor";
                netstate.Width = 4;
                netstate.Height = 20;
                netstate.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF00FF00"));
                netstate.Margin = new Thickness(networkcardCB.Margin.Left, -2, 0, 0);
                netstate.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                netstate.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // The block toggle image. Its Name embeds processID, and its Tag is "blockbtn"
                // rather than appname, unlike the other tagged controls. It starts with the normal
                // image, which is swapped below when the application is already blocked.
                Image blockbtn = new Image();
                blockbtn.Name = "block_" + processID;
                blockbtn.Tag = "blockbtn";
                blockbtn.Width = 19;
                blockbtn.Height = 19;
                blockbtn.Source = new BitmapImage(new Uri(dir + "/images/application/block/block_n.png", UriKind.RelativeOrAbsolute));
                blockbtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                blockbtn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Left edge: 155 + 105 + 15 = 275.
                blockbtn.Margin = new Thickness(networkcardCB.Margin.Left + networkcardCB.Width + 15, 18, 0, 0);
                blockbtn.MouseDown += new MouseButtonEventHandler(blockbtn_MouseDown);
                blockbtn.MouseEnter += new MouseEventHandler(blockbtn_MouseEnter);
                blockbtn.MouseLeave += new MouseEventHandler(blockbtn_MouseLeave);
                blockbtn.MouseUp += new MouseButtonEventHandler(blockbtn_MouseUp);

                // An 800 by 800 overlay that starts hidden. It is added just before blockbtn, so
                // only the button draws above it.
                Image mask = new Image();
                mask.Name = "mask";
                mask.Source = new BitmapImage(new Uri(dir + "/images/mask/Switch_mask.png", UriKind.RelativeOrAbsolute));
                mask.Height = 800;
                mask.Width = 800;
                mask.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                mask.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                mask.Margin = new Thickness(0, 0, 0, 0);
                mask.Visibility = System.Windows.Visibility.Hidden;

                Image downLoadImg = new Image();
                downLoadImg.Source = new BitmapImage(new Uri(dir + "/images/application/progressbar/progress_download_r.png", UriKind.RelativeOrAbsolute));
                downLoadImg.Width = 11;
                downLoadImg.Height = 13;
                // Both arrow images sit at 275 + 19 + 40 = 334, and both bars start at 334 + 11 -
                // 3 = 342, overlapping the image by 3 pixels. Under center alignment, the download
                // pair is pushed down by its top margin of 9, while the upload pair is pushed up
                // by its bottom margin of 35.
                downLoadImg.Margin = new Thickness(blockbtn.Margin.Left + blockbtn.Width + 40, 9, 0, 0);
                downLoadImg.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                downLoadImg.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                System.Windows.Controls.ProgressBar download_progressBar = new System.Windows.Controls.ProgressBar();
                download_progressBar.Name = "download_progressBar";
                download_progressBar.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FFA0342E"));
                download_progressBar.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF292828"));
                download_progressBar.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF292828"));
                download_progressBar.BorderThickness = new Thickness(0, 0, 0, 0);
                download_progressBar.Width = 310;
                download_progressBar.Height = 14;
                download_progressBar.Value = 0;
                // The bar scale is read from maxValue once, when the row is built.
                download_progressBar.Maximum = maxValue;
                download_progressBar.Margin = new Thickness(downLoadImg.Margin.Left + downLoadImg.Width - 3, 9, 0, 0);
                download_progressBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                download_progressBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                // A single TransformGroup with a -36 degree horizontal skew is shared by both
                // bars, so changing it changes the slant of both.
                TransformGroup myTG = new TransformGroup();
                SkewTransform mySkewTransform = new SkewTransform();
                mySkewTransform.AngleX = -36;
                myTG.Children.Add(mySkewTransform);
                download_progressBar.RenderTransform = myTG;

                Image upLoadImg = new Image();
                upLoadImg.Source = new BitmapImage(new Uri(dir + "/images/application/progressbar/progress_upload_r.png", UriKind.RelativeOrAbsolute));
                upLoadImg.Width = 11;
                upLoadImg.Height = 13;
                upLoadImg.Margin = new Thickness(blockbtn.Margin.Left + blockbtn.Width + 40, 0, 0, 35);
                upLoadImg.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                upLoadImg.VerticalAlignment = System.Windows.VerticalAlignment.Center;

                System.Windows.Controls.ProgressBar upload_progressBar = new System.Windows.Controls.ProgressBar();
                upload_progressBar.Name = "upload_progressBar";
                upload_progressBar.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF712622"));
                upload_progressBar.Background = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF292828"));
                upload_progressBar.BorderBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#FF292828"));
                upload_progressBar.BorderThickness = new Thickness(0, 0, 0, 0);
                upload_progressBar.Width = 310;
                upload_progressBar.Height = 13;
                upload_progressBar.Value = 0;
                // The upload bar scale comes from maxUValue, likewise read once.
                upload_progressBar.Maximum = maxUValue;
                upload_progressBar.Margin = new Thickness(downLoadImg.Margin.Left + downLoadImg.Width - 3, 0, 0, 35);
                upload_progressBar.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                upload_progressBar.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                upload_progressBar.RenderTransform = myTG;

                Label showSpeed_progressBar_D = new Label();
                showSpeed_progressBar_D.Name = "showspeed_d";
                showSpeed_progressBar_D.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                // Initial speed text. Its 2 Mbps matches the slider maximum and the text box
                // default set below.
                showSpeed_progressBar_D.Content = this.FindResource("sort_download").ToString() + " : 0.0 / 2 Mbps";
                showSpeed_progressBar_D.FontFamily = new System.Windows.Media.FontFamily("Arial");
                showSpeed_progressBar_D.Margin = new Thickness(download_progressBar.Margin.Left - 7, download_progressBar.Margin.Top + 13, 0, 0);
                showSpeed_progressBar_D.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                showSpeed_progressBar_D.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                Label showSpeed_progressBar_U = new Label();
                showSpeed_progressBar_U.Name = "showspeed_u";
                showSpeed_progressBar_U.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                showSpeed_progressBar_U.Content = this.FindResource("sort_upload").ToString() + " : 0.0 / 2 Mbps";
                showSpeed_progressBar_U.FontFamily = new System.Windows.Media.FontFamily("Arial");
                showSpeed_progressBar_U.Margin = new Thickness(upload_progressBar.Margin.Left - 7, upload_progressBar.Margin.Top, 0, 0);
                showSpeed_progressBar_U.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                showSpeed_progressBar_U.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // The download limit slider runs from the Slider default Minimum of 0 to 2, and
                // its Tag ties it to this row.
                System.Windows.Controls.Slider slider_D = new System.Windows.Controls.Slider();
                slider_D.Name = "slider_d";
                slider_D.Tag = appname;
                slider_D.Width = 320;
                slider_D.Maximum = 2;
                slider_D.Margin = new Thickness(download_progressBar.Margin.Left - 11, download_progressBar.Margin.Top + 15, 0, 0);
                slider_D.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                slider_D.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // The handler is attached before Value is set to Maximum, so it runs once during
                // construction. lGrid is not in app_list_panel yet, so handlers that look rows up
                // there by Tag cannot reach this row's own controls.
                slider_D.ValueChanged += setDownloadMax_ValueChanged;
                slider_D.Value = slider_D.Maximum;

                System.Windows.Controls.Slider slider_U = new System.Windows.Controls.Slider();
                slider_U.Name = "slider_u";
                slider_U.Tag = appname;
                slider_U.Width = 320;
                slider_U.Maximum = 2;
                // Here too the handler is attached before Value is set below.
                slider_U.ValueChanged += setUploadMax_ValueChanged;
                slider_U.Margin = new Thickness(upload_progressBar.Margin.Left - 11, upload_progressBar.Margin.Top + 2, 0, 0);
                slider_U.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                slider_U.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                // Raises setUploadMax_ValueChanged with 2. That value is already whole, and
                // because this row is not in the panel yet, only earlier rows with the same
                // appname can be affected.
                slider_U.Value = slider_U.Maximum;

                // The download cap text box sits at 342 + 310 = 652, right of the bar, and its
                // Mbps label follows at 652 + 70 = 722.
                System.Windows.Controls.TextBox setMaxDSpeed = new System.Windows.Controls.TextBox();
                setMaxDSpeed.Name = "setMaxDSpeed";
                setMaxDSpeed.Tag = appname;
                setMaxDSpeed.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                setMaxDSpeed.CaretBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                setMaxDSpeed.Width = 70;
                setMaxDSpeed.Height = 18;
                setMaxDSpeed.Margin = new Thickness(download_progressBar.Margin.Left + download_progressBar.Width, download_progressBar.Margin.Top + 17, 0, 0);
                setMaxDSpeed.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                setMaxDSpeed.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                setMaxDSpeed.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                setMaxDSpeed.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                setMaxDSpeed.FontFamily = new System.Windows.Media.FontFamily("Arial");
                setMaxDSpeed.FontSize = 12;
                // Text is set before TextChanged is attached, so the default "2" does not run
                // checkValuelist.
                setMaxDSpeed.Text = "2";
                setMaxDSpeed.TextChanged += setMaxDSpeed_TextChanged;

                System.Windows.Controls.TextBox setMaxUSpeed = new System.Windows.Controls.TextBox();
                setMaxUSpeed.Name = "setMaxUSpeed";
                setMaxUSpeed.Tag = appname;
                setMaxUSpeed.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                setMaxUSpeed.CaretBrush = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                setMaxUSpeed.Width = 70;
                setMaxUSpeed.Height = 18;
                setMaxUSpeed.Margin = new Thickness(upload_progressBar.Margin.Left + upload_progressBar.Width, upload_progressBar.Margin.Top + 2, 0, 0);
                setMaxUSpeed.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                setMaxUSpeed.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                setMaxUSpeed.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Right;
                setMaxUSpeed.VerticalContentAlignment = System.Windows.VerticalAlignment.Center;
                setMaxUSpeed.FontFamily = new System.Windows.Media.FontFamily("Arial");
                setMaxUSpeed.FontSize = 12;
                // Same order as the download box: the default "2" is in place before the handler
                // is attached.
                setMaxUSpeed.Text = "2";
                setMaxUSpeed.TextChanged += setMaxUSpeed_TextChanged;

                Label netSpeed_D = new Label();
                netSpeed_D.Content = "Mbps";
                netSpeed_D.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                netSpeed_D.Margin = new Thickness(setMaxDSpeed.Margin.Left + setMaxDSpeed.Width, setMaxDSpeed.Margin.Top - 2, 0, 0);
                netSpeed_D.FontFamily = new System.Windows.Media.FontFamily("Arial");
                netSpeed_D.FontSize = 12;
                netSpeed_D.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                netSpeed_D.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                Label netSpeed_U = new Label();
                netSpeed_U.Content = "Mbps";
                netSpeed_U.Foreground = new SolidColorBrush((System.Windows.Media.Color)ColorConverter.ConvertFromString("#888888"));
                netSpeed_U.Margin = new Thickness(setMaxUSpeed.Margin.Left + setMaxUSpeed.Width, setMaxUSpeed.Margin.Top - 2, 0, 0);
                netSpeed_U.FontFamily = new System.Windows.Media.FontFamily("Arial");
                netSpeed_U.FontSize = 12;
                netSpeed_U.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                netSpeed_U.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // A 1 by 58 divider at 275 + 19 + 18 = 312, between the block button and the speed
                // area.
                Image gap = new Image();
                gap.Source = new BitmapImage(new Uri(dir + "/images/application/gap.png", UriKind.RelativeOrAbsolute));
                gap.Width = 1;
                gap.Height = 58;
                gap.Margin = new Thickness(blockbtn.Margin.Left + blockbtn.Width + 18, pico.Margin.Top, 0, 0);
                gap.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                gap.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // Children are added in drawing order, so later ones render on top. mask therefore
                // covers every earlier control, and blockbtn, added last, draws above mask.
                lGrid.Children.Add(pico);
                lGrid.Children.Add(pName);
                lGrid.Children.Add(priorityCB);
                lGrid.Children.Add(networkcardCB);
                lGrid.Children.Add(netstate);
                lGrid.Children.Add(download_progressBar);
                lGrid.Children.Add(downLoadImg);
                lGrid.Children.Add(upload_progressBar);
                lGrid.Children.Add(upLoadImg);
                lGrid.Children.Add(showSpeed_progressBar_D);
                lGrid.Children.Add(showSpeed_progressBar_U);
                lGrid.Children.Add(slider_D);
                lGrid.Children.Add(slider_U);
                lGrid.Children.Add(setMaxDSpeed);
                lGrid.Children.Add(setMaxUSpeed);
                lGrid.Children.Add(netSpeed_D);
                lGrid.Children.Add(netSpeed_U);
                lGrid.Children.Add(gap);
                lGrid.Children.Add(mask);
                lGrid.Children.Add(blockbtn);

                // app_list_panel_flag guards the panel's Children collection, which checkValuelist
                // and setUploadMax_ValueChanged iterate.
                app_list_panel_flag.WaitOne();
                app_list_panel.Children.Add(lGrid);
                app_list_panel_flag.ReleaseMutex();

                try
                {
                    // An application already in tmpBlockList gets the pressed block image and a
                    // blockAppFunction(true, appname) call. Any exception here is swallowed and
                    // the row stays in place.
                    if (block)
                    {
                        blockbtn.Source = new BitmapImage(new Uri(dir + "/images/application/block/block_d.png", UriKind.RelativeOrAbsolute));
                        blockAppFunction(true, appname);
                    }
                }
                catch
                {

                }

                // Restores this application's saved card from teaming_list.log under the app data
                // folder. A missing file, or any other exception, ends the lookup and keeps
                // whatever selection exists at that moment.
                try
                {
                    string rPath = getGF4path.AppDataFolderPath();
                    var logFile = new StreamReader(rPath + "\\database\\teaming_list.log");
                    string[] GetStreamAll_teaming = logFile.ReadToEnd().Split('\n');
                    logFile.Close();
                    for (int i = 0; i < GetStreamAll_teaming.Length; i++)
                    {
                        if (GetStreamAll_teaming[i] != "")
                        {
                            // Lines are split on '\n' and each has '\r' removed, so both line
                            // endings parse. Empty lines are skipped.
                            string[] teaming_tmp = Regex.Replace(GetStreamAll_teaming[i], @"\r", string.Empty).Split(';');

                            // Field 0 must equal appname, and field 2 is compared with card names;
                            // field 1 is not read. Every line naming this application is applied
                            // in turn, so the last such line whose card is found decides the
                            // selection.
                            if (teaming_tmp[0] == appname)
                            {
                                // For each combo item, the NetWorkCardInfo entry whose field 0
                                // equals the item text supplies field 3 as the name to compare.
                                for (int j = 0; j < networkcardCB.Items.Count; j++)
                                {
                                    string nicname = null;
                                    // The mutex is taken per item and released in finally, so it
                                    // is never held across the selection change below.
                                    networkcardinfoFlag.WaitOne();
                                    try
                                    {
                                        if (NetWorkCardInfo.Count > 0)
                                        {
                                            for (int k = 0; k < NetWorkCardInfo.Count; k++)
                                            {
                                                if (networkcardCB.Items[j].ToString() == NetWorkCardInfo[k][0])
                                                {
                                                    nicname = NetWorkCardInfo[k][3];
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                    finally
                                    {
                                        networkcardinfoFlag.ReleaseMutex();
                                    }
                                    // nicname stays null when no entry matches the item, and null
                                    // never equals a split field, so such items are passed over.
                                    if (nicname == teaming_tmp[2])
                                    {
                                        networkcardCB.SelectedItem = networkcardCB.Items[j];
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
                catch
                {

                }
            }
        }
        /// <summary>
        /// Both text boxes share checkValuelist. The flag chooses the cap and slider: true for
        /// upload, false for download.
        /// </summary>
        private void setMaxUSpeed_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkValuelist(sender, true);
        }

        private void setMaxDSpeed_TextChanged(object sender, TextChangedEventArgs e)
        {
            checkValuelist(sender, false);
        }
        /// <summary>
        /// Normalizes a cap text box to a whole number from 1 up to maxValue (download) or
        /// maxUValue (upload). It then copies that number to the matching slider of every row whose
        /// Tag equals the box's Tag. With maxValue 5: "3" stays "3", "-7" becomes 7 and then "5",
        /// and "0" becomes "1". An empty string, "abc", a number too large for int, or int.MinValue
        /// (whose Abs overflows) all throw and end as "1".
        /// </summary>
        private void checkValuelist(object obj, bool up)
        {
            string currentText = ((TextBox)obj).Text;
            int j = 1;
            try
            {
                j = Convert.ToInt32(currentText);
                j = Math.Abs(j);
                // Zero is raised to 1, so the lowest value this method writes is 1.
                if (j == 0)
                {
                    j = 1;
                }

                // Writing Text from inside TextChanged raises TextChanged again. The nested call
                // sees an already normalized string, writes the same string, and so stops
                // recursing; "007", for example, becomes "7" once.
                if (!up)
                {
                    if (j <= maxValue)
                    {
                        ((TextBox)obj).Text = j.ToString();
                    }
                    else
                    {
                        j = maxValue;
                        ((TextBox)obj).Text = j.ToString();
                    }
                }
                else
                {
                    // Same clamp for upload, against maxUValue.
                    if (j <= maxUValue)
                    {
                        ((TextBox)obj).Text = j.ToString();
                    }
                    else
                    {
                        j = maxUValue;
                        ((TextBox)obj).Text = j.ToString();
                    }
                }
            }
            catch (Exception)
            {
                ((TextBox)obj).Text = "1";
            }
            // The panel is locked while rows are scanned. Setting an upload slider below runs
            // setUploadMax_ValueChanged, which takes this same mutex again on the same thread, as
            // a Mutex allows.
            app_list_panel_flag.WaitOne();
            for (int i = 0; i < app_list_panel.Children.Count; i++)
            {
                if (app_list_panel.Children[i] is Grid)
                {
                    Grid grid_child = (Grid)app_list_panel.Children[i];
                    // Rows are matched purely by Tag string, so every row sharing this appname has
                    // its slider updated.
                    if (grid_child.Tag.ToString() == ((TextBox)obj).Tag.ToString())
                    {
                        for (int j2 = 0; j2 < grid_child.Children.Count; j2++)
                        {
                            if (grid_child.Children[j2] is Slider)
                            {
                                Slider slider_child = (Slider)grid_child.Children[j2];
                                if (!up)
                                {
                                    if (slider_child.Name == "slider_d")
                                    {
                                        // By now Text is a valid integer string: either the
                                        // clamped value or "1". A Slider keeps Value within its
                                        // Minimum and Maximum, so a number above the slider's
                                        // range is held at its Maximum.
                                        slider_child.Value = Convert.ToInt32(((TextBox)obj).Text);
                                    }
                                }
                                else
                                {
                                    if (slider_child.Name == "slider_u")
                                    {
                                        // For upload this raises setUploadMax_ValueChanged
                                        // whenever the value actually changes.
                                        slider_child.Value = Convert.ToInt32(((TextBox)obj).Text);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            app_list_panel_flag.ReleaseMutex();
        }

        /// <summary>
        /// Handles the upload slider. It first truncates Value to a whole number, so 1.7 becomes 1;
        /// that assignment raises ValueChanged again, and the nested call sees a whole value and
        /// changes nothing further. It then finds the rows with the slider's Tag, writes the value
        /// into their setMaxUSpeed box and, when a limit applies, passes it to speedControl for
        /// each process of that application.
        /// </summary>
        private void setUploadMax_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            ((System.Windows.Controls.Slider)sender).Value = (int)((System.Windows.Controls.Slider)sender).Value;
            // app_list_panel_flag is held for the whole scan. When this handler runs from
            // checkValuelist, the acquire is nested inside that method's own hold.
            app_list_panel_flag.WaitOne();
            for (int i = 0; i < app_list_panel.Children.Count; i++)
            {
                if (app_list_panel.Children[i] is Grid)
                {
                    Grid grid_child = (Grid)app_list_panel.Children[i];
                    // Rows are matched by Tag alone, so a duplicated appname updates every
                    // matching row.
                    if (grid_child.Tag.ToString() == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                    {
                        for (int j = 0; j < grid_child.Children.Count; j++)
                        {
                            if (grid_child.Children[j] is TextBox)
                            {
                                if (((TextBox)grid_child.Children[j]).Name == "setMaxUSpeed")
                                {
                                    // Only the slider named "slider_u" acts. Any other slider
                                    // wired to this handler just has its value truncated.
                                    if (((System.Windows.Controls.Slider)sender).Name == "slider_u")
                                    {
                                        //back at the maximum: a program that has a limit gets it raised to the maximum
                                        bool limited = false;
                                        // limited is true when some speedcontrollist entry with at
                                        // least three fields has this application's name in field
                                        // 2. It only affects the decision below.
                                        for (int k = 0; k < speedcontrollist.Count; k++)
                                        {
                                            if (speedcontrollist[k].Length > 2 && speedcontrollist[k][2] == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                                            {
                                                limited = true;
                                            }
                                        }
                                        // With Maximum 2: a Value of 1 always applies a limit. A
                                        // Value of 2 applies one only when limited is true;
                                        // otherwise only the text box is updated, and speedControl
                                        // is not called.
                                        if (((System.Windows.Controls.Slider)sender).Value < ((System.Windows.Controls.Slider)sender).Maximum || limited)
                                        {
                                            // processListFlag is held while processData is read
                                            // and speedControl runs, and is released in finally
                                            // even when the call throws.
                                            processListFlag.WaitOne();
                                            try
                                            {
                                                ((TextBox)grid_child.Children[j]).Text = ((System.Windows.Controls.Slider)sender).Value.ToString("0");
                                                // Writing the text just above runs checkValuelist,
                                                // which can move this slider before the loop reads
                                                // Value. Dragging to 0, for example, turns the text
                                                // "0" into "1" and the slider into 1 (when maxUValue
                                                // is at least 1), so speedControl receives "1".
                                                // Every processData row whose field 1 equals the
                                                // application name gets its own call, passing field
                                                // 0.
                                                for (int k = 0; k < processData.Count; k++)
                                                {
                                                    if (processData[k][1] == ((System.Windows.Controls.Slider)sender).Tag.ToString())
                                                    {
                                                        speedControl(processData[k][0], ((System.Windows.Controls.Slider)sender).Value.ToString(), "upload");
                                                    }
                                                }
                                            }
                                            catch (Exception e2)
                                            {
                                                // An exception is shown in a message box with a
                                                // fixed prefix, the window's type name and the
                                                // exception message, and the handler then continues.
                                                MessageBox.Show("[8278]" + this.GetType().ToString() + Environment.NewLine + e2.Message);
                                            }
                                            finally
                                            {
                                                processListFlag.ReleaseMutex();
                                            }

                                        }
                                        ((TextBox)grid_child.Children[j]).Text = ((System.Windows.Controls.Slider)sender).Value.ToString("0");
                                    }

                                }


                            }
                        }

                    }
                }
            }
            // Released after the scan. When reached from checkValuelist, this only undoes the
            // nested acquire; the outer hold lasts until checkValuelist releases it.
            app_list_panel_flag.ReleaseMutex();
        }
    }
}
