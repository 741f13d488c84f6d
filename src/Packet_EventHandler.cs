/*
 * Handles the packet-filter driver's connection and data callbacks to shape traffic for each
 * process. Connection callbacks record which connection or socket id belongs to which executable.
 * The send and receive callbacks then check that executable against QoS, white, block, speed and
 * teaming lists and either post the data at once, hold it back, queue it by priority or drop it.
 * Priority 2 to 5 data waits in per-priority queues that dedicated threads drain at different
 * rates. A message thread reloads the lists from log files and publishes traffic, session and
 * process summaries to MainWindow. A reset thread turns byte counters into one-second speed
 * budgets, and a teaming thread ages out host routes added for teamed addresses.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using nfapinet;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;

namespace GameFirst_IV_4
{
	/// <summary>
	/// Shared lists are paired with Mutex fields. A System.Threading.Mutex is owned by the thread
	/// that waits on it, must be released by that same thread, and can be re-acquired by its owner.
	/// TeamingControl relies on that last property when teamingIPControl calls it while already
	/// holding teamingIPFlag.
	/// </summary>
	public class EventHandler : NF_EventHandler
	{
		/// <summary>
		/// One Mutex per receive queue, so the driver callback that enqueues and the worker thread
		/// that dequeues are serialized on each Queue&lt;T&gt;, while different priorities never
		/// wait on each other.
		/// </summary>
		readonly Mutex receive_buffer1_flag = new Mutex();
		readonly Mutex receive_buffer2_flag = new Mutex();
		readonly Mutex receive_buffer3_flag = new Mutex();
		readonly Mutex receive_buffer4_flag = new Mutex();
		readonly Mutex receive_buffer5_flag = new Mutex();

		/// <summary>
		/// Send-side counterparts of the receive mutexes, one for each send priority queue.
		/// </summary>
		readonly Mutex send_buffer1_flag = new Mutex();
		readonly Mutex send_buffer2_flag = new Mutex();
		readonly Mutex send_buffer3_flag = new Mutex();
		readonly Mutex send_buffer4_flag = new Mutex();
		readonly Mutex send_buffer5_flag = new Mutex();

		/// <summary>
		/// Each item is object[] { connection id as ulong, payload byte[] }, built by
		/// insert_receive_Data. The number in the field name is the priority value passed as
		/// useBuffer.
		/// </summary>
		Queue<Object[]> TCP_receive_priority1Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_receive_priority2Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_receive_priority3Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_receive_priority4Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_receive_priority5Queue = new Queue<Object[]>();

		/// <summary>
		/// Same item shape as the receive queues. tcpSend fills them for priorities 2 to 5 and the
		/// P2 to P5 worker threads drain them.
		/// </summary>
		Queue<Object[]> TCP_send_priority1Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_send_priority2Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_send_priority3Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_send_priority4Queue = new Queue<Object[]>();
		Queue<Object[]> TCP_send_priority5Queue = new Queue<Object[]>();

		/// <summary>
		/// Holds the threads started by threadStart so that threadEnd can abort every slot that is
		/// not null.
		/// </summary>
		Thread[] ThreadControl = new Thread[9];
		/// <summary>
		/// Strings of the form "id;gateway;timestamp", built by tcpConnected and udpCreated and
		/// moved into MainWindow.NFsession by messageControl.
		/// </summary>
		Queue<String> Session_Message = new Queue<String>();
		/// <summary>
		/// Rows are { time, "RECEIVE", id, process label, byte count, protocol }. There is at most
		/// one row per id between publishes, and its byte count grows until messageControl copies
		/// and clears the list. UDP receive rows, tagged "UDP", are stored here as well.
		/// </summary>
		List<string[]> TCP_TransMessage = new List<string[]>();
		/// <summary>
		/// Upload statistics with the same row shape as TCP_TransMessage, tagged "SEND".
		/// messageControl publishes and clears them together with the receive rows.
		/// </summary>
		List<string[]> TCP_SendMessage = new List<string[]>();
		Queue<String> UDP_TransMessage = new Queue<String>();
		/// <summary>
		/// Rows are { process id, executable name, full path }. A row is added on the first
		/// connection seen from an executable, shown in the UI by messageControl and scanned by
		/// queuecontrol.
		/// </summary>
		List<string[]> Process_List = new List<string[]>();
		/// <summary>
		/// Rows are { TCP connection id as text, full process path }. tcpConnected adds them and
		/// tcpClosed removes them. Every TCP data path uses this list to turn a connection id into
		/// an executable name.
		/// </summary>
		List<string[]> idlist = new List<string[]>();
		/// <summary>
		/// Rows are parsed from teaming_list.log as { executable name, gateway address, interface
		/// number } and read when connections or datagrams are seen.
		/// </summary>
		List<string[]> teamlist = new List<string[]>();
		/// <summary>
		/// Rows are parsed from qos_list.log as { executable name, priority text }. The priority
		/// text chooses queue 1 to 5 on the TCP paths, and the value "5" switches on the UDP
		/// counting paths.
		/// </summary>
		List<string[]> qoslist = new List<string[]>();
		/// <summary>
		/// Executable names read once from white_list.log under the assembly directory. Traffic
		/// from these names is posted straight through with no priority, block or speed handling.
		/// </summary>
		List<string> whitelist = new List<string>();
		/// <summary>
		/// Rows come from the setspeed_list files. Field 1 holds the limit figure and field 2 the
		/// executable name that TcpReceiveFunction and TcpSendFunction compare against.
		/// </summary>
		List<string[]> speedcontroldown = new List<string[]>();
		List<string[]> speedcontrolup = new List<string[]>();
		readonly Mutex eh_speedcontroldown_flag = new Mutex();
		readonly Mutex eh_speedcontrolup_flag = new Mutex();
		/// <summary>
		/// Entries are object[] { remote address, gateway, seconds counter as int, disconnect flag
		/// as bool }. TeamingControl and teamingIPControl access them under teamingIPFlag.
		/// </summary>
		List<object[]> teamingIPList = new List<object[]>();
		Hashtable m_tcpSet = new Hashtable();
		Hashtable m_udpSet = new Hashtable();

		readonly Mutex Session_MessageFlag = new Mutex();
		readonly Mutex transMessageFlag = new Mutex();
		readonly Mutex sendMessageFlag = new Mutex();
		readonly Mutex qoslistFlag = new Mutex();
		readonly Mutex whitelistFlag = new Mutex();
		readonly Mutex teaminglistFlag = new Mutex();
		readonly Mutex blockFlag = new Mutex();
		readonly Mutex idlistflag = new Mutex();
		readonly Mutex processflag = new Mutex();
		/// <summary>
		/// A copy of MainWindow.NFblocklist taken on each messageControl pass. A row blocks an
		/// executable when field 0 equals its name and field 1 is "1".
		/// </summary>
		List<string[]> blocklist;
		/// <summary>
		/// Set once white_list.log has been read, so the white list is loaded only one time per
		/// run.
		/// </summary>
		private bool whiteReaded;
		/// <summary>
		/// The white list is read from the database folder under the running assembly's directory.
		/// The other lists are read from user_app_data_dir.
		/// </summary>
		string dir = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
		string user_app_data_dir = getGF4path.AppDataFolderPath();
		List<ulong> bypassData = new List<ulong>();
		readonly Mutex bypassflag = new Mutex();
		readonly Mutex teamingIPFlag = new Mutex();
		private readonly Mutex InterfaceListFlag = new Mutex();
		private List<string[]> interfaceList = new List<string[]>();

		/// <summary>
		/// These mirror Win32 constants. ERROR_BUFFER_OVERFLOW triggers the resize-and-retry of
		/// GetAdaptersInfo. The Ethernet, Wi-Fi and PPP types choose how each adapter is used to
		/// build session messages.
		/// </summary>
		const int MAX_ADAPTER_DESCRIPTION_LENGTH = 128;
		const int ERROR_BUFFER_OVERFLOW = 111;
		const int MAX_ADAPTER_NAME_LENGTH = 256;
		const int MAX_ADAPTER_ADDRESS_LENGTH = 8;
		const int MIB_IF_TYPE_OTHER = 1;
		const int MIB_IF_TYPE_ETHERNET = 6;
		const int MIB_IF_TYPE_TOKENRING = 9;
		const int MIB_IF_TYPE_FDDI = 15;
		const int MIB_IF_TYPE_PPP = 23;
		const int MIB_IF_TYPE_LOOPBACK = 24;
		const int MIB_IF_TYPE_SLIP = 28;
		const int MIB_IF_TYPE_WIFI = 71;

		/// <summary>
		/// Win32 GetAdaptersInfo fills the caller's buffer with a linked list of IP_ADAPTER_INFO
		/// and returns 0 on success. If the buffer is too small it returns ERROR_BUFFER_OVERFLOW
		/// and writes the needed size back to pBufOutLen. The Ansi char set matches the native char
		/// arrays.
		/// </summary>
		[DllImport("iphlpapi.dll", CharSet = CharSet.Ansi)]

		static extern int GetAdaptersInfo(IntPtr pAdapterInfo, ref long pBufOutLen);

		private int timer = 0;
		/// <summary>
		/// Guards trbyte. TcpReceiveFunction adds to it and reads it, and speedcontrol zeroes it
		/// once a second.
		/// </summary>
		private readonly Mutex trbyte_flag = new Mutex();
		/// <summary>
		/// Bytes received in the current second by every process that has a download limit row. All
		/// limited processes add to this single counter, and each compares the shared total against
		/// its own limit.
		/// </summary>
		private int trbyte = 0;
		private Queue<byte[]> tmpsendQueue = new Queue<byte[]>();
		private Queue<ulong> tmpsendIDQueue = new Queue<ulong>();
		/// <summary>
		/// Guards sendbyte in the same way that trbyte_flag guards trbyte.
		/// </summary>
		private readonly Mutex sendbyte_flag = new Mutex();
		/// <summary>
		/// Upload counterpart of trbyte. TcpSendFunction adds to it for processes that have an
		/// upload limit row, and speedcontrol zeroes it every second.
		/// </summary>
		private int sendbyte = 0;
		/// <summary>
		/// UDP receive byte tally for the hard-coded executable names when their QoS row is "5".
		/// P5packetControl resets it to 0 after each of its passes.
		/// </summary>
		private int receiveCount;
		private int sendCount;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct IP_ADDRESS_STRING
		{
			[MarshalAsAttribute(UnmanagedType.ByValTStr, SizeConst = 16)]
			public string Address;
		}
		/// <summary>
		/// Native list node for an address and mask. Only the first node, the one embedded in
		/// IP_ADAPTER_INFO, is read here; its Next pointer is not followed.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct IP_ADDR_STRING
		{
			public IntPtr Next;
			public IP_ADDRESS_STRING IpAddress;
			public IP_ADDRESS_STRING IpMask;
			public Int32 Context;
		};
		/// <summary>
		/// Field order and sizes must match the native structure exactly. PtrToStructure reads by
		/// offset, and the Next pointer is followed to walk the adapters. The +4 on the string
		/// lengths matches the native array sizes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
		private struct IP_ADAPTER_INFO
		{
			public IntPtr Next;
			public Int32 ComboIndex;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_NAME_LENGTH + 4)]
			public string AdapterName;
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = MAX_ADAPTER_DESCRIPTION_LENGTH + 4)]
			public string AdapterDescription;
			public uint AddressLength;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = MAX_ADAPTER_ADDRESS_LENGTH)]
			public byte[] Address;
			public Int32 Index;
			public uint Type;
			public uint DhcpEnabled;
			public IntPtr CurrentIpAddress;
			public IP_ADDR_STRING IpAddressList;
			public IP_ADDR_STRING GatewayList;
			public IP_ADDR_STRING DhcpServer;
			/// <summary>
			/// By default bool marshals as a 4-byte Win32 BOOL, which keeps the offsets of the
			/// following fields aligned with the native layout.
			/// </summary>
			public bool HaveWins;
			public IP_ADDR_STRING PrimaryWinsServer;
			public IP_ADDR_STRING SecondaryWinsServer;
			public Int32 LeaseObtained;
			public Int32 LeaseExpires;
		}

		/// <summary>
		/// Wraps { id, packet } and enqueues it under the Mutex for the chosen priority. The
		/// finally block releases the Mutex even if Enqueue throws. tcpReceive calls this for
		/// priorities 2 to 5.
		/// </summary>
		public void insert_receive_Data(int useBuffer, byte[] packet, ulong id)
		{
			Object[] data = new object[] { id, packet };
			switch (useBuffer)
			{
				case 1:
					{
						receive_buffer1_flag.WaitOne();
						try
						{
							TCP_receive_priority1Queue.Enqueue(data);
						}
						finally
						{
							receive_buffer1_flag.ReleaseMutex();
						}
					}
					break;
				case 2:
					{
						receive_buffer2_flag.WaitOne();
						try
						{
							TCP_receive_priority2Queue.Enqueue(data);
						}
						finally
						{
							receive_buffer2_flag.ReleaseMutex();
						}
					}
					break;
				case 3:
					{
						receive_buffer3_flag.WaitOne();
						try
						{
							TCP_receive_priority3Queue.Enqueue(data);
						}
						finally
						{
							receive_buffer3_flag.ReleaseMutex();
						}
					}
					break;
				case 4:
					{
						receive_buffer4_flag.WaitOne();
						try
						{
							TCP_receive_priority4Queue.Enqueue(data);
						}
						finally
						{
							receive_buffer4_flag.ReleaseMutex();
						}
					}
					break;
				case 5:
					{
						receive_buffer5_flag.WaitOne();
						try
						{
							TCP_receive_priority5Queue.Enqueue(data);
						}
						finally
						{
							receive_buffer5_flag.ReleaseMutex();
						}
					}
					break;
				// Any useBuffer outside 1 to 5 is ignored, so the packet is neither queued nor
				// posted to the driver.
				default:
					break;
			}
		}

		/// <summary>
		/// Dequeues the oldest item for the given priority under that queue's Mutex. Queue.Dequeue
		/// throws InvalidOperationException on an empty queue, which is why the worker loops check
		/// Count first. Returns null for a useBuffer outside 1 to 5.
		/// </summary>
		public Object[] get_receive_Data(int useBuffer)
		{
			Object[] DATAPACKET_LIST = null;
			switch (useBuffer)
			{
				case 1:
					{

						receive_buffer1_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_receive_priority1Queue.Dequeue();
						}
						finally
						{
							receive_buffer1_flag.ReleaseMutex();
						}
					}
					break;
				case 2:
					{

						receive_buffer2_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_receive_priority2Queue.Dequeue();
						}
						finally
						{
							receive_buffer2_flag.ReleaseMutex();
						}
					}
					break;
				case 3:
					{
						receive_buffer3_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_receive_priority3Queue.Dequeue();
						}
						finally
						{
							receive_buffer3_flag.ReleaseMutex();
						}
					}
					break;
				case 4:
					{

						receive_buffer4_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_receive_priority4Queue.Dequeue();
						}
						finally
						{
							receive_buffer4_flag.ReleaseMutex();
						}
					}
					break;
				case 5:
					{
						receive_buffer5_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_receive_priority5Queue.Dequeue();
						}
						finally
						{
							receive_buffer5_flag.ReleaseMutex();
						}
					}
					break;
				default:
					break;
			}

			return DATAPACKET_LIST;
		}

		/// <summary>
		/// Send-side twin of insert_receive_Data. tcpSend calls it with the resolved priority, and
		/// any value outside 1 to 5 is ignored.
		/// </summary>
		public void insert_send_Data(int useBuffer, byte[] packet, ulong id)
		{
			Object[] data = new object[] { id, packet };
			switch (useBuffer)
			{
				case 1:
					{
						send_buffer1_flag.WaitOne();
						try
						{
							TCP_send_priority1Queue.Enqueue(data);
						}
						finally
						{
							send_buffer1_flag.ReleaseMutex();
						}
					}
					break;
				case 2:
					{
						send_buffer2_flag.WaitOne();
						try
						{
							TCP_send_priority2Queue.Enqueue(data);
						}
						finally
						{
							send_buffer2_flag.ReleaseMutex();
						}
					}
					break;
				case 3:
					{
						send_buffer3_flag.WaitOne();
						try
						{
							TCP_send_priority3Queue.Enqueue(data);
						}
						finally
						{
							send_buffer3_flag.ReleaseMutex();
						}
					}
					break;
				case 4:
					{
						send_buffer4_flag.WaitOne();
						try
						{
							TCP_send_priority4Queue.Enqueue(data);
						}
						finally
						{
							send_buffer4_flag.ReleaseMutex();
						}
					}
					break;
				case 5:
					{
						send_buffer5_flag.WaitOne();
						try
						{
							TCP_send_priority5Queue.Enqueue(data);
						}
						finally
						{
							send_buffer5_flag.ReleaseMutex();
						}
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Send-side twin of get_receive_Data. It throws on an empty queue and returns null for an
		/// unknown priority.
		/// </summary>
		public Object[] get_send_Data(int useBuffer)
		{
			Object[] DATAPACKET_LIST = null;
			switch (useBuffer)
			{
				case 1:
					{

						send_buffer1_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_send_priority1Queue.Dequeue();
						}
						finally
						{
							send_buffer1_flag.ReleaseMutex();
						}
					}
					break;
				case 2:
					{

						send_buffer2_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_send_priority2Queue.Dequeue();
						}
						finally
						{
							send_buffer2_flag.ReleaseMutex();
						}
					}
					break;
				case 3:
					{
						send_buffer3_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_send_priority3Queue.Dequeue();
						}
						finally
						{
							send_buffer3_flag.ReleaseMutex();
						}
					}
					break;
				case 4:
					{

						send_buffer4_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_send_priority4Queue.Dequeue();
						}
						finally
						{
							send_buffer4_flag.ReleaseMutex();
						}
					}
					break;
				case 5:
					{
						send_buffer5_flag.WaitOne();
						try
						{
							DATAPACKET_LIST = TCP_send_priority5Queue.Dequeue();
						}
						finally
						{
							send_buffer5_flag.ReleaseMutex();
						}

					}
					break;
				default:
					break;
			}

			return DATAPACKET_LIST;
		}

		/// <summary>
		/// Worker thread for priority 2. Each pass takes at most one send item and one receive
		/// item, pushes each through the speed-limited function, records its byte count, then
		/// sleeps 1 ms. P3, P4 and P5 do the same with 3, 5 and 7 ms pauses, so higher numbers get
		/// served less often. For example, P5 handles at most about 142 items per direction per
		/// second (1000 / 7).
		/// </summary>
		private void P2packetControl()
		{
			while (true)
			{
				#region send
				// Count is checked first because get_send_Data would throw on an empty queue.
				if (TCP_send_priority2Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_send_Data(2);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];


					if (databuffer != null)
					{
						// TcpSendFunction may block this thread in 1 ms steps until the upload
						// budget resets. While it waits, every later item in both priority-2
						// queues waits too. It returns true on every path, so the statistics step
						// below always runs.
						bool issuccess = TcpSendFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							// idlistflag is held while sendMessageFlag is taken. tcpSend nests the
							// locks in the same order, and keeping that order avoids the two
							// threads waiting on each other.
							idlistflag.WaitOne();
							try
							{
								// Finds the process path for this id, which becomes the label of
								// the statistics row.
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											sendMessageFlag.WaitOne();
											if (TCP_SendMessage.Count > 0)
											{
												// Adds this packet's length to the existing row for
												// the id. For example, a stored "1200" plus a
												// 300-byte packet becomes "1500". If the stored text
												// fails to parse or the sum overflows Int32, the
												// empty catch leaves exist false and a fresh row is
												// appended.
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_SendMessage.Count; ga++)
													{
														if (TCP_SendMessage[ga][2] == id.ToString())
														{
															TCP_SendMessage[ga][4] = (Convert.ToInt32(TCP_SendMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													// A new row is created only when no row for the id
													// exists yet since the last publish by
													// messageControl.
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_SendMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_SendMessage.Add(message);
											}
											sendMessageFlag.ReleaseMutex();
											// Stops after the first matching idlist row, so a
											// packet is counted once even if the id appears more
											// than once.
											break;
										}
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[1038]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				#region receive
				// Receive side of the same pass. TcpReceiveFunction posts the data, and the bytes
				// go into TCP_TransMessage under transMessageFlag.
				if (TCP_receive_priority2Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_receive_Data(2);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];

					if (databuffer != null)
					{
						// This may wait for the shared download budget to reset. That wait delays
						// both queues served by this thread.
						bool issuccess = TcpReceiveFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											transMessageFlag.WaitOne();
											if (TCP_TransMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_TransMessage.Count; ga++)
													{
														if (TCP_TransMessage[ga][2] == id.ToString())
														{
															TCP_TransMessage[ga][4] = (Convert.ToInt32(TCP_TransMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_TransMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_TransMessage.Add(message);
											}
											transMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[1123]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				// The 1 ms pause sets the pace for priority 2, the most frequently served queue.
				System.Threading.Thread.Sleep(1);
			}
		}

		/// <summary>
		/// Worker for priority 3. It repeats the P2 pass on the priority-3 queues with a 3 ms
		/// pause.
		/// </summary>
		private void P3packetControl()
		{
			while (true)
			{
				#region send
				if (TCP_send_priority3Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_send_Data(3);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];


					if (databuffer != null)
					{
						bool issuccess = TcpSendFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											sendMessageFlag.WaitOne();
											if (TCP_SendMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_SendMessage.Count; ga++)
													{
														if (TCP_SendMessage[ga][2] == id.ToString())
														{
															TCP_SendMessage[ga][4] = (Convert.ToInt32(TCP_SendMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_SendMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_SendMessage.Add(message);
											}
											sendMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				#region receive
				if (TCP_receive_priority3Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_receive_Data(3);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];

					if (databuffer != null)
					{
						bool issuccess = TcpReceiveFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											transMessageFlag.WaitOne();
											if (TCP_TransMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_TransMessage.Count; ga++)
													{
														if (TCP_TransMessage[ga][2] == id.ToString())
														{
															TCP_TransMessage[ga][4] = (Convert.ToInt32(TCP_TransMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_TransMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_TransMessage.Add(message);
											}
											transMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[1321] " + ex.Message);
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				// A 3 ms pause, so priority 3 is served less often than priority 2.
				System.Threading.Thread.Sleep(3);
			}
		}

		/// <summary>
		/// Worker for priority 4. It repeats the P2 pass on the priority-4 queues with a 5 ms
		/// pause.
		/// </summary>
		private void P4packetControl()
		{
			while (true)
			{
				#region send
				if (TCP_send_priority4Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_send_Data(4);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];


					if (databuffer != null)
					{
						bool issuccess = TcpSendFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											sendMessageFlag.WaitOne();
											if (TCP_SendMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_SendMessage.Count; ga++)
													{
														if (TCP_SendMessage[ga][2] == id.ToString())
														{
															TCP_SendMessage[ga][4] = (Convert.ToInt32(TCP_SendMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_SendMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_SendMessage.Add(message);
											}
											sendMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				#region receive
				if (TCP_receive_priority4Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_receive_Data(4);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];

					if (databuffer != null)
					{
						bool issuccess = TcpReceiveFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{

										try
										{
											transMessageFlag.WaitOne();
											if (TCP_TransMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_TransMessage.Count; ga++)
													{
														if (TCP_TransMessage[ga][2] == id.ToString())
														{
															TCP_TransMessage[ga][4] = (Convert.ToInt32(TCP_TransMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_TransMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_TransMessage.Add(message);
											}
											transMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[1509] " + ex.Message);
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				// A 5 ms pause, which places priority 4 between 3 and 5.
				System.Threading.Thread.Sleep(5);
			}
		}

		/// <summary>
		/// Worker for priority 5, the least frequently served queue. Besides the usual pass, it
		/// clears the UDP receive tally used by udpReceive.
		/// </summary>
		private void P5packetControl()
		{
			while (true)
			{
				#region send
				if (TCP_send_priority5Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_send_Data(5);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];


					if (databuffer != null)
					{
						bool issuccess = TcpSendFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{
										try
										{
											sendMessageFlag.WaitOne();
											if (TCP_SendMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_SendMessage.Count; ga++)
													{
														if (TCP_SendMessage[ga][2] == id.ToString())
														{
															TCP_SendMessage[ga][4] = (Convert.ToInt32(TCP_SendMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_SendMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_SendMessage.Add(message);
											}
											sendMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				#region receive
				if (TCP_receive_priority5Queue.Count > 0)
				{
					Object[] DATAPACKET_LIST = get_receive_Data(5);
					byte[] databuffer = (byte[])DATAPACKET_LIST[1];
					ulong id = (ulong)DATAPACKET_LIST[0];

					if (databuffer != null)
					{
						bool issuccess = TcpReceiveFunction(id, databuffer, databuffer.Length);
						if (issuccess)
						{
							idlistflag.WaitOne();
							try
							{
								for (int go = 0; go < idlist.Count; go++)
								{
									if (idlist[go][0] != null && idlist[go][0] == id.ToString())
									{

										try
										{
											transMessageFlag.WaitOne();
											if (TCP_TransMessage.Count > 0)
											{
												bool exist = false;
												try
												{
													for (int ga = 0; ga < TCP_TransMessage.Count; ga++)
													{
														if (TCP_TransMessage[ga][2] == id.ToString())
														{
															TCP_TransMessage[ga][4] = (Convert.ToInt32(TCP_TransMessage[ga][4]) + databuffer.Length).ToString();
															exist = true;
															break;
														}
													}
												}
												catch { }
												if (!exist)
												{
													string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
													TCP_TransMessage.Add(message);
												}
											}
											else
											{
												string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], databuffer.Length.ToString(), "TCP" };
												TCP_TransMessage.Add(message);
											}
											transMessageFlag.ReleaseMutex();
											break;
										}
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[1706] " + ex.Message);
											break;
										}
									}
								}
							}
							finally
							{
								idlistflag.ReleaseMutex();
							}
						}
					}
				}
				#endregion
				System.Threading.Thread.Sleep(7);
				// Clears receiveCount after every pass. The 1,000,000-byte UDP threshold in
				// udpReceive therefore applies to a window of one pass, about 7 ms plus processing
				// time.
				receiveCount = 0;
			}
		}

		/// <summary>
		/// Endless thread loop. It publishes traffic rows, session strings and the process list to
		/// MainWindow, then reloads the QoS, speed, white, block and teaming lists. The only fixed
		/// pause is the one second after teaming_list.log is read, so the pass rate depends on
		/// whether that file exists. The file reads retry on IOException, for example while another
		/// writer holds the file.
		/// </summary>
		private void messageControl()
		{
			while (true)
			{
				#region TCPMessage
				// transMessageFlag is held across the whole block, including the copy into
				// MainWindow, so receive paths that record statistics wait until the UI list has
				// been replaced.
				transMessageFlag.WaitOne();
				bool hasMessage = TCP_TransMessage.Count > 0 || TCP_SendMessage.Count > 0;
				if (hasMessage)
				{
					List<string> td = new List<string>();
					for (int go = 0; go < TCP_TransMessage.Count; go++)
					{
						// Produces, for example,
						// "TIME=<time>;TYPE=RECEIVE;TRANID=42;PROCESSNAME=<path>;LEN=1500;TYPE=TCP".
						// TYPE appears twice: first for the direction, then for the protocol.
						string str = "TIME=" + TCP_TransMessage[go][0] + ";TYPE=" + TCP_TransMessage[go][1] + ";TRANID=" + TCP_TransMessage[go][2] + ";PROCESSNAME=" + TCP_TransMessage[go][3] + ";LEN=" + TCP_TransMessage[go][4] + ";TYPE=" + TCP_TransMessage[go][5];
						td.Add(str);
					}
					// Clearing after the copy means each published LEN counts only the bytes since
					// the previous publish.
					TCP_TransMessage.Clear();
					// The locks nest transMessageFlag then sendMessageFlag. Other threads never
					// hold sendMessageFlag while waiting for transMessageFlag, so this order must
					// not be reversed elsewhere.
					sendMessageFlag.WaitOne();
					try
					{
						if (TCP_SendMessage.Count > 0)
						{
							for (int go = 0; go < TCP_SendMessage.Count; go++)
							{
								string str = "TIME=" + TCP_SendMessage[go][0] + ";TYPE=" + TCP_SendMessage[go][1] + ";TRANID=" + TCP_SendMessage[go][2] + ";PROCESSNAME=" + TCP_SendMessage[go][3] + ";LEN=" + TCP_SendMessage[go][4] + ";TYPE=" + TCP_SendMessage[go][5];
								td.Add(str);
							}
							TCP_SendMessage.Clear();
						}
					}
					finally
					{
						sendMessageFlag.ReleaseMutex();
					}
					// Retries until the copy into MainWindow succeeds. The finally block releases
					// tmprawdataSession after every attempt, failed or not.
					while (true)
					{
						MainWindow.tmprawdataSession.WaitOne();
						try
						{
							// NFtmprawdata is replaced wholesale. After this it holds only the
							// rows gathered in this pass.
							MainWindow.NFtmprawdata.Clear();
							if (td.Count > 0)
							{
								for (int go = 0; go < td.Count; go++)
									MainWindow.NFtmprawdata.Add(td[go]);
							}
							break;
						}
						catch (Exception ex)
						{
							System.Windows.MessageBox.Show("[1830]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
							continue;
						}
						finally
						{
							MainWindow.tmprawdataSession.ReleaseMutex();
						}
					}
					td.Clear();
				}
				transMessageFlag.ReleaseMutex();
				#endregion
				#region Session
				Session_MessageFlag.WaitOne();
				if (Session_Message.Count > 0)
				{
					// NFsession is cleared and refilled from the queue, so it shows only sessions
					// that arrived since the last pass.
					MainWindow.sessionReadSession.WaitOne();
					try
					{
						MainWindow.NFsession.Clear();
						while (Session_Message.Count > 0)
							MainWindow.NFsession.Add(Session_Message.Dequeue());
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show(ex.Message);
					}
					finally
					{
						MainWindow.sessionReadSession.ReleaseMutex();
					}
				}
				Session_MessageFlag.ReleaseMutex();
				#endregion
				#region ProcessList
				processflag.WaitOne();
				if (Process_List.Count > 0)
				{
					MainWindow.processReadSession.WaitOne();
					try
					{
						MainWindow.NFprocess.Clear();
						for (int go = 0; go < Process_List.Count; go++)
						{
							// Rows for "System" are skipped. Every other row is published as
							// "pid;name;path".
							if (Process_List[go][1] != "System")
							{
								string str = Process_List[go][0] + ";" + Process_List[go][1] + ";" + Process_List[go][2];
								MainWindow.NFprocess.Add(str);
							}
						}
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show("[1905]: " + ex.Message);
					}
					finally
					{
						MainWindow.processReadSession.ReleaseMutex();
					}
				}
				processflag.ReleaseMutex();
				#endregion
				#region QOSlist
				// qos_list.log is read again on every pass, so edits take effect within one loop.
				// qoslistFlag stays held through the retries, so data callbacks never see a
				// half-loaded list.
				if (File.Exists(this.user_app_data_dir + "\\database\\qos_list.log"))
				{
					qoslistFlag.WaitOne();
					try
					{
						while (true)
						{
							// Clearing at the start of every attempt keeps a failed attempt from
							// leaving duplicate rows behind.
							qoslist.Clear();
							try
							{
								//Read the contents of the file into a stream  
								var reader = new StreamReader(this.user_app_data_dir + "\\database\\qos_list.log");
								string[] data;
								// Lines are split on LF, and the Regex strips CR, so CRLF and LF
								// files parse the same way.
								data = reader.ReadToEnd().Split('\n');
								if (data.Length > 0)
								{
									for (int go = 0; go < data.Length; go++)
									{
										if (data[go] != "")
											if (data[go] != @"\r")
											{
												string[] entry = Regex.Replace(data[go], @"\r", String.Empty).Split(';');
												qoslist.Add(entry);
											}
									}
								}
								reader.Close();
								break;
							}
							catch (IOException ex)
							{
							}
							catch (Exception ex)
							{
								System.Windows.MessageBox.Show("[1971]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
							}
							// Both an IOException and any other exception lead to another attempt
							// after 1 ms. The other exceptions also show a message box first.
							Thread.Sleep(1);
						}
					}
					finally
					{
						qoslistFlag.ReleaseMutex();
					}
				}
				#endregion
				#region SpeedControllist
				// The file is fully read and closed before eh_speedcontroldown_flag is taken, so
				// the lock covers only the parse. A line "a;8;b.exe" keeps field 1 as "8", which
				// TcpReceiveFunction turns into 8 × 1024 × 1024 / 8 = 1,048,576 bytes per
				// one-second window.
				if (File.Exists(this.user_app_data_dir + "\\database\\setspeed_list_down.log"))
				{
					while (true)
					{
						try
						{
							//Read the contents of the file into a stream  
							var reader = new StreamReader(this.user_app_data_dir + "\\database\\setspeed_list_down.log");
							string[] data;
							data = reader.ReadToEnd().Split('\n');
							reader.Close();
							if (data.Length > 0)
							{
								eh_speedcontroldown_flag.WaitOne();
								try
								{
									speedcontroldown.Clear();
									for (int go = 0; go < data.Length; go++)
									{
										if (data[go] != "")
										{
											string[] entry = Regex.Replace(data[go], @"\r", String.Empty).Split(';');
											// Rows need at least two fields to be stored.
											// TcpReceiveFunction only matches rows that have a
											// third field holding the executable name.
											if (entry.Length > 1)
											{
												// The round trip through double rewrites the figure
												// in the current culture's number format. A value
												// that is not numeric throws and ends this read.
												double speed = Convert.ToDouble(entry[1]);
												entry[1] = speed.ToString();
												speedcontroldown.Add(entry);
											}
										}
									}
								}
								finally
								{
									eh_speedcontroldown_flag.ReleaseMutex();
								}
							}
							break;
						}
						catch (IOException ex)
						{
							// An IOException, such as a file held open by its writer, retries
							// after 1 ms.
							Thread.Sleep(1);
							continue;
						}
						catch (Exception ex)
						{
							// Any other error, such as a bad number, ends the read.
							// speedcontroldown keeps only the rows added before the failing line.
							System.Windows.MessageBox.Show("[2016]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
							Thread.Sleep(1);
							break;
						}
					}
				}
				if (File.Exists(this.user_app_data_dir + "\\database\\setspeed_list_up.log"))
				{
					while (true)
					{
						try
						{
							var reader = new StreamReader(this.user_app_data_dir + "\\database\\setspeed_list_up.log");
							string[] data;
							data = reader.ReadToEnd().Split('\n');
							reader.Close();
							if (data.Length > 0)
							{
								eh_speedcontrolup_flag.WaitOne();
								try
								{
									speedcontrolup.Clear();
									for (int go = 0; go < data.Length; go++)
									{
										if (data[go] != "")
										{
											string[] entry = Regex.Replace(data[go], @"\r", String.Empty).Split(';');
											if (entry.Length > 1)
											{
												double speed = Convert.ToDouble(entry[1]);
												entry[1] = speed.ToString();
												speedcontrolup.Add(entry);
											}
										}
									}
								}
								finally
								{
									eh_speedcontrolup_flag.ReleaseMutex();
								}
							}
							break;
						}
						catch (IOException ex)
						{
							Thread.Sleep(1);
							continue;
						}
						catch (Exception ex)
						{
							System.Windows.MessageBox.Show("[2052]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
							Thread.Sleep(1);
							break;
						}
					}
				}
				#endregion
				#region WhiteList
				// Read only once per run, and from the assembly directory rather than
				// user_app_data_dir. Edits made later are not picked up until restart.
				if (File.Exists(dir + "\\database\\white_list.log") && whiteReaded == false)
				{
					whitelistFlag.WaitOne();
					try
					{
						while (true)
						{
							whitelist.Clear();
							try
							{

								//Read the contents of the file into a stream  
								var reader = new StreamReader(dir + "\\database\\white_list.log");
								string[] data;
								data = reader.ReadToEnd().Split('\n');
								if (data.Length > 0)
								{
									for (int go = 0; go < data.Length; go++)
									{
										if (data[go] != "")
											if (data[go] != @"\r")
											{
												string whiteProcess = Regex.Replace(data[go], @"\r", String.Empty);
												whitelist.Add(whiteProcess);
											}
									}
								}
								reader.Close();
								break;
							}
							catch (IOException ex)
							{
								// The read is retried after 1 ms until it succeeds. whitelistFlag
								// stays held throughout, so data callbacks wait for a complete
								// list.
								Thread.Sleep(1);
								continue;
							}
							catch (Exception ex)
							{
								System.Windows.MessageBox.Show("[2100]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
								Thread.Sleep(1);
								continue;
							}
						}
					}
					finally
					{
						whitelistFlag.ReleaseMutex();
					}
					whiteReaded = true;
				}
				#endregion
				#region blockList
				MainWindow.blocklistReadSession.WaitOne();
				try
				{
					// ToList copies the UI list, so changes in MainWindow take effect only on the
					// next pass. The rows themselves are shared arrays.
					blocklist = MainWindow.NFblocklist.ToList();
				}
				catch { }
				finally
				{
					MainWindow.blocklistReadSession.ReleaseMutex();
				}
				#endregion
				#region teamingList
				// Unlike the other readers, every line is kept, empty ones included. A trailing
				// newline therefore adds a row [""], and no process name is empty unless p is "".
				if (File.Exists(this.user_app_data_dir + "\\database\\teaming_list.log"))
				{
					teaminglistFlag.WaitOne();
					try
					{
						while (true)
						{
							teamlist.Clear();
							try
							{
								//Read the contents of the file into a stream  
								var reader = new StreamReader(this.user_app_data_dir + "\\database\\teaming_list.log");
								string[] data;
								data = reader.ReadToEnd().Split('\n');
								if (data.Length > 0)
								{
									for (int go = 0; go < data.Length; go++)
									{
										string[] td = Regex.Replace(data[go], @"\r", String.Empty).Split(';');
										teamlist.Add(td);
									}
								}
								reader.Close();
								break;
							}
							catch (IOException ex)
							{
								Thread.Sleep(1);
								continue;
							}
							catch (Exception ex)
							{
								System.Windows.MessageBox.Show("[2197]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
								Thread.Sleep(1);
								continue;
							}
						}
					}
					finally
					{
						teaminglistFlag.ReleaseMutex();
					}
					// One second pause per pass whenever the teaming file exists.
					Thread.Sleep(1000);
				}
				#endregion
			}
		}

		/// <summary>
		/// Zeroes both byte counters every 1000 ms, which makes the speed limits per-second
		/// budgets. For example, with a limit of 262,144 bytes (figure 2), once 300,000 bytes have
		/// been counted 400 ms into the second, callers wait about 600 ms for this reset.
		/// </summary>
		private void speedcontrol()
		{
			while (true)
			{
				trbyte_flag.WaitOne();
				trbyte = 0;
				trbyte_flag.ReleaseMutex();

				sendbyte_flag.WaitOne();
				sendbyte = 0;
				sendbyte_flag.ReleaseMutex();

				System.Threading.Thread.Sleep(1000);
			}
		}

		/// <summary>
		/// Starts the priority workers, the message loop, teaming ageing, the speed reset and
		/// queuecontrol. They are background threads, so they do not keep the process alive.
		/// Priorities 2 to 5 are served only after this is called.
		/// </summary>
		public void threadStart()
		{
			ThreadControl[0] = new Thread(new ThreadStart(P2packetControl));
			ThreadControl[0].IsBackground = true;
			ThreadControl[0].Start();

			ThreadControl[1] = new Thread(new ThreadStart(P3packetControl));
			ThreadControl[1].IsBackground = true;
			ThreadControl[1].Start();
			ThreadControl[2] = new Thread(new ThreadStart(P4packetControl));
			ThreadControl[2].IsBackground = true;
			ThreadControl[2].Start();
			ThreadControl[3] = new Thread(new ThreadStart(P5packetControl));
			ThreadControl[3].IsBackground = true;
			ThreadControl[3].Start();
			ThreadControl[4] = new Thread(new ThreadStart(messageControl));
			ThreadControl[4].IsBackground = true;
			ThreadControl[4].Start();

			ThreadControl[5] = new Thread(new ThreadStart(teamingIPControl));
			ThreadControl[5].IsBackground = true;
			ThreadControl[5].Start();

			ThreadControl[6] = new Thread(new ThreadStart(speedcontrol));
			ThreadControl[6].IsBackground = true;//Background is a thread that won't be alive if no foreground threads life
			ThreadControl[6].Start();

			ThreadControl[7] = new Thread(new ThreadStart(queuecontrol));
			ThreadControl[7].IsBackground = true;//Background is a thread that won't be alive if no foreground threads life
			ThreadControl[7].Start();
		}

		/// <summary>
		/// Every 10 ms, for each process in Process_List, works out whether the block list blocks
		/// it. For each QoS row naming that process, it then calls trancontrol on every TCP
		/// connection in idlist whose path ends in that name. processflag is held for the whole
		/// scan, with blockFlag, then qoslistFlag, then idlistflag taken inside it.
		/// </summary>
		public void queuecontrol()
		{
			while (true)
			{
				processflag.WaitOne();
				try
				{
					for (int pg = 0; pg < Process_List.Count; pg++)
					{
						bool isblock = false;
						blockFlag.WaitOne();
						try
						{
							if (blocklist != null && blocklist.Count > 0)
							{
								for (int gla = 0; gla < blocklist.Count; gla++)
								{
									// The first block row with a matching name decides the result:
									// "1" blocks and any other value does not. With no matching
									// row, the process is not blocked.
									if (Process_List[pg][1] == blocklist[gla][0])
									{
										if (blocklist[gla][1] == "1")
										{
											isblock = true;
											break;
										}
										else
										{
											isblock = false;
											break;
										}
									}
								}
							}
						}
						catch (Exception ex)
						{
							System.Windows.MessageBox.Show("[2366]: " + ex.Message);
						}
						finally
						{
							blockFlag.ReleaseMutex();
						}
						qoslistFlag.WaitOne();
						try
						{
							for (int go = 0; go < qoslist.Count; go++)
							{
								if (Process_List[pg][1] == qoslist[go][0])
								{
									idlistflag.WaitOne();
									try
									{
										// The ThreadAbortException handlers let threadEnd's abort
										// unwind quietly. The runtime re-raises that exception at
										// the end of each catch, so the thread still stops.
										try
										{
											for (int ss = 0; ss < idlist.Count; ss++)
											{
												// Only the last path segment is compared with the
												// executable name. Convert.ToUInt32 throws
												// OverflowException for an id above 4,294,967,295,
												// and that exception lands in the catch below.
												string[] pathParts = idlist[ss][1].Split('\\');
												if (pathParts[pathParts.Length - 1] == Process_List[pg][1])
												{
													trancontrol(Convert.ToUInt32(idlist[ss][0]), Convert.ToInt32(qoslist[go][1]), isblock);
												}
											}
										}
										catch (ThreadAbortException) { }
										catch (Exception ex)
										{
											System.Windows.MessageBox.Show("[2394]: " + ex.Message);
										}
									}
									finally
									{
										idlistflag.ReleaseMutex();
									}
								}
							}
						}
						catch (ThreadAbortException) { }
						catch (Exception ex)
						{
							System.Windows.MessageBox.Show("[2420]: " + ex.Message);
						}
						finally
						{
							qoslistFlag.ReleaseMutex();
						}
					}
				}
				finally
				{
					processflag.ReleaseMutex();
				}
				System.Threading.Thread.Sleep(10);
			}
		}

		/// <summary>
		/// Aborts every started thread. The loops rely on the abort to stop, since none of them has
		/// an exit condition.
		/// </summary>
		public void threadEnd()
		{
			for (int go = 0; go < ThreadControl.Length; go++)
			{
				if (ThreadControl[go] != null)
					ThreadControl[go].Abort();
			}
		}


		/// <summary>
		/// Runs on each outgoing TCP connection request while MainWindow.onoff is set. It records
		/// loopback connections in bypassData and asks TeamingControl to add a host route for the
		/// remote address when the teaming list is not empty.
		/// </summary>
		public void tcpConnectRequest(ulong id, ref NF_TCP_CONN_INFO connInfo)
		{
			if (MainWindow.onoff)
			{
				string[] sarRemoteAddress = NFUtil.addressToString(NFUtil.convertAddress(connInfo.remoteAddress)).Split(':');
				if (sarRemoteAddress[0] == "127.0.0.1")
				{
					bypassflag.WaitOne();
					try
					{
						bypassData.Add(id);
					}
					finally
					{
						bypassflag.ReleaseMutex();
					}
				}
				string strRemoteAddress = NFUtil.addressToString(NFUtil.convertAddress(connInfo.remoteAddress));
				string ip = strRemoteAddress.Split(':')[0];
				teaminglistFlag.WaitOne();
				try
				{
					if (teamlist.Count > 0)
					{
						string ip2 = null;
						string interfaceNUM = null;
						for (int o = 0; o < teamlist.Count; o++)
						{
							string processName = null;
							// The process path is cut to its last segment so it can be compared
							// with the executable names in teaming_list.log.
							processName = NFAPI.nf_getProcessName(connInfo.processId).Split('\\')[NFAPI.nf_getProcessName(connInfo.processId).Split('\\').Length - 1];
							if (teamlist[o] != null && teamlist[o][0] == processName)
							{
								ip2 = teamlist[o][1];
								interfaceNUM = teamlist[o][2];
								break;
							}
						}
						// Called even when no teaming row matches. In that case ip2 stays null,
						// and TeamingControl adds no route because it requires a gateway.
						TeamingControl("Connected", ip, ip2, interfaceNUM, "");
					}

				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show("[2492]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
				}
				finally
				{
					teaminglistFlag.ReleaseMutex();
				}
			}
		}

		/// <summary>
		/// Sets the driver state of one TCP connection: 1 holds its data flow back and 0 lets it
		/// run. A blocked process gets 1. Otherwise the state is 1 only while that priority's
		/// receive queue holds more than 100 items. For example, 101 queued items in priority 3
		/// give 1, and 100 give 0. With the main switch off, isblock is forced false.
		/// </summary>
		public void trancontrol(ulong id, int priority, bool isblock)
		{
			if (!MainWindow.onoff)
			{
				isblock = false;
			}

			int maxbuffersize = 100;
			switch (priority)
			{
				case 1:
					if (!isblock)
					{
						NFAPI.nf_tcpSetConnectionState(id, 0);
						if (TCP_receive_priority1Queue.Count > maxbuffersize)
						{
							NFAPI.nf_tcpSetConnectionState(id, 1);
						}
						else
						{
							NFAPI.nf_tcpSetConnectionState(id, 0);
						}
					}
					else
					{
						NFAPI.nf_tcpSetConnectionState(id, 1);
					}
					break;
				case 2:
					if (!isblock)
					{
						NFAPI.nf_tcpSetConnectionState(id, 0);
						if (TCP_receive_priority2Queue.Count > maxbuffersize)
						{
							NFAPI.nf_tcpSetConnectionState(id, 1);
						}
						else
						{
							NFAPI.nf_tcpSetConnectionState(id, 0);
						}
					}
					else
					{
						NFAPI.nf_tcpSetConnectionState(id, 1);
					}
					break;
				case 3:
					if (!isblock)
					{
						NFAPI.nf_tcpSetConnectionState(id, 0);
						if (TCP_receive_priority3Queue.Count > maxbuffersize)
						{
							NFAPI.nf_tcpSetConnectionState(id, 1);
						}
						else
						{
							NFAPI.nf_tcpSetConnectionState(id, 0);
						}
					}
					else
					{
						NFAPI.nf_tcpSetConnectionState(id, 1);
					}
					break;
				case 4:
					if (!isblock)
					{
						NFAPI.nf_tcpSetConnectionState(id, 0);
						if (TCP_receive_priority4Queue.Count > maxbuffersize)
						{
							NFAPI.nf_tcpSetConnectionState(id, 1);
						}
						else
						{
							NFAPI.nf_tcpSetConnectionState(id, 0);
						}
					}
					else
					{
						NFAPI.nf_tcpSetConnectionState(id, 1);
					}
					break;
				case 5:
					if (!isblock)
					{
						NFAPI.nf_tcpSetConnectionState(id, 0);
						if (TCP_receive_priority5Queue.Count > maxbuffersize)
						{
							NFAPI.nf_tcpSetConnectionState(id, 1);
						}
						else
						{
							NFAPI.nf_tcpSetConnectionState(id, 0);
						}
					}
					else
					{
						NFAPI.nf_tcpSetConnectionState(id, 1);
					}
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Accepts only text that IPAddress.TryParse can parse, so route arguments are built only
		/// from address-shaped strings. null returns false.
		/// </summary>
		private static bool IsRouteAddress(string value)
		{
			IPAddress address;
			return value != null && IPAddress.TryParse(value, out address);
		}

		/// <summary>
		/// Accepts only text that int.TryParse can parse. "12" passes, and "12 x" or null fails.
		/// </summary>
		private static bool IsInterfaceNumber(string value)
		{
			int number;
			return value != null && int.TryParse(value, out number);
		}

		/// <summary>
		/// "Connected" adds a host route for ip through gateway ip2 on the given interface.
		/// "Disconnect" flags the address and deletes its route. route runs synchronously, followed
		/// by a 100 ms sleep, so the calling driver callback stalls for that long. type "TCP" skips
		/// the teamingIPList bookkeeping.
		/// </summary>
		private void TeamingControl(string mode, string ip, string ip2, string interfaceNUM, string type)
		{
			bool isused = false;
			if (type != "TCP")
			{
				teamingIPFlag.WaitOne();
				try
				{
					// A known address marks isused and zeroes its seconds counter. Ongoing traffic
					// therefore keeps pushing back the removal done by teamingIPControl.
					for (int go = 0; go < teamingIPList.Count; go++)
					{
						if (teamingIPList[go][0].ToString() == ip)
						{
							isused = true;
							teamingIPList[go][2] = 0;
							break;
						}
					}
				}
				finally
				{
					teamingIPFlag.ReleaseMutex();
				}
			}

			// A route is added only for an address not yet tracked, with a gateway, and never for
			// loopback.
			if (mode == "Connected" && isused == false && ip != null && ip2 != null)
			{
				if (ip != "127.0.0.1")
				{
					if (type != "TCP")
					{
						// A new entry starts with its counter at 0 and the disconnect flag false,
						// so teamingIPControl leaves it alone until a Disconnect sets the flag.
						object[] temp = { ip, ip2, 0, false };
						teamingIPFlag.WaitOne();
						try
						{
							teamingIPList.Add(temp);
						}
						finally
						{
							teamingIPFlag.ReleaseMutex();
						}
					}
					Process proc = new Process();
					proc.StartInfo.FileName = "route";
					if (interfaceNUM != null && IsRouteAddress(ip) && IsRouteAddress(ip2) && IsInterfaceNumber(interfaceNUM))
					{
						proc.StartInfo.Arguments = "add " + ip + " mask 255.255.255.255 " + ip2 + " metric 1 IF " + interfaceNUM;
						proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
						proc.Start();
						proc.WaitForExit();
						proc.Close();
					}
					Thread.Sleep(100);
				}

			}
			else if (mode == "Disconnect" && isused == true && ip != null && ip2 != null)
			{
				// Reached only for an address already tracked and with a gateway. Every entry for
				// that address gets its disconnect flag set, which starts the ageing in
				// teamingIPControl.
				teamingIPFlag.WaitOne();
				try
				{
					for (int go = 0; go < teamingIPList.Count; go++)
					{
						if (teamingIPList[go][0].ToString() == ip)
						{
							teamingIPList[go][3] = true;
						}
					}
				}
				finally
				{
					teamingIPFlag.ReleaseMutex();
				}
				Process proc = new Process();
				proc.StartInfo.FileName = "route";
				if (IsRouteAddress(ip))
				{
					// Removes the route for the address with the same hidden, blocking route call
					// used for adding.
					proc.StartInfo.Arguments = "-p delete " + ip;
					proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
					proc.Start();
					proc.WaitForExit();
					proc.Close();
				}
				Thread.Sleep(100);
			}
		}

		/// <summary>
		/// Once a second, adds a second to each flagged entry and resets unflagged ones to 0. Above
		/// 30, it calls Disconnect again and removes the entry. For example, an entry flagged at
		/// time 0 with no further traffic for its address is removed at about 31 seconds.
		/// Exceptions are swallowed so that the loop keeps running.
		/// </summary>
		public void teamingIPControl()
		{
			while (true)
			{
				teamingIPFlag.WaitOne();
				try
				{
					for (int go = 0; go < teamingIPList.Count; go++)
					{
						if ((bool)teamingIPList[go][3])
						{
							teamingIPList[go][2] = (int)teamingIPList[go][2] + 1;
						}
						else
						{
							teamingIPList[go][2] = 0;
						}
						if ((int)teamingIPList[go][2] > 30 && teamingIPList[go][1] != null)
						{
							// teamingIPFlag is already held here. TeamingControl takes it again,
							// which works because the owning thread can re-acquire a Mutex.
							TeamingControl("Disconnect", teamingIPList[go][0].ToString(), teamingIPList[go][1].ToString(), "", null);
							teamingIPList.Remove(teamingIPList[go]);
							// Stepping the index back makes the next iteration read the element
							// that moved into the removed slot.
							go--;
						}

					}
				}
				catch (Exception ex)
				{
				}
				finally
				{
					teamingIPFlag.ReleaseMutex();
				}
				Thread.Sleep(1000);
				timer++;
			}
		}

		/// <summary>
		/// Called when a TCP connection is established. It maps the id to its process path in
		/// idlist, adds the executable to Process_List on its first appearance, then walks the
		/// adapters to queue a session message naming the gateway.
		/// </summary>
		public void tcpConnected(ulong id, NF_TCP_CONN_INFO connInfo)
		{
			string pnew = null;
			pnew = NFAPI.nf_getProcessName(connInfo.processId);
			idlistflag.WaitOne();
			if (idlist.Count < 1)
			{
				string[] data = new string[] { id.ToString(), pnew };
				idlist.Add(data);
			}
			else
			{
				bool exist = false;
				for (int go = 0; go < idlist.Count; go++)
				{
					// An existing row counts as a duplicate only when both the id and the path
					// match.
					if (pnew == idlist[go][1] && id.ToString() == idlist[go][0])
					{
						exist = true;
						break;
					}
				}
				if (!exist)
				{
					string[] data = new string[2] { id.ToString(), pnew };
					idlist.Add(data);
				}
			}
			// idlistflag is released before processflag is taken, so this method never holds both
			// locks at once.
			idlistflag.ReleaseMutex();
			bool isset = false;
			processflag.WaitOne();
			if (Process_List.Count > 0)
			{
				#region check if process is exist
				try
				{
					for (int go = 0; go < Process_List.Count; go++)
					{
						string[] td = NFAPI.nf_getProcessName(connInfo.processId).Split('\\');
						// Matching is by executable name, not by process id. A second instance of
						// the same executable is not added, and the stored process id stays that
						// of the first instance.
						if (td[td.Length - 1] == Process_List[go][1])
						{
							isset = true;
							break;
						}
						else
						{
							isset = false;
						}
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show("[2936]: " + ex.Message);
				}
				#endregion
			}
			processflag.ReleaseMutex();
			if (isset == false)
			{
				string[] getprocessname = NFAPI.nf_getProcessName(connInfo.processId).Split('\\');
				string getprocessid = connInfo.processId.ToString();

				// These seven executable names are never added to Process_List, so they never
				// appear in the UI process list or in queuecontrol.
				if (getprocessname[getprocessname.Length - 1] != "GameFirst_IV_Beta_GUI.exe" &&
				   getprocessname[getprocessname.Length - 1] != "mysqld.exe" &&
				   getprocessname[getprocessname.Length - 1] != "GameFirst IV Service.exe" &&
				   getprocessname[getprocessname.Length - 1] != "php-cgi.exe" &&
				   getprocessname[getprocessname.Length - 1] != "spoolsv.exe" &&
				   getprocessname[getprocessname.Length - 1] != "wmpnetwk.exe" &&
				   getprocessname[getprocessname.Length - 1] != "svchost.exe")
				{
					string[] tdProcess = new string[3];
					processflag.WaitOne();
					tdProcess[0] = getprocessid;
					tdProcess[1] = getprocessname[getprocessname.Length - 1];
					tdProcess[2] = NFAPI.nf_getProcessName(connInfo.processId);
					try
					{
						Process_List.Add(tdProcess);
					}
					finally
					{
						processflag.ReleaseMutex();
					}
				}
			}

			string strsession = null;
			SocketAddress local_address = NFUtil.convertAddress(connInfo.localAddress);
			string[] strLocalAddress = NFUtil.addressToString(local_address).Split(':');

			long nInterfaces;
			IntPtr Ptr_AdapterInfo;
			// The buffer starts at the size of one adapter record. On ERROR_BUFFER_OVERFLOW,
			// GetAdaptersInfo has written the needed size into nInterfaces, and the buffer is
			// grown once and the call retried.
			nInterfaces = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
			Ptr_AdapterInfo = Marshal.AllocHGlobal(new IntPtr(nInterfaces));

			int iTotalAdapters = GetAdaptersInfo(Ptr_AdapterInfo, ref nInterfaces);
			if (iTotalAdapters == ERROR_BUFFER_OVERFLOW)
			{
				Ptr_AdapterInfo = Marshal.ReAllocHGlobal(Ptr_AdapterInfo, new IntPtr(nInterfaces));
				iTotalAdapters = GetAdaptersInfo(Ptr_AdapterInfo, ref nInterfaces);
			}

			// Any non-zero result, including a second overflow, skips session reporting; the
			// buffer is still freed in the else branch.
			if (0 == iTotalAdapters)
			{
				IntPtr pSelectAdapterInfo;
				pSelectAdapterInfo = Ptr_AdapterInfo;

				do
				{
					IP_ADAPTER_INFO pmpAdapterInfo;
					pmpAdapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pSelectAdapterInfo, typeof(IP_ADAPTER_INFO));

					// For Ethernet or Wi-Fi, the adapter's first IP address is compared with the
					// connection's local address. On a match, one session message is queued and
					// the walk stops.
					if (pmpAdapterInfo.Type == MIB_IF_TYPE_ETHERNET || pmpAdapterInfo.Type == MIB_IF_TYPE_WIFI)
					{
						string IPAddress = pmpAdapterInfo.IpAddressList.IpAddress.Address.ToString();
						string GAddress = pmpAdapterInfo.GatewayList.IpAddress.Address.ToString();
						if (strLocalAddress[0] == IPAddress)
						{
							strsession = id + ";" + GAddress + ";" + (System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
							Session_MessageFlag.WaitOne();
							Session_Message.Enqueue(strsession);
							Session_MessageFlag.ReleaseMutex();
							break;
						}

					}
					// A PPP adapter queues a session message without any address check, and the
					// walk continues. A connection can therefore produce one message per PPP
					// adapter plus one for a matching Ethernet or Wi-Fi adapter.
					if (pmpAdapterInfo.Type == MIB_IF_TYPE_PPP)
					{
						string GAddress = pmpAdapterInfo.GatewayList.IpAddress.Address.ToString();
						strsession = id + ";" + GAddress + ";" + (System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
						Session_MessageFlag.WaitOne();
						Session_Message.Enqueue(strsession);
						Session_MessageFlag.ReleaseMutex();
					}
					// Next points to the following record inside the same buffer. A zero pointer
					// ends the list.
					pSelectAdapterInfo = pmpAdapterInfo.Next;

				} while (pSelectAdapterInfo != IntPtr.Zero);
				// Also reached after the break above, so the buffer is freed whichever way the
				// walk ends.
				Marshal.FreeHGlobal(Ptr_AdapterInfo);
			}
			else
			{

				Marshal.FreeHGlobal(Ptr_AdapterInfo);
			}
		}

		/// <summary>
		/// Called when a TCP connection closes. It drops the id from bypassData and idlist, then
		/// asks TeamingControl to disconnect the remote address.
		/// </summary>
		public void tcpClosed(ulong id, NF_TCP_CONN_INFO connInfo)
		{
			bypassflag.WaitOne();
			try
			{
				bypassData.Remove(id);
			}
			finally
			{
				bypassflag.ReleaseMutex();
			}
			idlistflag.WaitOne();
			try
			{
				for (int go = 0; go < idlist.Count; go++)
				{
					if (idlist[go] != null && idlist[go][0] == id.ToString())
					{
						idlist.Remove(idlist[go]);
					}
				}
			}
			finally
			{
				idlistflag.ReleaseMutex();
			}
			string strRemoteAddress = NFUtil.addressToString(NFUtil.convertAddress(connInfo.remoteAddress));
			string ip = strRemoteAddress.Split(':')[0];
			// Locks are taken as processflag, then teaminglistFlag, and TeamingControl takes
			// teamingIPFlag inside them. Releases happen in reverse order in the finally block.
			processflag.WaitOne();
			teaminglistFlag.WaitOne();
			try
			{
				if (teamlist.Count > 0)
				{
					string ip2 = null;
					// The process id leads to an executable name, which leads to its gateway in
					// teamlist. The outer loop does not stop at a match, so a later matching
					// process row can overwrite ip2.
					for (int ga = 0; ga < Process_List.Count; ga++)
					{
						if (connInfo.processId.ToString() == Process_List[ga][0])
						{
							for (int gd = 0; gd < teamlist.Count; gd++)
							{
								if (teamlist[gd][0] == Process_List[ga][1])
								{
									ip2 = teamlist[gd][1];
									break;
								}
							}
						}
					}

					// Has an effect only when the address is already tracked in teamingIPList and
					// ip2 was found.
					TeamingControl("Disconnect", ip, ip2, null, null);
				}

			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("[3127]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
			}
			finally
			{
				teaminglistFlag.ReleaseMutex();
				processflag.ReleaseMutex();
			}
		}

		/// <summary>
		/// fixed pins the managed array so the garbage collector cannot move it while the driver
		/// reads the pointer. This requires unsafe compilation, and the whole array length is
		/// posted.
		/// </summary>
		public unsafe void tcpReceiveout(ulong id, byte[] buf)
		{
			fixed (byte* p = buf)
			{
				NFAPI.nf_tcpPostReceive(id, (IntPtr)p, buf.Length);
			}
		}

		/// <summary>
		/// Driver callback for inbound TCP data. With the switch on, it resolves the executable,
		/// checks the bypass names, white list and bypass ids, resolves a priority from the QoS
		/// list, drops blocked data, and either handles priority 1 inline or queues the data. The
		/// native buffer is copied first because the queued path keeps the managed copy after this
		/// callback returns.
		/// </summary>
		public void tcpReceive(ulong id, IntPtr buf, int len)
		{
			if (MainWindow.onoff)
			{
				byte[] pt = new byte[len];
				Marshal.Copy(buf, pt, 0, len);
				string p = null;
				idlistflag.WaitOne();
				try
				{
					for (int go = 0; go < idlist.Count; go++)
					{
						if (idlist[go] != null)
							if (id.ToString() == idlist[go][0])
							{
								string[] tmp = idlist[go][1].Split('\\');
								p = tmp[tmp.Length - 1];
								break;
							}
					}
				}
				finally
				{
					idlistflag.ReleaseMutex();
				}
				#region Valid VS Others
				// These three executable names are posted immediately, skipping every list,
				// statistic and speed limit.
				if (p == "IxChariot.exe" || p == "endpoint.exe" || p == "iperf3.exe")
				{
					tcpReceiveout(id, pt);
				}
				else
				{
					int type = 1;
					#region GetQOSlist
					// Copies the row references so the scan below runs without holding
					// qoslistFlag. The rows are the same arrays as in qoslist.
					List<string[]> tmpqoslist = new List<string[]>();
					qoslistFlag.WaitOne();
					try
					{
						#region GetQOS
						if (qoslist.Count > 0)
						{
							for (int go = 0; go < qoslist.Count; go++)
							{
								try
								{
									tmpqoslist.Add(qoslist[go]);
								}
								catch (Exception ex)
								{ }
							}
						}
						#endregion
					}
					finally
					{
						qoslistFlag.ReleaseMutex();
					}
					#endregion
					#region check is on WhiteList
					bool iswhiteprocess = false;
					whitelistFlag.WaitOne();
					try
					{
						for (int go = 0; go < whitelist.Count; go++)
						{
							if (p == whitelist[go])
							{
								iswhiteprocess = true;
								break;
							}
						}
					}
					finally
					{
						whitelistFlag.ReleaseMutex();
					}
					#endregion
					#region check is in idlist
					if (!iswhiteprocess)
					{
						bypassflag.WaitOne();
						try
						{
							for (int go = 0; go < bypassData.Count; go++)
							{
								if (bypassData[go] == id)
								{
									iswhiteprocess = true;
									break;
								}
							}
						}
						finally
						{
							bypassflag.ReleaseMutex();
						}
					}
					#endregion
					#region QOSorNot
					// p is null when the id is not in idlist. null is not equal to "", so those
					// connections also take this branch, and with no matching QoS row they get
					// priority 1.
					if (p != "")
					{
						if (!iswhiteprocess)
						{
							if (tmpqoslist.Count > 0)
							{
								// The first matching row decides the priority, and rows that do
								// not match reset type to 1 without stopping the scan. For
								// example, with rows ["a.exe","3"] and ["b.exe","4"] and p
								// "b.exe", the first row sets 1 and the second sets 4 and breaks.
								for (int go = 0; go < tmpqoslist.Count; go++)
								{
									if (tmpqoslist[go] != null && tmpqoslist[go].Length > 1)
									{
										if (p == tmpqoslist[go][0])
										{
											// These six hard-coded names can only get 1 or 5. A
											// row value of "1" gives 1, and any other value gives
											// 5.
											if (p == "uTorrent.exe" || p == "utorrentie.exe" || p == "BitTorrent.exe" || p == "BitComet.exe" || p == "BitSpirit.exe" || p == "emule.exe")
											{
												if (tmpqoslist[go][1] == "1")
												{
													type = 1;
													break;
												}
												else
												{
													type = 5;
													break;
												}
											}
											else
											{
												type = Convert.ToInt32(tmpqoslist[go][1]);
												break;
											}

										}
										else
										{
											type = 1;
										}
									}
								}
							}
							else
							{
								type = 1;
							}
							// Priority 1 is handled inline on the driver's callback thread,
							// including any wait for the speed budget, rather than going through a
							// queue.
							if (type == 1)
							{

								bool isBlockPacket = false;
								blockFlag.WaitOne();
								try
								{

									if (blocklist != null && blocklist.Count > 0)
									{
										for (int go = 0; go < blocklist.Count; go++)
										{
											if (blocklist[go][0] == p)
											{
												if (blocklist[go][1] == "1")
												{
													isBlockPacket = true;
												}
												break;
											}
										}
									}
								}
								finally
								{
									blockFlag.ReleaseMutex();
								}
								// Blocked data is neither posted nor queued, so it is dropped.
								if (!isBlockPacket)
								{
									#region tcpReceiveout
									// TcpReceiveFunction posts the data itself. Its result only
									// gates the statistics update below.
									bool issuccess = TcpReceiveFunction(id, pt, len);
									if (issuccess)
									{
										idlistflag.WaitOne();
										try
										{
											for (int go = 0; go < idlist.Count; go++)
											{
												if (idlist[go][0] == id.ToString())
												{
													try
													{
														transMessageFlag.WaitOne();
														if (TCP_TransMessage.Count > 0)
														{
															bool exist = false;
															try
															{
																for (int ga = 0; ga < TCP_TransMessage.Count; ga++)
																{
																	if (TCP_TransMessage[ga][2] == id.ToString())
																	{
																		TCP_TransMessage[ga][4] = (Convert.ToInt32(TCP_TransMessage[ga][4]) + pt.Length).ToString();
																		exist = true;
																		break;
																	}
																}
															}
															catch { }
															if (!exist)
															{
																string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], pt.Length.ToString(), "TCP" };
																TCP_TransMessage.Add(message);
															}
														}
														else
														{
															string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), idlist[go][1], pt.Length.ToString(), "TCP" };
															TCP_TransMessage.Add(message);
														}
														transMessageFlag.ReleaseMutex();
														break;
													}
													catch (Exception ex)
													{
														System.Windows.MessageBox.Show("[3486] " + ex.Message);
														break;
													}
												}
											}
										}
										finally
										{
											idlistflag.ReleaseMutex();
										}
									}
									#endregion
								}
							}
							else
							{
								// Priorities 2 to 5 are checked against the block list and queued
								// for the matching worker thread. Meanwhile queuecontrol's
								// trancontrol holds the connection back while that queue holds
								// more than 100 items.
								bool isBlockPacket = false;
								blockFlag.WaitOne();
								try
								{
									if (blocklist != null && blocklist.Count > 0)
									{
										for (int go = 0; go < blocklist.Count; go++)
										{
											if (blocklist[go][0] == p)
											{
												if (blocklist[go][1] == "1")
												{
													isBlockPacket = true;
												}
												break;
											}
										}
									}
								}
								finally
								{
									blockFlag.ReleaseMutex();
								}
								if (!isBlockPacket)
								{
									// The queued copy is posted later by the matching P worker
									// thread through TcpReceiveFunction.
									insert_receive_Data(type, pt, id);
								}
							}
						}
						else
						{
							// Whitelisted and bypass connections are posted at once, with no
							// statistics and no speed limit.
							tcpReceiveout(id, pt);
						}
					}
					else
					{
						// Reached only when p is exactly "", which posts the data unshaped.
						tcpReceiveout(id, pt);
					}
					#endregion
				}
				#endregion
			}
			else
			{
				// With the main switch off, data is copied and posted straight through, with none
				// of the list handling.
				byte[] pt = new byte[len];
				Marshal.Copy(buf, pt, 0, len);
				tcpReceiveout(id, pt);
			}
		}

		/// <summary>
		/// Posts inbound data for one connection, enforcing a per-second download budget when the
		/// process has a limit row. It looks up the executable, adds len to the shared trbyte for a
		/// limited process, and converts the row's figure to a byte limit. Then it posts at once or
		/// waits for speedcontrol's reset. Every path returns true.
		/// </summary>
		private bool TcpReceiveFunction(ulong id, byte[] mbuf, int len)
		{
			string p = null;
			bool isListed = false;
			idlistflag.WaitOne();
			try
			{
				if (idlist.Count > 0)
				{
					for (int go = 0; go < idlist.Count; go++)
					{
						if (idlist[go] != null)
							if (idlist[go][0] == id.ToString())
							{
								string[] tmp = idlist[go][1].Split('\\');
								p = tmp[tmp.Length - 1];
								isListed = true;
								break;
							}

					}
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("[3746] " + ex.Message);
			}
			finally
			{
				idlistflag.ReleaseMutex();
			}
			// A very large default limit, so processes without a limit row are never held back by
			// the comparison below.
			double downloadLimit = 1000000000000000;
			eh_speedcontroldown_flag.WaitOne();
			if (speedcontroldown.Count > 0)
			{
				for (int g = 0; g < speedcontroldown.Count; g++)
				{
					try
					{
						// Rows need a third field holding the executable name, and the first
						// matching row wins.
						if (speedcontroldown[g].Length > 2)
							if (speedcontroldown[g][2] == p)
							{
								trbyte_flag.WaitOne();
								// The bytes are counted before the check, so the current packet
								// counts against the budget. Bytes from every limited process go
								// into this one counter.
								trbyte = trbyte + len;
								trbyte_flag.ReleaseMutex();
								downloadLimit = Convert.ToDouble(speedcontroldown[g][1]);
								// The figure is multiplied by 1,048,576 and divided by 8. For
								// example, 2 gives 262,144 bytes per one-second window.
								downloadLimit = downloadLimit * 1024 * 1024 / 8;
								break;
							}
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show("[3769]: " + ex.Message);
					}
				}

			}
			eh_speedcontroldown_flag.ReleaseMutex();

			trbyte_flag.WaitOne();
			int receivedBytes = trbyte;
			trbyte_flag.ReleaseMutex();

			if (isListed == false)
			{
				// An id missing from idlist is posted without any limit, then falls through to the
				// final return true.
				tcpReceiveout(id, mbuf);
			}
			else
			{
				// Within budget (for example 200,000 counted against a 262,144 limit), the data is
				// posted immediately.
				if (isListed == true && receivedBytes <= downloadLimit)
				{
					tcpReceiveout(id, mbuf);
					return true;
				}
				else
				{
					//over this second's budget: hold the data until speedcontrol resets the count, then post it
					while (receivedBytes > downloadLimit)
					{
						// Polls every 1 ms, so the data goes out within about a millisecond of
						// speedcontrol zeroing the counter.
						Thread.Sleep(1);
						trbyte_flag.WaitOne();
						receivedBytes = trbyte;
						trbyte_flag.ReleaseMutex();
					}
					tcpReceiveout(id, mbuf);
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Send-side twin of tcpReceiveout. The pinned array is handed to nf_tcpPostSend for its
		/// full length.
		/// </summary>
		public unsafe void tcpSendout(ulong id, byte[] buf)
		{
			fixed (byte* p = buf)
			{
				NFAPI.nf_tcpPostSend(id, (IntPtr)p, buf.Length);
			}
		}

		/// <summary>
		/// Driver callback for outbound TCP data. It follows the same decision flow as tcpReceive
		/// with a few differences: only two names bypass everything, and a bypass id only sets
		/// temptype to 1 instead of marking the connection as whitelisted. As a result, the QoS
		/// scan below can still give a loopback connection another priority.
		/// </summary>
		public void tcpSend(ulong id, IntPtr buf, int len)
		{
			if (MainWindow.onoff)
			{
				byte[] pt = new byte[len];
				Marshal.Copy(buf, pt, 0, len);
				string p = null;
				idlistflag.WaitOne();
				try
				{
					for (int go = 0; go < idlist.Count; go++)
					{
						if (idlist[go] != null)
							if (id.ToString() == idlist[go][0])
							{
								string[] tmp = idlist[go][1].Split('\\');
								p = tmp[tmp.Length - 1];
								break;
							}
					}
				}
				finally
				{
					idlistflag.ReleaseMutex();
				}
				// These two executable names are posted immediately, with no lists, statistics or
				// limits.
				if (p == "IxChariot.exe" || p == "endpoint.exe")
				{
					tcpSendout(id, pt);
				}
				else
				{
					List<string[]> tmpqoslist = new List<string[]>();
					qoslistFlag.WaitOne();
					try
					{
						#region GetQOS
						if (qoslist.Count > 0)
						{
							for (int go = 0; go < qoslist.Count; go++)
							{
								try
								{
									tmpqoslist.Add(qoslist[go]);
								}
								catch (Exception ex)
								{
								}
							}
						}
						#endregion
					}
					finally
					{
						qoslistFlag.ReleaseMutex();
					}
					int temptype = 1;
					#region check is on WhiteList
					bool iswhiteprocess = false;
					whitelistFlag.WaitOne();
					try
					{

						for (int go = 0; go < whitelist.Count; go++)
						{
							if (p == whitelist[go])
							{
								iswhiteprocess = true;
								break;
							}

						}
					}
					finally
					{
						whitelistFlag.ReleaseMutex();
					}
					#endregion
					#region check is in idlist
					if (!iswhiteprocess) //not in whitelist
					{
						bypassflag.WaitOne();
						try
						{
							for (int go = 0; go < bypassData.Count; go++)
							{
								// Only temptype changes here. The loop keeps running, and the QoS
								// scan below may still assign a different priority.
								if (bypassData[go] == id)
								{
									temptype = 1;
								}
							}
						}
						finally
						{
							bypassflag.ReleaseMutex();
						}
					}
					#endregion
					#region QOSorNot
					if (p != "") //on idlist
					{
						if (!iswhiteprocess) //if not white process
						{
							if (tmpqoslist.Count > 0)
							{
								// The first matching row decides the priority, as in tcpReceive.
								// Here rows are not checked for null before their Length is read.
								for (int go = 0; go < tmpqoslist.Count; go++)
								{
									if (tmpqoslist[go].Length > 1)
									{
										if (p == tmpqoslist[go][0])
										{
											// The same six names are limited to priority 1 or 5,
											// decided by whether the row value is "1".
											if (p == "uTorrent.exe" || p == "utorrentie.exe" || p == "BitTorrent.exe" || p == "BitComet.exe" || p == "BitSpirit.exe" || p == "emule.exe")
											{
												if (tmpqoslist[go][1] == "1")
												{
													temptype = 1;
													break;
												}
												else
												{
													temptype = 5;
													break;
												}
											}
											else
											{
												temptype = Convert.ToInt32(tmpqoslist[go][1]);
												break;
											}

										}
										else
										{
											temptype = 1;
										}
									}
								}

							}
							else
							{
								temptype = 1;
							}
							// Priority 1 is sent inline on the driver callback thread, subject to
							// the upload budget wait in TcpSendFunction.
							if (temptype == 1)
							{
								bool isBlockPacket = false;
								if (blocklist != null && blocklist.Count > 0)
								{
									for (int go = 0; go < blocklist.Count; go++)
									{
										if (blocklist[go][0] == p)
										{
											if (blocklist[go][1] == "1")
											{
												isBlockPacket = true;
											}
											break;
										}
									}
								}
								if (!isBlockPacket)
								{
									#region tcpSendout
									// TcpSendFunction posts the data itself and returns true on
									// every path, so the statistics update always follows.
									bool issend = TcpSendFunction(id, pt, len);
									if (issend)
									{
										idlistflag.WaitOne();
										try
										{
											for (int go = 0; go < idlist.Count; go++)
											{
												if (idlist[go][0] == id.ToString())
												{
													try
													{
														sendMessageFlag.WaitOne();
														if (TCP_SendMessage.Count > 0)
														{
															bool exist = false;
															try
															{
																for (int ga = 0; ga < TCP_SendMessage.Count; ga++)
																{
																	if (TCP_SendMessage[ga][2] == id.ToString())
																	{
																		// Adds len to the existing row for this id. If the
																		// text cannot be parsed, the empty catch leads to a
																		// fresh row being appended.
																		TCP_SendMessage[ga][4] = (Convert.ToInt32(TCP_SendMessage[ga][4]) + len).ToString();
																		exist = true;
																		break;
																	}
																}
															}
															catch { }
															if (!exist)
															{
																string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], len.ToString(), "TCP" };
																TCP_SendMessage.Add(message);
															}
														}
														else
														{
															string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "SEND", id.ToString(), idlist[go][1], len.ToString(), "TCP" };
															TCP_SendMessage.Add(message);
														}
														sendMessageFlag.ReleaseMutex();
														break;
													}
													catch (Exception ex)
													{
														break;
													}

												}
											}
										}
										finally
										{
											idlistflag.ReleaseMutex();
										}
									}
									#endregion
								}
							}
							else
							{
								// Priorities 2 to 5 are queued for the matching worker thread
								// unless the block list blocks the executable. Blocked data is
								// dropped.
								bool isBlockPacket = false;
								if (blocklist != null && blocklist.Count > 0)
								{
									for (int go = 0; go < blocklist.Count; go++)
									{
										if (blocklist[go][0] == p)
										{
											if (blocklist[go][1] == "1")
											{
												isBlockPacket = true;
											}
											break;
										}
									}
								}
								if (!isBlockPacket)
								{
									// A priority outside 2 to 5 that reaches here is ignored by
									// insert_send_Data, so the data is not posted.
									insert_send_Data(temptype, pt, id);
								}
							}
						}
						else
						{
							// Whitelisted executables are posted at once, with no statistics and
							// no upload limit.
							tcpSendout(id, pt);
						}
					}
					else //it not on idlist
					{
						tcpSendout(id, pt);
					}
					#endregion
				}
			}
			else
			{
				// With the main switch off, outbound data is copied and posted straight through.
				byte[] pt = new byte[len];
				Marshal.Copy(buf, pt, 0, len);
				tcpSendout(id, pt);
			}
		}

		/// <summary>
		/// Upload twin of TcpReceiveFunction. It counts bytes of limited processes into sendbyte,
		/// converts the row figure with × 1024 × 1024 / 8, and either posts at once or waits for
		/// speedcontrol's reset. Every path returns true.
		/// </summary>
		private bool TcpSendFunction(ulong id, byte[] mbuf, int len)
		{
			string p = null;
			bool isListed = false;
			idlistflag.WaitOne();
			try
			{
				for (int go = 0; go < idlist.Count; go++)
				{
					if (idlist[go] != null)
						if (idlist[go][0] == id.ToString())
						{
							string[] tmp = idlist[go][1].Split('\\');
							p = tmp[tmp.Length - 1];
							isListed = true;
							break;
						}
				}
			}
			finally
			{
				idlistflag.ReleaseMutex();
			}
			// A very large default, so processes without an upload row pass the comparison.
			double uploadLimit = 1000000000000000;
			eh_speedcontrolup_flag.WaitOne();
			if (speedcontrolup.Count > 0)
			{
				for (int g = 0; g < speedcontrolup.Count; g++)
				{
					try
					{
						// Rows need a third field holding the executable name. The first match
						// adds len to the shared sendbyte counter and sets the limit.
						if (speedcontrolup[g].Length > 2)
							if (speedcontrolup[g][2] == p)
							{
								sendbyte_flag.WaitOne();
								sendbyte = sendbyte + len;
								sendbyte_flag.ReleaseMutex();
								uploadLimit = Convert.ToDouble(speedcontrolup[g][1]);
								uploadLimit = uploadLimit * 1024 * 1024 / 8;
								break;
							}
					}
					catch (Exception ex)
					{
						System.Windows.MessageBox.Show("[4225]: " + ex.Message);
					}
				}
			}
			eh_speedcontrolup_flag.ReleaseMutex();

			sendbyte_flag.WaitOne();
			int sentBytes = sendbyte;
			sendbyte_flag.ReleaseMutex();
			if (isListed == false)
			{
				tcpSendout(id, mbuf);
			}
			else
			{
				// Within budget the data is posted at once. For example, 500,000 counted against a
				// 1,048,576 limit (figure 8) passes.
				if (isListed == true && sentBytes <= uploadLimit)
				{
					tcpSendout(id, mbuf);
					return true;
				}
				else if (isListed == true && sentBytes > uploadLimit)
				{
					//over this second's budget: hold the data until speedcontrol resets the count, then post it
					while (sentBytes > uploadLimit)
					{
						// Polls every 1 ms until speedcontrol zeroes sendbyte, then posts.
						Thread.Sleep(1);
						sendbyte_flag.WaitOne();
						sentBytes = sendbyte;
						sendbyte_flag.ReleaseMutex();
					}
					tcpSendout(id, mbuf);
					return true;
				}
			}
			return true;
		}

		/// <summary>
		/// Receive-ready notification from the driver. No action is taken.
		/// </summary>
		public unsafe void tcpCanReceive(ulong id)
		{
		}

		/// <summary>
		/// Send-ready notification from the driver. No action is taken.
		/// </summary>
		public unsafe void tcpCanSend(ulong id)
		{
		}

		/// <summary>
		/// Called when a UDP socket is created. It mirrors tcpConnected: the id and path go into
		/// udpidlist, the executable goes into Process_List on its first appearance, and a session
		/// message is queued from the adapter walk. Here the Process_List check and add happen
		/// under one hold of processflag.
		/// </summary>
		public void udpCreated(ulong id, NF_UDP_CONN_INFO connInfo)
		{
			string pnew = null;

			pnew = NFAPI.nf_getProcessName(connInfo.processId);
			udpidlistFlag.WaitOne();
			if (udpidlist.Count < 1)
			{
				string[] ipdata = new string[2] { id.ToString(), pnew };
				udpidlist.Add(ipdata);
			}
			else
			{
				bool exist = false;
				for (int go = 0; go < udpidlist.Count; go++)
				{
					// A duplicate needs both the same path and the same id.
					if (udpidlist[go] != null)
						if (pnew == udpidlist[go][1] && id.ToString() == udpidlist[go][0])
						{
							exist = true;
							break;
						}
				}
				if (!exist)
				{
					string[] data = new string[2] { id.ToString(), pnew };
					udpidlist.Add(data);
				}
			}
			udpidlistFlag.ReleaseMutex();
			bool isset = false;
			processflag.WaitOne();
			try
			{
				if (Process_List.Count > 0)
				{
					#region check if process is exist
					for (int go = 0; go < Process_List.Count; go++)
					{
						string[] td = NFAPI.nf_getProcessName(connInfo.processId).Split('\\');
						// The Length check guards the last-segment index before the name
						// comparison.
						if (td.Length > 0)
							if (td[td.Length - 1] == Process_List[go][1])
							{
								isset = true;
								break;
							}
							else
							{
								isset = false;
							}
					}
					#endregion
				}
				if (isset == false)
				{
					string[] getprocessname = NFAPI.nf_getProcessName(connInfo.processId).Split('\\');
					string getprocessid = connInfo.processId.ToString();
					// The same seven excluded executable names as in tcpConnected are kept out of
					// Process_List.
					if (getprocessname.Length > 0)
						if (getprocessname[getprocessname.Length - 1] != "GameFirst_IV_Beta_GUI.exe" &&
							getprocessname[getprocessname.Length - 1] != "mysqld.exe" &&
							getprocessname[getprocessname.Length - 1] != "GameFirst IV Service.exe" &&
							getprocessname[getprocessname.Length - 1] != "php-cgi.exe" &&
							getprocessname[getprocessname.Length - 1] != "spoolsv.exe" &&
							getprocessname[getprocessname.Length - 1] != "wmpnetwk.exe" &&
							getprocessname[getprocessname.Length - 1] != "svchost.exe")
						{
							string[] tdProcess = new string[3];
							tdProcess[0] = getprocessid;
							tdProcess[1] = getprocessname[getprocessname.Length - 1];
							tdProcess[2] = NFAPI.nf_getProcessName(connInfo.processId);
							Process_List.Add(tdProcess);
						}
				}
			}
			catch (Exception ex)
			{
				System.Windows.MessageBox.Show("[4194]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
			}
			finally
			{
				processflag.ReleaseMutex();
			}

			string strsession = null;

			SocketAddress local_address = NFUtil.convertAddress(connInfo.localAddress);
			string[] strLocalAddress = NFUtil.addressToString(local_address).Split(':');

			long nInterfaces;
			IntPtr Ptr_AdapterInfo;
			// The buffer sizing and retry are the same as in tcpConnected: one record first, then
			// the size reported by GetAdaptersInfo.
			nInterfaces = Marshal.SizeOf(typeof(IP_ADAPTER_INFO));
			Ptr_AdapterInfo = Marshal.AllocHGlobal(new IntPtr(nInterfaces));

			int iTotalAdapters = GetAdaptersInfo(Ptr_AdapterInfo, ref nInterfaces);
			if (iTotalAdapters == ERROR_BUFFER_OVERFLOW)
			{
				Ptr_AdapterInfo = Marshal.ReAllocHGlobal(Ptr_AdapterInfo, new IntPtr(nInterfaces));
				iTotalAdapters = GetAdaptersInfo(Ptr_AdapterInfo, ref nInterfaces);
			}

			if (0 == iTotalAdapters)
			{
				IntPtr pSelectAdapterInfo;
				pSelectAdapterInfo = Ptr_AdapterInfo;

				do
				{
					IP_ADAPTER_INFO pmpAdapterInfo;
					pmpAdapterInfo = (IP_ADAPTER_INFO)Marshal.PtrToStructure(pSelectAdapterInfo, typeof(IP_ADAPTER_INFO));

					// An Ethernet or Wi-Fi adapter whose first address equals the socket's local
					// address gives one session message and ends the walk.
					if (pmpAdapterInfo.Type == MIB_IF_TYPE_ETHERNET || pmpAdapterInfo.Type == MIB_IF_TYPE_WIFI)
					{
						string IPAddress = pmpAdapterInfo.IpAddressList.IpAddress.Address.ToString();
						string GAddress = pmpAdapterInfo.GatewayList.IpAddress.Address.ToString();

						if (strLocalAddress[0] == IPAddress)
						{
							strsession = id + ";" + GAddress + ";" + (System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
							Session_MessageFlag.WaitOne();
							Session_Message.Enqueue(strsession);
							Session_MessageFlag.ReleaseMutex();
							break;
						}
					}

					// Every PPP adapter visited adds a session message, whatever the local
					// address.
					if (pmpAdapterInfo.Type == MIB_IF_TYPE_PPP)
					{
						string GAddress = pmpAdapterInfo.GatewayList.IpAddress.Address.ToString();

						strsession = id + ";" + GAddress + ";" + (System.DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
						Session_MessageFlag.WaitOne();
						Session_Message.Enqueue(strsession);
						Session_MessageFlag.ReleaseMutex();
					}
					pSelectAdapterInfo = pmpAdapterInfo.Next;
				} while (pSelectAdapterInfo != IntPtr.Zero);
				// Freed after the loop, which the break above also reaches.
				Marshal.FreeHGlobal(Ptr_AdapterInfo);
			}
			else
			{
				Marshal.FreeHGlobal(Ptr_AdapterInfo);
			}
		}

		/// <summary>
		/// UDP connection requests are accepted without any processing.
		/// </summary>
		public void udpConnectRequest(ulong id, ref NF_UDP_CONN_REQUEST connReq)
		{
		}

		/// <summary>
		/// Removes the socket's rows from udpidlist. Later datagrams for that id then resolve to a
		/// null process name.
		/// </summary>
		public void udpClosed(ulong id, NF_UDP_CONN_INFO connInfo)
		{
			udpidlistFlag.WaitOne();
			try
			{
				for (int go = 0; go < udpidlist.Count; go++)
				{
					if (udpidlist[go] != null && udpidlist[go][0] == id.ToString())
					{
						udpidlist.Remove(udpidlist[go]);
					}
				}
			}
			finally
			{
				udpidlistFlag.ReleaseMutex();
			}
		}

		/// <summary>
		/// Guards udpidlist, the UDP counterpart of idlist, whose rows are { socket id as text,
		/// full process path }.
		/// </summary>
		readonly Mutex udpidlistFlag = new Mutex();
		private List<string[]> udpidlist = new List<string[]>();

		/// <summary>
		/// Driver callback for inbound UDP datagrams. With the switch on, it resolves the
		/// executable, drops blocked datagrams, updates teaming routes for the remote address, and
		/// posts the datagram. It records the bytes in TCP_TransMessage tagged "UDP", except that
		/// the hard-coded names with QoS "5" are posted only while receiveCount is below 1,000,000.
		/// </summary>
		public void udpReceive(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
		{
			if (MainWindow.onoff)
			{
				string p = null;
				udpidlistFlag.WaitOne();
				try
				{
					for (int go = 0; go < udpidlist.Count; go++)
					{
						if (udpidlist[go] != null)
							if (id.ToString() == udpidlist[go][0])
							{
								string[] tmp = udpidlist[go][1].Split('\\');
								p = tmp[tmp.Length - 1];
								break;
							}
					}
				}
				finally
				{
					udpidlistFlag.ReleaseMutex();
				}
				bool isBlockPacket = false;
				blockFlag.WaitOne();
				try
				{
					if (blocklist != null && blocklist.Count > 0)
					{
						for (int go = 0; go < blocklist.Count; go++)
						{
							if (blocklist[go][0] == p)
							{
								if (blocklist[go][1] == "1")
								{
									isBlockPacket = true;
								}
								break;
							}
						}
					}
				}
				finally
				{
					blockFlag.ReleaseMutex();
				}
				// 28 bytes is the size of a sockaddr_in6, large enough for either an IPv4 or an
				// IPv6 socket address.
				byte[] tt = new byte[28];
				Marshal.Copy(remoteAddress, tt, 0, 28);
				string strRemoteAddress = NFUtil.addressToString(NFUtil.convertAddress(tt));
				string ip2 = strRemoteAddress.Split(':')[0];
				teaminglistFlag.WaitOne();
				try
				{
					if (teamlist.Count > 0)
					{
						string ip3 = null;
						string interfaceNUM = null;
						for (int go = 0; go < teamlist.Count; go++)
						{
							if (teamlist[go] != null && teamlist[go][0] == p)
							{
								ip3 = teamlist[go][1];
								interfaceNUM = teamlist[go][2];
								break;
							}
						}
						// Runs for every datagram. For an address already tracked it only zeroes
						// the seconds counter, so teaming routes stay in place while traffic
						// continues.
						TeamingControl("Connected", ip2, ip3, interfaceNUM, "UDP");
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show("[4388]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
				}
				finally
				{
					teaminglistFlag.ReleaseMutex();
				}
				if (!isBlockPacket)
				{
					bool isqos = false;
					qoslistFlag.WaitOne();
					try
					{
						for (int go = 0; go < qoslist.Count; go++)
						{
							// isqos is set only by a matching row whose value is "5", and that
							// match stops the scan. A matching row with another value leaves isqos
							// false.
							if (p == qoslist[go][0])
							{
								if (qoslist[go][1] == "5")
								{
									isqos = true;
									break;
								}
								else
								{
									isqos = false;
								}

							}
						}
					}
					finally
					{
						qoslistFlag.ReleaseMutex();
					}
					if (p == "uTorrent.exe" || p == "utorrentie.exe" || p == "BitTorrent.exe" || p == "BitComet.exe" || p == "BitSpirit.exe" || p == "emule.exe")
					{
						if (isqos)
						{
							// Above the threshold, a datagram from these names is neither posted
							// nor counted. The tally restarts after each P5packetControl pass.
							if (receiveCount < 1000000)
							{
								try
								{
									NFAPI.nf_udpPostReceive(id, remoteAddress, buf, len, options);
								}
								catch
								{

								}
								// UDP receive bytes go into the TCP receive statistics list, keyed
								// by socket id and tagged "UDP".
								transMessageFlag.WaitOne();
								try
								{
									if (TCP_TransMessage.Count > 0)
									{
										bool exist = false;
										try
										{
											for (int go = 0; go < TCP_TransMessage.Count; go++)
											{
												if (TCP_TransMessage[go][2] == id.ToString())
												{
													TCP_TransMessage[go][4] = (Convert.ToInt32(TCP_TransMessage[go][4]) + len).ToString();
													exist = true;
													break;
												}
											}
										}
										catch { }
										if (!exist)
										{
											// Unlike TCP rows, the process label here is the
											// executable name p, not the full path.
											string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
											TCP_TransMessage.Add(message);
										}
									}
									else
									{
										string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
										TCP_TransMessage.Add(message);
									}
								}
								finally
								{
									transMessageFlag.ReleaseMutex();
								}
								// Only this path adds to receiveCount, so the threshold applies
								// only to the hard-coded names with QoS "5".
								receiveCount = receiveCount + len;
							}
						}
						else
						{
							// The hard-coded names without QoS "5" are posted and counted with no
							// threshold.
							try
							{
								NFAPI.nf_udpPostReceive(id, remoteAddress, buf, len, options);
							}
							catch
							{

							}
							transMessageFlag.WaitOne();
							try
							{
								if (TCP_TransMessage.Count > 0)
								{
									bool exist = false;
									try
									{
										for (int go = 0; go < TCP_TransMessage.Count; go++)
										{
											if (TCP_TransMessage[go][2] == id.ToString())
											{
												TCP_TransMessage[go][4] = (Convert.ToInt32(TCP_TransMessage[go][4]) + len).ToString();
												exist = true;
												break;
											}
										}
									}
									catch { }
									if (!exist)
									{
										string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
										TCP_TransMessage.Add(message);
									}
								}
								else
								{
									string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
									TCP_TransMessage.Add(message);
								}
							}
							finally
							{
								transMessageFlag.ReleaseMutex();
							}
						}
					}
					else
					{
						try
						{
							// Datagrams from any other executable are posted and recorded with no
							// threshold.
							NFAPI.nf_udpPostReceive(id, remoteAddress, buf, len, options);
						}
						catch
						{

						}
						transMessageFlag.WaitOne();
						try
						{
							if (TCP_TransMessage.Count > 0)
							{
								bool exist = false;
								try
								{
									for (int go = 0; go < TCP_TransMessage.Count; go++)
									{
										if (TCP_TransMessage[go][2] == id.ToString())
										{
											TCP_TransMessage[go][4] = (Convert.ToInt32(TCP_TransMessage[go][4]) + len).ToString();
											exist = true;
											break;
										}
									}
								}
								catch { }
								if (!exist)
								{
									string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
									TCP_TransMessage.Add(message);
								}
							}
							else
							{
								string[] message = { System.DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), "RECEIVE", id.ToString(), p, len.ToString(), "UDP" };
								TCP_TransMessage.Add(message);
							}
						}
						finally
						{
							transMessageFlag.ReleaseMutex();
						}
					}
				}
			}
			else
			{
				// With the main switch off, datagrams are posted unchanged and failures from the
				// driver call are swallowed.
				try
				{
					NFAPI.nf_udpPostReceive(id, remoteAddress, buf, len, options);
				}
				catch
				{

				}
			}
		}

		/// <summary>
		/// Driver callback for outbound UDP datagrams. It resolves the executable, drops blocked
		/// datagrams and updates teaming routes in the same way as udpReceive. Every datagram that
		/// is not blocked is then posted, and no traffic statistics are recorded.
		/// </summary>
		public void udpSend(ulong id, IntPtr remoteAddress, IntPtr buf, int len, IntPtr options, int optionsLen)
		{
			if (MainWindow.onoff)
			{
				string p = null;
				udpidlistFlag.WaitOne();
				try
				{
					for (int go = 0;  go < udpidlist.Count;  go++)
					{
						if (udpidlist[go] != null)
							if (id.ToString() == udpidlist[go][0])
							{
								string[] tmp = udpidlist[go][1].Split('\\');
								p = tmp[tmp.Length - 1];
								break;
							}
					}
				}
				finally
				{
					udpidlistFlag.ReleaseMutex();
				}
				bool isBlockPacket = false;
				blockFlag.WaitOne();
				try
				{
					if (blocklist != null && blocklist.Count > 0)
					{
						for (int go = 0; go < blocklist.Count; go++)
						{
							// Rows are checked for null before their name is compared, and the
							// first matching row decides.
							if (blocklist[go] != null && blocklist[go][0] == p)
							{
								if (blocklist[go][1] == "1")
								{
									isBlockPacket = true;
								}
								break;
							}
						}
					}
				}
				finally
				{
					blockFlag.ReleaseMutex();
				}
				byte[] tt = new byte[28];
				Marshal.Copy(remoteAddress, tt, 0, 28);
				string strRemoteAddress = NFUtil.addressToString(NFUtil.convertAddress(tt));
				string ip2 = strRemoteAddress.Split(':')[0];
				teaminglistFlag.WaitOne();
				try
				{
					if (teamlist.Count > 0)
					{
						string ip3 = null;
						string interfaceNUM = null;
						for (int go = 0; go < teamlist.Count; go++)
						{
							if (teamlist[go] != null && teamlist[go][0] == p)
							{
								ip3 = teamlist[go][1];
								interfaceNUM = teamlist[go][2];
								break;
							}
						}
						TeamingControl("Connected", ip2, ip3, interfaceNUM, "UDP");
					}
				}
				catch (Exception ex)
				{
					System.Windows.MessageBox.Show("[4723]" + this.GetType().ToString() + System.Environment.NewLine + ex.Message);
				}
				finally
				{
					teaminglistFlag.ReleaseMutex();
				}
				if (!isBlockPacket)
				{
					bool isqos = false;
					qoslistFlag.WaitOne();
					try
					{
						for (int go = 0; go < qoslist.Count; go++)
						{
							if (p == qoslist[go][0])
							{
								if (qoslist[go][1] == "5")
								{
									isqos = true;
									break;
								}
								else
								{
									isqos = false;
								}

							}
						}
					}
					finally
					{
						qoslistFlag.ReleaseMutex();
					}
					if (p == "uTorrent.exe" || p == "utorrentie.exe" || p == "BitTorrent.exe" || p == "BitComet.exe" || p == "BitSpirit.exe" || p == "emule.exe")
					{
						if (isqos)
						{
							// Both branches post the datagram; they differ only in whether
							// sendCount is updated.
							if (sendCount > 1000000)
							{
								try
								{
									NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
								}
								catch
								{

								}
								sendCount = sendCount + len;
							}
							else
							{
								try
								{
									NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
								}
								catch
								{

								}
							}
						}
						else
						{
							try
							{
								NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
							}
							catch
							{

							}
						}
					}
					else
					{
						// Other executables are posted directly. Exceptions from the driver call
						// are swallowed.
						try
						{
							NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
						}
						catch
						{

						}
					}
				}
			}
			else
			{
				// With the main switch off, the datagram is posted unchanged.
				NFAPI.nf_udpPostSend(id, remoteAddress, buf, len, options);
			}
		}

		/// <summary>
		/// Receive-ready notification for UDP. No action is taken.
		/// </summary>
		public void udpCanReceive(ulong id)
		{
		}

		/// <summary>
		/// Send-ready notification for UDP. No action is taken.
		/// </summary>
		public void udpCanSend(ulong id)
		{
		}

	}
}
