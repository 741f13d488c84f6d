/*
 * Builds and drives the WPF rows of the application-monitor list, plus the select-all checkboxes
 * of the application and LAN lists. MonitorAddList makes a Grid row for a program whose icon can
 * be loaded. The row's Tag is a three-string array {name, selected flag "0"/"1", colour value};
 * the row claims the first free colorArray entry and, while select-all is on, registers its tag in
 * monitorChartList. Mouse handlers then swap row backgrounds, toggle a row's flag and its
 * monitorChartList entry, open a hidden swatch panel, and move a row's colour between colorArray
 * entries. The row panel, the chart list and the LAN chart list are touched only between WaitOne
 * and ReleaseMutex on app_Monitor_list_flag, monitorChartListFlag and LanmonitorFlag.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;


namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        //
        // 新增監看程式
        // processID : 監看程式的ID
        // appname   : 監看程式的名稱
        // path      : 監看程式的路徑
        //
        private void MonitorAddList(string processID, string appname, string path)
        {
            // A row is 42 units tall, and every child below is placed inside it with left/top
            // margins. processID is not read anywhere in this method.
            Grid newlist = new Grid();
            newlist.Height = 42;
            // The tag layout is [0] program name, [1] "1" when selected and "0" when not, and [2]
            // the colour value copied from colorArray[..][3]. Slot [2] stays null until the icon
            // branch below fills it.
            string[] tag = null;
            // A new row starts selected ("1", pressed background focus_d) only while the
            // application select-all checkbox is on. Otherwise it starts unselected with the
            // normal background focus_n.
            if (appselectall == false)
            {
                tag = new string[3];
                tag[0] = appname;
                tag[1] = "0";

                ImageBrush newlist_bg = new ImageBrush();
                Image newlist_Image = new Image();
                newlist_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_n.png", UriKind.RelativeOrAbsolute));
                newlist_bg.ImageSource = newlist_Image.Source;
                newlist.Tag = tag;
                newlist.Background = newlist_bg;
            }
            else
            {
                tag = new string[3];
                tag[0] = appname;
                tag[1] = "1";

                ImageBrush newlist_bg = new ImageBrush();
                Image newlist_Image = new Image();
                newlist_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_d.png", UriKind.RelativeOrAbsolute));
                newlist_bg.ImageSource = newlist_Image.Source;
                newlist.Tag = tag;
                newlist.Background = newlist_bg;
            }

            // 绑定新对象的事件
            newlist.MouseEnter += new MouseEventHandler(monitor_list_MouseEnter);
            // MouseDown and MouseUp are bubbling routed events, and no handler here sets
            // e.Handled. A click on the colour box or a swatch therefore also reaches these row
            // handlers and toggles the row.
            newlist.MouseDown += new MouseButtonEventHandler(monitor_list_MouseDown);
            newlist.MouseLeave += new MouseEventHandler(monitor_list_MouseLeave);
            newlist.MouseUp += new MouseButtonEventHandler(monitor_list_MouseUp);

            // 新建监控的委託項目
            #region 建立監看頁的委託項目
            bool iconflag = false;
            // The icon image is created up front, but it is only used if a real icon is found.
            // Without one, the whole row is discarded at the iconflag test below.
            Image monitorIconImage = new Image();
            // A program whose path equals the default icon file is never given an icon lookup. As
            // a result, it never gets a row in the list.
            if (path != dir + "/images/application/ico_default.png")
            {
                // The icon is read from the program file at path. A null Icon leaves iconflag
                // false, and then no row is added.
                FileToImageIconConverter temp = new FileToImageIconConverter(path);
                // Blocks the calling thread for 10 ms before reading the icon, so adding many rows
                // costs at least 10 ms each.
                Thread.Sleep(10);
                ImageSource image = temp.Icon;
                if (image != null)
                {
                    monitorIconImage.Source = image;
                    iconflag = true;
                }
            }

            monitorIconImage.Height = 30;
            monitorIconImage.Width = 30;
            // The icon sits 70 units from the row's left edge. That is right of the 13-unit colour
            // box at 31 and left of the name label at 107.
            monitorIconImage.Margin = new Thickness(70, 6, 0, 0);
            monitorIconImage.HorizontalAlignment = HorizontalAlignment.Left;
            monitorIconImage.VerticalAlignment = VerticalAlignment.Top;
            #endregion

            // Everything from here on, including claiming a colour and adding the row to
            // app_Monitor_list, happens only when an icon was loaded.
            if (iconflag == true)
            {
                #region 建立監看頁的委託項目 - 根據行程的順序，顯示對應的【行程圖示顏色】

                // 根據行程的順序，顯示對應的【行程圖示顏色】
                Image colorImage = new Image();

                // colorIndex stays -1 when every colorArray entry is already marked "true", which
                // selects the fallback branch below.
                int colorIndex = -1;
                for (int i = 0; i < colorArray.Count; i++)
                {
                    // Picks the first colour whose in-use flag is not "true" and marks it "true"
                    // at once. The next row added will then skip it. For example, with entries 0
                    // and 1 in use, entry 2 is claimed.
                    if (colorArray[i][2] != "true")
                    {
                        colorIndex = i;
                        colorArray[i][2] = "true";
                        break;
                    }
                }
                // 還找的到沒被使用到的顏色
                if (colorIndex >= 0)
                {
                    // 以new 一個Brush來設定圖片Source
                    colorImage.Source = new BitmapImage(new Uri(colorArray[colorIndex][1], UriKind.RelativeOrAbsolute));
                    // Stores the chosen entry's [3] value in tag[2]. monitorChartList and the
                    // colour-change handler read the row's colour from this slot.
                    tag[2] = colorArray[colorIndex][3];
                }
                else
                {
                    // 都被使用過了，就拿最後一個當作顏色
                    colorImage.Source = new BitmapImage(new Uri(colorArray[colorArray.Count - 1][1], UriKind.RelativeOrAbsolute));
                    // When all colours are taken, the last entry is reused without changing its
                    // flag, so several rows can share it.
                    tag[2] = colorArray[colorArray.Count - 1][3];
                }
                // When select-all is on, the new row is already selected, so it must also appear
                // in the chart list straight away.
                if (appselectall == true)
                {
                    // 判斷monitorChartList不存在此程式則新增
                    bool flag = false;
                    // The chart list is shared with other handlers, so the duplicate scan and the
                    // Add run under its mutex.
                    monitorChartListFlag.WaitOne();
                    for (int i = 0; i < monitorChartList.Count; i++)
                    {
                        // Entries are matched by program name only. A second row with the same
                        // name is not added again.
                        if (tag[0] == (string)monitorChartList[i][0])
                        {
                            flag = true;
                            break;
                        }
                    }
                    if (flag == false)
                    {
                        // Adds the row's own tag array, not a copy. Later writes to the row's
                        // tag[1] or tag[2] are therefore seen through this entry as well.
                        monitorChartList.Add(tag);
                    }
                    monitorChartListFlag.ReleaseMutex();
                }
                //預處理顏色
                colorImage.Name = "colorbox";
                // Marks this image as the row's colour box (Name "colorbox", set just above). The
                // swatch handler finds it by that name and its Tag, which is compared with a
                // swatch's Tag.
                colorImage.Height = 13;
                colorImage.Width = 13;
                colorImage.Margin = new Thickness(31, 15, 0, 0);
                colorImage.HorizontalAlignment = HorizontalAlignment.Left;
                colorImage.VerticalAlignment = VerticalAlignment.Top;
                // The program name in Tag links this colour box to its swatch panel and to its row
                // in colorBord_MouseUp and tmpcolor_MouseUp.
                colorImage.Tag = appname;
                // Only the MouseUp handler does work: it opens the swatch panel. The Down, Enter
                // and Leave handlers are empty.
                colorImage.MouseDown += new MouseButtonEventHandler(colorBord_MouseDown);
                colorImage.MouseEnter += new MouseEventHandler(colorBord_MouseEnter);
                colorImage.MouseLeave += new MouseEventHandler(colorBord_MouseLeave);
                colorImage.MouseUp += new MouseButtonEventHandler(colorBord_MouseUp);

                #endregion

                #region 建立監看頁的委託項目 - 程式名稱

                Label newAppNameLabel = new Label();
                // The visible text is a shortened form from cutAppNameMonString, and the full name
                // is kept in the tooltip.
                newAppNameLabel.Content = cutAppNameMonString(appname);
                Label toolLab = new Label();
                toolLab.Content = appname;
                // The tooltip is a Label holding the untruncated program name.
                newAppNameLabel.ToolTip = toolLab;
                newAppNameLabel.FontFamily = new FontFamily("Arial");
                newAppNameLabel.FontSize = 14;
                newAppNameLabel.Width = 130;
                newAppNameLabel.Foreground = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#888888"));
                newAppNameLabel.HorizontalAlignment = HorizontalAlignment.Left;
                newAppNameLabel.VerticalAlignment = VerticalAlignment.Top;
                newAppNameLabel.Margin = new Thickness(107, 8, 0, 0);

                #endregion

                // 此grid是拿來隱藏顏色選色
                Grid colorSelectPanel = new Grid();
                // The panel's Tag is the program name (a plain string). Handlers tell it apart
                // from the row, whose Tag is a string array, by comparing Tag.ToString() with the
                // name.
                colorSelectPanel.Tag = appname;
                colorSelectPanel.Width = 183;
                colorSelectPanel.Height = 17;
                ImageBrush bgBrush = new ImageBrush();
                Image newImage = new Image();
                newImage.Source = new BitmapImage(new Uri(dir + "/images/monitor/color/colorbox_bg.png", UriKind.RelativeOrAbsolute));
                bgBrush.ImageSource = newImage.Source;
                colorSelectPanel.Background = bgBrush;
                colorSelectPanel.HorizontalAlignment = HorizontalAlignment.Left;
                colorSelectPanel.VerticalAlignment = VerticalAlignment.Top;

                // Adds one swatch and one mask per colorArray entry, both at the same spot, so a
                // visible mask overlays its swatch.
                for (int i = 0; i < colorArray.Count; i++)
                {
                    Image tmpcolor = new Image();
                    // A swatch is named "_" + index, e.g. "_3". Its mask becomes "mask_3", so
                    // "mask" + swatch name gives the mask's name.
                    tmpcolor.Name = "_" + i;
                    tmpcolor.Width = 13;
                    tmpcolor.Height = 13;
                    tmpcolor.Tag = appname;
                    tmpcolor.Source = new BitmapImage(new Uri(colorArray[i][1], UriKind.RelativeOrAbsolute));
                    // Each swatch sits 15 units right of the previous one: index 0 at x=2, index 3
                    // at x=47. In the 183-wide panel, indices up to 11 fit, since 2+165+13=180.
                    tmpcolor.Margin = new Thickness(2 + (i * 15), 2, 0, 0);
                    tmpcolor.HorizontalAlignment = HorizontalAlignment.Left;
                    tmpcolor.VerticalAlignment = VerticalAlignment.Top;
                    tmpcolor.MouseDown += new MouseButtonEventHandler(tmpcolor_MouseDown);
                    tmpcolor.MouseEnter += new MouseEventHandler(tmpcolor_MouseEnter);
                    tmpcolor.MouseLeave += new MouseEventHandler(tmpcolor_MouseLeave);
                    tmpcolor.MouseUp += new MouseButtonEventHandler(tmpcolor_MouseUp);

                    // The mask marks a colour as in use. colorBord_MouseUp shows or hides it from
                    // colorArray[..][2] each time the panel opens.
                    Image tmpmask = new Image();
                    tmpmask.Name = "mask_" + i;
                    tmpmask.Width = 13;
                    tmpmask.Height = 13;
                    tmpmask.Tag = appname;
                    tmpmask.Source = new BitmapImage(new Uri(dir + "/images/monitor/color/colorbox_mask.png", UriKind.RelativeOrAbsolute));
                    tmpmask.Margin = new Thickness(2 + (i * 15), 2, 0, 0);
                    tmpmask.HorizontalAlignment = HorizontalAlignment.Left;
                    tmpmask.VerticalAlignment = VerticalAlignment.Top;
                    // Masks start hidden, and only colorBord_MouseUp or a swatch click makes one
                    // visible.
                    tmpmask.Visibility = Visibility.Collapsed;
                    colorSelectPanel.Children.Add(tmpcolor);
                    colorSelectPanel.Children.Add(tmpmask);
                }
                // The panel starts hidden and is opened by a click on the colour box. It sits at
                // (50,25), overlapping the lower part of the row.
                colorSelectPanel.Visibility = Visibility.Collapsed;
                colorSelectPanel.Margin = new Thickness(50, 25, 0, 0);
                // Leaving the panel with the mouse is the only thing that hides it again.
                colorSelectPanel.MouseLeave += new MouseEventHandler(colorSelectPanel_MouseLeave);


                // Child order is colour box, icon, label, then panel. The panel is added last so
                // it draws above the other children where they overlap.
                newlist.Children.Add(colorImage);
                newlist.Children.Add(monitorIconImage);
                newlist.Children.Add(newAppNameLabel);
                newlist.Children.Add(colorSelectPanel);

                // The row panel is shared with other handlers, so the new row is added under
                // app_Monitor_list_flag.
                app_Monitor_list_flag.WaitOne();
                app_Monitor_list.Children.Add(newlist);
                app_Monitor_list_flag.ReleaseMutex();
            }

        }

        /// <summary>
        /// Hides the swatch panel as soon as the pointer leaves it. This is the only place the
        /// panel is collapsed.
        /// </summary>
        void colorSelectPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Grid)sender).Visibility = Visibility.Collapsed;
        }


        /// <summary>
        /// Moves a row to the colour of the clicked swatch. The old colour is marked free ("false",
        /// mask hidden), then the new one is marked in use ("true", mask shown). The colour box
        /// image and tag[2] are updated, and tag[2] is copied to matching monitorChartList entries.
        /// Rows are matched by the swatch's Tag (program name) against each colour box's Tag.
        /// Picking the current colour again frees it and then claims it back, so it ends "true".
        /// </summary>
        void tmpcolor_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // tag is reassigned for every row scanned, so when the colour box matches it holds
            // that row's tag array.
            string[] tag = null;
            app_Monitor_list_flag.WaitOne();
            for (int i = 0; i < app_Monitor_list.Children.Count; i++)
            {
                if (app_Monitor_list.Children[i] is Grid)
                {
                    Grid tmp = (Grid)app_Monitor_list.Children[i];
                    tag = (string[])((Grid)app_Monitor_list.Children[i]).Tag;

                    for (int j = 0; j < tmp.Children.Count; j++)
                    {
                        // The colour box is the only child Image named "colorbox". The swatches
                        // and masks live one level deeper, inside the panel Grid.
                        if (tmp.Children[j] is Image && ((Image)tmp.Children[j]).Name == "colorbox")
                        {
                            // Both Tags hold program names, so this finds the colour box of the
                            // row that owns the clicked swatch.
                            if (((Image)sender).Tag.ToString() == ((Image)tmp.Children[j]).Tag.ToString())
                            {
                                // A swatch with no Source is ignored entirely, and the row keeps
                                // its colour.
                                if (((Image)sender).Source != null)
                                {
                                    // Turns the swatch Source string into the form stored in
                                    // colorArray[..][1]. It keeps the text after the last comma,
                                    // then rejoins its non-empty '/'-separated parts with single
                                    // slashes. Example: "/img//a.png" becomes "img/a.png",
                                    // dropping the leading slash and the doubled slash.
                                    string[] tempstr = ((Image)sender).Source.ToString().Split(new char[] { ',' });
                                    string[] temp = tempstr[tempstr.Length - 1].Split(new char[] { '/' });
                                    string newstr = null;
                                    for (int k = 0; k < temp.Length; k++)
                                    {
                                        if (temp[k] != "")
                                        {
                                            if (k < temp.Length - 1)
                                            {
                                                newstr += temp[k] + "/";
                                            }
                                            else
                                            {
                                                newstr += temp[k];
                                            }
                                        }
                                    }
                                    // Looks up the chosen colour by its normalised path. If no
                                    // entry matches, tag[2] keeps its old value and the old colour
                                    // keeps its flag, but the new swatch is still marked in use
                                    // further down.
                                    for (int k = 0; k < colorArray.Count; k++)
                                    {
                                        if (colorArray[k][1] == newstr)
                                        {
                                            // Finds every entry whose path equals the colour box's
                                            // current image, i.e. the colour being given up. The
                                            // same normalisation as above is applied to the colour
                                            // box Source on each pass of m.
                                            for (int m = 0; m < colorArray.Count; m++)
                                            {
                                                string[] tempstr_2 = ((Image)tmp.Children[j]).Source.ToString().Split(new char[] { ',' });
                                                string[] temp_2 = tempstr_2[tempstr_2.Length - 1].Split(new char[] { '/' });
                                                string newstr_2 = null;
                                                for (int n = 0; n < temp_2.Length; n++)
                                                {
                                                    if (temp_2[n] != "")
                                                    {
                                                        if (n < temp_2.Length - 1)
                                                        {
                                                            newstr_2 += temp_2[n] + "/";
                                                        }
                                                        else
                                                        {
                                                            newstr_2 += temp_2[n];
                                                        }
                                                    }
                                                }
                                                // A match means entry m is the row's old colour.
                                                if (colorArray[m][1] == newstr_2)
                                                {
                                                    // 取得現有方塊
                                                    for (int r = 0; r < tmp.Children.Count; r++)
                                                    {
                                                        if (tmp.Children[r] is Grid)
                                                        {
                                                            // Locates the row's swatch panel: the child Grid
                                                            // whose Tag equals the program name.
                                                            if (((Grid)tmp.Children[r]).Tag.ToString() == ((Image)tmp.Children[j]).Tag.ToString())
                                                            {
                                                                Grid selectPanel_2 = (Grid)tmp.Children[r];
                                                                for (int o = 0; o < selectPanel_2.Children.Count; o++)
                                                                {
                                                                    if (selectPanel_2.Children[o] is Image && ((Image)selectPanel_2.Children[o]).Name == "mask_" + m)
                                                                    {
                                                                        ((Image)selectPanel_2.Children[o]).Visibility = Visibility.Collapsed;
                                                                        // Frees the old colour so MonitorAddList and later
                                                                        // swatch clicks can claim it again. Its mask is
                                                                        // hidden at the same time.
                                                                        colorArray[m][2] = "false";
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                            // Stores the new colour's [3] value in the row's tag.
                                            // The break then stops the search after the first
                                            // matching entry.
                                            tag[2] = colorArray[k][3];
                                            break;
                                        }
                                    }
                                    // Second pass over the same row: finds the panel again to mark
                                    // the clicked swatch's colour as in use.
                                    for (int k = 0; k < tmp.Children.Count; k++)
                                    {
                                        if (tmp.Children[k] is Grid)
                                        {
                                            if (((Grid)tmp.Children[k]).Tag.ToString() == ((Image)tmp.Children[j]).Tag.ToString())
                                            {
                                                Grid selectPanel = (Grid)tmp.Children[k];
                                                for (int m = 0; m < selectPanel.Children.Count; m++)
                                                {
                                                    // The mask paired with the clicked swatch is named
                                                    // "mask" + swatch name, e.g. "_4" gives "mask_4".
                                                    if (selectPanel.Children[m] is Image && ((Image)selectPanel.Children[m]).Name == "mask" + ((Image)sender).Name)
                                                    {
                                                        // Takes the text after the last '_' of the swatch
                                                        // name as its colorArray index, e.g. "_4" gives 4.
                                                        string index = ((Image)sender).Name.Split(new char[] { '_' })[((Image)sender).Name.Split(new char[] { '_' }).Length - 1];
                                                        colorArray[Convert.ToInt32(index)][2] = "true";
                                                        ((Image)selectPanel.Children[m]).Visibility = Visibility.Visible;
                                                    }
                                                }
                                            }
                                        }
                                    }
                                    ((Image)tmp.Children[j]).Source = ((Image)sender).Source;
                                    ((Grid)app_Monitor_list.Children[i]).Tag = tag;
                                    //the chart list holds a copy of the tag: give it the new colour too
                                    monitorChartListFlag.WaitOne();
                                    // Entries are matched by program name. Entries that share the
                                    // row's tag array already hold the new value; copies made
                                    // elsewhere are updated here.
                                    for (int k = 0; k < monitorChartList.Count; k++)
                                    {
                                        if (monitorChartList[k][0].ToString() == tag[0])
                                        {
                                            monitorChartList[k][2] = tag[2];
                                        }
                                    }
                                    monitorChartListFlag.ReleaseMutex();
                                }
                            }
                        }
                    }
                }
            }
            // Released only after all nested work, including the chart-list update, so the row
            // list stays locked for the whole colour change.
            app_Monitor_list_flag.ReleaseMutex();
        }

        /// <summary>
        /// Left empty; hovering a swatch changes nothing.
        /// </summary>
        void tmpcolor_MouseLeave(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Left empty; entering a swatch changes nothing.
        /// </summary>
        void tmpcolor_MouseEnter(object sender, MouseEventArgs e)
        {

        }

        /// <summary>
        /// Left empty; the colour change happens on MouseUp.
        /// </summary>
        void tmpcolor_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }
        /// <summary>
        /// Opens the swatch panel of the row whose colour box was clicked. Each mask is set from
        /// the global in-use flags in colorArray. The panel therefore marks every colour taken by
        /// any row, not only this row's colour.
        /// </summary>
        private void colorBord_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Holds the row-list mutex while the row's children are scanned.
            app_Monitor_list_flag.WaitOne();
            for (int i = 0; i < app_Monitor_list.Children.Count; i++)
            {
                if (app_Monitor_list.Children[i] is Grid)
                {
                    Grid tmp = (Grid)app_Monitor_list.Children[i];
                    // 取得應用程式ID
                    string[] tag = (string[])tmp.Tag;
                    string appname = tag[0];
                    // Rows are matched by program name from tag[0] against the colour box's Tag.
                    if (appname == ((Image)sender).Tag.ToString())
                    {
                        for (int j = 0; j < tmp.Children.Count; j++)
                        {
                            if (tmp.Children[j] is Grid)
                            {
                                // Among the row's children, only the swatch panel is a Grid with
                                // the program name as Tag.
                                if (((Grid)tmp.Children[j]).Tag.ToString() == appname)
                                {
                                    ((Grid)tmp.Children[j]).Visibility = Visibility.Visible;
                                    Grid colorSelectPanel = (Grid)tmp.Children[j];
                                    for (int k = 0; k < colorSelectPanel.Children.Count; k++)
                                    {
                                        if (colorSelectPanel.Children[k] is Image)
                                        {
                                            // Splitting the name on '_' gives "" first only for
                                            // swatches ("_3" gives "", "3"). Masks ("mask_3") give
                                            // "mask" first and are skipped here.
                                            string[] showSelectPanel = ((Image)colorSelectPanel.Children[k]).Name.Split(new char[] { '_' });
                                            if (showSelectPanel[0] == "")
                                            {
                                                string[] showSelectPanel_2 = ((Image)colorSelectPanel.Children[k]).Name.Split(new char[] { '_' });
                                                for (int m = 0; m < colorArray.Count; m++)
                                                {
                                                    // The number after the underscore is compared with
                                                    // colorArray[m][0], which links a swatch to its
                                                    // colour entry.
                                                    if (colorArray[m][0] == showSelectPanel_2[1])
                                                    {
                                                        // Shows mask_m when the colour is in use and hides
                                                        // it otherwise, so stale masks from an earlier
                                                        // opening are corrected.
                                                        if (colorArray[m][2] == "true")
                                                        {
                                                            // 選中SelectPanel中的選擇框
                                                            for (int n = 0; n < colorSelectPanel.Children.Count; n++)
                                                            {
                                                                if (colorSelectPanel.Children[n] is Image)
                                                                {
                                                                    if (((Image)colorSelectPanel.Children[n]).Name == "mask_" + m)
                                                                    {
                                                                        ((Image)colorSelectPanel.Children[n]).Visibility = Visibility.Visible;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                        else
                                                        {
                                                            // 不選中SelectPanel中的選擇框
                                                            for (int n = 0; n < colorSelectPanel.Children.Count; n++)
                                                            {
                                                                if (colorSelectPanel.Children[n] is Image)
                                                                {
                                                                    if (((Image)colorSelectPanel.Children[n]).Name == "mask_" + m)
                                                                    {
                                                                        ((Image)colorSelectPanel.Children[n]).Visibility = Visibility.Collapsed;
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }


                                        }
                                    }

                                }
                            }
                        }
                    }
                }
            }
            app_Monitor_list_flag.ReleaseMutex();

        }
        private void colorBord_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void colorBord_MouseEnter(object sender, MouseEventArgs e)
        {
        }

        private void colorBord_MouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        #region 新增監看項目 - 處理監看程式顯示欄的相關事件
        /// <summary>
        /// Restores the normal background when the pointer leaves an unselected row. A selected row
        /// ("1") keeps its pressed look.
        /// </summary>
        private void monitor_list_MouseLeave(object sender, MouseEventArgs e)
        {
            Grid tmpsender = (Grid)sender;
            string[] tag = (string[])((Grid)sender).Tag;
            // The same "not selected" test is used by Enter, Down and Leave, so hover effects
            // never override a selected row's background.
            if (tag[1] != "1")
            {
                ImageBrush tmpsender_bg = new ImageBrush();
                Image tmpsender_Image = new Image();
                tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_n.png", UriKind.RelativeOrAbsolute));
                tmpsender_bg.ImageSource = tmpsender_Image.Source;
                tmpsender.Background = tmpsender_bg;
            }
        }

        /// <summary>
        /// Shows the pressed background on an unselected row. Deselecting a row does not change its
        /// background here; it stays pressed until MouseLeave restores focus_n.
        /// </summary>
        private void monitor_list_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Grid tmpsender = (Grid)sender;
            string[] tag = (string[])((Grid)sender).Tag;
            if (tag[1] != "1")
            {
                ImageBrush tmpsender_bg = new ImageBrush();
                Image tmpsender_Image = new Image();
                tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_d.png", UriKind.RelativeOrAbsolute));
                tmpsender_bg.ImageSource = tmpsender_Image.Source;
                tmpsender.Background = tmpsender_bg;
            }
        }

        /// <summary>
        /// Shows the hover background on an unselected row.
        /// </summary>
        private void monitor_list_MouseEnter(object sender, MouseEventArgs e)
        {
            Grid tmpsender = (Grid)sender;
            string[] tag = (string[])((Grid)sender).Tag;
            if (tag[1] != "1")
            {
                ImageBrush tmpsender_bg = new ImageBrush();
                Image tmpsender_Image = new Image();
                tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_o.png", UriKind.RelativeOrAbsolute));
                tmpsender_bg.ImageSource = tmpsender_Image.Source;
                tmpsender.Background = tmpsender_bg;
            }

        }

        /// <summary>
        /// Toggles the row's selection flag on mouse release and keeps monitorChartList in step.
        /// Deselecting keeps the chart entry but sets its [1] to "0". Selecting sets [1] to "1" on
        /// existing entries, or adds a copied entry when none exists.
        /// </summary>
        private void monitor_list_MouseUp(object sender, MouseButtonEventArgs e)
        {
            Grid tmpsender = (Grid)sender;
            string[] tag = (string[])((Grid)sender).Tag;
            // Holds the chart-list mutex for the whole toggle, so the flag in the tag and in the
            // list change together.
            monitorChartListFlag.WaitOne();
            if (tag[1] == "1")
            {
                tag[1] = "0";
                // All entries with the row's name are cleared to "0"; none are removed.
                for (int i = 0; i < monitorChartList.Count; i++)
                {
                    if (monitorChartList[i][0].ToString() == tag[0])
                    {
                        monitorChartList[i][1] = "0";
                    }
                }
                tmpsender.Tag = tag;
            }
            else
            {
                // The row becomes selected. The tag array is changed in place, so an entry that
                // shares it sees "1" at once.
                tag[1] = "1";
                bool exist = false;
                for (int i = 0; i < monitorChartList.Count; i++)
                {
                    if (monitorChartList[i][0].ToString() == tag[0])
                    {
                        monitorChartList[i][1] = "1";
                        exist = true;
                    }
                }
                // The new entry is a separate object[] copy of the tag. Later tag changes reach it
                // only through the name-matched updates in this file.
                object[] temp = new object[3];
                temp[0] = tag[0];
                temp[1] = tag[1];
                temp[2] = tag[2];
                // A row whose name is already in the list gets no second entry.
                if (!exist)
                {
                    monitorChartList.Add(temp);
                }
                tmpsender.Tag = tag;
            }
            monitorChartListFlag.ReleaseMutex();


        }

        #endregion

        #region 監看項目 - 切換全選的相關事件 - 應用程式監看
        /// <summary>
        /// Pressing the application select-all checkbox shows its hovered image for the current
        /// state: check_o when off and check_d_o when on.
        /// </summary>
        private void app_check_down(object sender, MouseButtonEventArgs e)
        {
            if (appselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Hovering uses the same two images as pressing.
        /// </summary>
        private void app_check_enter(object sender, MouseEventArgs e)
        {
            if (appselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Leaving restores the plain images: check_n when off and check_d when on.
        /// </summary>
        private void app_check_leave(object sender, MouseEventArgs e)
        {
            if (appselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_n.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// On release, the image for the state after the toggle is shown first, then appselectall
        /// is flipped and applied to every row. For example, off shows check_d_o and becomes on.
        /// </summary>
        private void app_check_up(object sender, MouseButtonEventArgs e)
        {
            if (appselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            // appselectall is also read by MonitorAddList, so rows added later start in the new
            // state.
            appselectall = !appselectall;
            app_check_all_fun(appselectall);
        }

        /// <summary>
        /// Applies select-all to every application row. With true, the chart list is rebuilt from
        /// scratch with one copied entry per row, and each row is set to "1" with the pressed
        /// background. With false, the chart list is emptied and each row is set to "0" with the
        /// normal background.
        /// </summary>
        private void app_check_all_fun(bool selectall)
        {
            if (selectall == true)
            {
                // The chart-list mutex is taken before the row-list mutex and held until the loop
                // ends. The list is cleared first, so it ends with exactly one entry per row.
                monitorChartListFlag.WaitOne();
                monitorChartList.Clear();
                // Unlike MonitorAddList and lan_check_all_fun, this loop does not check for
                // duplicate names, so two rows with one name give two entries.
                app_Monitor_list_flag.WaitOne();
                for (int i = 0; i < app_Monitor_list.Children.Count; i++)
                {
                    if (app_Monitor_list.Children[i] is Grid)
                    {
                        ImageBrush tmpsender_bg = new ImageBrush();
                        Image tmpsender_Image = new Image();
                        tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_d.png", UriKind.RelativeOrAbsolute));
                        tmpsender_bg.ImageSource = tmpsender_Image.Source;
                        ((Grid)app_Monitor_list.Children[i]).Background = tmpsender_bg;
                        // The tag array is changed in place and assigned back to Tag.
                        string[] tag = (string[])((Grid)app_Monitor_list.Children[i]).Tag;
                        tag[1] = "1";
                        // Each entry is a new object[] copy of the tag, not the tag itself.
                        object[] temp = new object[3];
                        temp[0] = tag[0];
                        temp[1] = tag[1];
                        temp[2] = tag[2];
                        monitorChartList.Add(temp);
                        ((Grid)app_Monitor_list.Children[i]).Tag = tag;
                    }
                }
                app_Monitor_list_flag.ReleaseMutex();
                monitorChartListFlag.ReleaseMutex();
            }
            else
            {
                // The chart list is emptied and released before the rows are touched, so the two
                // mutexes are never held together on this path.
                monitorChartListFlag.WaitOne();
                monitorChartList.Clear();
                monitorChartListFlag.ReleaseMutex();

                // Deselecting every row needs only the row-list mutex.
                app_Monitor_list_flag.WaitOne();
                for (int i = 0; i < app_Monitor_list.Children.Count; i++)
                {
                    if (app_Monitor_list.Children[i] is Grid)
                    {
                        ImageBrush tmpsender_bg = new ImageBrush();
                        Image tmpsender_Image = new Image();
                        tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_n.png", UriKind.RelativeOrAbsolute));
                        tmpsender_bg.ImageSource = tmpsender_Image.Source;
                        ((Grid)app_Monitor_list.Children[i]).Background = tmpsender_bg;
                        string[] tag = (string[])((Grid)app_Monitor_list.Children[i]).Tag;
                        tag[1] = "0";
                        ((Grid)app_Monitor_list.Children[i]).Tag = tag;
                    }
                }
                app_Monitor_list_flag.ReleaseMutex();
            }
        }

        #endregion

        #region 監看項目 - 切換全選的相關事件 - 區域網路監看
        /// <summary>
        /// The LAN checkbox handlers mirror the application ones but read lanselectall: check_o or
        /// check_d_o on press and hover, and check_n or check_d on leave.
        /// </summary>
        private void lan_check_down(object sender, MouseButtonEventArgs e)
        {
            if (lanselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void lan_check_enter(object sender, MouseEventArgs e)
        {
            if (lanselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
        }

        private void lan_check_leave(object sender, MouseEventArgs e)
        {
            if (lanselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_n.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d.png", UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Shows the image for the state after the toggle, flips lanselectall and applies it to
        /// every LAN row.
        /// </summary>
        private void lan_check_up(object sender, MouseButtonEventArgs e)
        {
            if (lanselectall == false)
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_d_o.png", UriKind.RelativeOrAbsolute));
            }
            else
            {
                ((Image)sender).Source = new BitmapImage(new Uri(dir + "/images/checkbtn/check_o.png", UriKind.RelativeOrAbsolute));
            }
            lanselectall = !lanselectall;
            lan_check_all_fun(lanselectall);
        }

        /// <summary>
        /// Applies LAN select-all. LanmonitorFlag is held for the whole call, covering both
        /// LanmonitorChartList and the LAN rows. With true, the list is rebuilt with one copied
        /// entry per distinct row name; with false, it is emptied and every row is set to "0".
        /// </summary>
        private void lan_check_all_fun(bool selectall)
        {
            LanmonitorFlag.WaitOne();
            if (selectall)
            {
                // Clearing first means the list ends up holding only entries for the rows present
                // now.
                LanmonitorChartList.Clear();
                if (lan_Monitor_list.Children.Count > 0)
                {
                    for (int i = 0; i < lan_Monitor_list.Children.Count; i++)
                    {
                        if (lan_Monitor_list.Children[i] is Grid)
                        {
                            ImageBrush tmpsender_bg = new ImageBrush();
                            Image tmpsender_Image = new Image();
                            tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_d.png", UriKind.RelativeOrAbsolute));
                            tmpsender_bg.ImageSource = tmpsender_Image.Source;
                            ((Grid)lan_Monitor_list.Children[i]).Background = tmpsender_bg;
                            string[] tag = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;
                            tag[1] = "1";
                            object[] temp = new object[3];
                            temp[0] = tag[0];
                            temp[1] = tag[1];
                            temp[2] = tag[2];
                            bool flag = false;
                            if (LanmonitorChartList.Count > 0)
                            {
                                // When two LAN rows share a name, only the first gets an entry,
                                // though both rows are set to "1".
                                for (int j = 0; j < LanmonitorChartList.Count; j++)
                                {
                                    if (tag[0] == (string)LanmonitorChartList[j][0])
                                    {
                                        flag = true;
                                        break;
                                    }
                                }
                            }
                            // The entry is an object[] copy, so later changes to the row's tag do
                            // not reach it.
                            if (flag == false)
                            {
                                LanmonitorChartList.Add(temp);
                            }
                            ((Grid)lan_Monitor_list.Children[i]).Tag = tag;
                        }
                    }
                }
            }
            else
            {
                LanmonitorChartList.Clear();
                if (lan_Monitor_list.Children.Count > 0)
                {
                    for (int i = 0; i < lan_Monitor_list.Children.Count; i++)
                    {
                        if (lan_Monitor_list.Children[i] is Grid)
                        {
                            ImageBrush tmpsender_bg = new ImageBrush();
                            Image tmpsender_Image = new Image();
                            tmpsender_Image.Source = new BitmapImage(new Uri(dir + "/images/monitor/list/focus_n.png", UriKind.RelativeOrAbsolute));
                            tmpsender_bg.ImageSource = tmpsender_Image.Source;
                            ((Grid)lan_Monitor_list.Children[i]).Background = tmpsender_bg;
                            string[] tag = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;
                            tag[1] = "0";
                            ((Grid)lan_Monitor_list.Children[i]).Tag = tag;
                        }
                    }
                }

            }
            LanmonitorFlag.ReleaseMutex();
        }
        #endregion

    }
}
