/*
 * Builds and maintains the LAN monitor list, along with language loading and the auto/manual mode
 * and game-profile switching for the application list. Each network card gets a row Grid whose Tag
 * is a string array of name, selection flag ("0"/"1") and colour id. addLanItems creates the rows
 * and removeLanItem prunes them against a snapshot of NetWorkCardInfo. Selection and colour
 * changes are copied into LanmonitorChartList entries, whose fields use the same name, flag,
 * colour order. Access to lan_Monitor_list and LanmonitorChartList is wrapped in LanmonitorFlag,
 * and application rows are walked under app_list_panel_flag. Mode and profile clicks call
 * loadprofile and then reset each row's priorityCB combo box, raising changeTab while they do.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;

using System.Collections.Generic;

namespace GameFirst_IV_4
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        #region #--- LAN Monitor ---#
        /// <summary>
        /// Adds one row for card lanname with icon image path: a Grid 42 high that holds the colour
        /// box, router icon, name label and a hidden colour picker panel. The row starts selected
        /// ("1" with the pressed background) only when lanselectall is true, but no
        /// LanmonitorChartList entry is made here; lan_monitor_list_MouseUp adds those. Each call
        /// claims one free lancolorArray colour for the row. The row is appended last, under
        /// LanmonitorFlag.
        /// </summary>
        void addLanItems(string lanname, string path)
        {
            string[] tmp = null;
            Grid mygrid = new Grid();
            mygrid.Height = 42;
            if (lanselectall == false)
            {
                // Slot 2 stays null until a free colour is found below. This same array object
                // becomes the row Tag, and the click and colour handlers later change it in place.
                tmp = new string[] { lanname, "0", null };

                ImageBrush myImageBrush = new ImageBrush();

                Image tmpimg = new Image();
                tmpimg.Source = new BitmapImage(new Uri((dir + "/images/monitor/list/focus_n.png"), UriKind.RelativeOrAbsolute));

                myImageBrush.ImageSource = tmpimg.Source;

                mygrid.Tag = tmp;
                mygrid.Background = myImageBrush;
            }
            else
            {
                tmp = new string[] { lanname, "1", null };

                ImageBrush myImageBrush = new ImageBrush();

                Image tmpimg = new Image();
                tmpimg.Source = new BitmapImage(new Uri((dir + "/images/monitor/list/focus_d.png"), UriKind.RelativeOrAbsolute));

                myImageBrush.ImageSource = tmpimg.Source;

                mygrid.Tag = tmp;
                mygrid.Background = myImageBrush;
            }

            // Selection is toggled only by MouseUp. Enter, Leave and Down just swap the background
            // image of rows that are not selected.
            mygrid.MouseDown += lan_monitor_list_MouseDown;
            mygrid.MouseEnter += lan_monitor_list_MouseEnter;
            mygrid.MouseLeave += lan_monitor_list_MouseLeave;
            mygrid.MouseUp += lan_monitor_list_MouseUp;

            Image colorbox = new Image();
            
            // lancolorArray rows are read as [1] swatch image path, [2] in-use flag and [3] colour
            // id. The loop claims the first row whose flag is not "true" and marks it "true", so a
            // later call cannot take the same colour.
            int getcolorindex = -1;
            for (int i = 0; i < lancolorArray.Count; i++)
            {
                if (lancolorArray[i][2] != "true")
                {
                    getcolorindex = i;
                    lancolorArray[i][2] = "true";
                    break;
                }
            }
            if (getcolorindex >= 0)
            {
                colorbox.Source = new BitmapImage(new Uri(lancolorArray[getcolorindex][1], UriKind.RelativeOrAbsolute));
                tmp[2] = lancolorArray[getcolorindex][3];
            }
            else
            {
                // When every colour is taken, the box shows colorArray[1]'s image and the Tag
                // keeps a null colour id.
                colorbox.Source = new BitmapImage(new Uri(colorArray[1][1], UriKind.RelativeOrAbsolute));
            }
            

            colorbox.Name = "colorbox";
            colorbox.Height = 13;
            colorbox.Width = 13;
            colorbox.Margin = new Thickness(31, 15, 0, 0);
            colorbox.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            colorbox.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The card name in the Tag is how lancolorBord_MouseUp and lantmpcolor_MouseUp tie
            // this box back to its row.
            colorbox.Tag = lanname;
            colorbox.MouseDown += lancolorBord_MouseDown;
            colorbox.MouseEnter += lancolorBord_MouseEnter;
            colorbox.MouseLeave += lancolorBord_MouseLeave;
            colorbox.MouseUp += lancolorBord_MouseUp;

            Image mask = new Image();
            mask.Name = "colorMask";
            mask.Height = 13;
            mask.Width = 13;
            mask.Margin = new Thickness(31, 15, 0, 0);
            mask.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            mask.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            
            Image routerIcon = new Image();
            routerIcon.Source = new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
            routerIcon.Height = 30;
            routerIcon.Width = 30;
            routerIcon.Margin = new Thickness(70, 6, 0, 0);
            routerIcon.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            routerIcon.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            Label name = new Label();
            name.Content = lanname;
            name.FontFamily = new FontFamily("Arial");
            name.FontSize = 14;
            name.Width = 130;
            name.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#888888");
            name.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            name.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            name.Margin = new Thickness(107, 8, 0, 0);

            // Hidden colour picker for this row. Its Tag is the card name, which
            // lancolorBord_MouseUp compares against to find and show it, and
            // colorSelectPanel_MouseLeave is attached to it.
            Grid colorSelect = new Grid();
            colorSelect.Tag = lanname;
            colorSelect.Width = 183;
            colorSelect.Height = 17;
            ImageBrush tmpimgbrush = new ImageBrush();
            Image colorpanelbg = new Image();
            colorpanelbg.Source = new BitmapImage(new Uri(dir + "/images/monitor/color/colorbox_bg.png", UriKind.RelativeOrAbsolute));
            tmpimgbrush.ImageSource = colorpanelbg.Source;
            colorSelect.Background = tmpimgbrush;
            colorSelect.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            colorSelect.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            // One swatch is made per colorArray entry, but each image is read from
            // lancolorArray[i], so lancolorArray needs at least colorArray.Count entries. Each
            // swatch has a hidden mask image at the same spot, named "mask_" plus the index.
            for (int i = 0; i < colorArray.Count; i++)
            {
                Image tmpcolor = new Image();
                tmpcolor.Name = "_" + i.ToString();
                tmpcolor.Width = 13;
                tmpcolor.Height = 13;
                tmpcolor.Tag = lanname;
                tmpcolor.Source = new BitmapImage(new Uri(lancolorArray[i][1], UriKind.RelativeOrAbsolute));
                // Swatches are 13 wide and step 15 across, leaving a 2-pixel gap: index 0 sits at
                // x=2 and index 3 at 2+45=47.
                tmpcolor.Margin = new Thickness(2 + (i * 15), 2, 0, 0);
                tmpcolor.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tmpcolor.VerticalAlignment = System.Windows.VerticalAlignment.Top;

                // Only lantmpcolor_MouseUp does any work; the other three swatch handlers are
                // empty.
                tmpcolor.MouseDown += lantmpcolor_MouseDown;
                tmpcolor.MouseEnter += lantmpcolor_MouseEnter;
                tmpcolor.MouseLeave += lantmpcolor_MouseLeave;
                tmpcolor.MouseUp += lantmpcolor_MouseUp;

                Image tmpcolormask = new Image();
                tmpcolormask.Name = "mask_" + i.ToString();
                tmpcolormask.Width = 13;
                tmpcolormask.Height = 13;
                tmpcolormask.Tag = lanname;
                tmpcolormask.Source = new BitmapImage(new Uri(dir + "/images/monitor/color/colorbox_mask.png", UriKind.RelativeOrAbsolute));
                tmpcolormask.Margin = new Thickness(2 + (i * 15), 2, 0, 0);
                tmpcolormask.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                tmpcolormask.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                tmpcolormask.Visibility = System.Windows.Visibility.Hidden;

                colorSelect.Children.Add(tmpcolor);
                colorSelect.Children.Add(tmpcolormask);
            }

            colorSelect.Visibility = System.Windows.Visibility.Hidden;
            colorSelect.Margin = new Thickness(50, 25, 0, 0);
            colorSelect.MouseLeave += colorSelectPanel_MouseLeave;


            // The picker is added last, so where it overlaps the colour box, icon or label it
            // draws on top of them.
            mygrid.Children.Add(colorbox);
            mygrid.Children.Add(routerIcon);
            mygrid.Children.Add(name);
            mygrid.Children.Add(colorSelect);

            // Adding the row is serialised by LanmonitorFlag with every other walk of
            // lan_Monitor_list in this class.
            LanmonitorFlag.WaitOne();
            lan_Monitor_list.Children.Add(mygrid);
            LanmonitorFlag.ReleaseMutex();

        }
        /// <summary>
        /// Removes every row whose card name no longer appears in NetWorkCardInfo, except the
        /// "Total" row, which this method never removes. For each removed row, the matching chart
        /// entries get flag "0" and the row's colour is handed back to lancolorArray.
        /// </summary>
        void removeLanItem()
        {
            // The card list is copied under networkcardinfoFlag, and that lock is released before
            // LanmonitorFlag is taken, so this method never holds both mutexes at once.
            List<string[]> getNetworkCardInfo = new List<string[]>();
            networkcardinfoFlag.WaitOne();
            if (NetWorkCardInfo.Count > 0)
            {
                for (int i = 0; i < NetWorkCardInfo.Count; i++)
                {
                    getNetworkCardInfo.Add(NetWorkCardInfo[i]);
                }
            }
            networkcardinfoFlag.ReleaseMutex();

            LanmonitorFlag.WaitOne();
            if (lan_Monitor_list.Children.Count > 0)
            {
                for (int i = 0; i < lan_Monitor_list.Children.Count; i++)
                {
                    if (lan_Monitor_list.Children[i].GetType().Name == "Grid")
                    {
                        Grid GridEL = (Grid)lan_Monitor_list.Children[i];
                        string[] getGridTAG = (string[])GridEL.Tag;
                        bool checkLanExist = false;
                        // With an empty snapshot, checkLanExist stays false for every row,
                        // including "Total"; the name check further down is what keeps that row.
                        if (getNetworkCardInfo.Count > 0)
                        {
                            for (int j = 0; j < getNetworkCardInfo.Count; j++)
                            {
                                if (getGridTAG[0] == getNetworkCardInfo[j][0])
                                {
                                    checkLanExist = true;
                                    break;
                                }
                                else if (getGridTAG[0] == "Total")
                                {
                                    checkLanExist = true;
                                    break;
                                }
                            }
                        }

                        if (!checkLanExist)
                        {
                            string[] tmpArray = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;
                            if (tmpArray[0] != "Total")
                            {
                                tmpArray[1] = "0";
                                // This thread already owns LanmonitorFlag from the outer WaitOne.
                                // A Mutex can be re-acquired by its owner, and the ReleaseMutex
                                // below balances only this inner acquire.
                                LanmonitorFlag.WaitOne();
                                if (LanmonitorChartList.Count > 0)
                                {
                                    for (int j = 0; j < LanmonitorChartList.Count; j++)
                                    {
                                        if (LanmonitorChartList[j][0].ToString() == tmpArray[0])
                                        {
                                            LanmonitorChartList[j][1] = "0";
                                        }
                                    }
                                }
                                LanmonitorFlag.ReleaseMutex();

                                ((Grid)lan_Monitor_list.Children[i]).Tag = tmpArray;

                                //free the row's colour for the next card
                                for (int j = 0; j < lancolorArray.Count; j++)
                                {
                                    // Colours are matched by id ([3]), not by image path.
                                    // Resetting the flag to "false" is what addLanItems treats as
                                    // free.
                                    if (lancolorArray[j][3] == tmpArray[2])
                                    {
                                        lancolorArray[j][2] = "false";
                                    }
                                }
                                // Removing a row shifts the later rows down by one, so i steps
                                // back to examine the row that is now at index i.
                                lan_Monitor_list.Children.Remove(lan_Monitor_list.Children[i]);
                                i--;
                            }
                        }
                    }
                }
            }
            LanmonitorFlag.ReleaseMutex();

        }
        /// <summary>
        /// Applies a swatch clicked in a row's picker. The row's "colorbox" image, matched through
        /// the shared card-name Tag, takes the swatch image. The colour id is found by comparing
        /// the swatch's image path with lancolorArray[][1], then written to the row Tag and to
        /// every chart entry for that card, all under LanmonitorFlag.
        /// </summary>
        private void lantmpcolor_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            string[] getGridTAG = null;
            LanmonitorFlag.WaitOne();
            if (lan_Monitor_list.Children.Count > 0)
            {
                for (int i = 0; i < lan_Monitor_list.Children.Count; i++)
                {
                    if (lan_Monitor_list.Children[i] is Grid)
                    {
                        Grid GridEL = (Grid)lan_Monitor_list.Children[i];
                        getGridTAG = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;
                        for (int j = 0; j < GridEL.Children.Count; j++)
                        {
                            // The null Source check skips a swatch with no image. Only the colour
                            // box of the row whose name equals the swatch Tag is changed.
                            if (GridEL.Children[j] is Image && ((Image)GridEL.Children[j]).Name == "colorbox" && ((Image)sender).Tag.ToString() == ((Image)GridEL.Children[j]).Tag.ToString() && ((Image)sender).Source != null)
                            {
                                ((Image)GridEL.Children[j]).Source = ((Image)sender).Source;

                                // Recovers a path from the image source text by keeping what
                                // follows the last comma and dropping empty '/' segments. For
                                // "x:,,,/images/c1.png" the last part is "/images/c1.png", its
                                // segments are "", "images" and "c1.png", and the result is
                                // "images/c1.png".
                                string[] tmpArray = ((Image)sender).Source.ToString().Split(',');
                                tmpArray = tmpArray[tmpArray.Length-1].Split('/');

                                string tmpstr = null;
                                for (int a = 0; a < tmpArray.Length; a++)
                                {
                                    if (tmpArray[a] != "")
                                    {
                                        if (a < tmpArray.Length - 1)
                                        {
                                            tmpstr = tmpstr + tmpArray[a] + "/";
                                        }
                                        else
                                        {
                                            tmpstr = tmpstr + tmpArray[a];
                                        }
                                    }
                                }

                                // If no lancolorArray path equals the recovered string,
                                // getGridTAG[2] keeps its old id while the box already shows the
                                // new image.
                                for (int a = 0; a < lancolorArray.Count; a++)
                                {
                                    if (lancolorArray[a][1] == tmpstr)
                                    {
                                        getGridTAG[2] = lancolorArray[a][3];
                                        break;
                                    }
                                }
                                //the chart list holds a copy of the tag: give it the new colour too
                                for (int a = 0; a < LanmonitorChartList.Count; a++)
                                {
                                    if (LanmonitorChartList[a][0].ToString() == getGridTAG[0])
                                    {
                                        LanmonitorChartList[a][2] = getGridTAG[2];
                                    }
                                }

                                ((Grid)lan_Monitor_list.Children[i]).Tag = getGridTAG;
                            }
                        }
                    }
                }
            }
            LanmonitorFlag.ReleaseMutex();

            return;
        }

        private void lantmpcolor_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void lantmpcolor_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        private void lantmpcolor_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }

        /// <summary>
        /// Opens the hidden colour picker of the row whose name matches the clicked box's Tag by
        /// making the row's child Grid visible. addLanItems gives each row only that one child
        /// Grid.
        /// </summary>
        private void lancolorBord_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            LanmonitorFlag.WaitOne();
            if (lan_Monitor_list.Children.Count > 0)
            {
                for (int i = 0; i < lan_Monitor_list.Children.Count; i++)
                {
                    if (lan_Monitor_list.Children[i] is Grid)
                    {
                        Grid GridEL = (Grid)lan_Monitor_list.Children[i];
                        string[] getGridTAG = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;
                        if (getGridTAG[0] == ((Image)sender).Tag.ToString())
                        {
                            for (int j = 0; j < GridEL.Children.Count; j++)
                            {
                                if (GridEL.Children[j] is Grid && ((Grid)GridEL.Children[j]).Tag.ToString() == getGridTAG[0])
                                {
                                    ((Grid)GridEL.Children[j]).Visibility = System.Windows.Visibility.Visible;
                                }
                            }
                        }
                    }
                }
            }
            LanmonitorFlag.ReleaseMutex();
        }
        private void lancolorBord_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
        private void lancolorBord_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }
        private void lancolorBord_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {

        }
        /// <summary>
        /// Toggles the row's selection on release. Deselecting sets flag [1] to "0" in every chart
        /// entry for the card. Selecting sets "1" on existing entries, or appends a new {name, "1",
        /// colour id} entry when none exists, so this handler adds at most one entry per card. The
        /// background is not changed here: the pressed image from MouseDown stays, and a deselected
        /// row returns to normal on MouseLeave.
        /// </summary>
        private void lan_monitor_list_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Grid mygrid = (Grid)sender;
            string[] tmp = (string[])((Grid)sender).Tag;
            if (tmp[1] == "1")
            {
                tmp[1] = "0";
                LanmonitorFlag.WaitOne();
                if (LanmonitorChartList.Count > 0)
                {
                    for (int i = 0; i < LanmonitorChartList.Count; i++)
                    {
                        if (LanmonitorChartList[i][0].ToString() == tmp[0])
                        {
                            LanmonitorChartList[i][1] = "0";
                        }
                    }
                }
                LanmonitorFlag.ReleaseMutex();
                mygrid.Tag = tmp;
            }
            else
            {
                tmp[1] = "1";
                object[] chartList = new object[] { tmp[0], tmp[1], tmp[2] };
                LanmonitorFlag.WaitOne();
                bool exist = false;
                for (int i = 0; i < LanmonitorChartList.Count; i++)
                {
                    if (LanmonitorChartList[i][0].ToString() == tmp[0])
                    {
                        LanmonitorChartList[i][1] = "1";
                        exist = true;
                    }
                }
                // The entry built above is appended only when no entry with this name was found,
                // which avoids duplicate chart entries for a card.
                if (!exist)
                {
                    LanmonitorChartList.Add(chartList);
                }
                LanmonitorFlag.ReleaseMutex();
                mygrid.Tag = tmp;
            }
            return;
        }
        /// <summary>
        /// Restores the normal image on leave only for rows that are not selected; selected rows
        /// keep the pressed image set by addLanItems or MouseDown.
        /// </summary>
        private void lan_monitor_list_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Grid mygrid = (Grid)sender;
            string[] tmp = (string[])((Grid)sender).Tag;
            if (tmp[1] != "1")
            {
                ImageBrush myImageBrush = new ImageBrush();

                Image tmpimg = new Image();
                tmpimg.Source = new BitmapImage(new Uri((dir + "/images/monitor/list/focus_n.png"), UriKind.RelativeOrAbsolute));

                myImageBrush.ImageSource = tmpimg.Source;

                mygrid.Background = myImageBrush;
            }

            return;
        }
        /// <summary>
        /// Hover image, again only for rows whose flag is not "1".
        /// </summary>
        private void lan_monitor_list_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Grid mygrid = (Grid)sender;
            string[] tmp = (string[])((Grid)sender).Tag;
            if (tmp[1] != "1")
            {
                ImageBrush myImageBrush = new ImageBrush();

                Image tmpimg = new Image();
                tmpimg.Source = new BitmapImage(new Uri((dir + "/images/monitor/list/focus_o.png"), UriKind.RelativeOrAbsolute));

                myImageBrush.ImageSource = tmpimg.Source;

                mygrid.Background = myImageBrush;
            }
        }
        /// <summary>
        /// Shows the pressed image while the button is down; MouseUp then decides whether the row
        /// becomes selected.
        /// </summary>
        private void lan_monitor_list_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Grid mygrid = (Grid)sender;
            string[] tmp = (string[])((Grid)sender).Tag;
            if (tmp[1] != "1")
            {
                ImageBrush myImageBrush = new ImageBrush();

                Image tmpimg = new Image();
                tmpimg.Source = new BitmapImage(new Uri((dir + "/images/monitor/list/focus_d.png"), UriKind.RelativeOrAbsolute));

                myImageBrush.ImageSource = tmpimg.Source;

                mygrid.Background = myImageBrush;
            }
        }
        #endregion

        #region #--- function ---#
        /// <summary>
        /// Applies a pending language choice. It reads tmplag.ini in user_app_data_dir\database,
        /// takes the value after '=' on its second line, and writes it to language.log, writing
        /// "-1" instead when the value is "1025". tmplag.ini is deleted only after the log write
        /// succeeds, so if the write fails the file stays for a later call. A read failure shows
        /// the message and returns, leaving the file in place.
        /// </summary>
        void getlang()
        {
            if (File.Exists(user_app_data_dir + "\\database\\tmplag.ini"))
            {
                string[] readData = null;
                try
                {
                    StreamReader sr = new StreamReader(user_app_data_dir + "\\database\\tmplag.ini");
                    readData = (sr.ReadToEnd()).Split('\n');
                    sr.Close();
                }
                catch (Exception error)
                {
                    MessageBox.Show("[12614]" + this.GetType().ToString() + Environment.NewLine + error.Message);
                    return;
                }

                // Split('\n') leaves a trailing '\r' on lines with Windows line endings, so it is
                // removed before splitting "key=value". customL[1] is the text between the first
                // and second '='.
                string[] customL = Regex.Replace(readData[1], @"\r", string.Empty).Split('=');
                
                try
                {
                    if (customL[1] != "1025")
                    {
                        StreamWriter createFile = new StreamWriter(user_app_data_dir + "\\database\\language.log", false);
                        if (createFile != null)
                        {
                            createFile.WriteLine(customL[1]);
                            createFile.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write language.log");
                        }
                    }
                    else
                    {
                        StreamWriter createFile = new StreamWriter(user_app_data_dir + "\\database\\language.log", false);
                        if (createFile != null)
                        {
                            createFile.WriteLine("-1");
                            createFile.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write language.log [2]");
                        }
                    }
                      
                    File.Delete(user_app_data_dir + "\\database\\tmplag.ini");
                }
                catch (Exception error)
                {
                    MessageBox.Show("[12651]" + this.GetType().ToString() + Environment.NewLine + error.Message);
                }

            }
        }

        /// <summary>
        /// Reads languageINI.ini from the running assembly's folder, not from user_app_data_dir as
        /// getlang does. The last '='-separated value on the second line is the language code and
        /// on the third line the enable value. Only an enable value of 5 uses the code; any other
        /// value, or a read or parse failure that leaves custom_enable at -1, falls back to
        /// selectLanguage(-1). A non-null dictionary replaces all of the window's merged
        /// dictionaries, and a null one leaves the current ones in place.
        /// </summary>
        void LoadLanguage()
        {
            int custom_enable = -1;
            int custom_enable_code = -1;
            try
            {
                string exeFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

                StreamReader readFile = new StreamReader(exeFolder + "\\database\\\\languageINI.ini");
                string[] readData = (readFile.ReadToEnd()).Split('\n');
                readFile.Close();
                string[] enable_code = Regex.Replace(readData[1], @"\r", string.Empty).Split('=');
                // Because the last element is taken, "a=b=7" still yields 7. A non-numeric value
                // makes Convert.ToInt32 throw into the catch below.
                custom_enable_code = System.Convert.ToInt32(enable_code[enable_code.Length - 1]);

                string[] customEN = Regex.Replace(readData[2], @"\r", string.Empty).Split('=');
                custom_enable = System.Convert.ToInt32(customEN[customEN.Length - 1]);

            }
            catch (Exception error)
            {
                System.Windows.MessageBox.Show("[12680]" + this.GetType().ToString() + Environment.NewLine + error.Message);
            }

            if (custom_enable == 5)
            {
                language tmp = new language();
                if (tmp.selectLanguage(custom_enable_code) != null)
                {
                    if (this.Resources.MergedDictionaries.Count > 0)
                    {
                        this.Resources.MergedDictionaries.Clear();
                    }
                    this.Resources.MergedDictionaries.Add(tmp.selectLanguage(custom_enable_code));
                }

            }
            else
            {
                language tmp = new language();
                if (tmp.selectLanguage(-1) != null)
                {
                    if (this.Resources.MergedDictionaries.Count > 0)
                    {
                        this.Resources.MergedDictionaries.Clear();
                    }
                    this.Resources.MergedDictionaries.Add(tmp.selectLanguage(-1));
                }
            }
        }

        /// <summary>
        /// Rebuilds the priorityCB combo box of every application row to match modeselect. "auto"
        /// leaves a single item (priority_auto) selected. "manual" fills the five items priority_0
        /// to priority_4 and then applies the game profile through clickGame. Any other value does
        /// nothing. changeTab is raised for each rebuild and lowered afterwards, the same guard
        /// clickGame uses while it changes selections.
        /// </summary>
        void modecontrolfunction()
        {
            switch (modeselect)
            {
                case "auto":
                    changeTab = true;
                    app_list_panel_flag.WaitOne();
                    foreach (var chkbox in app_list_panel.Children)
                    {
                        if (chkbox.GetType().Name == "Grid")
                        {
                            foreach (UIElement item in (chkbox as Grid).Children)
                            {
                                // Only combo boxes named "priorityCB" are touched, and each item's
                                // text is the resource string passed through cutPriorityString.
                                if ((item is System.Windows.Controls.ComboBox) && ((System.Windows.Controls.ComboBox)item).Name == "priorityCB")
                                {
                                    ((System.Windows.Controls.ComboBox)item).Items.Clear();
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_auto").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[0];
                                }
                            }
                        }
                    }
                    app_list_panel_flag.ReleaseMutex();
                    changeTab = false;
                    break;
                case "manual":
                    changeTab = true;
                    app_list_panel_flag.WaitOne();
                    foreach (var chkbox in app_list_panel.Children)
                    {
                        if (chkbox.GetType().Name == "Grid")
                        {
                            foreach (UIElement item in (chkbox as Grid).Children)
                            {
                                // After the five items are added, Items[2], the middle one, is
                                // selected as a default that clickGame may then override.
                                if ((item is System.Windows.Controls.ComboBox) && ((System.Windows.Controls.ComboBox)item).Name == "priorityCB")
                                {
                                    ((System.Windows.Controls.ComboBox)item).Items.Clear();
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_0").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_1").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_2").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_3").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).Items.Add(cutPriorityString(this.FindResource("priority_4").ToString()));
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[2];
                                }
                            }
                        }
                    }
                    app_list_panel_flag.ReleaseMutex();

                    // clickGame runs after the panel mutex is released and after every combo has
                    // five items, because it only sets selections on combos with exactly five.
                    clickGame();

                    changeTab = false;
                    break;
                default:
                    break;
            }
        }

        //order the application rows (Grid, Tag = app name) by sort_mode
        void sortFunction()
        {
            // app_list_panel_flag is held for the whole reorder and released in finally, so an
            // exception inside still frees the mutex.
            app_list_panel_flag.WaitOne();
            try
            {
                List<Grid> rows = new List<Grid>();
                for (int i = 0; i < app_list_panel.Children.Count; i++)
                {
                    if (app_list_panel.Children[i] is Grid)
                    {
                        rows.Add((Grid)app_list_panel.Children[i]);
                    }
                }
                List<Grid> sorted = new List<Grid>(rows);
                // Only "name" sorts. For any other sort_mode, sorted stays equal to rows and the
                // panel is left untouched.
                if (sort_mode == "name")
                {
                    // Insertion sort by Tag text, ordinal and case-insensitive; the strict > 0
                    // keeps rows with equal names in their current order. For tags "b", "A", "c":
                    // at i=1 "b" is greater than "A" and moves right, giving "A", "b", "c"; at i=2
                    // "b" is not greater than "c", so nothing moves.
                    for (int i = 1; i < sorted.Count; i++)
                    {
                        Grid row = sorted[i];
                        int j = i - 1;
                        while (j >= 0 && String.Compare(sorted[j].Tag.ToString(), row.Tag.ToString(), StringComparison.OrdinalIgnoreCase) > 0)
                        {
                            sorted[j + 1] = sorted[j];
                            j--;
                        }
                        sorted[j + 1] = row;
                    }
                }
                // Rows are reordered only when at least one changed position. Then every row is
                // removed and re-added in sorted order, which also places them all after any
                // non-Grid children of the panel.
                for (int i = 0; i < rows.Count; i++)
                {
                    if (rows[i] != sorted[i])
                    {
                        for (int j = 0; j < sorted.Count; j++)
                        {
                            app_list_panel.Children.Remove(sorted[j]);
                            app_list_panel.Children.Add(sorted[j]);
                        }
                        break;
                    }
                }
            }
            finally
            {
                app_list_panel_flag.ReleaseMutex();
            }
        }

        //apply sort_mode at start
        void sortmode_selected_function()
        {
            sortFunction();
        }
        #endregion

        #region #--- Mode function ---#
        /// <summary>
        /// Auto button image while pressed; nothing changes when auto is already the mode.
        /// </summary>
        private void automode_down(object sender, MouseButtonEventArgs e)
        {
            if (modeselect != "auto")
            {
                mode_auto_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Hover uses the same mode_d image as MouseDown for the inactive mode button.
        /// </summary>
        private void automode_enter(object sender, MouseEventArgs e)
        {
            if (modeselect != "auto")
            {
                mode_auto_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Returns to the normal image on leave, unless auto is the current mode.
        /// </summary>
        private void automode_leave(object sender, MouseEventArgs e)
        {
            if (modeselect != "auto")
            {
                mode_auto_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_n.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Switches to auto mode: auto gets mode_d and manual gets mode_o, then the label colours,
        /// tab and title are set. loadprofile runs before modecontrolfunction, so the combo boxes
        /// are rebuilt after the profile is loaded. Clicking when auto is already active does
        /// nothing.
        /// </summary>
        private void automode_up(object sender, MouseButtonEventArgs e)
        {
            if (modeselect != "auto")
            {
                modeselect = "auto";
                mode_auto_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
                mode_manual_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_o.png"), UriKind.RelativeOrAbsolute));
                mode_auto.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF981818");
                mode_manual.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF333333");
                mode_select.SelectedItem = auto_tab;
                title_name.Content = this.FindResource("intelligent_title").ToString();

                loadprofile();
                

                modecontrolfunction();

                // writestatus receives the new mode and "1" when onoff is true, otherwise "0".
                if (onoff)
                    writestatus(modeselect,"1");
                else
                    writestatus(modeselect,"0");
            }
        }

        /// <summary>
        /// Manual button image while pressed, only when manual is not already the mode.
        /// </summary>
        private void manual_down(object sender, MouseButtonEventArgs e)
        {
            if (modeselect != "manual")
            {
                mode_manual_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
            }
        }

        private void manual_enter(object sender, MouseEventArgs e)
        {
            if (modeselect != "manual")
            {
                mode_manual_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Returns to the normal image on leave, unless manual is the current mode.
        /// </summary>
        private void manual_leave(object sender, MouseEventArgs e)
        {
            if (modeselect != "manual")
            {
                mode_manual_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_n.png"), UriKind.RelativeOrAbsolute));
            }
        }

        /// <summary>
        /// Mirror of automode_up for manual mode. The "manual" branch of modecontrolfunction ends
        /// in clickGame, so the game profile priorities are applied too. Unlike automode_up, this
        /// handler makes no writestatus call.
        /// </summary>
        private void manual_up(object sender, MouseButtonEventArgs e)
        {
            if (modeselect != "manual")
            {
                modeselect = "manual";
                mode_manual_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_d.png"), UriKind.RelativeOrAbsolute));
                mode_auto_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeswitch/mode_o.png"), UriKind.RelativeOrAbsolute));
                mode_manual.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF981818");
                mode_auto.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF333333");
                mode_select.SelectedItem = manual_tab;

                loadprofile();

                modecontrolfunction();

            }
        }

        /// <summary>
        /// Pressed image and highlighted label, only while game is not the current profile.
        /// </summary>
        private void gamemode_down(object sender, MouseButtonEventArgs e)
        {
            if (profileselect != "game")
            {
                profile_game_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeprofile/Game/game_d.png"), UriKind.RelativeOrAbsolute));
                profile_game.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF981818");
            }
        }

        private void gamemode_enter(object sender, MouseEventArgs e)
        {
            if (profileselect != "game")
            {
                profile_game_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeprofile/Game/game_o.png"), UriKind.RelativeOrAbsolute));
                profile_game.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF981818");
            }
        }

        /// <summary>
        /// Restores the normal image and grey label on leave, unless game is selected.
        /// </summary>
        private void gamemode_leave(object sender, MouseEventArgs e)
        {
            if (profileselect != "game")
            {
                profile_game_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeprofile/Game/game_n.png"), UriKind.RelativeOrAbsolute));
                profile_game.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF333333");
            }
        }

        /// <summary>
        /// Release always runs clickGame, even when game is already selected, so the profile is
        /// reloaded and the priorities are reapplied.
        /// </summary>
        private void gamemode_up(object sender, MouseButtonEventArgs e)
        {
            clickGame();
        }

        /// <summary>
        /// Selects the game profile, reloads it and sets each application row's priority from
        /// gamemode_List. Only priorityCB combos with exactly five items are changed, so in auto
        /// mode, where each combo holds one item, selections stay as they are.
        /// </summary>
        private void clickGame()
        {
            profileselect = "game";
            profile_game_btn.Source = new BitmapImage(new Uri((dir + "/images/application/modeprofile/Game/game_d.png"), UriKind.RelativeOrAbsolute));
            profile_game.Foreground = (System.Windows.Media.Brush)new BrushConverter().ConvertFrom("#FF981818");

            // loadprofile runs before the loop below reads gamemode_List.
            loadprofile();

            //each row's priority from the game profile, without the user profile writes
            changeTab = true;
            app_list_panel_flag.WaitOne();
            foreach (var chkbox in app_list_panel.Children)
            {
                if (chkbox.GetType().Name == "Grid")
                {
                    foreach (UIElement item in (chkbox as Grid).Children)
                    {
                        // Items.Count == 5 limits this to five-item combos, such as those built by
                        // the manual branch of modecontrolfunction.
                        if ((item is System.Windows.Controls.ComboBox) && ((System.Windows.Controls.ComboBox)item).Name == "priorityCB" && ((System.Windows.Controls.ComboBox)item).Items.Count == 5)
                        {
                            string priority = "3";
                            // gamemode_List entries are "name;priority", and the first entry whose
                            // name equals the combo's Tag wins. A missing entry, or one with
                            // nothing after the ';', keeps the default "3".
                            for (int i = 0; i < gamemode_List.Count; i++)
                            {
                                string[] arrTxt = gamemode_List[i].Split(';');
                                if (arrTxt[0] == ((System.Windows.Controls.ComboBox)item).Tag.ToString())
                                {
                                    if (arrTxt.Length > 1)
                                    {
                                        priority = arrTxt[1];
                                    }
                                    break;
                                }
                            }
                            // Priorities "1" to "5" map to items 0 to 4, so an entry "X;1" selects
                            // Items[0]. The default "3" and any other value select Items[2].
                            switch (priority)
                            {
                                case "1":
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[0];
                                    break;
                                case "2":
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[1];
                                    break;
                                case "3":
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[2];
                                    break;
                                case "4":
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[3];
                                    break;
                                case "5":
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[4];
                                    break;
                                default:
                                    ((System.Windows.Controls.ComboBox)item).SelectedItem = ((System.Windows.Controls.ComboBox)item).Items[2];
                                    break;
                            }
                        }
                    }
                }
            }
            app_list_panel_flag.ReleaseMutex();
            changeTab = false;
        }
        #endregion
    }
}
