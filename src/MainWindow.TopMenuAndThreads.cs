/*
 * Runs the main window's custom title bar and background work. The top buttons swap between
 * normal, hover and pressed images; close hides the window to a tray icon, update reports machine
 * details and fetches version data, and help and update build popup grids in code on main_grid
 * behind the onoff_mask overlay. startThreadPool starts the background threads, each calling one
 * step in an endless loop. Most of those steps post UI work to the Dispatcher, while datareceive
 * refreshes the adapter, LAN colour, process and session lists under mutexes. startThreadPool
 * creates notifiyicon, so it must run before the close button is used.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Forms;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using C1.WPF;
using System.Diagnostics;
using System.Net;
using System.Net.NetworkInformation;
using System.Management;
using Microsoft.VisualBasic.Devices;
using System.Windows.Markup;

namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    public partial class MainWindow : Window
    {
        // ################################# top menu start ################################# //

        private void DbautoUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            //Store automode database

            string[] data = ((System.Windows.Forms.WebBrowser)sender).DocumentText.Split(';');

            // Each ';'-separated record becomes one row of ','-separated fields: a page text of
            // "a,b;c,d" gives the rows ["a","b"] and ["c","d"]. A trailing ';' adds a last row
            // holding one empty string.
            List<string[]> getData = new List<string[]>();

            // Every record is kept, empty ones included, so the row count always equals the number
            // of ';' separators plus one.
            for(int i=0;i<data.Length;i++)
            {
                string[] apdata = data[i].Split(',');
                getData.Add(apdata);
            }

            // The automode table is emptied before the insert, so it ends up holding only the rows
            // from this page, with no merge with older content.
            defualtValue.deleteallData("automode", defualtValue.dbconn());
            defualtValue.insertData(getData, "automode", defualtValue.dbconn());
        }

        /// <summary>
        /// DragMove throws when the left button is no longer down by the time it runs. The empty
        /// catch ignores that, so a quick click on the title area does nothing instead of failing.
        /// </summary>
        private void Windows_title_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            /**
             * Name:    Windows_title_MouseLeftButtonDown
             * Synopsis:Main window drag function.
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            try
            {
                this.DragMove();
            }
            catch
            {

            }
        }
        /// <summary>
        /// Each top button has a set of images: _n for normal, _o for hover and _d for pressed. The
        /// enter, leave, down and up handlers below only swap among them; the up handler also does
        /// the button's action.
        /// </summary>
        private void close_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            close_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_o.png", UriKind.RelativeOrAbsolute));
        }
        private void close_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            close_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_n.png", UriKind.RelativeOrAbsolute));
        }
        private void close_btn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            close_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_d.png", UriKind.RelativeOrAbsolute));
        }
        private void close_btn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // On release the hover image comes back, because the pointer is still over the button.
            close_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_o.png", UriKind.RelativeOrAbsolute));
            // The close button only hides the window and never ends the process. The tray icon
            // becomes the way back, so notifiyicon must already exist, which startThreadPool
            // ensures.
            this.Visibility = System.Windows.Visibility.Hidden;
            notifiyicon.Visible = true;
        }
        private void min_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            min_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/min/mini_o.png", UriKind.RelativeOrAbsolute));
        }
        private void min_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            min_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/min/mini_n.png", UriKind.RelativeOrAbsolute));
        }
        private void min_btn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            min_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/min/mini_d.png", UriKind.RelativeOrAbsolute));
        }
        private void min_btn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Minimising uses the ordinary WindowState, so the taskbar restores the window.
            min_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/min/mini_o.png", UriKind.RelativeOrAbsolute));
            this.WindowState = WindowState.Minimized;
        }
        private void update_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            update_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/update/update_o.png", UriKind.RelativeOrAbsolute));
        }
        private void update_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            update_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/update/update_n.png", UriKind.RelativeOrAbsolute));
        }
        private void update_btn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            update_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/update/update_o.png", UriKind.RelativeOrAbsolute));
            // The update check starts on release rather than on press, like the other top buttons.
            updatefunction();
        }
        private void update_btn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            update_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/update/update_d.png", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Starts two requests that don't wait for each other: a fire-and-forget GET reporting
        /// machine info, and a hidden WebBrowser that loads the version data and hands it to
        /// checkUpdate_Navigated.
        /// </summary>
        private void updatefunction()
        {
            // The info string is put into the query as it is, so it reaches the server as the
            // ';'-joined version and board fields.
            string postString = getupdateInfo();

            // VersionServer comes from the AppSettings section of the application config and is
            // the base address for every server path in this file.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["VersionServer"] + "/update/sendInfo.php?info=" + postString);

            httpWebRequest.Method = "GET";
            // BeginGetResponse returns at once, so the UI thread never blocks on this report. The
            // request object travels as AsyncState so the callback can end the same request.
            httpWebRequest.BeginGetResponse(new AsyncCallback(sendInfo_Completed), httpWebRequest);

            // A WinForms WebBrowser is used to fetch the page; its DocumentText is read by the
            // completion handler.
            System.Windows.Forms.WebBrowser dbautoUpdate = new System.Windows.Forms.WebBrowser();
            dbautoUpdate.Navigate(System.Configuration.ConfigurationManager.AppSettings["VersionServer"] + "/update/getversiondata.php");
            // The handler can be attached after Navigate because DocumentCompleted is raised later
            // through this thread's message loop, not inside the Navigate call.
            dbautoUpdate.DocumentCompleted += new WebBrowserDocumentCompletedEventHandler(checkUpdate_Navigated);
        }
        /// <summary>
        /// This callback runs on a thread-pool thread, not the UI thread, so it must not touch any
        /// WPF element directly.
        /// </summary>
        private void sendInfo_Completed(IAsyncResult result)
        {
            //the machine info report needs no answer: close the response, or drop the error when the server can't be reached
            try
            {
                ((HttpWebRequest)result.AsyncState).EndGetResponse(result).Close();
            }
            catch (WebException)
            {
            }
        }
        /// <summary>
        /// Builds "version;maker;product" from VerID and the WMI Win32_BaseBoard class. If WMI
        /// fails, the empty catch leaves both board fields empty, giving VerID followed by ";;".
        /// </summary>
        private string getupdateInfo()
        {
            //version;board maker;board product
            string manufacturer = "";
            string product = "";
            try
            {
                // Only the two needed properties are selected. Both searcher and result collection
                // are disposed by using, because they hold WMI (COM) resources.
                using (ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT Manufacturer, Product FROM Win32_BaseBoard"))
                using (ManagementObjectCollection boards = searcher.Get())
                {
                    // If WMI returns more than one board object, each one overwrites the fields,
                    // so the last board returned is the one reported.
                    foreach (ManagementObject board in boards)
                    {
                        manufacturer = Convert.ToString(board["Manufacturer"]);
                        product = Convert.ToString(board["Product"]);
                    }
                }
            }
            catch
            {

            }
            // Example: with VerID "v", maker "M" and product "P" the result is "v;M;P", which
            // updatefunction appends after "info=".
            return VerID + ";" + manufacturer + ";" + product;
        }
        /// <summary>
        /// Same normal, hover and pressed image scheme as the other top buttons, here for help.
        /// </summary>
        private void help_btn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            help_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/help/help_d.png", UriKind.RelativeOrAbsolute));
        }
        private void help_btn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            help_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/help/help_o.png", UriKind.RelativeOrAbsolute));
        }
        private void help_btn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            help_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/help/help_n.png", UriKind.RelativeOrAbsolute));
        }
        private void help_btn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            help_btn.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/help/help_o.png", UriKind.RelativeOrAbsolute));
            // The help popup is built fresh on every release; helpclosepopup_MouseUp removes it
            // again by name.
            helpfunction();
        }
        /// <summary>
        /// Process.Start with a web address opens it in the user's default browser; both the help
        /// popup's more image and its text label call this.
        /// </summary>
        private void more_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            System.Diagnostics.Process.Start(System.Configuration.ConfigurationManager.AppSettings["VersionServer"] + "/qanda/");
        }
        /// <summary>
        /// Hides the overlay, then removes every Grid child of main_grid named help_pop_window, so
        /// the popup is found by name and no field has to hold on to it.
        /// </summary>
        private void helpclosepopup_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            onoff_mask.Visibility = Visibility.Hidden;
            for (int i = 0; i < main_grid.Children.Count; i++)
            {
                if (main_grid.Children[i] is Grid)
                {
                    if (((Grid)main_grid.Children[i]).Name == "help_pop_window")
                    {
                        main_grid.Children.Remove(main_grid.Children[i]);
                    }
                }
            }
        }
        /// <summary>
        /// Creates a 779 by 290 popup at a fixed offset of (114,165) inside main_grid. The mask is
        /// shown behind it so the rest of the window can't be clicked while it is open.
        /// </summary>
        private void helpfunction()
        {
            onoff_mask.Visibility = Visibility.Visible;

            // The Name is the only link between this grid and helpclosepopup_MouseUp; renaming it
            // here breaks closing.
            Grid confirmgrid = new Grid();
            confirmgrid.Name = "help_pop_window";
            System.Windows.Media.ImageBrush ib = new System.Windows.Media.ImageBrush();
            System.Windows.Controls.Image img = new System.Windows.Controls.Image();
            img.Source = new BitmapImage(new Uri(dir + "/images/popup/size_1.png", UriKind.RelativeOrAbsolute));
            ib.ImageSource = img.Source;
            confirmgrid.Background = ib;
            // These sizes match the size_1.png background; the child margins below are measured
            // from this grid's top-left corner.
            confirmgrid.Width = 779;
            confirmgrid.Height = 290;
            confirmgrid.Margin = new Thickness(114, 165, 0, 0);
            confirmgrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            confirmgrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //Close popup button
            System.Windows.Controls.Image closepopupimg = new System.Windows.Controls.Image();
            closepopupimg.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_n.png", UriKind.RelativeOrAbsolute));
            closepopupimg.Width = 22;
            closepopupimg.Height = 22;
            // 721 + 22 = 743 puts the close button inside the 779-wide popup near its right edge.
            closepopupimg.Margin = new Thickness(721, 23, 0, 0);
            closepopupimg.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            closepopupimg.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            closepopupimg.MouseDown += new MouseButtonEventHandler(closepopup_MouseDown);
            closepopupimg.MouseEnter += new System.Windows.Input.MouseEventHandler(closepopup_MouseEnter);
            closepopupimg.MouseLeave += new System.Windows.Input.MouseEventHandler(closepopup_MouseLeave);
            // Press and hover use the shared close-image handlers, but release calls the
            // help-specific remover, so only help_pop_window is taken away.
            closepopupimg.MouseUp += new MouseButtonEventHandler(helpclosepopup_MouseUp);

            //content
            System.Windows.Controls.Image contentimg = new System.Windows.Controls.Image();
            contentimg.Source = new BitmapImage(new Uri(dir + "/images/popup/help_content.png", UriKind.RelativeOrAbsolute));
            contentimg.Width = 339;
            contentimg.Height = 102;
            contentimg.Margin = new Thickness(50, 100, 0, 0);
            contentimg.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            contentimg.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //item1
            System.Windows.Controls.Label item1 = new System.Windows.Controls.Label();
            // FindResource looks the text up in the window's resource dictionaries and throws if
            // the key is missing, so every help_item key must exist in each language resource.
            item1.Content = this.FindResource("help_item1").ToString();
            item1.FontFamily = new System.Windows.Media.FontFamily("Arial");
            item1.FontSize = 14;
            item1.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            item1.Margin = new Thickness(380, 80, 0, 0);
            item1.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            item1.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //item2
            System.Windows.Controls.Label item2 = new System.Windows.Controls.Label();
            item2.Content = this.FindResource("help_item2").ToString();
            item2.FontFamily = new System.Windows.Media.FontFamily("Arial");
            item2.FontSize = 14;
            item2.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            item2.Margin = new Thickness(380, 100, 0, 0);
            item2.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            item2.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //item4
            System.Windows.Controls.Label item4 = new System.Windows.Controls.Label();
            item4.Content = this.FindResource("help_item4").ToString();
            item4.FontFamily = new System.Windows.Media.FontFamily("Arial");
            item4.FontSize = 14;
            item4.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            item4.Margin = new Thickness(380, 120, 0, 0);
            item4.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            item4.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //item5
            System.Windows.Controls.Label item5 = new System.Windows.Controls.Label();
            item5.Content = this.FindResource("help_item5").ToString();
            item5.FontFamily = new System.Windows.Media.FontFamily("Arial");
            item5.FontSize = 14;
            item5.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            item5.Margin = new Thickness(380, 140, 0, 0);
            item5.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            item5.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //item6
            TextBlock item6 = new TextBlock();
            // Unlike the Label items, item6 is a 380-wide TextBlock with wrapping, so longer text
            // flows onto more lines below y = 160 instead of being cut off.
            item6.Text = this.FindResource("help_item6").ToString();
            item6.FontFamily = new System.Windows.Media.FontFamily("Arial");
            item6.FontSize = 14;
            item6.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            item6.Margin = new Thickness(380, 160, 0, 0);
            item6.Width = 380;
            item6.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            item6.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The four Label items sit 20 units apart, from y = 80 to y = 140 at x = 380, and
            // item6 continues the column at y = 160.
            item6.TextWrapping = TextWrapping.Wrap;

            //more button
            System.Windows.Controls.Image morebtn = new System.Windows.Controls.Image();
            morebtn.Width = 103;
            morebtn.Height = 20;
            morebtn.Source = new BitmapImage(new Uri(dir + "/images/popup/button/n.png", UriKind.RelativeOrAbsolute));
            morebtn.Margin = new Thickness(620, 240, 0, 0);
            morebtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            morebtn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            morebtn.MouseDown += new MouseButtonEventHandler(yesbtn_MouseDown);
            morebtn.MouseEnter += new System.Windows.Input.MouseEventHandler(yesbtn_MouseEnter);
            morebtn.MouseLeave += new System.Windows.Input.MouseEventHandler(yesbtn_MouseLeave);
            // The more image reuses the yes-button image handlers; those handlers cast sender to
            // Image, so they can only be attached to Image controls.
            morebtn.MouseUp += new MouseButtonEventHandler(more_MouseUp);

            //more button text
            System.Windows.Controls.Label morebtntxt = new System.Windows.Controls.Label();
            morebtntxt.Content = this.FindResource("help_btn").ToString();
            morebtntxt.FontFamily = new System.Windows.Media.FontFamily("Arial");
            morebtntxt.FontSize = 14;
            morebtntxt.Width = 103;
            morebtntxt.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            morebtntxt.Margin = new Thickness(620, 236, 0, 0);
            morebtntxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            morebtntxt.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            morebtntxt.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
            morebtntxt.VerticalContentAlignment = VerticalAlignment.Center;
            // The label lies on top of the image and would take the clicks over its area, so it
            // gets the same release handler to make the text clickable too.
            morebtntxt.MouseUp += new MouseButtonEventHandler(more_MouseUp);


            // Children added later are drawn on top, so this order keeps each label above its
            // button image and everything above the background brush.
            confirmgrid.Children.Add(closepopupimg);
            confirmgrid.Children.Add(contentimg);
            confirmgrid.Children.Add(item1);
            confirmgrid.Children.Add(item2);
            confirmgrid.Children.Add(item4);
            confirmgrid.Children.Add(item5);
            confirmgrid.Children.Add(item6);
            confirmgrid.Children.Add(morebtn);
            confirmgrid.Children.Add(morebtntxt);

            // The popup only appears once it is added to main_grid; until then nothing built above
            // is visible.
            main_grid.Children.Add(confirmgrid);
        }
        private void addUpdateGrid(string state)
        {
            //update popup: "update" (with a yes button), "noupdate", "nointernet", "download"
            updateclosepopup_MouseUp(null, null);
            // The earlier updateclosepopup_MouseUp(null, null) call removes any update popup
            // already shown, so calling this again with a new state replaces the popup rather than
            // stacking a second one.
            onoff_mask.Visibility = Visibility.Visible;

            Grid confirmgrid = new Grid();
            confirmgrid.Name = "update_pop_window";
            System.Windows.Media.ImageBrush ib = new System.Windows.Media.ImageBrush();
            ib.ImageSource = new BitmapImage(new Uri(dir + "/images/popup/size_1.png", UriKind.RelativeOrAbsolute));
            confirmgrid.Background = ib;
            confirmgrid.Width = 779;
            confirmgrid.Height = 290;
            confirmgrid.Margin = new Thickness(114, 165, 0, 0);
            confirmgrid.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            confirmgrid.VerticalAlignment = System.Windows.VerticalAlignment.Top;

            //Close popup button
            System.Windows.Controls.Image closepopupimg = new System.Windows.Controls.Image();
            closepopupimg.Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_n.png", UriKind.RelativeOrAbsolute));
            closepopupimg.Width = 22;
            closepopupimg.Height = 22;
            closepopupimg.Margin = new Thickness(721, 23, 0, 0);
            closepopupimg.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            closepopupimg.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            closepopupimg.MouseDown += new MouseButtonEventHandler(closepopup_MouseDown);
            closepopupimg.MouseEnter += new System.Windows.Input.MouseEventHandler(closepopup_MouseEnter);
            closepopupimg.MouseLeave += new System.Windows.Input.MouseEventHandler(closepopup_MouseLeave);
            // Closing through this button removes only grids named update_pop_window.
            closepopupimg.MouseUp += new MouseButtonEventHandler(updateclosepopup_MouseUp);
            confirmgrid.Children.Add(closepopupimg);

            //message
            string message = "update_downloading";
            // Any state not matched here, including "download", keeps the default key
            // update_downloading.
            switch (state)
            {
                case "update":
                    message = "update_available";
                    break;
                case "noupdate":
                    message = "update_none";
                    break;
                case "nointernet":
                    message = "update_nointernet";
                    break;
            }
            System.Windows.Controls.Label messagelabel = new System.Windows.Controls.Label();
            // The chosen key is looked up in the window resources; a missing key throws before the
            // popup is added.
            messagelabel.Content = this.FindResource(message).ToString();
            messagelabel.FontFamily = new System.Windows.Media.FontFamily("Arial");
            messagelabel.FontSize = 16;
            messagelabel.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
            messagelabel.Margin = new Thickness(50, 110, 0, 0);
            messagelabel.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            messagelabel.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            confirmgrid.Children.Add(messagelabel);

            // Only the "update" state gets a button; the other states show the message and the
            // close button only.
            if (state == "update")
            {
                //yes button
                System.Windows.Controls.Image yesbtn = new System.Windows.Controls.Image();
                yesbtn.Width = 103;
                yesbtn.Height = 20;
                yesbtn.Source = new BitmapImage(new Uri(dir + "/images/popup/button/n.png", UriKind.RelativeOrAbsolute));
                yesbtn.Margin = new Thickness(620, 240, 0, 0);
                yesbtn.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                yesbtn.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                yesbtn.MouseDown += new MouseButtonEventHandler(yesbtn_MouseDown);
                yesbtn.MouseEnter += new System.Windows.Input.MouseEventHandler(yesbtn_MouseEnter);
                yesbtn.MouseLeave += new System.Windows.Input.MouseEventHandler(yesbtn_MouseLeave);
                // Both the yes image and its label call updateyesbtn_MouseUp, so a click on either
                // starts getUpdateData.
                yesbtn.MouseUp += new MouseButtonEventHandler(updateyesbtn_MouseUp);

                System.Windows.Controls.Label yesbtntxt = new System.Windows.Controls.Label();
                yesbtntxt.Content = this.FindResource("update_yes").ToString();
                yesbtntxt.FontFamily = new System.Windows.Media.FontFamily("Arial");
                yesbtntxt.FontSize = 14;
                yesbtntxt.Width = 103;
                yesbtntxt.Foreground = new SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
                yesbtntxt.Margin = new Thickness(620, 236, 0, 0);
                yesbtntxt.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                yesbtntxt.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                yesbtntxt.HorizontalContentAlignment = System.Windows.HorizontalAlignment.Center;
                yesbtntxt.VerticalContentAlignment = VerticalAlignment.Center;
                yesbtntxt.MouseUp += new MouseButtonEventHandler(updateyesbtn_MouseUp);

                confirmgrid.Children.Add(yesbtn);
                confirmgrid.Children.Add(yesbtntxt);
            }

            // Added last, so the popup is drawn above the mask and the rest of main_grid.
            main_grid.Children.Add(confirmgrid);
        }
        /// <summary>
        /// Both parameters are unused, which is why addUpdateGrid can call this with null, null.
        /// </summary>
        private void updateclosepopup_MouseUp(object sender, System.Windows.Input.MouseEventArgs e)
        {
            onoff_mask.Visibility = Visibility.Hidden;
            // Walking from the end means a removal only shifts children already checked, so no
            // update_pop_window grid is skipped.
            for (int i = main_grid.Children.Count - 1; i >= 0; i--)
            {
                if (main_grid.Children[i] is Grid && ((Grid)main_grid.Children[i]).Name == "update_pop_window")
                {
                    main_grid.Children.Remove(main_grid.Children[i]);
                }
            }
        }
        /// <summary>
        /// Moving on from the popup to the download is left entirely to getUpdateData; this handler
        /// neither closes nor changes the popup.
        /// </summary>
        private void updateyesbtn_MouseUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            getUpdateData();
        }
        /// <summary>
        /// Shared image swaps for the dynamically built popup close buttons. Sender must be an
        /// Image, or the cast throws.
        /// </summary>
        private void closepopup_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_d.png", UriKind.RelativeOrAbsolute));
        }
        private void closepopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_o.png", UriKind.RelativeOrAbsolute));
        }
        private void closepopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/mainbutton/close/max_n.png", UriKind.RelativeOrAbsolute));
        }
        /// <summary>
        /// Shared image swaps for popup buttons made from the popup/button images, used by both the
        /// help more button and the update yes button.
        /// </summary>
        private void yesbtn_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/popup/button/d.png", UriKind.RelativeOrAbsolute));
        }
        private void yesbtn_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/popup/button/o.png", UriKind.RelativeOrAbsolute));
        }
        private void yesbtn_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            ((System.Windows.Controls.Image)sender).Source = new BitmapImage(new Uri(dir + "/images/popup/button/n.png", UriKind.RelativeOrAbsolute));
        }

        // ################################# top menu  end ################################# //
        private void setDefault()
        {
            // Selecting the "app" tab is done by storing the name in tabselect and letting
            // resettab rebuild the tab view from it.
            tabselect = "app";
            resettab(tabselect);
        }

        // ################################# thread start #####################################
        private void startThreadPool()
        {
            /**
             * Name:    Startthreadpool
             * Synopsis:Thread control function.
             * 
             * Tester:  No.
             * 
             * Description: none.
             */

            //----> Application tab start

            ApplicationThread = new Thread(new ThreadStart(application_add_List)); //set thread
            // Background threads don't keep the process alive, so these endless loops end with the
            // application without any stop call.
            ApplicationThread.IsBackground = true;
            ApplicationThread.Start(); //start thread
            //----> Application tab end

            //----> bandwidth control tab start
            ApplicationMonitorThread = new Thread(new ThreadStart(application_control_List)); //set thread
            ApplicationMonitorThread.IsBackground = true;
            ApplicationMonitorThread.Start(); //start thread
            //----> bandwidth control tab end
            
            //----> Monitor tab start
            MonitorThread = new Thread(new ThreadStart(monitor_add_list)); //set thread
            MonitorThread.IsBackground = true;
            MonitorThread.Start(); //start thread

            // The monitor tab runs three threads: one posts UI refreshes, while the data and
            // LAN-data loops run their work on the worker thread itself.
            MonitorDataThread = new Thread(new ThreadStart(monitor_data_control)); //set thread
            MonitorDataThread.IsBackground = true;
            MonitorDataThread.Start(); //start thread


            // This loop's step catches its own exceptions (see MonitorLanDataThreadfun), so one
            // failure shows a message and the loop goes on.
            MonitorLanDataThread = new Thread(new ThreadStart(monitor_landata_control)); //set thread
            MonitorLanDataThread.IsBackground = true;
            MonitorLanDataThread.Start(); //start thread
            //----> Monitor tab end

            getrawdata = new Thread(new ThreadStart(getrawdataFun));
            // getrawdataFun gets its own background thread, started here like the others.
            getrawdata.IsBackground = true;
            getrawdata.Start();

            // datareceive refreshes the shared adapter, colour, process and session lists once per
            // second; the UI-side loops read those lists.
            datacontrol = new Thread(new ThreadStart(datareceive));
            datacontrol.IsBackground = true;
            datacontrol.Start();

            //----> Application Sort start
            SortThread = new Thread(new ThreadStart(app_sort_function)); //set thread
            // Sorting is posted to the Dispatcher each second, so it runs on the UI thread and not
            // alongside the UI refreshes.
            SortThread.IsBackground = true;
            SortThread.Start(); //start thread
            //----> Application Sort end

            //----> Top5 and wifi btncontrol 
            top5andWifiThread = new Thread(new ThreadStart(Top5andWIfiControl)); //set thread
            // This loop sleeps 5000 ms instead of 1000, so the Wi-Fi button refresh runs about
            // every five seconds.
            top5andWifiThread.IsBackground = true;
            top5andWifiThread.Start(); //start thread
            //----> Top5 and wifi btncontrol end

            //----> sort mode
            sortmode_selected_function();
            //----> sort mode

            notifiyicon = new NotifyIcon();
            // The icon is loaded from the application directory at startup; a missing file makes
            // this constructor throw and stops the rest of the setup.
            notifiyicon.Icon = new System.Drawing.Icon(dir + "/icon/gf.ico");
            notifiyicon.Text = "GameFirst IV";
            notifiyicon.Visible = true;

            System.Windows.Forms.ContextMenu NotifyIconMenu = new System.Windows.Forms.ContextMenu();
            System.Windows.Forms.MenuItem NotifyIconMenuItem1 = new System.Windows.Forms.MenuItem();
            // Menu item one takes its text from the window resources and restores the window
            // through notifyIconMenuItem_Click.
            NotifyIconMenuItem1.Index = 0;
            NotifyIconMenuItem1.Text = this.FindResource("notifiyicon_string").ToString();
            NotifyIconMenuItem1.Click += new System.EventHandler(notifyIconMenuItem_Click);
            NotifyIconMenu.MenuItems.Add(NotifyIconMenuItem1);

            System.Windows.Forms.MenuItem NotifyIconMenuItem2 = new System.Windows.Forms.MenuItem();
            NotifyIconMenuItem2.Index = 1;

            // The current autostart state is shown as a filled (●) or hollow (○) marker after the
            // localised text.
            if (autostart == true)
            {
                NotifyIconMenuItem2.Text = this.FindResource("notifiyicon_autostart_string").ToString() + " ●";
            }
            else
            {
                NotifyIconMenuItem2.Text = this.FindResource("notifiyicon_autostart_string").ToString() + " ○";
            }
            NotifyIconMenuItem2.Click += new System.EventHandler(NotifyIconMenuItem2_Click);
            // The Name is how NotifyIconMenuItem2_Click finds this item again to change its
            // marker.
            NotifyIconMenuItem2.Name = "autostart";
            NotifyIconMenu.MenuItems.Add(NotifyIconMenuItem2);

            // Setting the menu and double-click handler last means the icon is usable once
            // startThreadPool returns; close_btn_MouseUp relies on it being set.
            notifiyicon.ContextMenu = NotifyIconMenu;
            // Double-clicking the tray icon goes to notifiyicon_DoubleClick, which is the other
            // way back after the window is hidden.
            notifiyicon.DoubleClick += new System.EventHandler(notifiyicon_DoubleClick);
        }

        /// <summary>
        /// Toggles autostart: it calls setautostartoff or setautostart, updates the menu text, and
        /// then flips the flag, so the flag changes only after the setter returns without throwing.
        /// </summary>
        private void NotifyIconMenuItem2_Click(object sender, EventArgs e)
        {
                // The branch reads the state from before the click: when autostart is true it is
                // turned off and the marker becomes ○.
                if (autostart == true)
                {
                    setautostartoff();
                    for (int i = 0; i < notifiyicon.ContextMenu.MenuItems.Count; i++)
                    {
                        if (notifiyicon.ContextMenu.MenuItems[i].Name == "autostart")
                        {
                            notifiyicon.ContextMenu.MenuItems[i].Text = this.FindResource("notifiyicon_autostart_string").ToString() + "○";
                        }
                    }
                    // The flag is flipped after the setting call, so the next click takes the
                    // other branch.
                    autostart = !autostart;
                }
                else
                {
                    setautostart();
                    for (int i = 0; i < notifiyicon.ContextMenu.MenuItems.Count; i++)
                    {
                        if (notifiyicon.ContextMenu.MenuItems[i].Name == "autostart")
                        {
                            notifiyicon.ContextMenu.MenuItems[i].Text = this.FindResource("notifiyicon_autostart_string").ToString() + "●";
                        }
                    }
                    autostart = !autostart;
                }
            
        }
        /// <summary>
        /// Each step method below is called in an endless loop with a fixed sleep. When the step
        /// only posts to the Dispatcher, the sleep sets how often UI work is queued, not how long
        /// it takes.
        /// </summary>
        private void application_add_List()
        {
            while (true)
            {
                UIThread();
                Thread.Sleep(1000);
            }
        }
        private void application_control_List()
        {
            while (true)
            {
                ControlUIThread();
                Thread.Sleep(1000);
            }
        }
        private void monitor_add_list()
        {
            while (true)
            {
                MonitorUIThread();
                Thread.Sleep(1000);
            }
        }
        private void monitor_data_control()
        {
            while (true)
            {
                MonitorDataThreadfun();
                Thread.Sleep(1000);
            }
        }
        private void monitor_landata_control()
        {
            while (true)
            {
                MonitorLanDataThreadfun();
                Thread.Sleep(1000);
            }
        }
        private void app_sort_function()
        {
            while (true)
            {
                SortAppThreadfun();
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Same loop pattern with a 5000 ms pause.
        /// </summary>
        private void Top5andWIfiControl()
        {
            while (true)
            {
                Top5andWificontrolfun();
                Thread.Sleep(5000);
            }
        }
        /// <summary>
        /// Only passes on to CloseProgramfun, which posts startUpdateFunction to the UI thread.
        /// </summary>
        private void program_close_function()
        {
            CloseProgramfun();
        }

        /// <summary>
        /// BeginInvoke queues ApplicationUIControl on the UI thread and returns without waiting for
        /// it to run, so the worker loop keeps its one-second rhythm.
        /// </summary>
        private void UIThread()
        {
            /**
             * Name:    UI Thread
             * Synopsis:Application UI refresh
             * 
             * Tester:  No.
             * 
             * Description: none.
             */

            this.Dispatcher.BeginInvoke(new uicontrol(ApplicationUIControl), null);
        }

        private void ControlUIThread()
        {
            /**
             * Name:    UI Control Thread
             * Synopsis:Application UI Item Control
             * 
             * Tester:  No.
             * 
             * Description: none.
             */

            this.Dispatcher.BeginInvoke(new uicontrol(ApplicationUIItemControl), null);
        }
        private void MonitorUIThread()
        {
            /**
             * Name:    Monitor UI Thread
             * Synopsis:Monitor UI refresh
             * 
             * Tester:  No.
             * 
             * Description: none.
             */

            this.Dispatcher.BeginInvoke(new uicontrol(MonitorUIControl), null);
        }
        /// <summary>
        /// This is not posted to the Dispatcher, so MonitorDataControl runs on the worker thread
        /// and must not touch WPF elements directly.
        /// </summary>
        private void MonitorDataThreadfun()
        {
            /**
             * Name:    Monitor data control Thread
             * Synopsis:Application Monitor Control
             * 
             * Tester:  No.
             * 
             * Description: none.
             */

            MonitorDataControl();
        }
        /// <summary>
        /// Runs MonitorLanDataControl on the worker thread and turns any ordinary exception into a
        /// message box, so the calling loop keeps running.
        /// </summary>
        private void MonitorLanDataThreadfun()
        {
            /**
             * Name:    Monitor Lan data control Thread
             * Synopsis:Application Monitor Lan Control
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            try
            {
                // Exceptions thrown here never leave this method, except ThreadAbortException.
                MonitorLanDataControl();
            }
            catch (ThreadAbortException tEx)
            {

            }
            catch (Exception ex)
            {
                // The "[6102]" prefix tags this source in the message box. MessageBox.Show is
                // called from the worker thread and blocks this loop until the user closes it.
                System.Windows.MessageBox.Show("[6102] " + ex.Message);
            }
        }
        private void SortAppThreadfun()
        {
            /**
             * Name:    Sort app Thread
             * Synopsis:Application Sort
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            this.Dispatcher.BeginInvoke(new uicontrol(sortFunction), null);
        }
        /// <summary>
        /// The update-start work is posted to the UI thread and runs there.
        /// </summary>
        private void CloseProgramfun()
        {
            /**
             * Name:    Close program thread fun
             * Synopsis:close program
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            this.Dispatcher.BeginInvoke(new uicontrol(startUpdateFunction), null);
        }
        /// <summary>
        /// Posts restartResetbtn to the UI thread.
        /// </summary>
        private void activeResetBtnfun()
        {
            /**
             * Name:    Active reset button thread fun
             * Synopsis:restart reset button
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            this.Dispatcher.BeginInvoke(new uicontrol(restartResetbtn), null);
        }
        private void restartResetbtn()
        {
            //the reset button's restart: nothing starts activeResetBtnfun and the view has no reset button
        }
        /// <summary>
        /// Called by Top5andWIfiControl every five seconds; wifiBtncontrol runs on the UI thread.
        /// </summary>
        private void Top5andWificontrolfun()
        {
            this.Dispatcher.BeginInvoke(new uicontrol(wifiBtncontrol), null);
        }
        // ################################# thread end #####################################

        private void datareceive()
        {
            // The order matters: adapters and their LAN colours are refreshed first, then the
            // teaming data is cleaned, then the process, session and setting lists are re-read,
            // all in one pass each second on this thread.
            while (true)
            {
                /**
                 * Name:    datareceive
                 * Synopsis:Get wrapped Session & Process info.
                 * 
                 * Tester:  No.
                 * 
                 * Description: none.
                 */

                getNetworkCardInfo();
                // Runs after getNetworkCardInfo in each pass, so it sees this pass's adapter list.
                cleanteamingdata(false);
                getProcessList(); // get raw database list data
                getSession(); // get raw network session data
                getTranInformation(); // get raw setting data
                getQosList(); // get raw setting data
                getTeamingList(); // get raw setting data
                getspeedsetdata();//get raw setting data
                Thread.Sleep(1000);
            }
        }
        /// <summary>
        /// Rebuilds NetWorkCardInfo as rows of [name, "wire"/"wifi", last gateway, IPv4 interface
        /// index, "lan"/"wifi"/"ppp"], then makes LanColorList give each adapter name a colour. An
        /// adapter is listed only when it has a unicast address and a gateway.
        /// </summary>
        private void getNetworkCardInfo()
        {
            // networkcardinfoFlag is held for the whole rebuild and LanColorListFlag is taken
            // inside it. Code that needs both should take them in this same order, and each is
            // released in finally so an exception can't leave a mutex held.
            networkcardinfoFlag.WaitOne();
            try
            {
                NetWorkCardInfo.Clear();
                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();
                foreach (NetworkInterface networkInterface in adapters)
                {
                    // Ethernet and Wi-Fi adapters also need an operational status other than Down;
                    // PPP adapters below are listed without that check.
                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Wireless80211)
                    {
                        IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();
                        GatewayIPAddressInformationCollection addresses = adapterProperties.GatewayAddresses;
                        // An adapter with no unicast address is skipped whatever its gateways are.
                        if (adapterProperties.UnicastAddresses.Count > 0)
                        {
                            string Gateway = null;
                            // Each gateway overwrites the last, so an adapter with several
                            // gateways is recorded with the last one in the collection.
                            foreach (GatewayIPAddressInformation address in addresses)
                            {
                                Gateway = address.Address.ToString();
                            }
                            if (Gateway != null)
                            {
                                // The enum's text is compared with "Down", so every other status
                                // (Up, Testing, Unknown and so on) is accepted.
                                if (networkInterface.OperationalStatus.ToString() != "Down")
                                {
                                    // The five slots are read by position elsewhere; keep the
                                    // order when adding fields.
                                    string[] cardInfo = new string[5];
                                    cardInfo[0] = networkInterface.Name;
                                    if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ethernet)
                                    {
                                        cardInfo[1] = "wire";
                                        cardInfo[4] = "lan";
                                    }
                                    else
                                    {
                                        cardInfo[1] = "wifi";
                                        cardInfo[4] = "wifi";
                                    }
                                    cardInfo[2] = Gateway;

                                    // The IPv4 interface index is stored as text in slot 3; PPP
                                    // rows leave it null.
                                    IPv4InterfaceProperties p = adapterProperties.GetIPv4Properties();
                                    cardInfo[3] = p.Index.ToString();

                                    NetWorkCardInfo.Add(cardInfo);
                                }
                            }
                        }

                    }
                    else if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                    {
                        // A PPP row has "wire" in slot 1, "ppp" in slot 4 and a null slot 3, so
                        // readers of slot 3 must accept null.
                        IPInterfaceProperties adapterProperties = networkInterface.GetIPProperties();
                        GatewayIPAddressInformationCollection addresses = adapterProperties.GatewayAddresses;
                        if (adapterProperties.UnicastAddresses.Count > 0)
                        {
                            string Gateway = null;
                            foreach (GatewayIPAddressInformation address in addresses)
                            {
                                Gateway = address.Address.ToString();
                            }
                            if (Gateway != null)
                            {
                                string[] cardInfo = new string[5];
                                cardInfo[0] = networkInterface.Name;
                                // Inside this branch the type is already Ppp, so slot 1 is always
                                // "wire".
                                if (networkInterface.NetworkInterfaceType == NetworkInterfaceType.Ppp)
                                {
                                    cardInfo[1] = "wire";
                                }
                                else
                                {
                                    cardInfo[1] = "wifi";
                                }
                                cardInfo[2] = Gateway;
                                cardInfo[3] = null;
                                cardInfo[4] = "ppp";
                                NetWorkCardInfo.Add(cardInfo);
                            }
                        }

                    }

                }

                // The colour table is changed only while this mutex is held and always right after
                // NetWorkCardInfo is rebuilt.
                LanColorListFlag.WaitOne();
                try
                {
                    // Five ARGB colour strings; an adapter's colour is picked from them by
                    // position or by first free slot.
                    string[] NWIDColorSet = new string[5];
                    NWIDColorSet[0] = "#FF00FF00";
                    NWIDColorSet[1] = "#FFFF0101";
                    NWIDColorSet[2] = "#FFA400FF";
                    NWIDColorSet[3] = "#FF00EAFF";
                    NWIDColorSet[4] = "#FFFFFF00";

                    // The list is only changed when the adapter count differs from it. With equal
                    // counts it is left as it is.
                    if (LanColorList.Count > 0)
                    {
                        // New adapters are those whose name has no entry yet. Each gets the first
                        // colour in the set not already in use.
                        if (NetWorkCardInfo.Count > LanColorList.Count)
                        {
                            for (int i = 0; i < NetWorkCardInfo.Count; i++)
                            {
                                bool duplication = false;
                                for (int j = 0; j < LanColorList.Count; j++)
                                {
                                    if (NetWorkCardInfo[i][0] == LanColorList[j][0])
                                    {
                                        duplication = true;
                                        break;
                                    }
                                }
                                if (!duplication)
                                {
                                    // Each entry is [adapter name, colour].
                                    string[] tmpdata = new string[2];
                                    tmpdata[0] = NetWorkCardInfo[i][0];
                                    bool duplication2 = false;
                                    // Example: with A on colour 0 and B on colour 1, a new adapter
                                    // C finds colours 0 and 1 taken and 2 free, so it gets colour
                                    // 2. If all five are taken, tmpdata[1] stays null.
                                    for (int j = 0; j < NWIDColorSet.Length; j++)
                                    {
                                        for (int k = 0; k < LanColorList.Count; k++)
                                        {
                                            if (LanColorList[k][1] == NWIDColorSet[j])
                                            {
                                                duplication2 = true;
                                                break;
                                            }
                                        }
                                        if (!duplication2)
                                        {
                                            tmpdata[1] = NWIDColorSet[j];
                                            break;
                                        }
                                        // The flag is cleared before the next colour is tried, so
                                        // one taken colour doesn't mark the rest as taken.
                                        duplication2 = false;
                                    }
                                    // The new entry is added inside the outer loop, so the next
                                    // new adapter in the same pass already sees its colour as
                                    // taken.
                                    LanColorList.Add(tmpdata);
                                }
                            }
                        }
                        else if (NetWorkCardInfo.Count < LanColorList.Count)
                        {
                            // Fewer adapters than entries: every entry whose name no longer
                            // matches an adapter is removed.
                            for (int i = 0; i < LanColorList.Count; i++)
                            {
                                bool duplication = false;
                                if (NetWorkCardInfo.Count > 0)
                                {
                                    for (int j = 0; j < NetWorkCardInfo.Count; j++)
                                    {
                                        if (NetWorkCardInfo[j][0] == LanColorList[i][0])
                                        {
                                            duplication = true;
                                            break;
                                        }
                                    }
                                }
                                if (!duplication)
                                {
                                    // After the removal the next entry moves into index i; the i--
                                    // that follows makes the loop look at that slot again instead
                                    // of skipping it.
                                    LanColorList.Remove(LanColorList[i]);
                                    i--;
                                }
                            }
                        }
                    }
                    else
                    {
                        // First fill of an empty table: adapters get colours by position.
                        if (NetWorkCardInfo.Count > 0)
                        {
                            for (int i = 0; i < NetWorkCardInfo.Count; i++)
                            {
                                string[] tmpdata = new string[2];
                                tmpdata[0] = NetWorkCardInfo[i][0];
                                // Positions 0 to 4 get their own colour; every adapter from the
                                // sixth on shares the fifth colour. With six adapters, the fifth
                                // and sixth get the same one.
                                if (i < 5)
                                {
                                    tmpdata[1] = NWIDColorSet[i];
                                }
                                else
                                {
                                    tmpdata[1] = NWIDColorSet[4];
                                }
                                LanColorList.Add(tmpdata);
                            }
                        }
                    }

                }
                finally
                {
                    // Released before networkcardinfoFlag, in reverse order of taking them.
                    LanColorListFlag.ReleaseMutex();
                }
            }

            finally
            {
                // Releasing in finally means a failure in GetAllNetworkInterfaces or the colour
                // pass still frees the mutex for the UI side.
                networkcardinfoFlag.ReleaseMutex();
            }
        }
        /// <summary>
        /// Rebuilds processData from NFprocess: each non-empty entry is split on ';' into one row,
        /// so "a;b;c" becomes ["a","b","c"].
        /// </summary>
        private void getProcessList()
        {
            /**
             * Name:    getProcessList
             * Synopsis:processList
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            processListFlag.WaitOne();
            try
            {
                // The clear and the refill happen under processListFlag, so a reader holding that
                // mutex never sees a half-built list.
                processData.Clear();
                // processReadSession is held only while NFprocess is read, nested inside
                // processListFlag; both are released in finally, inner first.
                processReadSession.WaitOne();
                try
                {
                    for (int i = 0; i < NFprocess.Count; i++)
                    {
                        // Empty entries are skipped; unlike getSession, entries with no ';' are
                        // still kept as one-field rows.
                        if (NFprocess[i] != "")
                        {
                            string[] p = NFprocess[i].Split(';');
                            processData.Add(p);
                        }
                    }
                }
                finally
                {
                    processReadSession.ReleaseMutex();
                }
            }
            finally
            {
                processListFlag.ReleaseMutex();
            }
        }
        /// <summary>
        /// Appends rows split from NFsession to SessionData without clearing it, keeping about the
        /// last thousand sessions as a sliding window.
        /// </summary>
        private void getSession()
        {
            /**
             * Name:    getSession
             * Synopsis:Session list
             * 
             * Tester:  No.
             * 
             * Description: none.
             */
            sessionFlag.WaitOne();
            // Both mutexes are taken before the try; if the second WaitOne throws, the first stays
            // held.
            sessionReadSession.WaitOne();
            try
            {
                for (int i = 0; i < NFsession.Count; i++)
                {
                    if (NFsession[i] != "" && NFsession[i] != null)
                    {
                        string[] p = NFsession[i].Split(';');
                        // Rows are added while the count is 1000 or less, so the list grows to
                        // 1001 rows before shifting starts.
                        if (SessionData.Count <= 1000)
                        {
                            // Entries with only one field (no ';') are dropped, whether the list
                            // is full or not.
                            if (p.Length > 1)
                            {
                                SessionData.Add(p);
                            }

                        }
                        else if (p.Length > 1)
                        {
                            // When full, every row moves one slot toward the front and the row at
                            // index 0, the oldest, is lost. Example: with 1001 rows, rows 1 to
                            // 1000 move to 0 to 999 and the new row goes into slot 1000.
                            for (int j = 1; j < SessionData.Count; j++)
                            {
                                SessionData[j - 1] = SessionData[j];
                            }
                            // The size stays fixed once shifting begins, so indexes held by
                            // readers keep pointing at valid slots.
                            SessionData[SessionData.Count - 1] = p;
                        }
                    }
                }

            }
            finally
            {
                // Released in reverse order of taking them: the read mutex first, then
                // sessionFlag.
                sessionReadSession.ReleaseMutex();
                sessionFlag.ReleaseMutex();
            }
        }
    }
}
