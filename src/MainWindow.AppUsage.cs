/*
 * Keeps a short per-application history of network traffic samples in log files and turns it into
 * area-chart series for the monitoring view. MonitorDataControl picks download or upload from
 * monitor_appusage. It appends each new sample to a per-process log that is trimmed to recent
 * lines, then rebuilds a 60-point series for every enabled chart entry. The series, colors and
 * titles go into shared parallel lists. These are handed to addData on the UI dispatcher, which
 * replaces the chart's series, while appdownload carries the chosen direction across so the axis
 * title matches.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using C1.WPF.C1Chart;
using System.Windows.Media;
using System.Threading;

namespace GameFirst_IV_4 {
	public partial class MainWindow : Window {
		/// <summary>
		/// Both charts draw filled areas under each series rather than plain lines.
		/// </summary>
		private void appusage_load( object sender, RoutedEventArgs e ) {
			appusage_chart.ChartType = ChartType.Area;
			lanusage_chart.ChartType = ChartType.Area;
		}

		/// <summary>
		/// The four lists are parallel: index i in each describes the same process, so all are
		/// cleared together before being refilled.
		/// </summary>
		private void MonitorDataControl() // 모니터링 실시간 wpf 차트 컨트롤
		{
			appdataList.Clear();
			timePoint.Clear();
			LineColorList.Clear();
			titleList.Clear();

			

			// Any value other than "download" takes the upload branch.
			if( monitor_appusage == "download" ) {
				appdownload = true;
				if( monitor_tab2 == "appusage" ) {
					var receiveDataList = new List<string[]>();

					// The shared samples are copied under the mutex so the slow file work below
					// runs without holding it.
					appReceiveFlag.WaitOne();
					for( int i = 0; i < appReceiveData.Count; i++ ) {
						receiveDataList.Add( appReceiveData[i] );
					}
					appReceiveFlag.ReleaseMutex();

					if( receiveDataList.Count > 0 ) {
						for( int i = 0; i < receiveDataList.Count; i++ ) {
							try {
								// The value is only checked here: if it fails to parse, this
								// throws and the outer catch skips the sample, so nothing is
								// logged for it.
								double receiveValue = Convert.ToDouble( receiveDataList[i][1] );

								// Only the text before the first dot names the log file, so
								// "app.exe" uses "app.log".
								string pname = receiveDataList[i][0].Split( '.' )[0];

								if( File.Exists( user_app_data_dir + @"\database\tmp\" + pname + ".log" ) ) {
									StreamReader sr = null;
									try {
										sr = new StreamReader( user_app_data_dir + @"\database\tmp\" + pname + ".log" );
										// The existing log is read and rewritten without blank
										// lines or carriage returns before the new sample is
										// appended.
										string[] lines = sr.ReadToEnd().Split( '\n' );
										sr.Close();
										List<string> writeLines = new List<string>();
										for( int j = 0; j < lines.Length; j++ ) {
											if( lines[j] != "" ) {
												writeLines.Add( Regex.Replace( lines[j], @"\r", string.Empty ) );
											}
										}
										StreamWriter sw = new StreamWriter( user_app_data_dir + @"\database\tmp\" + pname + ".log", false );
										if( sw != null ) // 파일 쓰기가 가능한 상태라면
										{
											// Files with 1 to 59 lines are rewritten whole, while
											// files with 60 or more keep only their last 60 lines
											// (75 lines keep indexes 15 to 74). After the append
											// below, a file therefore holds at most 61 records.
											if( writeLines.Count < 60 && writeLines.Count > 0 ) {
												try {
													for( int j = 0; j < writeLines.Count; j++ ) {
														sw.WriteLine( writeLines[j] );
													}
												}
												catch( Exception ) {
												}
											}
											else {
												try {
													for( int j = writeLines.Count - 60; j < writeLines.Count; j++ ) {
														sw.WriteLine( writeLines[j] );
													}
												}
												catch( Exception ) {
												}
											}

											sw.Close();
										}
										else {
											MessageBox.Show( "Failed to write pname.log" );
										}
									}
									catch( Exception ) {
										if( sr != null ) {
											sr.Close();
										}
									}
								}
								StreamWriter sw1 = null;
								try {
									sw1 = new StreamWriter( user_app_data_dir + @"\database\tmp\" + pname + ".log", true );
									if( sw1 != null ) {
										// Records are "name;value", and the chart code reads the
										// second field.
										sw1.WriteLine( receiveDataList[i][0] + ";" + receiveDataList[i][1] );
										sw1.Close();
									}
									else {
										MessageBox.Show( "Failed to write pname.log [2]" );
									}
								}
								catch( Exception ee ) {
									MessageBox.Show( "[10889]" + this.GetType().ToString() + Environment.NewLine + ee.Message );
									if( sw1 != null ) {
										sw1.Flush();
										sw1.Close();
									}
								}
							}
							catch( Exception ) {
							}
							Thread.Sleep( 1 );
						}
					}

					// The mutex is held for the whole chart-building loop, including its file
					// reads.
					monitorChartListFlag.WaitOne();
					for( int i = 0; i < monitorChartList.Count; i++ ) {
						// Column 1 equal to "1" marks an entry as charted, column 0 holds the
						// process name and column 2 holds the line color.
						if( monitorChartList[i][1].ToString() == "1" ) {
							string pname = monitorChartList[i][0].ToString().Split( '.' )[0];
							string[] pnameLog = new string[60];
							StreamReader sr = null;
							try {
								sr = new StreamReader( user_app_data_dir + @"\database\tmp\" + pname + ".log" );
								string[] lines = sr.ReadToEnd().Split( '\n' );
								sr.Close();
								// The file ends with a newline, so Split leaves an empty last
								// element and lines[Length-2] is the newest record, which lands in
								// pnameLog[0]. This loop stops before lines[0]. With 61 records
								// Length is 62, so j runs 0 to 59 and fills all 60 slots.
								for( int j = 0; j < lines.Length - 2; j++ ) {
									if( lines.Length - ( j + 2 ) >= 0 ) {
										pnameLog[j] = Regex.Replace( lines[lines.Length - ( j + 2 )], @"\r", string.Empty );
									}
								}
							}
							catch( Exception ) {
								if( sr != null ) {
									sr.Close();
								}
							}
							List<double> pnameReceive = new List<double>();
							List<double> appTimereceive = new List<double>();
							// Slots are walked from 59 down to 0 so the series runs oldest to
							// newest, with empty slots charted as 0. Each value is divided by 1024
							// and multiplied by 8, so 2048 becomes 16. The x label is j-1, which
							// makes the newest point 0.
							for( int j = pnameLog.Length; j > 0; j-- ) {
								double receive = 0;
								if( pnameLog[j - 1] != null && ( pnameLog[j - 1].Split( ';' ).Count() > 1 ) ) { receive = ( Convert.ToDouble( pnameLog[j - 1].Split( ';' )[1] ) / 1024 ) * 8; }

								// The value is rounded to a whole number before charting.
								double st_receive = Convert.ToInt32( Math.Round( receive, 0 ) );

								pnameReceive.Add( st_receive );
								appTimereceive.Add( ( j - 1 ) );
							}
							// Only entries that have a color get a series, which keeps the four
							// lists aligned.
							if( monitorChartList.Count > 0 && monitorChartList[i][2] != null ) {
								appdataList.Add( pnameReceive );
								timePoint.Add( appTimereceive );
								LineColorList.Add( monitorChartList[i][2].ToString() );
								titleList.Add( monitorChartList[i][0].ToString() );
							}
						}
						Thread.Sleep( 1 );
					}
					monitorChartListFlag.ReleaseMutex();
				}
			}
			else {
				// The upload branch mirrors the download one but reads appSendData and writes
				// files ending in "u.log". A failed append here shows no message.
				appdownload = false;
				if( monitor_tab2 == "appusage" ) {
					List<string[]> sendDataList = new List<string[]>();
					for( int i = 0; i < this.appSendData.Count; i++ ) {
						sendDataList.Add( appSendData[i] );
					}
					if( sendDataList.Count > 0 ) {
						for( int i = 0; i < sendDataList.Count; i++ ) {
							try {
								double sendValue = Convert.ToDouble( sendDataList[i][1] );

								string pname = sendDataList[i][0].Split( '.' )[0];
								if( File.Exists( user_app_data_dir + @"\database\tmp\" + pname + "u.log" ) ) {
									StreamReader sr = null;
									try {
										sr = new StreamReader( user_app_data_dir + @"\database\tmp\" + pname + "u.log" );
										string[] lines = sr.ReadToEnd().Split( '\n' );
										sr.Close();
										List<string> writeLines = new List<string>();
										for( int j = 0; j < lines.Length; j++ ) {
											if( lines[j] != "" ) {
												writeLines.Add( Regex.Replace( lines[j], @"\r", string.Empty ) );
											}
										}
										StreamWriter sw = new StreamWriter( user_app_data_dir + @"\database\tmp\" + pname + "u.log", false );
										if( sw != null ) // 파일 쓰기가 가능한 상태라면
										{
											if( writeLines.Count < 60 && writeLines.Count > 0 ) {
												try {
													for( int j = 0; j < writeLines.Count; j++ ) {
														sw.WriteLine( writeLines[j] );
													}
												}
												catch( Exception ) {
												}
											}
											else {
												try {
													for( int j = writeLines.Count - 60; j < writeLines.Count; j++ ) {
														sw.WriteLine( writeLines[j] );
													}
												}
												catch( Exception ) {
												}
											}

											sw.Close();
										}
										else {
											MessageBox.Show( "Failed to write pnameu.log" );
										}
									}
									catch( Exception ) {
										if( sr != null ) {
											sr.Close();
										}
									}
								}
								StreamWriter sw1 = null;
								try {
									sw1 = new StreamWriter( user_app_data_dir + @"\database\tmp\" + pname + "u.log", true );
									if( sw1 != null ) {
										sw1.WriteLine( sendDataList[i][0] + ";" + sendDataList[i][1] );
										sw1.Close();
									}
									else {
										MessageBox.Show( "Failed to write pnameu.log [2]" );
									}
								}
								catch( Exception ) {
									if( sw1 != null ) {
										sw1.Flush();
										sw1.Close();
									}
								}
							}
							catch( Exception ) {
							}
							Thread.Sleep( 1 );
						}
					}
					monitorChartListFlag.WaitOne();
					for( int i = 0; i < monitorChartList.Count; i++ ) {
						if( monitorChartList[i][1].ToString() == "1" ) {
							string pname = monitorChartList[i][0].ToString().Split( '.' )[0];
							string[] pnameLog = new string[60];
							try {
								StreamReader sr = new StreamReader( user_app_data_dir + @"\database\tmp\" + pname + "u.log" );
								string[] lines = sr.ReadToEnd().Split( '\n' );
								// Unlike the download read, this loop always tries 60 slots with a
								// bounds check, so lines[0] is included when the file has fewer
								// than 61 records.
								for( int j = 0; j < 60; j++ ) {
									if( lines.Length - ( j + 2 ) >= 0 ) {
										pnameLog[j] = Regex.Replace( lines[lines.Length - ( j + 2 )], @"\r", string.Empty );
									}
								}
								sr.Close();
							}
							catch( Exception ) {
							}
							List<double> pnameSend = new List<double>();
							List<double> appTimesend = new List<double>();
							for( int j = pnameLog.Length; j > 0; j-- ) {
								double send = 0;
								if( pnameLog[j - 1] != null && ( pnameLog[j - 1].Split( ';' ).Count() > 1 ) ) { send = ( Convert.ToDouble( pnameLog[j - 1].Split( ';' )[1] ) / 1024 ) * 8; }

								double st_send = Convert.ToInt32( Math.Round( send, 0 ) );

								pnameSend.Add( st_send );
								appTimesend.Add( ( j - 1 ) );
							}
							if( monitorChartList[i][2] != null ) {
								appdataList.Add( pnameSend );
								timePoint.Add( appTimesend );
								LineColorList.Add( monitorChartList[i][2].ToString() );
								titleList.Add( monitorChartList[i][0].ToString() );
							}
						}
						Thread.Sleep( 1 );
					}
					monitorChartListFlag.ReleaseMutex();
				}
			}
			// WPF controls may only be touched on their dispatcher thread. Invoke blocks until
			// addData has finished there, so the lists are not rebuilt while the chart reads them.
			this.Dispatcher.Invoke( new uicontrol( addData ) );
		}

		private void addData() {
			if( appdownload == true ) {
				// The axis label text comes from a resource chosen by the direction set above.
				chartY.Content = this.FindResource( "monitor_x_download_title" ).ToString();
			}
			else {
				chartY.Content = this.FindResource( "monitor_x_upload_title" ).ToString();
			}

			appusage_chart.Data.Children.Clear();
			for( int i = 0; i < appdataList.Count; i++ ) {
				var ds_2 = new XYDataSeries();
				// The color string must be something ColorConverter can parse, such as a color
				// name or #hex value, otherwise this throws.
				ds_2.ConnectionStroke = new SolidColorBrush( (Color)ColorConverter.ConvertFromString( LineColorList[i] ) );
				ds_2.ValuesSource = appdataList[i];
				appusage_chart.Data.Children.Add( ds_2 );
				// ItemNames is reassigned on every pass, so the last series' labels win. Every
				// series carries the same 59 to 0 labels.
				appusage_chart.Data.ItemNames = timePoint[i];
			}
		}
	}
}
