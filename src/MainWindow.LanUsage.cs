/*
 * Samples IPv4 byte counters for each known network adapter and turns the change since the
 * previous sample into kilobits. Those values are appended to rolling per-adapter logs and to
 * download and upload total logs, each kept to about its last 60 lines. The logs are then read
 * back into series lists that a UI-thread method turns into chart data series.
 * MonitorLanDataControl drives a pass and shares state with the other methods through fields:
 * landataList, lantimePoint, lanLineColorList, lantitleList and landownload for the chart, and
 * clicklan and clicktotal for the row selection. The mutexes totalLenReceiveFlag,
 * totalLenSendFlag, networkcardinfoFlag and LanmonitorFlag guard the shared lists and files.
 * addLanListFunction and lanchecktotal run on the dispatcher, keeping the Grid rows of
 * lan_Monitor_list in step with the known adapters and reading which rows are selected.
 */
using C1.WPF.C1Chart;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Management;
using System.Net.NetworkInformation;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace GameFirst_IV_4 {
  public partial class MainWindow : Window {

    /// <summary>
    /// Runs one sampling pass and is meant to be called repeatedly, because each pass needs the
    /// counters the previous one stored in bytesRX and bytesTX. The stages after the delta
    /// computation share one stopwatch. Once their summed time passes 950 ms, flag is set, every
    /// later stage is skipped and the chart is not refreshed, although the series lists are still
    /// cleared.
    /// </summary>
    private void MonitorLanDataControl() {
      // Queued without waiting, so new adapter rows may appear only after this pass has already
      // read LanmonitorChartList.
      Dispatcher.BeginInvoke(new uicontrol(addLanListFunction));
      Dispatcher.BeginInvoke(new uicontrol(removeLanItem));

      System.Net.NetworkInformation.NetworkInterface[] nics = null;
      // One snapshot of the adapters is reused by both the receive and send passes, so both see
      // the same set.
      nics = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces();
      List< string[]> currnetworkcardlist = new List<string[]>();

      // Lock order here is totalLenReceiveFlag, then networkcardinfoFlag, released in reverse in
      // the finally. The send pass keeps the same order with totalLenSendFlag.
      totalLenReceiveFlag.WaitOne();
      networkcardinfoFlag.WaitOne();

      try {

        foreach (System.Net.NetworkInformation.NetworkInterface nic in nics) {
          // Adapters are matched to NetWorkCardInfo by name, and the index i into that list also
          // indexes bytesRX, so the two must stay aligned. An adapter absent from NetWorkCardInfo
          // produces no entry.
          if (NetWorkCardInfo.Count > 0) {
            for (int i = 0; i < NetWorkCardInfo.Count; i++) {

              if (nic.Name == NetWorkCardInfo[i][0]) {
                string[] nicinfo = new string[3];
                nicinfo[0] = nic.Name;
                IPv4InterfaceStatistics stat = nic.GetIPv4Statistics();

                // A stored counter of 0 means no earlier sample, so the first pass only records
                // the baseline and reports 0. Later passes report the byte delta divided by 1024
                // and multiplied by 8. For example, 1,048,576 then 1,179,648 bytes gives 131,072 /
                // 1024 = 128, times 8 = 1024.
                double gapbyte = 0;
                if (bytesRX[i] != 0) {
                  gapbyte += (stat.BytesReceived - bytesRX[i]) / 1024.00;
                }
                bytesRX[i] = stat.BytesReceived;
                nicinfo[1] = (gapbyte * 8).ToString();
                currnetworkcardlist.Add(nicinfo);
              }
            }
          }
        }
      } catch (Exception e1) {
        MessageBox.Show("[11726]: " + e1.Message);
      } finally {
        // Released in the reverse order of acquisition, even when the loop threw.
        networkcardinfoFlag.ReleaseMutex();
        totalLenReceiveFlag.ReleaseMutex();
      }


      List<string[]> currnetworkcardlist2 = new List<string[]>();
      totalLenSendFlag.WaitOne();
      networkcardinfoFlag.WaitOne();

      try {
        foreach (System.Net.NetworkInformation.NetworkInterface nic in nics) {
          if (NetWorkCardInfo.Count > 0) {
            for (int i = 0; i < NetWorkCardInfo.Count; i++) {

              if (nic.Name == NetWorkCardInfo[i][0]) {
                string[] nicinfo = new string[3];
                nicinfo[0] = nic.Name;
                IPv4InterfaceStatistics stat = nic.GetIPv4Statistics();

                // 送信バイト数（差分）の計算
                double gapbyte = 0;
                // Same delta rule as the receive pass, applied to BytesSent and bytesTX.
                if (bytesTX[i] != 0) {
                  gapbyte += (stat.BytesSent - bytesTX[i]) / 1024.00;
                }
                bytesTX[i] = stat.BytesSent;
                nicinfo[1] = (gapbyte * 8).ToString();
                currnetworkcardlist2.Add(nicinfo);
              }
            }
          }
        }
      } catch (Exception e2) {
        MessageBox.Show("[11767]: " + e2.Message);
      } finally {
        networkcardinfoFlag.ReleaseMutex();
        totalLenSendFlag.ReleaseMutex();
      }


      double totallenreceivegapper1secsum = 0.00;

      // The per-adapter download logs are trimmed and appended while totalLenReceiveFlag is held.
      totalLenReceiveFlag.WaitOne();

      // elapsedtime collects the time of each timed stage; flag latches as soon as one budget
      // check fails.
      double elapsedtime = 0;
      Stopwatch s = new Stopwatch();
      bool flag = false;


      try {

        s.Reset();
        s.Start();

        if (currnetworkcardlist.Count > 0) {
          for (int i = 0; i < currnetworkcardlist.Count; i++) {
            string pname = currnetworkcardlist[i][0];
            // Each adapter has a download log named after it, with lines of the form "name;value".
            // Before appending, an existing log is read, blank lines and carriage returns are
            // dropped, and the file is rewritten with at most its last 60 lines. After the append
            // below it therefore holds at most 61.
            if (File.Exists(user_app_data_dir + "\\database\\tmp\\" + pname + ".log")) {
              try {
                StreamReader file2 = new StreamReader(user_app_data_dir + "\\database\\tmp\\" + currnetworkcardlist[i][0] + ".log");
                string[] tmp2 = file2.ReadToEnd().Split('\n');
                file2.Close();
                List<string> templist = new List<string>();
                for (int j = 0; j < tmp2.Length; j++) {
                  if (tmp2[j] != "") {
                    templist.Add(Regex.Replace(tmp2[j], @"\r", String.Empty));
                  }
                }
                StreamWriter writerfile2 = new StreamWriter(user_app_data_dir + "\\database\\tmp\\" + currnetworkcardlist[i][0] + ".log", false);
                if (writerfile2 != null) {
                  // Between 1 and 59 lines are written back unchanged, while 60 or more keep only
                  // the last 60. With 0 lines the else loop starts at index -60, the first access
                  // throws, and the catch leaves the truncated file empty.
                  if (templist.Count < 60 && templist.Count > 0) {

                    try {

                      for (int j = 0; j < templist.Count; j++) {
                        writerfile2.WriteLine(templist[j]);
                      }
                    } catch (Exception) {
                    }

                  } else {
                    try {
                      for (int j = templist.Count - 60; j < templist.Count; j++) {
                        writerfile2.WriteLine(templist[j]);
                      }
                    } catch (Exception) {
                    }
                  }
                  writerfile2.Close();
                } else {
                  MessageBox.Show("Failed to write totalLenReceiveListTest.log");
                }

              } catch (Exception) {
              }
            }
            try {
              // Appending after the trim keeps the newest sample as the last line, which the chart
              // stage relies on when it reads from the end.
              StreamWriter writerfile = new StreamWriter(user_app_data_dir + "\\database\\tmp\\" + currnetworkcardlist[i][0] + ".log", true);
              if (writerfile != null) {
                double num1 = Convert.ToDouble(currnetworkcardlist[i][1]);
                writerfile.WriteLine(currnetworkcardlist[i][0] + ";" + num1);
                writerfile.Close();
              } else {
                MessageBox.Show("Failed to write totalLenReceiveListTest.log [2]");
              }
            } catch (Exception) {
            }
          }
          // The time of this first stage is only counted when at least one adapter was sampled.
          s.Stop();
          elapsedtime += s.Elapsed.TotalMilliseconds;
        }
      } catch (ThreadAbortException) {

      } catch (Exception e) {
        MessageBox.Show("[11901]: " + e.Message);
      } finally {
        totalLenReceiveFlag.ReleaseMutex();
      }
      // Each later stage runs only while the summed time is at most 950 ms and flag is still
      // false. Otherwise flag is set, so every check after it also fails.
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        totalLenSendFlag.WaitOne();

        try {
          if (currnetworkcardlist2.Count > 0) {
            for (int i = 0; i < currnetworkcardlist2.Count; i++) {
              string pname2 = null;

              try {
                // Upload logs use the same line layout, with an up_ prefix on the file name.
                pname2 = user_app_data_dir + "\\database\\tmp\\up_" + currnetworkcardlist2[i][0] + ".log";
              } catch (Exception) {
              }


              if (File.Exists(pname2)) {
                try {
                  StreamReader file2 = new StreamReader(user_app_data_dir + "\\database\\tmp\\up_" + currnetworkcardlist2[i][0] + ".log");
                  string[] tmp2 = file2.ReadToEnd().Split('\n');
                  file2.Close();
                  List<string> templist = new List<string>();
                  for (int j = 0; j < tmp2.Length; j++) {
                    if (tmp2[j] != "") {
                      templist.Add(Regex.Replace(tmp2[j], @"\r", String.Empty));
                    }
                  }
                  StreamWriter writerfile2 = new StreamWriter(user_app_data_dir + "\\database\\tmp\\up_" + currnetworkcardlist2[i][0] + ".log", false);
                  if (writerfile2 != null) {
                    if (templist.Count < 60 && templist.Count > 0) {

                      try {

                        for (int j = 0; j < templist.Count; j++) {
                          writerfile2.WriteLine(templist[j]);
                        }
                      } catch (Exception) {
                      }

                    } else {
                      try {
                        for (int j = templist.Count - 60; j < templist.Count; j++) {
                          writerfile2.WriteLine(templist[j]);
                        }
                      } catch (Exception) {
                      }
                    }
                    writerfile2.Close();
                  } else {
                    MessageBox.Show("Failed to write up_totalLenSendListTest.log");
                  }



                } catch (Exception) {
                }
              }
              try {
                StreamWriter writerfile = new StreamWriter(user_app_data_dir + "\\database\\tmp\\up_" + currnetworkcardlist2[i][0] + ".log", true);
                if (writerfile != null) {
                  double num1 = Convert.ToDouble(currnetworkcardlist2[i][1]);
                  writerfile.WriteLine(currnetworkcardlist2[i][0] + ";" + num1);
                  writerfile.Close();
                } else {
                  MessageBox.Show("Failed to write up_totalLenSendListTest.log [2]");
                }
              } catch (Exception) {
              }
            }
          }
        } catch (ThreadAbortException) {

        } catch (Exception e) {
          MessageBox.Show("[12016]: " + e.Message);
        } finally {
          totalLenSendFlag.ReleaseMutex();
        }
        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      double totallensendgapper1secsum = 0.00;
      // Adds up the per-adapter kilobit values into one download total and one upload total for
      // this pass. A parse failure silently ends that sum at the value reached so far.
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        totalLenReceiveFlag.WaitOne();

        try {
          if (currnetworkcardlist.Count > 0) {
            for (int i = 0; i < currnetworkcardlist.Count; i++) {
              double num1 = Convert.ToDouble(currnetworkcardlist[i][1]);
              totallenreceivegapper1secsum += num1;
            }
          }

        } catch (Exception) {
        } finally {
          totalLenReceiveFlag.ReleaseMutex();
        }

        totalLenSendFlag.WaitOne();

        try {
          if (currnetworkcardlist2.Count > 0) {
            for (int i = 0; i < currnetworkcardlist2.Count; i++) {
              double num1 = Convert.ToDouble(currnetworkcardlist2[i][1]);
              totallensendgapper1secsum += num1;
            }
          }
        } catch (Exception) {
        } finally {
          totalLenSendFlag.ReleaseMutex();
        }
        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        // totaldown.log is trimmed to 60 lines the same way as the per-adapter logs. It is then
        // appended with one "total;value" line.
        if (File.Exists(user_app_data_dir + "\\database\\tmp\\totaldown.log")) {
          try {

            StreamReader file2 = new StreamReader(user_app_data_dir + "\\database\\tmp\\totaldown.log");
            string[] tmp2 = file2.ReadToEnd().Split('\n');
            file2.Close();
            List<string> templist = new List<string>();
            for (int i = 0; i < tmp2.Length; i++) {
              if (tmp2[i] != "") {
                templist.Add(Regex.Replace(tmp2[i], @"\r", String.Empty));
              }
            }
            StreamWriter writerfile2 = new StreamWriter(user_app_data_dir + "\\database\\tmp\\totaldown.log", false);
            if (writerfile2 != null) {
              if (templist.Count < 60 && templist.Count > 0) {

                try {

                  for (int i = 0; i < templist.Count; i++) {
                    writerfile2.WriteLine(templist[i]);
                  }
                } catch (Exception) {
                }

              } else {
                try {
                  for (int i = templist.Count - 60; i < templist.Count; i++) {
                    writerfile2.WriteLine(templist[i]);
                  }
                } catch (Exception) {
                }

              }
              writerfile2.Close();
            } else {
              MessageBox.Show("Failed to write totaldown.log");

            }



          } catch (Exception) {
          }
        }

        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();
        

        try {
          StreamWriter writerfile = new StreamWriter(user_app_data_dir + "\\database\\tmp\\totaldown.log", true);
          if (writerfile != null) {
            // Written even when no adapter was sampled, in which case the total is 0.
            writerfile.WriteLine("total;" + totallenreceivegapper1secsum.ToString());
            writerfile.Close();
          } else {
            MessageBox.Show("Failed to write totaldown.log [2]");
          }
        } catch (Exception) {
        }

        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        // totalup.log follows the same trim-then-append rule as totaldown.log.
        if (File.Exists(user_app_data_dir + "\\database\\tmp\\totalup.log")) {
          try {

            StreamReader file2 = new StreamReader(user_app_data_dir + "\\database\\tmp\\totalup.log");
            string[] tmp2 = file2.ReadToEnd().Split('\n');
            file2.Close();
            List<string> templist = new List<string>();
            for (int i = 0; i < tmp2.Length; i++) {
              if (tmp2[i] != "") {
                templist.Add(Regex.Replace(tmp2[i], @"\r", String.Empty));
              }
            }
            StreamWriter writerfile2 = new StreamWriter(user_app_data_dir + "\\database\\tmp\\totalup.log", false);
            if (writerfile2 != null) {
              if (templist.Count < 60 && templist.Count > 0) {

                try {

                  for (int i = 0; i < templist.Count; i++) {
                    writerfile2.WriteLine(templist[i]);
                  }
                } catch (Exception) {
                }

              } else {
                try {
                  for (int i = templist.Count - 60; i < templist.Count; i++) {
                    writerfile2.WriteLine(templist[i]);
                  }
                } catch (Exception) {
                }

              }
              writerfile2.Close();
              } else {
              MessageBox.Show("Failed to write totalup.log");

            }



          } catch (Exception) {
          }
        }

        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        try {
          StreamWriter writerfile = new StreamWriter(user_app_data_dir + "\\database\\tmp\\totalup.log", true);
          if (writerfile != null) {
            writerfile.WriteLine("total;" + totallensendgapper1secsum.ToString());
            writerfile.Close();
          } else {
            MessageBox.Show("Failed to write totalup.log [2]");
          }

        } catch (Exception) {
        }

        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }

      // The shared series lists are emptied even when the budget has already run out. In that case
      // they stay empty and addLanData is not called.
      landataList.Clear();
      lantimePoint.Clear();
      lanLineColorList.Clear();
      lantitleList.Clear();

      if (elapsedtime <= 950 && !flag) {
        s.Reset();
        s.Start();

        // Any value other than "download" selects the upload view. landownload tells addLanData
        // which axis title to show.
        if (monitor_lanusage == "download") {
          landownload = true;
          LanmonitorFlag.WaitOne();
          try {
            if (LanmonitorChartList.Count > 0) {
              for (int i = 0; i < LanmonitorChartList.Count; i++) {
                // Each LanmonitorChartList row holds a display name, a selected flag of "1" and a
                // color string, and only selected rows become series. The name is cut at its first
                // '.', and "Total" reads totaldown.log instead of an adapter log.
                if (LanmonitorChartList[i][1].ToString() == "1") {
                  string tempname1 = LanmonitorChartList[i][0].ToString().Split('.')[0];
                  string[] tempfilelastlog = new string[60];
                  try {

                    if (tempname1 != "Total") {
                      StreamReader fileContext = new StreamReader(user_app_data_dir + "\\database\\tmp\\" + tempname1 + ".log");
                      if (fileContext != null) {
                        string[] readText = fileContext.ReadToEnd().Split('\n');
                      
                        // Splitting on '\n' leaves an empty last element after the trailing
                        // newline, so index Length-2 is the newest line. Slot [0] gets the newest
                        // line and [59] the 60th newest; slots with no line stay null. For
                        // example, "a;1\na;2\na;3\n" splits into 4 parts and fills [0]="a;3",
                        // [1]="a;2" and [2]="a;1".
                        for (int j = 0; j < 60; j++) {

                          if (readText.Length - (j + 2) >= 0) {
                            tempfilelastlog[j] = Regex.Replace(readText[readText.Length - (j + 2)], @"\r", String.Empty);
                          }

                        }
                        fileContext.Close();
                      } else {
                        MessageBox.Show("Failed to open pname.log");
                      }
                    } else {
                      try {
                        StreamReader fileContext = new StreamReader(user_app_data_dir + "\\database\\tmp\\totaldown.log");
                        string[] readText = fileContext.ReadToEnd().Split('\n');
                        for (int j = 0; j < 60; j++) {
                          if (readText.Length - (j + 2) >= 0) {
                            tempfilelastlog[j] = Regex.Replace(readText[readText.Length - (j + 2)], @"\r", String.Empty);
                          }

                        }
                        fileContext.Close();
                      } catch (Exception e) {
                        MessageBox.Show("[11876]" + this.GetType().ToString() + Environment.NewLine + e.Message);
                      }
                    }
                  } catch (Exception) {

                  }

                  try {
                    List<double> landatalist = new List<double>();
                    List<double> timepoint = new List<double>();
                    if (tempfilelastlog.Length > 1) {
                      // Walks the slots from oldest to newest so the series runs forward in time.
                      // Null or malformed slots become 0, and values are rounded to whole numbers.
                      // Time points run from 59 down to 0, so the newest sample sits at 0. In the
                      // three-line example, the series is 57 zeros followed by 1, 2 and 3.
                      for (int j = tempfilelastlog.Length; j > 0; j--) {
                        double sample = 0;

                        // A line needs at least one ';' to count, and the value is the text after
                        // the first one.
                        if (tempfilelastlog[j - 1] != null && tempfilelastlog[j - 1].Split(';').Count() > 1) {

                          sample = Convert.ToDouble(tempfilelastlog[j - 1].Split(';')[1]);
                        }
                        int temp1 = Convert.ToInt32(Math.Round(sample, 0));
                        landatalist.Add(temp1);
                        timepoint.Add(j - 1);

                      }

                      // The four lists are appended together, so index i in each one describes the
                      // same series.
                      landataList.Add(landatalist);
                      lantimePoint.Add(timepoint);
                      lanLineColorList.Add(LanmonitorChartList[i][2].ToString());
                      lantitleList.Add(LanmonitorChartList[i][0].ToString());
                    }



                  } catch (Exception e) {
                    MessageBox.Show("[12529]: " + e.Message);
                  }


                }
              }
            }
          } catch (Exception e) {
            MessageBox.Show("[12466]: " + e.Message);
          } finally {
            LanmonitorFlag.ReleaseMutex();
          }
        } else {
          landownload = false;

          networkcardinfoFlag.WaitOne();

          try {

            // With at most one adapter known, the upload view sets the selection from clicklan and
            // clicktotal. Both set keeps only Total, adapter only keeps every row except Total,
            // and neither clears every row. lanchecktotal is queued without waiting, so the flags
            // read here can come from an earlier run of it.
            if (NetWorkCardInfo.Count <= 1) {
              Dispatcher.BeginInvoke(new uicontrol(lanchecktotal));
              if (clicklan && clicktotal) {
                LanmonitorFlag.WaitOne();
                if (LanmonitorChartList.Count > 0) {
                  for (int i = 0; i < LanmonitorChartList.Count; i++) {
                    if (LanmonitorChartList[i][0].ToString() != "Total") {
                      LanmonitorChartList[i][1] = "0";
                    } else {
                      LanmonitorChartList[i][1] = "1";
                    }
                  }
                }
                LanmonitorFlag.ReleaseMutex();
              }
              if (clicklan && !clicktotal) {
                LanmonitorFlag.WaitOne();
                if (LanmonitorChartList.Count > 0) {
                  for (int i = 0; i < LanmonitorChartList.Count; i++) {
                    if (LanmonitorChartList[i][0].ToString() == "Total") {
                      LanmonitorChartList[i][1] = "0";
                    } else {
                      LanmonitorChartList[i][1] = "1";
                    }
                  }
                }
                LanmonitorFlag.ReleaseMutex();
              }
              if (!clicklan && !clicktotal) {
                LanmonitorFlag.WaitOne();
                if (LanmonitorChartList.Count > 0) {
                  for (int i = 0; i < LanmonitorChartList.Count; i++) {
                    LanmonitorChartList[i][1] = "0";
                  }
                }
                LanmonitorFlag.ReleaseMutex();
              }

            }

          } catch (Exception e) {
            MessageBox.Show("[12563]: " + e.Message);
          } finally {
            networkcardinfoFlag.ReleaseMutex();
          }

          // Builds the upload series the same way as the download view, reading the up_ logs and
          // totalup.log.
          LanmonitorFlag.WaitOne();

          try {
            if (LanmonitorChartList.Count > 0) {
              for (int i = 0; i < LanmonitorChartList.Count; i++) {
                if (LanmonitorChartList[i][1].ToString() == "1") {
                  string tempname1 = LanmonitorChartList[i][0].ToString().Split('.')[0];
                  string[] tempfilelastlog = new string[60];
                  try {

                    if (tempname1 != "Total") {
                      StreamReader file = new StreamReader(user_app_data_dir + "\\database\\tmp\\up_" + tempname1 + ".log");
                      if (file != null) {
                        string[] tmp = file.ReadToEnd().Split('\n');
                        for (int j = 0; j < 60; j++) {
                          if (tmp.Length - (j + 2) >= 0) {
                            tempfilelastlog[j] = Regex.Replace(tmp[tmp.Length - (j + 2)], @"\r", String.Empty);
                          }

                        }
                        file.Close();
                      } else {
                        MessageBox.Show("Failed to open up_pname.log");
                      }
                    } else {
                      try {
                        StreamReader file = new StreamReader(user_app_data_dir + "\\database\\tmp\\totalup.log");
                        string[] tmp = file.ReadToEnd().Split('\n');
                        for (int j = 0; j < 60; j++) {
                          if (tmp.Length - (j + 2) >= 0) {
                            tempfilelastlog[j] = Regex.Replace(tmp[tmp.Length - (j + 2)], @"\r", String.Empty);
                          }

                        }
                        file.Close();
                      } catch (Exception e) {
                        MessageBox.Show("[12017]" + this.GetType().ToString() + Environment.NewLine + e.Message);
                      }



                    }
                  } catch (Exception) {

                  }

                  List<double> landatalist = new List<double>();
                  List<double> timepoint = new List<double>();
                  for (int j = tempfilelastlog.Length; j > 0; j--) {
                    double sample = 0;

                    if (tempfilelastlog[j - 1] != null && tempfilelastlog[j - 1].Split(';').Count() > 1) {

                      sample = Convert.ToDouble(tempfilelastlog[j - 1].Split(';')[1]);
                    }

                    int temp1 = Convert.ToInt32(Math.Round(sample, 0));
                    landatalist.Add(temp1);
                    timepoint.Add(j - 1);

                  }

                  landataList.Add(landatalist);
                  lantimePoint.Add(timepoint);
                  lanLineColorList.Add(LanmonitorChartList[i][2].ToString());
                  lantitleList.Add(LanmonitorChartList[i][0].ToString());
                }
              }
            }
          } catch (Exception e) {
            MessageBox.Show("[12654]: " + e.Message);
          } finally {
            LanmonitorFlag.ReleaseMutex();
          }
        }

        s.Stop();
        elapsedtime += s.Elapsed.TotalMilliseconds;
      } else {
        flag = true;
      }
      
      // Invoke waits until the UI thread has rebuilt the chart before this method returns.
      if (!flag) {
        Dispatcher.Invoke(new uicontrol(addLanData));
      }

    }

    /// <summary>
    /// Recomputes clicktotal and clicklan from the Grid rows of lan_Monitor_list, where each Tag is
    /// a string array of name then selected flag. Both flags start false. clicktotal is set by a
    /// selected Total row and clicklan by any other selected row. LanmonitorFlag is held during the
    /// scan.
    /// </summary>
    private void lanchecktotal() {
      clicktotal = false;
      clicklan = false;

      LanmonitorFlag.WaitOne();

      if (lan_Monitor_list.Children.Count > 0) {
        for (int i = 0; i < lan_Monitor_list.Children.Count; i++) {
          if (lan_Monitor_list.Children[i].GetType().Name == "Grid") {
            Grid tempgrid = (Grid)lan_Monitor_list.Children[i];
            string[] tempgridinfo = (string[])tempgrid.Tag;
            if (tempgridinfo[0] == "Total") {
              if (tempgridinfo[1] == "1") {
                clicktotal = true;
              }
            } else {
              if (tempgridinfo[1] == "1") {

                clicklan = true;
              }
            }

          }
        }
      }

      LanmonitorFlag.ReleaseMutex();

    }


    /// <summary>
    /// Rebuilds the chart on the UI thread from the lists filled by MonitorLanDataControl. The axis
    /// title comes from a resource chosen by landownload, old series are removed, and one
    /// DataSeries is added per entry.
    /// </summary>
    void addLanData() {
      // chartdataをクリアする

      if (landownload) {
        lanchartY.Content = this.FindResource("monitor_x_download_title").ToString();
      } else {
        lanchartY.Content = this.FindResource("monitor_x_upload_title").ToString();
      }

      ((DataSeriesCollection)lanusage_chart.Data.Children).Clear();

      // Nothing is added unless the data and time-point lists have the same count.
      if (landataList.Count == lantimePoint.Count) {

        for (int i = 0; i < landataList.Count; i++) {

          DataSeries ds = new DataSeries();
          // The color string must be in a form ColorConverter accepts, or the conversion throws.
          ds.ConnectionStroke = new SolidColorBrush((Color)ColorConverter.ConvertFromString(lanLineColorList[i]));
          ds.ValuesSource = landataList[i];
          ((DataSeriesCollection)lanusage_chart.Data.Children).Add(ds);

          // ItemNames is reassigned for every series, so the last one wins. Every time-point list
          // holds 59 down to 0, so the result is the same.
          lanusage_chart.Data.ItemNames = lantimePoint[i];


        }

      }
    }

    /// <summary>
    /// Copies NetWorkCardInfo under networkcardinfoFlag and releases it before taking
    /// LanmonitorFlag, so this method never holds the two together. Each NetWorkCardInfo row is
    /// read as a name followed by a type.
    /// </summary>
    private void addLanListFunction() {
      // 網卡数をリスト化
      List<string[]> networkcardlist = new List<string[]>();
      networkcardinfoFlag.WaitOne();
      if (NetWorkCardInfo.Count > 0) {
        for (int i = 0; i < NetWorkCardInfo.Count; i++) {

          networkcardlist.Add(NetWorkCardInfo[i]);

        }
      }
      networkcardinfoFlag.ReleaseMutex();


      LanmonitorFlag.WaitOne();

      // When rows already exist, each adapter is looked up by the name in a Grid's Tag, and only
      // missing adapters are added. When the list is empty, every adapter is added.
      if (networkcardlist.Count > 0) {
        if (lan_Monitor_list.Children.Count > 0) {
          for (int j = 0; j < networkcardlist.Count; j++) {
            bool flag = false;

            for (int i = 0; i < lan_Monitor_list.Children.Count; i++) {
              if (lan_Monitor_list.Children[i].GetType().Name == "Grid") {
                try {
                  string[] tempinfo = (string[])((Grid)lan_Monitor_list.Children[i]).Tag;

                  // A Tag that is not a string array throws on the cast, and that row is skipped.
                  if (tempinfo[0] == networkcardlist[j][0]) {
                    flag = true;
                    break;
                  }
                } catch (Exception) {
                }
                Thread.Sleep(1);
              }
            }
            // 一覧にないネットワークカードを追加する
            if (!flag) {

              // Only the types "wifi" and "wire" get a row with the matching icon; an adapter of
              // any other type gets no row.
              switch (networkcardlist[j][1]) {
                case "wifi":
                  addLanItems(networkcardlist[j][0], "images/monitor/lanusage/wifi/wifi_n.png");
                  break;
                case "wire":
                  addLanItems(networkcardlist[j][0], "images/monitor/lanusage/wire/wire_n.png");
                  break;
              }

            }

          }

        } else {
          for (int j = 0; j < networkcardlist.Count; j++) {
            switch (networkcardlist[j][1]) {
              case "wifi":
                addLanItems(networkcardlist[j][0], "images/monitor/lanusage/wifi/wifi_n.png");
                break;
              case "wire":
                addLanItems(networkcardlist[j][0], "images/monitor/lanusage/wire/wire_n.png");
                break;
            }
          }

          // The Total row is added only when the list starts empty, so it comes once, after the
          // adapters.
          addLanItems("Total", "images/monitor/lanusage/total/total_n.png");
         

        }
      }

      LanmonitorFlag.ReleaseMutex();

    }
  }
}
