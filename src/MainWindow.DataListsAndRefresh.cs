/*
 * Turns raw per-packet traffic records into per-adapter and per-program byte totals. It also loads
 * the QoS, teaming, speed-limit and white-list text files into shared lists, and drives the
 * window's application view, monitor view and shutdown. getrawdataFun loops, refreshing tmprawdata
 * once per pass and counting passes in cleanTop5. getTranInformation snapshots that list, rebuilds
 * totalLenReceiveList, totalLenSendList, appReceiveData and appSendData from it, and adds to the
 * running totalTranList. ApplicationUIControl, ApplicationUIItemControl and MonitorUIControl copy
 * those lists and processData under their mutexes, then build or update WPF rows from the copies.
 * The file readers split on '\n' and strip '\r', so lines written with WriteLine parse the same as
 * bare-newline lines.
 */
using System;
using System.Windows;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Diagnostics;
using nfapinet;
using System.Threading;

namespace GameFirst_IV_4
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Rebuilds the traffic counters from the latest raw records in three stages: copy
        /// tmprawdata into a local array, reset the per-program and per-adapter lists to zero-count
        /// rows, then add each record's LEN to the matching adapter row, program row and running
        /// totalTranList row. Each raw record is a ';'-separated line: field 1 is TYPE=SEND or
        /// TYPE=RECEIVE, field 2 TRANID=, field 3 PROCESSNAME= with a full path, and field 4 LEN=
        /// with a byte count. Counts are kept as decimal strings and parsed on every addition.
        /// </summary>
        private void getTranInformation()
        {
            // reading stays true only while the snapshot below is taken; it is set back to false
            // before any counter is rebuilt.
            reading = true;

            string[] tmpStringArray = null;

            // The snapshot takes rawdataflag, totalLenReceiveFlag and totalLenSendFlag in the same
            // order the accumulation stage uses further down, and the finally block releases them
            // in reverse.
            rawdataflag.WaitOne();
            totalLenReceiveFlag.WaitOne();
            totalLenSendFlag.WaitOne();
            try
            {
                // Both adapter total lists are emptied here and refilled with zero rows in the
                // reset stage, so every call starts the adapter totals from zero.
                totalLenReceiveList.Clear();
                totalLenSendList.Clear();
                // getrawdataFun swaps tmprawdata for a new list under this same mutex, so holding
                // it keeps the count and the elements consistent while they are copied.
                tmprawdata_Flag.WaitOne();
                tmpStringArray = new string[tmprawdata.Count];
                for (int j = 0; j < tmprawdata.Count; j++)
                {
                    try
                    {
                        tmpStringArray[j] = tmprawdata[j];
                    }
                    catch
                    {
                        // A failed read steps j back, so the same index is read again on the next
                        // pass instead of leaving a null slot in the copy.
                        j--;
                    }
                }
                tmprawdata_Flag.ReleaseMutex();
            }
            finally
            {
                totalLenSendFlag.ReleaseMutex();
                totalLenReceiveFlag.ReleaseMutex();
                rawdataflag.ReleaseMutex();
            }
            // From here on the local array is the only source of records, so getrawdataFun can
            // replace tmprawdata while the counters are rebuilt.
            reading = false;
            bool init = false;
            if (init == false)
            {
                // Reset stage: one row per processData entry, shaped {exe name, "0", id};
                // processData rows hold the id in field 0 and the exe name in field 1. A
                // processData row that throws while being copied is skipped.
                appReceiveFlag.WaitOne();
                processListFlag.WaitOne();
                try
                {
                    appReceiveData.Clear();
                    for (int j = 0; j < processData.Count; j++)
                    {
                        string[] tmpAppReceiveString = new string[3];
                        try
                        {
                            tmpAppReceiveString[0] = processData[j][1];
                            tmpAppReceiveString[1] = "0";
                            tmpAppReceiveString[2] = processData[j][0];
                            appReceiveData.Add(tmpAppReceiveString);
                        }
                        catch { }
                    }
                }
                finally
                {
                    processListFlag.ReleaseMutex();
                    appReceiveFlag.ReleaseMutex();
                }
                // Same reset for sends. These rows are only created here, so a SEND record for a
                // program that is not in processData at this moment never reaches appSendData.
                appSendFlag.WaitOne();
                processListFlag.WaitOne();
                try
                {
                    appSendData.Clear();
                    for (int j = 0; j < processData.Count; j++)
                    {
                        string[] tmpAppSendString = new string[3];
                        tmpAppSendString[0] = processData[j][1];
                        tmpAppSendString[1] = "0";
                        tmpAppSendString[2] = processData[j][0];
                        appSendData.Add(tmpAppSendString);
                    }
                }
                finally
                {
                    processListFlag.ReleaseMutex();
                    appSendFlag.ReleaseMutex();
                }
                // One {adapter name, "0", null} row per NetWorkCardInfo entry, keyed by field 0 of
                // that entry; these rows are the buckets the RECEIVE pass adds to. With no
                // adapters the list stays empty and the RECEIVE pass skips every record.
                totalLenReceiveFlag.WaitOne();
                networkcardinfoFlag.WaitOne();
                try
                {
                    if (NetWorkCardInfo.Count > 0)
                    {
                        for (int j = 0; j < NetWorkCardInfo.Count; j++)
                        {
                            string[] tmpArray = new string[3];
                            tmpArray[0] = NetWorkCardInfo[j][0];
                            tmpArray[1] = "0";
                            totalLenReceiveList.Add(tmpArray);
                        }
                    }
                }
                finally
                {
                    networkcardinfoFlag.ReleaseMutex();
                    totalLenReceiveFlag.ReleaseMutex();
                }
                // Same buckets for sends; an empty NetWorkCardInfo leaves totalLenSendList empty,
                // and the SEND pass then skips every record.
                totalLenSendFlag.WaitOne();
                networkcardinfoFlag.WaitOne();
                try
                {
                    if (NetWorkCardInfo.Count > 0)
                    {
                        for (int j = 0; j < NetWorkCardInfo.Count; j++)
                        {
                            string[] tmpArray = new string[3];
                            tmpArray[0] = NetWorkCardInfo[j][0];
                            tmpArray[1] = "0";
                            totalLenSendList.Add(tmpArray);
                        }
                    }
                }
                finally
                {
                    networkcardinfoFlag.ReleaseMutex();
                    totalLenSendFlag.ReleaseMutex();
                }
                init = true;
            }
            // The accumulation stage holds all seven mutexes for the whole pass, taking the first
            // three in the snapshot's order. processListFlag and totalTranListFlag are taken
            // briefly inside it, and the finally block releases the seven in reverse.
            rawdataflag.WaitOne();
            totalLenReceiveFlag.WaitOne();
            totalLenSendFlag.WaitOne();
            sessionFlag.WaitOne();
            networkcardinfoFlag.WaitOne();
            appReceiveFlag.WaitOne();
            appSendFlag.WaitOne();
            try
            {
                // The whole stage is skipped when the snapshot is empty, or when its first line is
                // null or holds nothing but '\r', even if later lines carry data.
                if (tmpStringArray.Length > 0 && tmpStringArray != null && tmpStringArray[0] != null && Regex.Replace(tmpStringArray[0], @"\r", string.Empty) != "")
                {
                    for (int j = 0; j < tmpStringArray.Length; j++)
                    {
                        // RECEIVE pass: each record is mapped to an adapter through its TRANID. A
                        // SessionData row pairs a TRANID in field 0 with a value equal to field 2
                        // of one NetWorkCardInfo entry, and that entry's field 0 names the
                        // totalLenReceiveList row to add to.
                        if (tmpStringArray[j] != null && totalLenReceiveList.Count > 0)
                        {
                            bool teamingFlag = false;
                            string[] tmpSplit = Regex.Replace(tmpStringArray[j], @"\r", string.Empty).Split(';');
                            if (Regex.Replace(tmpStringArray[j], @"\r", string.Empty) != ""
                                && tmpStringArray[j] != ""
                                && tmpSplit.Length > 1
                                && Regex.Replace(tmpSplit[1], @"TYPE=", string.Empty) == "RECEIVE")
                            {
                                // Example: for
                                // "…;TYPE=RECEIVE;TRANID=7;PROCESSNAME=C:\Games\game.exe;LEN=1500",
                                // tmpArray[2] yields "7" after the prefix is removed, tmpArray[3]
                                // ends in "game.exe", and tmpArray[4] yields 1500.
                                string[] tmpArray = Regex.Replace(tmpStringArray[j], @"\r", string.Empty).Split(';');
                                if (SessionData.Count > 0)
                                {
                                    for (int k = 0; k < SessionData.Count; k++)
                                    {
                                        if (SessionData[k][0] == Regex.Replace(tmpArray[2], @"TRANID=", string.Empty))
                                        {
                                            if (NetWorkCardInfo.Count > 0)
                                            {
                                                for (int l = 0; l < NetWorkCardInfo.Count; l++)
                                                {
                                                    if (SessionData[k][1] == NetWorkCardInfo[l][2])
                                                    {
                                                        for (int m = 0; m < totalLenReceiveList.Count; m++)
                                                        {
                                                            // With more than one adapter, the program's teaming
                                                            // entry decides the bucket; with a single adapter,
                                                            // the record goes straight to the row named by the
                                                            // session's adapter.
                                                            if (NetWorkCardInfo.Count > 1)
                                                            {
                                                                // Only the last path segment is compared:
                                                                // "PROCESSNAME=C:\Games\game.exe" becomes
                                                                // "game.exe", the form teamingData field 0 holds.
                                                                string[] removeExeName = Regex.Replace(tmpArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                                                string removeExeNameEnd = removeExeName[removeExeName.Length - 1];
                                                                bool teamingOK = false;
                                                                // teamingData rows come from teaming_list.log via
                                                                // getTeamingList: field 0 is an exe name and field 2
                                                                // an adapter value compared with NetWorkCardInfo
                                                                // field 3. On the first row for this program, LEN
                                                                // goes to row m when row m names an adapter whose
                                                                // field 3 equals that value; adapter entries with
                                                                // three or fewer fields are matched on name alone.
                                                                for (int t = 0; t < teamingData.Count; t++)
                                                                {
                                                                    if (teamingData[t][0] == removeExeNameEnd)
                                                                    {
                                                                        for (int u = 0; u < NetWorkCardInfo.Count; u++)
                                                                        {
                                                                            if (NetWorkCardInfo[u].Length > 3)
                                                                            {
                                                                                if (teamingData[t][2] == NetWorkCardInfo[u][3]
                                                                                    && totalLenReceiveList[m][0] == NetWorkCardInfo[u][0])
                                                                                {
                                                                                    // Each addition parses both strings with
                                                                                    // Convert.ToInt32, so a total above int.MaxValue
                                                                                    // throws OverflowException, which leaves the method
                                                                                    // while the finally block still releases the seven
                                                                                    // mutexes.
                                                                                    int lenRecData = Convert.ToInt32(totalLenReceiveList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                                    totalLenReceiveList[m][1] = lenRecData.ToString();
                                                                                    break;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                if (totalLenReceiveList[m][0] == NetWorkCardInfo[u][0])
                                                                                {
                                                                                    int lenRecData = Convert.ToInt32(totalLenReceiveList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                                    totalLenReceiveList[m][1] = lenRecData.ToString();
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        // Once a teaming row for the program is found, the
                                                                        // search over teamingData ends whether or not row m
                                                                        // received the bytes, and the LAN fallback below is
                                                                        // skipped.
                                                                        teamingOK = true;
                                                                        if (teamingOK)
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                // No teaming row: the bytes go to row m only when
                                                                // the session's adapter has "lan" in field 4 and row
                                                                // m names that adapter, and the loop over rows stops
                                                                // at that hit. Records whose adapter is not marked
                                                                // "lan" are not counted in this branch.
                                                                if (!teamingOK)
                                                                {
                                                                    if (NetWorkCardInfo[l][4] == "lan")
                                                                    {
                                                                        if (totalLenReceiveList[m][0] == NetWorkCardInfo[l][0])
                                                                        {
                                                                            int lenRecData = Convert.ToInt32(totalLenReceiveList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                            totalLenReceiveList[m][1] = lenRecData.ToString();
                                                                            teamingFlag = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                // Single adapter: LEN is added to the row named by
                                                                // the session's adapter. Example: row {"eth",
                                                                // "3000"} with LEN=1500 becomes {"eth", "4500"}.
                                                                if (totalLenReceiveList[m][0] == NetWorkCardInfo[l][0])
                                                                {
                                                                    int lenRecData = Convert.ToInt32(totalLenReceiveList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                    totalLenReceiveList[m][1] = lenRecData.ToString();
                                                                    teamingFlag = true;
                                                                    break;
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
                    // SEND pass: same mapping as the RECEIVE pass, but into totalLenSendList. Its
                    // guard tests the first record, not record j, for being blank.
                    for (int j = 0; j < tmpStringArray.Length; j++)
                    {
                        if (tmpStringArray[j] != null && Regex.Replace(tmpStringArray[0], @"\r", string.Empty) != "" && totalLenSendList.Count > 0)
                        {
                            bool teamingFlag = false;
                            string[] tmpSplit = Regex.Replace(tmpStringArray[j], @"\r", string.Empty).Split(';');
                            if (tmpSplit.Length > 1 && tmpStringArray[j] != "" && Regex.Replace(tmpSplit[1], @"TYPE=", string.Empty) == "SEND")
                            {
                                string[] tmpArray = Regex.Replace(tmpStringArray[j], @"\r", string.Empty).Split(';');
                                if (SessionData.Count > 0)
                                {
                                    for (int k = 0; k < SessionData.Count; k++)
                                    {
                                        if (SessionData[k][0] == Regex.Replace(tmpArray[2], @"TRANID=", string.Empty))
                                        {
                                            if (NetWorkCardInfo.Count > 0)
                                            {
                                                for (int l = 0; l < NetWorkCardInfo.Count; l++)
                                                {
                                                    if (SessionData[k][1] == NetWorkCardInfo[l][2])
                                                    {
                                                        for (int m = 0; m < totalLenSendList.Count; m++)
                                                        {
                                                            if (NetWorkCardInfo.Count > 1)
                                                            {
                                                                string[] removeExeName = Regex.Replace(tmpArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                                                string removeExeNameEnd = removeExeName[removeExeName.Length - 1];
                                                                bool teamingOK = false;
                                                                for (int t = 0; t < teamingData.Count; t++)
                                                                {
                                                                    if (teamingData[t][0] == removeExeNameEnd)
                                                                    {
                                                                        for (int u = 0; u < NetWorkCardInfo.Count; u++)
                                                                        {
                                                                            if (NetWorkCardInfo[u].Length > 3)
                                                                            {
                                                                                if (teamingData[t][2] == NetWorkCardInfo[u][3]
                                                                                    && totalLenSendList[m][0] == NetWorkCardInfo[u][0])
                                                                                {
                                                                                    int lenSendData = Convert.ToInt32(totalLenSendList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                                    totalLenSendList[m][1] = lenSendData.ToString();
                                                                                    break;
                                                                                }
                                                                            }
                                                                            else
                                                                            {
                                                                                // Unlike the RECEIVE pass, an adapter entry with
                                                                                // three or fewer fields only receives the bytes here
                                                                                // when the session's adapter is marked "lan".
                                                                                if (NetWorkCardInfo[l][4] == "lan" && totalLenSendList[m][0] == NetWorkCardInfo[u][0])
                                                                                {
                                                                                    int lenSendData = Convert.ToInt32(totalLenSendList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                                    totalLenSendList[m][1] = lenSendData.ToString();
                                                                                    break;
                                                                                }
                                                                            }
                                                                        }
                                                                        teamingOK = true;
                                                                        if (teamingOK)
                                                                        {
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                                if (!teamingOK)
                                                                {
                                                                    if (NetWorkCardInfo[l][4] == "lan")
                                                                    {
                                                                        if (totalLenSendList[m][0] == NetWorkCardInfo[l][0])
                                                                        {
                                                                            int lenSendData = Convert.ToInt32(totalLenSendList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                            totalLenSendList[m][1] = lenSendData.ToString();
                                                                            teamingFlag = true;
                                                                            break;
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                            else
                                                            {
                                                                if (totalLenSendList[m][0] == NetWorkCardInfo[l][0])
                                                                {
                                                                    // Example: row {"eth", "800"} with LEN=200 becomes
                                                                    // {"eth", "1000"}; the m loop then stops.
                                                                    int lenSendData = Convert.ToInt32(totalLenSendList[m][1]) + Convert.ToInt32(Regex.Replace(tmpArray[4], @"LEN=", string.Empty));
                                                                    totalLenSendList[m][1] = lenSendData.ToString();
                                                                    teamingFlag = true;
                                                                    break;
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
                    // Program pass: for every non-empty record, first make sure each program in
                    // processData has a row in appReceiveData and totalTranList, then add LEN by
                    // exe name. The row sweep repeats once per record, so every program in
                    // processData has its rows before any record is counted against it.
                    for (int j = 0; j < tmpStringArray.Length; j++)
                    {
                        if (tmpStringArray[j] != null && tmpStringArray[j] != "")
                        {
                            string[] tmpDataArray = Regex.Replace(tmpStringArray[j], @"\r", string.Empty).Split(';');
                            // processListFlag is taken inside the seven held mutexes and released
                            // before the switch, so processData is read only while it is held.
                            processListFlag.WaitOne();
                            for (int k = 0; k < processData.Count; k++)
                            {
                                bool listOK = false;
                                for (int l = 0; l < appReceiveData.Count; l++)
                                {
                                    if (processData[k][1] == appReceiveData[l][0])
                                    {
                                        listOK = true;
                                        break;
                                    }
                                }
                                // Rows missing from the reset, for example a program that entered
                                // processData since, are added with a zero count; appSendData gets
                                // no such top-up.
                                if (listOK == false)
                                {
                                    string[] tmpStringAdd = new string[3];
                                    tmpStringAdd[0] = processData[k][1];
                                    tmpStringAdd[1] = "0";
                                    tmpStringAdd[2] = processData[k][0];
                                    appReceiveData.Add(tmpStringAdd);
                                }
                                // cleanTop5 counts getrawdataFun passes, one per 1000 ms sleep.
                                // Once it exceeds 10800, the cumulative totalTranList is emptied
                                // and the counter restarts at 0, and the code just below re-adds
                                // each program with a zero count.
                                cleanTop5Flag.WaitOne();
                                if (cleanTop5 > 10800)
                                {
                                    totalTranListFlag.WaitOne();
                                    totalTranList.Clear();
                                    cleanTop5 = 0;
                                    totalTranListFlag.ReleaseMutex();
                                }
                                cleanTop5Flag.ReleaseMutex();
                                totalTranListFlag.WaitOne();
                                // totalTranList keeps growing across calls, unlike appReceiveData
                                // and appSendData, which are reset each call; each program's row
                                // is added once with zero and then only increased.
                                if (totalTranList.Count > 0)
                                {
                                    bool isTotalProcessName = false;
                                    for (int l = 0; l < totalTranList.Count; l++)
                                    {
                                        if (processData[k][1] == totalTranList[l][0])
                                        {
                                            isTotalProcessName = true;
                                            break;
                                        }
                                    }
                                    if (!isTotalProcessName)
                                    {
                                        string[] tmpStringAdd = new string[3];
                                        tmpStringAdd[0] = processData[k][1];
                                        tmpStringAdd[1] = "0";
                                        tmpStringAdd[2] = processData[k][0];
                                        totalTranList.Add(tmpStringAdd);
                                    }
                                }
                                else
                                {
                                    string[] tmpStringAdd = new string[3];
                                    tmpStringAdd[0] = processData[k][1];
                                    tmpStringAdd[1] = "0";
                                    tmpStringAdd[2] = processData[k][0];
                                    totalTranList.Add(tmpStringAdd);
                                }
                                totalTranListFlag.ReleaseMutex();
                            }
                            processListFlag.ReleaseMutex();
                            // Records with fewer than two fields only take part in the row sweep
                            // above. Both cases strip the path to the exe name, add LEN to the
                            // first app row with that name, then add it again to the totalTranList
                            // row, so totalTranList sums sends and receives together.
                            if (tmpDataArray.Length > 1)
                            {
                                // A TYPE other than SEND or RECEIVE matches no case and adds
                                // nothing.
                                string strTypeTmpValue = Regex.Replace(tmpDataArray[1], @"TYPE=", string.Empty);
                                switch (strTypeTmpValue)
                                {
                                    case "SEND":
                                        for (int k = 0; k < appSendData.Count; k++)
                                        {
                                            string[] removeExeName = Regex.Replace(tmpDataArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                            string lastProgramExeName = removeExeName[removeExeName.Length - 1];
                                            if (appSendData[k][0] == lastProgramExeName)
                                            {
                                                // Example: appSendData row {"game.exe", "2000"} with
                                                // LEN=500 becomes {"game.exe", "2500"}; an exe name
                                                // with no row adds nothing.
                                                int appSendDataLength = Convert.ToInt32(Regex.Replace(tmpDataArray[4], @"LEN=", string.Empty));
                                                int totalSendData = Convert.ToInt32(appSendData[k][1]) + appSendDataLength;
                                                appSendData[k][1] = totalSendData.ToString();
                                                break;
                                            }
                                        }
                                        // The cumulative list is updated under its own mutex, the
                                        // same one MonitorUIControl holds while copying it for the
                                        // top-five ranking.
                                        totalTranListFlag.WaitOne();
                                        try
                                        {
                                            for (int k = 0; k < totalTranList.Count; k++)
                                            {
                                                string[] removeExeName = Regex.Replace(tmpDataArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                                string lastProgramExeName = removeExeName[removeExeName.Length - 1];
                                                if (totalTranList[k][0] == lastProgramExeName)
                                                {
                                                    int appSendDataLength = Convert.ToInt32(Regex.Replace(tmpDataArray[4], @"LEN=", string.Empty));
                                                    int totalSendData = Convert.ToInt32(totalTranList[k][1]) + appSendDataLength;
                                                    totalTranList[k][1] = totalSendData.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            totalTranListFlag.ReleaseMutex();
                                        }
                                        break;
                                    case "RECEIVE":
                                        // Receive counts go to appReceiveData, which the row sweep
                                        // above has topped up for every program currently in
                                        // processData.
                                        for (int k = 0; k < appReceiveData.Count; k++)
                                        {
                                            string[] removeExeName = Regex.Replace(tmpDataArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                            string lastProgramExeName = removeExeName[removeExeName.Length - 1];
                                            if (appReceiveData[k][0] == lastProgramExeName)
                                            {
                                                int appRecDataLength = Convert.ToInt32(Regex.Replace(tmpDataArray[4], @"LEN=", string.Empty));
                                                int totalRecData = Convert.ToInt32(appReceiveData[k][1]) + appRecDataLength;
                                                appReceiveData[k][1] = totalRecData.ToString();
                                                break;
                                            }
                                        }
                                        totalTranListFlag.WaitOne();
                                        try
                                        {
                                            for (int k = 0; k < totalTranList.Count; k++)
                                            {
                                                string[] removeExeName = Regex.Replace(tmpDataArray[3], @"PROCESSNAME=", string.Empty).Split('\\');
                                                string lastProgramExeName = removeExeName[removeExeName.Length - 1];
                                                if (totalTranList[k][0] == lastProgramExeName)
                                                {
                                                    int appRecDataLength = Convert.ToInt32(Regex.Replace(tmpDataArray[4], @"LEN=", string.Empty));
                                                    int totalRecData = Convert.ToInt32(totalTranList[k][1]) + appRecDataLength;
                                                    totalTranList[k][1] = totalRecData.ToString();
                                                    break;
                                                }
                                            }
                                        }
                                        finally
                                        {
                                            totalTranListFlag.ReleaseMutex();
                                        }
                                        break;
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                // Released in reverse of the acquisition order at the start of the accumulation
                // stage.
                appSendFlag.ReleaseMutex();
                appReceiveFlag.ReleaseMutex();
                networkcardinfoFlag.ReleaseMutex();
                sessionFlag.ReleaseMutex();
                totalLenSendFlag.ReleaseMutex();
                totalLenReceiveFlag.ReleaseMutex();
                rawdataflag.ReleaseMutex();
            }
        }

        /// <summary>
        /// Loads qos_list.log from the app-data folder into qosData, one string[] per non-blank
        /// line split on ';'. The file is read outside the lock, so qosdataflag is held only while
        /// the list is swapped.
        /// </summary>
        private void getQosList()
        {
            string[] tmpQosArrayData = null;
            // Retries every 1 ms until the file is read. An IOException, such as a sharing
            // conflict or a missing file, retries silently; any other exception shows a message
            // box on each failed attempt and retries too. The loop exits only after a successful
            // read.
            while (true)
            {
                try
                {
                    string AppDataFolder = getGF4path.AppDataFolderPath();
                    StreamReader QosList = new StreamReader(AppDataFolder + "\\database\\qos_list.log");
                    tmpQosArrayData = QosList.ReadToEnd().Split('\n');
                    QosList.Close();
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception e)
                {
                    MessageBox.Show("[6984]" + GetType() + Environment.NewLine + e.Message);
                    Thread.Sleep(1);
                    continue;
                }
            }
            qosdataflag.WaitOne();
            try
            {
                // qosData is cleared and refilled in one locked step, so a reader holding
                // qosdataflag never sees a half-built list; blank lines and '\r'-only lines are
                // skipped.
                qosData.Clear();
                for (int j = 0; j < tmpQosArrayData.Length; j++)
                {
                    if (Regex.Replace(tmpQosArrayData[j], @"\r", string.Empty) != "")
                    {
                        try
                        {
                            string[] tmpArray = Regex.Replace(tmpQosArrayData[j], @"\r", string.Empty).Split(';');
                            qosData.Add(tmpArray);
                        }
                        catch
                        {
                        }

                    }
                }
            }
            finally
            {
                qosdataflag.ReleaseMutex();
            }
        }

        /// <summary>
        /// Same read-then-swap pattern as getQosList, for teaming_list.log under user_app_data_dir,
        /// filling teamingData. The traffic passes read field 0 of each row as an exe name and
        /// field 2 as an adapter value. The loop exits only after a successful read.
        /// </summary>
        private void getTeamingList()
        {
            string[] tmpTeamingArrayData = null;
            while (true)
            {
                try
                {
                    StreamReader TeamingList = new StreamReader(user_app_data_dir + "\\database\\teaming_list.log"); tmpTeamingArrayData = TeamingList.ReadToEnd().Split('\n');
                    TeamingList.Close();
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception e)
                {
                    MessageBox.Show("[7036]" + GetType() + Environment.NewLine + e.Message);
                    Thread.Sleep(1);
                    continue;
                }
            }
            teamingdataFlag.WaitOne();
            try
            {
                teamingData.Clear();
                for (int j = 0; j < tmpTeamingArrayData.Length; j++)
                {
                    if (Regex.Replace(tmpTeamingArrayData[j], @"\r", string.Empty) != "")
                    {
                        string[] tmpArray = Regex.Replace(tmpTeamingArrayData[j], @"\r", string.Empty).Split(';');
                        teamingData.Add(tmpArray);
                    }
                }
            }
            finally
            {
                teamingdataFlag.ReleaseMutex();
            }
        }

        /// <summary>
        /// Keeps only the teaming lines whose field 2 equals field 3 of some current
        /// NetWorkCardInfo entry; lines with fewer than three fields are always dropped. Example:
        /// with interfaces {"A"} and lines "game.exe;x;A" and "tool.exe;y;B", only the first
        /// survives. The file is rewritten only when a line was dropped, and teamingData in memory
        /// is not touched, so getTeamingList must run afterwards for the traffic passes to see the
        /// change.
        /// </summary>
        private void cleanteamingdata(bool all)
        {
            //drop the teaming lines whose interface is gone (all: every line)
            List<string> interfaces = new List<string>();
            // Interface values are copied under networkcardinfoFlag, and the mutex is released
            // before any file I/O, so the adapter list is not held during retries.
            networkcardinfoFlag.WaitOne();
            try
            {
                for (int j = 0; j < NetWorkCardInfo.Count; j++)
                {
                    interfaces.Add(NetWorkCardInfo[j][3]);
                }
            }
            finally
            {
                networkcardinfoFlag.ReleaseMutex();
            }
            while (true)
            {
                try
                {
                    StreamReader TeamingList = new StreamReader(user_app_data_dir + "\\database\\teaming_list.log");
                    string[] tmpTeamingArrayData = TeamingList.ReadToEnd().Split('\n');
                    TeamingList.Close();
                    List<string> keep = new List<string>();
                    bool changed = false;
                    for (int j = 0; j < tmpTeamingArrayData.Length; j++)
                    {
                        string line = Regex.Replace(tmpTeamingArrayData[j], @"\r", string.Empty);
                        if (line != "")
                        {
                            string[] tmpArray = line.Split(';');
                            if (!all && tmpArray.Length > 2 && interfaces.Contains(tmpArray[2]))
                            {
                                keep.Add(line);
                            }
                            else
                            {
                                changed = true;
                            }
                        }
                    }
                    if (changed)
                    {
                        // false means overwrite. WriteLine ends each kept line with the platform
                        // newline, which the readers' '\r' stripping handles.
                        StreamWriter wteamingList = new StreamWriter(user_app_data_dir + "\\database\\teaming_list.log", false);
                        for (int j = 0; j < keep.Count; j++)
                        {
                            wteamingList.WriteLine(keep[j]);
                        }
                        wteamingList.Close();
                    }
                    break;
                }
                catch (IOException)
                {
                    // An IOException restarts the whole read-filter-write sequence; any other
                    // exception is shown once and the method gives up, unlike the loaders, which
                    // keep retrying.
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception e)
                {
                    MessageBox.Show("[cleanteamingdata]" + GetType() + Environment.NewLine + e.Message);
                    break;
                }
            }
        }

        /// <summary>
        /// Loads per-program speed limits from setspeed_list_down.log into speedcontroldown and
        /// from setspeed_list_up.log into speedcontrolup; a missing file leaves its list unchanged.
        /// Each list's mutex is held across the read, and the list is cleared first, so an
        /// exception other than IOException leaves that list empty.
        /// </summary>
        private void getspeedsetdata()
        {
            string AppDataFolder = getGF4path.AppDataFolderPath();
            bool flag = File.Exists(AppDataFolder + "\\database\\setspeed_list_down.log");
            if (flag)
            {
                while (true)
                {
                    // Each retry passes through finally, which releases the mutex before continue
                    // takes it again, so other threads can get in between attempts.
                    speedcontroldownflag.WaitOne();
                    try
                    {
                        speedcontroldown.Clear();
                        StreamReader SpeedData = new StreamReader(AppDataFolder + "\\database\\setspeed_list_down.log");
                        string[] tmpSpeedArrayData = SpeedData.ReadToEnd().Split('\n');
                        SpeedData.Close();
                        for (int j = 0; j < tmpSpeedArrayData.Length; j++)
                        {
                            // The blank check runs before '\r' is stripped, so a "\r"-only line
                            // passes it, splits into a single field and is then dropped by the
                            // length test.
                            if (tmpSpeedArrayData[j] != "")
                            {
                                string[] tmpSplit = Regex.Replace(tmpSpeedArrayData[j], @"\r", string.Empty).Split(';');
                                if (tmpSplit.Length > 1)
                                {
                                    // The first field is normalised to an integer string through
                                    // double, for example "1234.0" becomes "1234". A non-numeric
                                    // field throws, and the general catch ends the load.
                                    int processId = (int)Convert.ToDouble(tmpSplit[0]);
                                    tmpSplit[0] = processId.ToString();
                                    speedcontroldown.Add(tmpSplit);
                                }
                            }
                        }
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("[7103]" + GetType() + Environment.NewLine + e.Message);
                        Thread.Sleep(1);
                        break;
                    }
                    finally
                    {
                        speedcontroldownflag.ReleaseMutex();
                    }
                }
            }
            bool flagup = File.Exists(AppDataFolder + "\\database\\setspeed_list_up.log");
            if (flagup)
            {
                while (true)
                {
                    speedcontrolupflag.WaitOne();
                    try
                    {
                        speedcontrolup.Clear();
                        StreamReader SpeedData = new StreamReader(AppDataFolder + "\\database\\setspeed_list_up.log");
                        string[] tmpSpeedArrayData = SpeedData.ReadToEnd().Split('\n');
                        SpeedData.Close();
                        for (int j = 0; j < tmpSpeedArrayData.Length; j++)
                        {
                            if (tmpSpeedArrayData[j] != "")
                            {
                                string[] tmpSplit = Regex.Replace(tmpSpeedArrayData[j], @"\r", string.Empty).Split(';');
                                if (tmpSplit.Length > 1)
                                {
                                    // Same normalisation as the download list, with the same
                                    // effect on a non-numeric first field.
                                    int processId = (int)Convert.ToDouble(tmpSplit[0]);
                                    tmpSplit[0] = processId.ToString();
                                    speedcontrolup.Add(tmpSplit);
                                }
                            }
                        }
                        break;
                    }
                    catch (IOException)
                    {
                        Thread.Sleep(1);
                        continue;
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("[7145]" + GetType() + Environment.NewLine + e.Message);
                        Thread.Sleep(1);
                        break;
                    }
                    finally
                    {
                        speedcontrolupflag.ReleaseMutex();
                    }
                }

            }
        }

        /// <summary>
        /// Fills whitelistData with one string per non-blank line of white_list.log, read from the
        /// database folder next to the running assembly rather than the app-data folder.
        /// ApplicationUIControl hides programs whose exe name equals an entry with ==, so matching
        /// is case-sensitive and keeps any spaces in the line.
        /// </summary>
        private void getWhiteList()
        {
            // The list is cleared before the read loop, so it stays empty until the file has been
            // read.
            whitelistData.Clear();
            string[] tmpWhiteArrayData = null;
            while (true)
            {
                try
                {
                    string strExeFolder = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    StreamReader WhiteList = new StreamReader(strExeFolder + "\\database\\white_list.log");
                    tmpWhiteArrayData = WhiteList.ReadToEnd().Split('\n');
                    WhiteList.Close();
                    break;
                }
                catch (IOException)
                {
                    Thread.Sleep(1);
                    continue;
                }
                catch (Exception e)
                {
                    MessageBox.Show("[7178]" + GetType() + Environment.NewLine + e.Message);
                    Thread.Sleep(1);
                    continue;
                }
            }
            for (int j = 0; j < tmpWhiteArrayData.Length; j++)
            {
                if (Regex.Replace(tmpWhiteArrayData[j], @"\r", string.Empty) != "")
                {
                    string Data = Regex.Replace(tmpWhiteArrayData[j], @"\r", string.Empty);
                    whitelistData.Add(Data);
                }
            }
        }

        /// <summary>
        /// Loops forever, so it has to run on a thread of its own. Each pass replaces tmprawdata
        /// with a copy of NFtmprawdata, increments cleanTop5 and sleeps 1000 ms; getTranInformation
        /// reads the copy and empties totalTranList once cleanTop5 exceeds 10800.
        /// </summary>
        private void getrawdataFun()
        {
            while (true)
            {
                // Both mutexes are held while NFtmprawdata is copied; any exception during the
                // copy is swallowed, and tmprawdata keeps the previous snapshot.
                tmprawdata_Flag.WaitOne();
                tmprawdataSession.WaitOne();
                try
                {
                    // A fresh list is assigned rather than refilling the old one, so a reference
                    // taken before the swap keeps its old contents.
                    tmprawdata = NFtmprawdata.ToList();
                }
                catch { }
                finally
                {
                    tmprawdata_Flag.ReleaseMutex();
                    tmprawdataSession.ReleaseMutex();
                }
                // cleanTop5 has its own mutex because getTranInformation reads and resets it.
                cleanTop5Flag.WaitOne();
                cleanTop5++;
                cleanTop5Flag.ReleaseMutex();
                Thread.Sleep(1000);
            }
        }
        
        /// <summary>
        /// Minimising only makes the tray icon visible; restoring is done by
        /// notifiyicon_DoubleClick.
        /// </summary>
        private void Window_StateChanged_1(object sender, EventArgs e)
        {
            if (WindowState == WindowState.Minimized)
            {
                notifiyicon.Visible = true;
            }
        }

        /// <summary>
        /// Sets WindowState to Normal and Visibility to Visible, so the window comes back even if
        /// it had also been hidden.
        /// </summary>
        private void notifiyicon_DoubleClick(object sender, EventArgs e)
        {
            WindowState = WindowState.Normal;
            Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Close raises Window_Closing_1 and then Window_Closed_1, so the tray menu follows the
        /// same shutdown path as closing the window directly.
        /// </summary>
        private void notifyIconMenuItem_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// closeWindow runs only when hasstart is false; with hasstart true, the threads, filter
        /// rules and files are left as they are, and Window_Closed_1 brings another process's
        /// window forward.
        /// </summary>
        private void Window_Closing_1(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (hasstart == false)
            {
                closeWindow();
            }
        }

        /// <summary>
        /// Shuts down in sequence: abort the worker threads first, remove the filtering rules and
        /// free the nfapinet library, kill the helper processes, clear database\tmp, then reset the
        /// speed and on/off files.
        /// </summary>
        private void closeWindow()
        {
            datacontrol.Abort();
            ApplicationThread.Abort();
            ApplicationMonitorThread.Abort();
            MonitorThread.Abort();
            MonitorDataThread.Abort();
            MonitorLanDataThread.Abort();
            SortThread.Abort();
            getrawdata.Abort();
            CheckProcess.Abort();
            // nf_deleteRules is called while the library is still initialised, before nf_free
            // releases it.
            NFAPI.nf_deleteRules();
            NFAPI.nf_free();
            // Every process with this name is killed, whether or not this window started it.
            Process[] CoreProcess = Process.GetProcessesByName("GameFirst_IV_Core");
            foreach (Process cp in CoreProcess)
            {
                cp.Kill();
            }
            while (true)
            {
                try
                {
                    bool hasError = true;
                    int tryCount = 0;
                    // Each pass tries every file in database\tmp, and the loop ends when a pass
                    // deletes all of them or the folder is missing. Example: a file locked for 10
                    // passes is deleted on the 11th; after 1000 failing passes the loop stops and
                    // the message box reports it.
                    while (hasError && tryCount < 1000) // safe net so that a process that is still running causing a delete failure doesn't inf loop
                    {
                        tryCount++;
                        DirectoryInfo tmpExeFolder = new DirectoryInfo(user_app_data_dir + "\\database\\tmp");
                        hasError = false;
                        if (!tmpExeFolder.Exists)
                        {
                            break;
                        }
                        foreach (System.IO.FileInfo tmpFile in tmpExeFolder.GetFiles())
                        {
                            try
                            {
                                File.Delete(tmpFile.FullName);
                            }
                            catch (IOException)
                            {
                                hasError = true;
                                // file still in use, so keep trying
                                continue;
                            }
                            catch (Exception)
                            {
                                hasError = true;
                                continue;
                            }
                        }
                    }
                    if (hasError)
                    {
                        MessageBox.Show("[7461] Failed to clean up \\database\\tmp");
                    }
                    // An existing speed-limit file is cut down to one empty line, which
                    // getspeedsetdata then loads as an empty list; a missing file is not created.
                    if (File.Exists(user_app_data_dir + "\\database\\setspeed_list_down.log"))
                    {
                        StreamWriter setspeed_list = new StreamWriter(user_app_data_dir + "\\database\\setspeed_list_down.log");
                        if (setspeed_list != null)
                        {
                            // WriteLine("", false) uses the format overload, so it writes only an
                            // empty line.
                            setspeed_list.WriteLine("", false);
                            setspeed_list.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write setspeed_list_down.log");
                        }
                    }
                    if (File.Exists(user_app_data_dir + "\\database\\setspeed_list_up.log"))
                    {
                        StreamWriter setspeed_list = new StreamWriter(user_app_data_dir + "\\database\\setspeed_list_up.log");
                        if (setspeed_list != null)
                        {
                            setspeed_list.WriteLine("", false);
                            setspeed_list.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write setspeed_list_up.log");
                        }
                    }
                    try
                    {
                        // onoff.log is written twice in a row, first "off" and then overwritten
                        // with "on", so the file ends up holding "on".
                        StreamWriter onoff = new StreamWriter(user_app_data_dir + "\\database\\onoff.log", false);
                        if (onoff != null)
                        {
                            onoff.WriteLine("off", false);
                            onoff.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write onoff.log");
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show("[7322]" + GetType() + Environment.NewLine + exception.Message);
                    }
                    try
                    {
                        StreamWriter onoff = new StreamWriter(user_app_data_dir + "\\database\\onoff.log", false);
                        if (onoff != null)
                        {
                            onoff.WriteLine("on");
                            onoff.Close();
                        }
                        else
                        {
                            MessageBox.Show("Failed to write onoff.log [2]");
                        }
                    }
                    catch (Exception exception)
                    {
                        MessageBox.Show("[7340]" + GetType() + Environment.NewLine + exception.Message);
                    }

                }
                catch (DirectoryNotFoundException dirNotFound)
                {
                    // A missing directory is logged to the console and any other exception is
                    // shown; both restart the whole sequence from the temp-folder pass, and only a
                    // run with no exception reaches the break.
                    Console.WriteLine("Directory not found: " + dirNotFound.Message);
                    continue;
                }
                catch (Exception exception)
                {
                    MessageBox.Show("[7351]" + GetType() + Environment.NewLine + exception.Message);
                    continue;
                }
                break;
            }
        }

        private void Window_Closed_1(object sender, EventArgs e)
        {
            if (update == true)
            {
                Process openUpdateFile = new Process();
                openUpdateFile.StartInfo.FileName = "file\\updatefile.exe";
                openUpdateFile.Start();
            }
            if (hasstart == true)
            {
                Process[] processesGF4 = Process.GetProcessesByName("GameFirst_IV_3");
                if (processesGF4.Length != 0)
                {
                    int intPtr = processesGF4[0].MainWindowHandle.ToInt32();
                    ShowWindow(intPtr, 1);
                }
            }
            writestatus("auto", "0");
        }

        /// <summary>
        /// Runs only while the "app" tab is selected. It adds rows to app_list_panel for programs
        /// that have none yet, skipping exe names found in whitelistData or already used as a Grid
        /// row's Tag. processData is copied under processListFlag first, so the WPF work does not
        /// hold that mutex. It touches WPF controls, so it must run on the thread that owns
        /// app_list_panel.
        /// </summary>
        private void ApplicationUIControl()
        {
            if (tabselect == "app")
            {
                List<string[]> dispData = new List<string[]>();
                processListFlag.WaitOne();
                try
                {
                    if (processData.Count > 0)
                    {
                        for (int j = 0; j < processData.Count; j++)
                        {
                            dispData.Add(processData[j]);
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("[7660] " + e.Message);
                }
                finally
                {
                    processListFlag.ReleaseMutex();
                }
                try
                {
                    if (dispData != null && dispData.Count > 0)
                    {
                        for (int j = 0; j < dispData.Count; j++)
                        {
                            bool whiteOK = false;
                            for (int k = 0; k < whitelistData.Count; k++)
                            {
                                if (dispData[j][1] == whitelistData[k])
                                {
                                    whiteOK = true;
                                    break;
                                }
                            }
                            if (!whiteOK)
                            {
                                // app_list_panel_flag is taken once per program, so other users of
                                // the panel can get in between rows.
                                app_list_panel_flag.WaitOne();
                                if (app_list_panel.Children.Count > 0)
                                {
                                    bool hasList = false;
                                    for (int k = 0; k < app_list_panel.Children.Count; k++)
                                    {
                                        if (app_list_panel.Children[k] is System.Windows.Controls.Grid)
                                        {
                                            if (dispData[j][1] == (((System.Windows.Controls.Grid)app_list_panel.Children[k]).Tag).ToString())
                                            {
                                                hasList = true;
                                                break;
                                            }
                                        }
                                    }
                                    if (!hasList)
                                    {
                                        try
                                        {
                                            // Icon lookup: the live process name for the row's id
                                            // is compared with the part before the first '.' of
                                            // every row's exe name, and the last match's field 2
                                            // wins. Example: id 42 is "game" and the row
                                            // "game.exe" carries an icon path, so that path is
                                            // used; if the process has exited, GetProcessById
                                            // throws and the default icon is used.
                                            string getProcessName = Process.GetProcessById(Convert.ToInt32(dispData[j][0])).ProcessName;
                                            string iconPath = null;
                                            for (int k = 0; k < dispData.Count; k++)
                                            {
                                                string[] xdata = dispData[k][1].Split('.');
                                                if (xdata[0] == getProcessName)
                                                {
                                                    iconPath = dispData[k][2];
                                                }
                                            }
                                            if (iconPath != null)
                                            {
                                                ApplicationAddList(dispData[j][0], dispData[j][1], iconPath);
                                            }
                                            else
                                            {
                                                ApplicationAddList(dispData[j][0], dispData[j][1], dir + "/images/application/ico_default.png");
                                            }
                                        }
                                        catch (Exception)
                                        {
                                            ApplicationAddList(dispData[j][0], dispData[j][1], dir + "/images/application/ico_default.png");
                                        }
                                    }
                                }
                                else
                                {
                                    // Empty panel: same icon lookup, without the duplicate check.
                                    try
                                    {
                                        string getProcessName = Process.GetProcessById(Convert.ToInt32(dispData[j][0])).ProcessName;
                                        string iconPath = null;
                                        for (int k = 0; k < dispData.Count; k++)
                                        {
                                            string[] xdata = dispData[k][1].Split('.');
                                            if (xdata[0] == getProcessName)
                                            {
                                                iconPath = dispData[k][2];
                                            }
                                        }
                                        if (iconPath != null)
                                        {
                                            ApplicationAddList(dispData[j][0], dispData[j][1], iconPath);
                                        }
                                        else
                                        {
                                            ApplicationAddList(dispData[j][0], dispData[j][1], dir + "/images/application/ico_default.png");
                                        }
                                    }
                                    catch (Exception)
                                    {
                                        ApplicationAddList(dispData[j][0], dispData[j][1], dir + "/images/application/ico_default.png");
                                    }
                                }
                                app_list_panel_flag.ReleaseMutex();
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("[7783] " + e.Message);
                }
            }
        }

        /// <summary>
        /// Copies the per-program byte counts, then updates each Grid row in app_list_panel, whose
        /// Tag is an exe name, picking controls by type and Name. A row with no matching count
        /// shows 0, and all rows share the maxValue and maxUValue scales.
        /// </summary>
        private void ApplicationUIItemControl()
        {
            //each row's bars and speed labels from the bytes of the last second (Mbps)
            List<string[]> receiveData = new List<string[]>();
            List<string[]> sendData = new List<string[]>();
            appReceiveFlag.WaitOne();
            try
            {
                // Each list is copied under its own mutex and released at once, so the panel loop
                // below holds only app_list_panel_flag.
                receiveData = appReceiveData.ToList();
            }
            finally
            {
                appReceiveFlag.ReleaseMutex();
            }
            appSendFlag.WaitOne();
            try
            {
                sendData = appSendData.ToList();
            }
            finally
            {
                appSendFlag.ReleaseMutex();
            }
            app_list_panel_flag.WaitOne();
            try
            {
                for (int j = 0; j < app_list_panel.Children.Count; j++)
                {
                    if (app_list_panel.Children[j] is System.Windows.Controls.Grid)
                    {
                        System.Windows.Controls.Grid row = (System.Windows.Controls.Grid)app_list_panel.Children[j];
                        double download = 0;
                        double upload = 0;
                        for (int k = 0; k < receiveData.Count; k++)
                        {
                            if (receiveData[k][0] == row.Tag.ToString())
                            {
                                // Bytes to megabits: 1,310,720 bytes × 8 / 1024 / 1024 = 10.0
                                // Mbps.
                                download = Convert.ToDouble(receiveData[k][1]) * 8 / 1024 / 1024;
                                break;
                            }
                        }
                        for (int k = 0; k < sendData.Count; k++)
                        {
                            if (sendData[k][0] == row.Tag.ToString())
                            {
                                upload = Convert.ToDouble(sendData[k][1]) * 8 / 1024 / 1024;
                                break;
                            }
                        }
                        // This method only ever raises maxValue and maxUValue, rounding up to
                        // whole Mbps; rows updated earlier in the same pass keep the old maximum
                        // until the next call. Example: maxValue 8 and download 10.2 make it 11.
                        if (download > maxValue)
                        {
                            maxValue = (int)Math.Ceiling(download);
                        }
                        if (upload > maxUValue)
                        {
                            maxUValue = (int)Math.Ceiling(upload);
                        }
                        foreach (UIElement item in row.Children)
                        {
                            if (item is System.Windows.Controls.ProgressBar && ((System.Windows.Controls.ProgressBar)item).Name == "download_progressBar")
                            {
                                ((System.Windows.Controls.ProgressBar)item).Maximum = maxValue;
                                ((System.Windows.Controls.ProgressBar)item).Value = download;
                            }
                            else if (item is System.Windows.Controls.ProgressBar && ((System.Windows.Controls.ProgressBar)item).Name == "upload_progressBar")
                            {
                                ((System.Windows.Controls.ProgressBar)item).Maximum = maxUValue;
                                ((System.Windows.Controls.ProgressBar)item).Value = upload;
                            }
                            else if (item is System.Windows.Controls.Slider && ((System.Windows.Controls.Slider)item).Name == "slider_d")
                            {
                                // A slider sitting at its maximum stays pinned to the top when the
                                // scale grows. Example: value 10 of maximum 10, with maxValue now
                                // 12, moves to 12, while a value of 5 stays at 5.
                                bool noLimit = ((System.Windows.Controls.Slider)item).Value == ((System.Windows.Controls.Slider)item).Maximum;
                                ((System.Windows.Controls.Slider)item).Maximum = maxValue;
                                if (noLimit)
                                {
                                    ((System.Windows.Controls.Slider)item).Value = maxValue;
                                }
                            }
                            else if (item is System.Windows.Controls.Slider && ((System.Windows.Controls.Slider)item).Name == "slider_u")
                            {
                                // Same pinning for the upload slider, against maxUValue.
                                bool noLimit = ((System.Windows.Controls.Slider)item).Value == ((System.Windows.Controls.Slider)item).Maximum;
                                ((System.Windows.Controls.Slider)item).Maximum = maxUValue;
                                if (noLimit)
                                {
                                    ((System.Windows.Controls.Slider)item).Value = maxUValue;
                                }
                            }
                            else if (item is System.Windows.Controls.Label && ((System.Windows.Controls.Label)item).Name == "showspeed_d")
                            {
                                ((System.Windows.Controls.Label)item).Content = this.FindResource("sort_download").ToString() + " : " + download.ToString("0.0") + " / " + maxValue + " Mbps";
                            }
                            else if (item is System.Windows.Controls.Label && ((System.Windows.Controls.Label)item).Name == "showspeed_u")
                            {
                                ((System.Windows.Controls.Label)item).Content = this.FindResource("sort_upload").ToString() + " : " + upload.ToString("0.0") + " / " + maxUValue + " Mbps";
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception ends the pass after a message box, leaving later rows with their
                // previous values; the mutex is still released in finally.
                MessageBox.Show("[ApplicationUIItemControl] " + e.Message);
            }
            finally
            {
                app_list_panel_flag.ReleaseMutex();
            }
        }

        /// <summary>
        /// Runs only while the "monitor" tab is selected: it adds missing program rows to
        /// app_Monitor_list, then rebuilds top5_panel from the cumulative totalTranList. Each part
        /// copies its source list under that list's mutex before touching the WPF controls.
        /// </summary>
        private void MonitorUIControl()
        {
            if (tabselect == "monitor")
            {
                //app usage rows for the programs not listed yet
                List<string[]> dispData = new List<string[]>();
                processListFlag.WaitOne();
                try
                {
                    dispData = processData.ToList();
                }
                finally
                {
                    processListFlag.ReleaseMutex();
                }
                app_Monitor_list_flag.WaitOne();
                try
                {
                    for (int j = 0; j < dispData.Count; j++)
                    {
                        bool hasList = false;
                        for (int k = 0; k < app_Monitor_list.Children.Count; k++)
                        {
                            // Rows in this panel carry a string[] Tag whose field 0 is the exe
                            // name, unlike app_list_panel, whose Tag is the name itself.
                            if (app_Monitor_list.Children[k] is System.Windows.Controls.Grid && ((string[])((System.Windows.Controls.Grid)app_Monitor_list.Children[k]).Tag)[0] == dispData[j][1])
                            {
                                hasList = true;
                                break;
                            }
                        }
                        if (!hasList)
                        {
                            // processData field 2 is used as the icon path when present and
                            // non-empty; otherwise the default icon under dir is used.
                            if (dispData[j].Length > 2 && dispData[j][2] != "")
                            {
                                MonitorAddList(dispData[j][0], dispData[j][1], dispData[j][2]);
                            }
                            else
                            {
                                MonitorAddList(dispData[j][0], dispData[j][1], dir + "/images/application/ico_default.png");
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    MessageBox.Show("[MonitorUIControl] " + e.Message);
                }
                finally
                {
                    app_Monitor_list_flag.ReleaseMutex();
                }

                //top5: the five programs that moved the most bytes
                List<string[]> tranData = new List<string[]>();
                totalTranListFlag.WaitOne();
                try
                {
                    // The ranking below works on this copy, so totalTranListFlag, which
                    // getTranInformation takes for every record, is not held during it.
                    tranData = totalTranList.ToList();
                }
                finally
                {
                    totalTranListFlag.ReleaseMutex();
                }
                // Insertion into a list kept in descending byte order and capped at five; k walks
                // left past every entry with fewer bytes, so on ties the earlier program stays
                // first. Example: counts 300, 100, 200 give [300], then [300,100], then 200 stops
                // at k=1 for [300,200,100]. A value landing at k=5 is skipped, and a sixth entry
                // drops index 5.
                List<string[]> top5 = new List<string[]>();
                for (int j = 0; j < tranData.Count; j++)
                {
                    int k = top5.Count;
                    while (k > 0 && Convert.ToInt64(top5[k - 1][1]) < Convert.ToInt64(tranData[j][1]))
                    {
                        k--;
                    }
                    if (k < 5)
                    {
                        top5.Insert(k, tranData[j]);
                        if (top5.Count > 5)
                        {
                            top5.RemoveAt(5);
                        }
                    }
                }
                // The panel is cleared and rebuilt on every call, so a program that leaves the top
                // five disappears at once.
                Top5ListData = top5;
                top5_panel.Children.Clear();
                for (int j = 0; j < Top5ListData.Count; j++)
                {
                    System.Windows.Controls.Label top5label = new System.Windows.Controls.Label();
                    // Label text is the rank, the name through cutAppNameString, and the byte
                    // count in MB with two decimals; for example, 5,242,880 bytes shows as "5.00
                    // MB".
                    top5label.Content = (j + 1) + ".  " + cutAppNameString(Top5ListData[j][0]) + "   " + (Convert.ToDouble(Top5ListData[j][1]) / 1024 / 1024).ToString("0.00") + " MB";
                    top5label.FontFamily = new System.Windows.Media.FontFamily("Arial");
                    top5label.FontSize = 16;
                    top5label.Foreground = new System.Windows.Media.SolidColorBrush((System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString("#c8c8c8"));
                    top5label.Margin = new Thickness(50, 10, 0, 0);
                    top5_panel.Children.Add(top5label);
                }
            }
        }
    }
}
