/*
 * Starts up the main window of a network traffic tool and connects it to a packet-filter driver.
 * The constructor reads the on/off and autostart flags from the per-user data folder and syncs the
 * Startup shortcut to match. It stops if another copy is running, then loads the UI and language,
 * checks for admin rights, reads speed and block-list settings, and picks a background for the
 * detected board. Last, it starts the driver with two rules and runs the event handler's thread.
 * After the window loads, Window_Loaded_1 starts an asynchronous database check, loads the mode
 * tables, applies defaults and the chosen profile, and starts the worker threads. Each instance
 * list has its own Mutex field, and loadprofile passes the chosen profile to the engine through
 * qos_list.log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using System.Net;
using System.Net.Sockets;
using nfapinet;
using C1.WPF.C1Chart;
using System.Management;
using System.Diagnostics;
using IWshRuntimeLibrary;
using Microsoft.VisualBasic;
using File = System.IO.File;



namespace GameFirst_IV_4
{
    /// <summary>
    /// MainWindow.xaml 的互動邏輯
    /// </summary>
    /// 
    public partial class MainWindow :Window
    {        
        /// <summary>
        /// Set true when the constructor finds another running copy and closes this one. The
        /// admin-rights failure path sets it false before closing.
        /// </summary>
        private bool hasstart;
        private bool changeTab;
        private bool reading;
        private bool uiControl;
        /// <summary>
        /// Filled from autostart.log in the constructor: the text "0" gives false, and any other
        /// text gives true, even an empty file.
        /// </summary>
        private bool autostart;
        private System.Windows.Forms.NotifyIcon notifiyicon;
        Thread ApplicationThread;
        Thread ApplicationMonitorThread;

        /// <summary>
        /// Install folder of the running assembly. speedset.log and block_list.log are read
        /// relative to this folder, while the other logs live under user_app_data_dir.
        /// </summary>
        private String dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Per-user data folder that holds status.log, autostart.log and the database logs. Several
        /// methods declare a local with the same name and the same value, which hides this field.
        /// </summary>
        private String user_app_data_dir = getGF4path.AppDataFolderPath();
        /// <summary>
        /// Filled from the assembly version in the constructor and shown in the ver label as "Ver "
        /// plus this value.
        /// </summary>
        private String VerID = "";
        /// <summary>
        /// Default line colours from defualtValue, set in the constructor. lancolorArray is the
        /// matching set for the LAN charts.
        /// </summary>
        List<string[]> colorArray = new List<string[]>();
        List<string[]> lancolorArray = new List<string[]>();
        private String tabselect = "app"; //default control: auto mode, app page            
        private String modeselect = "auto"; //auto or manual
        private String profileselect = "game"; //game, media, file, user
        private String information_tab2 = "network"; //default infor: network
        private String monitor_tab2 = "top5"; //default monitor: top5
        private String monitor_appusage = "download"; //default monitor_appusage: download
        private String monitor_lanusage = "download"; //default monitor_lanusage: download
        private String wifimode = "2.4";//default wifi mode
        private String sort_mode = "name"; //sort by name
        /// <summary>
        /// Replaced by the first two ';' fields of speedset.log, but only when that file gives at
        /// least two fields.
        /// </summary>
        private String defaultSpeed_d = "100";
        private String defaultSpeed_u = "100";

        //save automode raw data in temporary memory (by process id)
        List<String> tmprawdata = new List<String>();
        /// <summary>
        /// Each mode list holds one profile entry per string. loadprofiledata fills them, and
        /// loadprofile writes exactly one of them to qos_list.log.
        /// </summary>
        List<String> automode_List = new List<String>();
        List<String> gamemode_List = new List<String>();
        List<String> mediamode_List = new List<String>();
        List<String> filemode_List = new List<String>();
        List<String> usermode_List = new List<String>();
        /// <summary>
        /// Guards tmprawdata. Like every Mutex field here, it must be released by the thread that
        /// acquired it.
        /// </summary>
        private readonly System.Threading.Mutex tmprawdata_Flag = new System.Threading.Mutex();
        /// <summary>
        /// Rows from defualtValue. Index 1 is compared with the second field of getupdateInfo, and
        /// index 0 is the key passed to SetBackground.
        /// </summary>
        List<String[]> AllbasebordType = new List<String[]>();

        //shared with the packet engine (EventHandler)
        public static bool onoff;
        /// <summary>
        /// Each static list is paired with the static Mutex declared right after it, for example
        /// NFsession with sessionReadSession. Code on the UI side and in the EventHandler should
        /// hold that Mutex while touching the list.
        /// </summary>
        public static List<String> NFtmprawdata = new List<String>();
        public static readonly System.Threading.Mutex tmprawdataSession = new System.Threading.Mutex();
        public static List<String> NFsession = new List<String>();
        public static readonly System.Threading.Mutex sessionReadSession = new System.Threading.Mutex();
        public static List<String> NFprocess = new List<String>();
        public static readonly System.Threading.Mutex processReadSession = new System.Threading.Mutex();
        public static List<String[]> NFblocklist = new List<String[]>();
        public static readonly System.Threading.Mutex blocklistReadSession = new System.Threading.Mutex();
        /// <summary>
        /// The same instance is the driver's event sink in nf_init and the body of the CheckProcess
        /// thread, so callbacks and that thread share its state.
        /// </summary>
        EventHandler m_eh = new EventHandler();
        Thread CheckProcess;
        delegate void uicontrol();

        //save required data from nf_get_session
        List<String[]> processData = new List<String[]>(); //id session
        List<String[]> SessionData = new List<String[]>();
        List<String[]> NetWorkCardInfo = new List<String[]>();
        List<String[]> qosData = new List<String[]>();
        List<String[]> teamingData = new List<String[]>();
        List<String> whitelistData = new List<String>();

        //save appdata in Two-dimensional storage(format:[appid] [data])
        List<String[]> appReceiveData = new List<String[]>() { };
        List<String[]> appSendData = new List<String[]>() { };

        //save totaldata, lan data
        List<String[]> totalTranList = new List<String[]>();
        List<String[]> totalLenReceiveList = new List<String[]>();
        List<String[]> totalLenSendList = new List<String[]>();

        List<object[]> applicatinListData = new List<object[]>();
        List<object[]> monitorChartList = new List<object[]>();
        List<object[]> LanmonitorChartList = new List<object[]>();

        private readonly System.Threading.Mutex networkcardinfoFlag = new System.Threading.Mutex();//LanMonitor用的 mutex
        private readonly System.Threading.Mutex LanColorListFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex LanmonitorFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex monitorChartListFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex processListFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex sessionFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex appReceiveFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex appSendFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex totalLenReceiveFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex totalLenSendFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex totalTranListFlag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex qosdataflag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex teamingdataFlag = new System.Threading.Mutex();
        List<String[]> speedcontroldown = new List<String[]>();
        List<String[]> speedcontrolup = new List<String[]>();
        private readonly System.Threading.Mutex speedcontroldownflag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex speedcontrolupflag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex rawdataflag = new System.Threading.Mutex();

        
        List<String[]> blockList = new List<String[]>();
        /// <summary>
        /// Filled in the constructor with one entry per non-empty line of block_list.log, with the
        /// carriage return removed.
        /// </summary>
        List<String> tmpBlockList = new List<String>();
        private readonly System.Threading.Mutex blockflag = new System.Threading.Mutex();
        private readonly System.Threading.Mutex cleanTop5Flag = new System.Threading.Mutex();

        List<String[]> LanColorList = new List<String[]>();
        
        private readonly System.Threading.Mutex app_list_panel_flag = new System.Threading.Mutex();

        List<String[]> speedcontrollist = new List<String[]>();
        List<String[]> speedcontrollist_down = new List<String[]>();
        Thread datacontrol;
        Thread getrawdata;
        Thread SortThread;
        Thread top5andWifiThread;
        int cleanTop5 = 0;

        int bmaxValue;//max 
        int bmaxUValue;

        //app_Monitor_list save data and line and title
        private int maxValue = 2;
        private int maxUValue = 2;
        private readonly System.Threading.Mutex app_Monitor_list_flag = new System.Threading.Mutex();
        List<List<double>> appdataList = new List<List<double>>();//export appdata
        List<List<double>> timePoint = new List<List<double>>();//time point
        List<string> LineColorList = new List<string>();//app linechart color
        List<string> titleList = new List<string>();//app line chart title
        private readonly System.Threading.Mutex drawChart = new System.Threading.Mutex();
        List<List<string>> appusage_showlist = new List<List<string>>();

        //lan data 
        List<List<double>> landataList = new List<List<double>>();//export landata
        List<List<double>> lantimePoint = new List<List<double>>();//time point
        List<string> lanLineColorList = new List<string>();//lan linechart color
        List<string> lantitleList = new List<string>();//lan line chart title

        /// <summary>
        /// Fixed at 64 slots for receive and send byte counters. Indexes beyond 63 are out of
        /// range.
        /// </summary>
        long[] bytesRX = new long[64];
        long[] bytesTX = new long[64];

        Thread MonitorThread;
        Thread MonitorDataThread;
        private bool appselectall;

        private bool lanselectall;
        Thread MonitorLanDataThread;

        bool appdownload;
        bool landownload;

        //top5
        List<String[]> Top5ListData = new List<String[]>();

        bool clicktotal;
        bool clicklan;
        bool haveadd;

        bool core_static = true;

        /// <summary>
        /// Win32 ShowWindow, called with a window handle passed as an int and a show command.
        /// </summary>
        [DllImport("user32", EntryPoint = "ShowWindow")]
        public static extern int ShowWindow(int hwnd, int nCmdShow);

        /// <summary>
        /// Set from the "file" element of the server's version page in DbdateUpdate_Navigated, and
        /// left unset when that page cannot be read.
        /// </summary>
        private string DownLoadPath;
        private bool noline;
        private bool update;
        Thread t1;

        public MainWindow()
        {
            //nfapinet[start]-----------------------------------------------
            
            Process[] myProcess = Process.GetProcessesByName("GameFirst IV");
            
            //onoff flag
            String onoffinit = "off";
            try
            {
                String user_app_data_dir = getGF4path.AppDataFolderPath();
                StreamReader onoffsr = new StreamReader(user_app_data_dir + @"\database\onoff.log");

                // Removes CRLF pairs so that a file written with WriteLine, such as "on\r\n",
                // compares equal to "on".
                onoffinit = Regex.Replace(onoffsr.ReadToEnd(), @"\r\n", string.Empty);
                onoffsr.Close();
                // Static, so the packet engine reads the same flag. Any content other than exactly
                // "on" leaves it false.
                onoff = onoffinit == "on";
            }
            catch (Exception ex)
            {
                MessageBox.Show("[4928]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }
                //autorun
            try
            {
                String user_app_data_dir = getGF4path.AppDataFolderPath();
                StreamReader autostartsr = new StreamReader(user_app_data_dir + @"\autostart.log");

                String auto = Regex.Replace(autostartsr.ReadToEnd(), @"\r\n", string.Empty);
                autostartsr.Close();

                // Only the exact text "0" turns autostart off. For example, a file holding "1", or
                // nothing at all, makes autostart true.
                if (auto == "0")
                {
                    autostart = false;
                }
                else
                {
                    autostart = true;
                }

                // Reconciles the Startup shortcut with the flag. Each helper acts only when the
                // shortcut's presence disagrees with the flag.
                if (autostart == true)
                {
                    setautostart();
                }
                else
                {
                    setautostartoff();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[4954]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }

            //another instance is already running
            if (myProcess.Length > 1 && onoffinit == "on")
            {
                MessageBox.Show("GameFirst IV has started");
                this.hasstart = true;
                this.Close();
            }
            else //start with netfilter notstart yet.
            {                
                if (myProcess.Length > 1 && onoffinit == "off")
                {
                    MessageBox.Show("GameFirst IV has started");
                    this.hasstart = true;
                    this.Close();
                }
                else
                {
                    // A DirectoryNotFoundException is only reported, so construction continues.
                    // Any other exception is reported and then rethrown, which ends construction.
                    try
                    {
                        getlang();
                        this.InitializeComponent();
                        LoadLanguage();
                    }
                    catch (DirectoryNotFoundException ex)
                    {
                        MessageBox.Show("Directory not found: " + ex.Message);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("[MainWindow]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                        throw;
                    }
                    // The two message parts come from window resources, so this check has to
                    // follow InitializeComponent and LoadLanguage.
                    if (CheckIfAdmin() != true)
                    {
                        try
                        {
                            String str1 = this.FindResource("admin_priv_required_1").ToString();
                            String str2 = this.FindResource("admin_priv_required_2").ToString();

                            MessageBox.Show(str1 + Environment.NewLine + str2, "GameFirst IV", MessageBoxButton.OK, MessageBoxImage.Information);
                            hasstart =false;
                        }
                        catch(Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                        this.closeWindow();
                    }

                    //read whitelist data
                    getWhiteList();

                    // The version number comes from assembly metadata, not from any settings file.
                    VerID = Assembly.GetExecutingAssembly().GetName().Version.ToString();
                    ver.Content = "Ver " + VerID;
                    colorArray = defualtValue.setDefaultColorArray();
                    lancolorArray = defualtValue.setDefaultLanColorArray();
                    AllbasebordType = defualtValue.setDefaultBasebordType();

                    //initialize values
                    String[] tmpspeed = null;
                    #region  
                    // speedset.log holds "download;upload". For example, "50;20" followed by CRLF
                    // becomes ["50","20"], which sets defaultSpeed_d to "50" and defaultSpeed_u to
                    // "20".
                    try
                    {
                        String dir1 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        StreamReader speedsr = new StreamReader(dir1 + @"\database\speedset.log");

                        tmpspeed = Regex.Replace(speedsr.ReadToEnd(), @"\r\n", string.Empty).Split(';');
                        speedsr.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("[5007]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                    }

                    try
                    {
                        String dir1 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                        StreamReader blocksr = new StreamReader(dir1 + @"\database\block_list.log");
                        // Splits on '\n' and then removes '\r' from each kept line, so files with
                        // Windows line endings give clean entries.
                        String[] read = blocksr.ReadToEnd().Split('\n');//讀取黑名單

                        for (int i = 0; i < read.Length; i++)
                        {
                            if (read[i] != "")
                            {
                                tmpBlockList.Add(Regex.Replace(read[i], @"\r", string.Empty));
                            }
                        }

                        blocksr.Close();
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("[5027]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                    }
                    #endregion
                    // A file with one field, or none at all, keeps both default speeds at "100".
                    if (tmpspeed != null && tmpspeed.Length > 1)
                    {
                        defaultSpeed_d = tmpspeed[0];
                        defaultSpeed_u = tmpspeed[1];
                    }

                    #region set background and logo
                    bool detectsucess = false;

                    setBackground setbkgobj = new setBackground();
                    // The second ';' field of the update info is matched against each board row,
                    // and the first matching row chooses the background and the title image.
                    String[] updateinfo = getupdateInfo().Split(';');

                    for (int i = 0; i < AllbasebordType.Count; i++)
                    {
                        if (updateinfo[1] == AllbasebordType[i][1])
                        {

                            #region  Change the background and logo
                            try
                            {
                                this.Background = setbkgobj.SetBackground(AllbasebordType[i][0]);
                                Windows_title.Source = setbkgobj.SetBackground(AllbasebordType[i][0]).ImageSource;
                            }
                            catch { }
                            #endregion

                            detectsucess = true;
                            break;
                        }
                    }

                    //write status log to init on/off btn
                    writestatus("auto", "1");

                    //if cant find the background,use the default one.
                    if (detectsucess == false)
                    {
                        try
                        {
                            this.Background = setbkgobj.SetBackground("rog");
                            Windows_title.Source = setbkgobj.SetBackground("rog").ImageSource;
                        }
                        catch (Exception)
                        { }
                    }
                    #endregion
                    // Opens the driver by name and registers m_eh to receive its events. The rules
                    // and the engine thread are set up only on success.
                    NF_STATUS nf_Status = NFAPI.nf_init("netfilter2", m_eh);
                    // The loopback rule has no filtering flags, so traffic it matches passes
                    // untouched. The second rule has no address fields, so it covers all other
                    // traffic and asks the driver to report connect requests.
                    if (nf_Status == NF_STATUS.NF_STATUS_SUCCESS)
                    {
                        //allow loopback traffic
                        NFAPI.nf_addRule(new NF_RULE()
                        {
                            filteringFlag = 0x00000000,
                            ip_family = (UInt16)AddressFamily.InterNetwork,
                            remoteIpAddress = IPAddress.Parse("127.0.0.1").GetAddressBytes(),
                            remoteIpAddressMask = IPAddress.Parse("255.0.0.0").GetAddressBytes()
                        }, 0);

                        //filter all other traffic and indicate connect requests
                        NFAPI.nf_addRule(new NF_RULE()
                        {
                            filteringFlag = (uint)(NF_FILTERING_FLAG.NF_FILTER | NF_FILTERING_FLAG.NF_INDICATE_CONNECT_REQUESTS)
                        }, 0);


                        // Opens the TCP/IPv6 parameters key under HKLM for writing and sets
                        // DisabledComponents to 0, which leaves no IPv6 component disabled.
                        // Writing there needs the admin rights checked above.
                        Microsoft.Win32.RegistryKey ipv6reg = Microsoft.Win32.Registry.LocalMachine;
                        String regipv6key = @"System\CurrentControlSet\Services\TcpIp6\Parameters";
                        Microsoft.Win32.RegistryKey rk_ = ipv6reg.OpenSubKey(regipv6key, true);
                        rk_.SetValue("DisabledComponents", 0);

                        //nfapicontrol start
                        CheckProcess = new Thread(new ThreadStart(m_eh.threadStart));
                        // Runs m_eh.threadStart on its own thread, so the engine processes driver
                        // data alongside the UI thread.
                        CheckProcess.Start();
                    }
                    else
                    {
                        // The NF_STATUS value is appended in parentheses so the failure reason is
                        // visible before the window closes.
                        MessageBox.Show(this.FindResource("driver_init_failed").ToString() + "(" + nf_Status + ")");
                        this.closeWindow();
                    }
                }
            }
        }


        //check if runnning in admin mode
        private bool CheckIfAdmin()
        {
            // True only when the current token belongs to the built-in Administrators role. With
            // UAC, a process that is not elevated returns false.
            bool isadmin;

            System.Security.Principal.WindowsIdentity id = System.Security.Principal.WindowsIdentity.GetCurrent();
            System.Security.Principal.WindowsPrincipal principal = new System.Security.Principal.WindowsPrincipal(id);
            isadmin = principal.IsInRole(System.Security.Principal.WindowsBuiltInRole.Administrator);
            return isadmin;
        }

        private void setautostart()
        {
            // The shortcut is created only when it is absent. autostart.log is rewritten to "1"
            // only in that case, so an existing shortcut leaves the log as it is.
            bool check = false;
            if (File.Exists(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\GameFirstIVstart.lnk"))
            {
                check = true;
            }


            if (!check)
            {
                IWshShortcut shortcut;
                // Uses the Windows Script Host COM shell to build a .lnk in the all-users Startup
                // folder. Saving there needs write access to that folder.
                WshShellClass shell = new WshShellClass();

                shortcut = (IWshShortcut)shell.CreateShortcut(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\GameFirstIVstart.lnk");

                shortcut.TargetPath = "C:\\Program Files (x86)\\BRIVERIA\\GameFirst IV\\startGameFirstIV.bat";
                shortcut.WorkingDirectory = "C:\\Program Files (x86)\\BRIVERIA\\GameFirst IV\\";
                shortcut.Description = "Start GameFirst IV";

                shortcut.Save();

                try
                {
                    StreamWriter statusinit;
                    statusinit = new StreamWriter(user_app_data_dir + @"\autostart.log", false);
                    if (statusinit != null)
                    {
                        statusinit.WriteLine("1");
                        statusinit.Close();
                    }
                    else
                    {
                        MessageBox.Show("Failed to write autostart.log");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[5149]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                }
            }
        }

        private void setautostartoff()
        {
            // Mirrors setautostart. The shortcut is deleted, and autostart.log set to "0", only
            // when the shortcut exists.
            bool check = false;
            if (File.Exists(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\GameFirstIVstart.lnk"))
            {
                check = true;
            }

            //check if the lnk is exist
            if (check)
            {
                //delete lnk file in startup
                File.Delete(@"C:\ProgramData\Microsoft\Windows\Start Menu\Programs\Startup\GameFirstIVstart.lnk");

                try
                {
                    StreamWriter statusinit;
                    statusinit = new StreamWriter(user_app_data_dir + @"\autostart.log", false);
                    if (statusinit != null)
                    {
                        statusinit.WriteLine("0");
                        statusinit.Close();
                    }
                    else
                    {
                        MessageBox.Show("Failed to write autostart.log [2]");
                    } 
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[5180]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                }
            }
        }

        //write the mode and on/off status (mode;value)
        private void writestatus(String mode, String value)
        {
            // Overwrites status.log with one line. For example, ("auto", "1") gives "auto;1". A
            // failure only shows a message box.
            try
            {
                StreamWriter status = new StreamWriter(user_app_data_dir + @"\database\status.log", false);
                status.WriteLine(mode + ";" + value);
                status.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("[writestatus]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }
        }

        // 應用程式啟動時
        private void Window_Loaded_1(object sender, RoutedEventArgs e)
        {
            //read update log file


            String[] read;
            String user_app_data_dir = getGF4path.AppDataFolderPath();
            try
            {
                if (File.Exists(user_app_data_dir + @"\database\update.log"))
                {
                    StreamReader sr = new StreamReader(user_app_data_dir + @"\database\update.log");
                    //read datebase updata time
                    read = Regex.Replace(sr.ReadToEnd(), @"\r\n", string.Empty).Split(';');
                    sr.Close();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[5202]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }
            // updatedatabase returns before its download finishes, so loadprofiledata reads the
            // tables as they are now. A later update replaces those tables but not the lists
            // already loaded. loadprofiledata must run before loadprofile, which picks one of the
            // lists it fills.
            updatedatabase();
            loadprofiledata();
            setDefault();
            loadprofile();
            startThreadPool();
        }

        //Update nffilter.log setting
        void updatedatabase()
        {
            // A hidden WinForms browser fetches the version page. Its DocumentCompleted event is
            // raised later, so the result is handled in DbdateUpdate_Navigated and not here.
            System.Windows.Forms.WebBrowser WebUpdata = new System.Windows.Forms.WebBrowser();
            //read nffilter log file
            WebUpdata.Navigate(System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"] + "/update/getupdatevalue.php");
            WebUpdata.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(DbdateUpdate_Navigated);
        }

        private void DbdateUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            // update.log holds "dbdate;lastcheck". The first field is the cached database date,
            // and a fixed fallback date is used when the file is absent.
            String[] read = null;
            String user_app_data_dir = getGF4path.AppDataFolderPath();
            if (File.Exists(user_app_data_dir + @"\database\update.log"))
            {
                StreamReader sr = new StreamReader(user_app_data_dir + @"\database\update.log");
                try
                {
                    //read datebase updata time
                    read = Regex.Replace(sr.ReadToEnd(), @"\r\n", string.Empty).Split(';');
                    sr.Close();
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[5241]" + this.GetType().ToString() + Environment.NewLine + ex.Message);

                    if (read == null)
                    {
                        read = new String[] { "2016/9/25" };
                    }
                }

            }
            else
            {
                read = new String[] { "2016/9/25" };
            }

            String date = null;

            //get data
            try
            {
                // The page must have elements with the ids "version" and "file". Any failure
                // leaves date null, which selects the cached-date branch.
                date = ((System.Windows.Forms.WebBrowser)sender).Document.GetElementById("version").InnerText;
                DownLoadPath = ((System.Windows.Forms.WebBrowser)sender).Document.GetElementById("file").InnerText;//下載路徑
            }
            catch { };

            //web data not good, or not update, then use cached database
            if (date == null)
            {
                // No server date was read, so the cached date is kept and written back with
                // today's date as the last-check field.
                DBver.Content = "DBDate：" + read[0];
                //check date file
                try
                {
                    StreamWriter updateDB = new StreamWriter(user_app_data_dir + @"\database\update.log");
                    if (updateDB != null)
                    {
                        updateDB.WriteLine(read[0] + ";" + System.DateTime.Now.ToString("yyyy/M/d"));
                        updateDB.Close();
                    }
                    else
                    {
                        MessageBox.Show("Failed to write update.log");
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show("[5282]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                }
            }
            else//if web have update
            {
                //Compare time
                if (DateTime.Compare(Convert.ToDateTime(date, System.Globalization.CultureInfo.InvariantCulture), Convert.ToDateTime(read[0], System.Globalization.CultureInfo.InvariantCulture)) > 0)//Have update 
                {
                    // The new date is stored before the table downloads below finish, so
                    // update.log shows the new date even if a download then fails.
                    DBver.Content = "DBDate：" + date;
                    try
                    {
                        StreamWriter updateDB = new StreamWriter(user_app_data_dir + @"\database\update.log");
                        if (updateDB != null)
                        {
                            updateDB.WriteLine(date + ";" + System.DateTime.Now.ToString("yyyy/M/d"));
                            updateDB.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write update.log [2]");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("[5305]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                    }


                    //download setting file & update
                    System.Windows.Forms.WebBrowser WebDbauto = new System.Windows.Forms.WebBrowser();
                    System.Windows.Forms.WebBrowser WebDbgame = new System.Windows.Forms.WebBrowser();
                    System.Windows.Forms.WebBrowser WebDbmedia = new System.Windows.Forms.WebBrowser();
                    System.Windows.Forms.WebBrowser WebDbfile = new System.Windows.Forms.WebBrowser();

                    WebDbauto.Navigate(System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"] + "/update/getautodata.php");
                    WebDbauto.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(DbautoUpdate_Navigated);

                    WebDbgame.Navigate(System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"] + "/update/getgamedata.php");
                    WebDbgame.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(DbgameUpdate_Navigated);

                    WebDbmedia.Navigate(System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"] + "/update/getmediadata.php");
                    WebDbmedia.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(DbmediaUpdate_Navigated);

                    WebDbfile.Navigate(System.Configuration.ConfigurationManager.AppSettings["DatabaseServer"] + "/update/getfiledata.php");
                    WebDbfile.DocumentCompleted += new System.Windows.Forms.WebBrowserDocumentCompletedEventHandler(DbfileUpdate_Navigated);
                }
                else//not have update
                {
                    // The server date is not newer, so the cached date is kept and only the
                    // last-check field is refreshed.
                    DBver.Content = "DBDate：" + read[0];
                    try
                    {
                        StreamWriter updateDB = new StreamWriter(user_app_data_dir + @"\database\update.log");
                        if (updateDB != null)
                        {
                            updateDB.WriteLine(read[0] + ";" + System.DateTime.Now.ToString("yyyy/M/d"));
                            updateDB.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write update.log [3]");
                        }
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show("[5342]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
                    }
                }
            }
        }

        void DbfileUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            String[] read;
            // The page text holds records separated by ';' and fields separated by ','. For
            // example, "a,1;b,2" becomes [["a","1"],["b","2"]].
            read = ((System.Windows.Forms.WebBrowser)sender).DocumentText.Split(';');
            List<String[]> tmp = new List<String[]>();
            for (int j = 0; j < read.Length; j++)
            {
                String[] tmp2 = read[j].Split(',');
                tmp.Add(tmp2);
            }
            // The table is emptied before the insert, so afterwards it holds only the downloaded
            // rows. dbconn() is called again for each operation.
            defualtValue.deleteallData("filemode", defualtValue.dbconn());
            defualtValue.insertData(tmp, "filemode", defualtValue.dbconn());
        }

        void DbmediaUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            String[] read;
            // Same record and field format as the file table, written to the media table.
            read = ((System.Windows.Forms.WebBrowser)sender).DocumentText.Split(';');
            List<String[]> tmp = new List<String[]>();
            for (int j = 0; j < read.Length; j++)
            {
                String[] tmp2 = read[j].Split(',');
                tmp.Add(tmp2);
            }
            defualtValue.deleteallData("mediamode", defualtValue.dbconn());
            defualtValue.insertData(tmp, "mediamode", defualtValue.dbconn());
        }

        void DbgameUpdate_Navigated(object sender, System.Windows.Forms.WebBrowserDocumentCompletedEventArgs e)
        {
            String[] read;
            // Same record and field format as the file table, written to the game table.
            read = ((System.Windows.Forms.WebBrowser)sender).DocumentText.Split(';');
            List<String[]> tmp = new List<String[]>();
            for (int j = 0; j < read.Length; j++)
            {
                String[] tmp2 = read[j].Split(',');
                tmp.Add(tmp2);
            }
            defualtValue.deleteallData("gamemode", defualtValue.dbconn());
            defualtValue.insertData(tmp, "gamemode", defualtValue.dbconn());
        }

        //read the mode tables and the user profile ("name;priority")
        void loadprofiledata()
        {
            // Reloads the four downloaded tables from the database, each as a list of strings.
            automode_List = defualtValue.selectallData("automode", defualtValue.dbconn());
            gamemode_List = defualtValue.selectallData("gamemode", defualtValue.dbconn());
            mediamode_List = defualtValue.selectallData("mediamode", defualtValue.dbconn());
            filemode_List = defualtValue.selectallData("filemode", defualtValue.dbconn());

            // Cleared first so that calling this again does not duplicate user entries.
            usermode_List.Clear();
            try
            {
                StreamReader usersr = new StreamReader(user_app_data_dir + @"\database\Userqos_list.log");
                String[] read = usersr.ReadToEnd().Split('\n');
                usersr.Close();
                for (int i = 0; i < read.Length; i++)
                {
                    // Lines are kept only if they are non-empty after the carriage return is
                    // removed. A line holding just "\r" is skipped.
                    if (Regex.Replace(read[i], @"\r", string.Empty) != "")
                    {
                        usermode_List.Add(Regex.Replace(read[i], @"\r", string.Empty));
                    }
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("[loadprofiledata]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }
        }

        //apply the current mode: auto -> automode list, manual -> the selected profile (read by the packet engine)
        void loadprofile()
        {
            // Auto mode uses automode_List. In manual mode, a profileselect value not named in the
            // switch also leaves automode_List in place.
            List<String> profile = automode_List;
            if (modeselect == "manual")
            {
                switch (profileselect)
                {
                    case "game":
                        profile = gamemode_List;
                        break;
                    case "media":
                        profile = mediamode_List;
                        break;
                    case "file":
                        profile = filemode_List;
                        break;
                    case "user":
                        profile = usermode_List;
                        break;
                }
            }
            try
            {
                // Overwrites qos_list.log with one profile entry per line. For example, manual
                // mode with "media" writes every mediamode_List entry in order.
                StreamWriter wqosList = new StreamWriter(user_app_data_dir + @"\database\qos_list.log", false);
                for (int i = 0; i < profile.Count; i++)
                {
                    wqosList.WriteLine(profile[i]);
                }
                wqosList.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show("[loadprofile]" + this.GetType().ToString() + Environment.NewLine + ex.Message);
            }
        }
    }
}
