using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text.RegularExpressions;
using System.Threading;
using System.Diagnostics; 
using System.Linq;
using System.Net;
using System.IO;
using System.Data.Services.Client;
using Microsoft.WindowsAzure;
using Microsoft.WindowsAzure.StorageClient;
//Reference: mscorlib.dll

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib
{
    /// <summary>
    /// Observers class
    /// </summary>
    /// 
    public abstract class PerfMonResultObserver
    {
        public abstract void UpdateData();
    }
    
    /// <summary>
    /// Hold next partition key and row key.
    /// </summary>
    internal class ListRowsContinuationToken
    {
        /// <summary>
        /// Next partition key.
        /// </summary>
        private string partitionKey;

        /// <summary>
        /// Next row key.
        /// </summary>
        private string rowKey;

        /// <summary>
        /// Gets or sets partition key.
        /// </summary>
        public string PartitionKey
        {
            get { return this.partitionKey; }
            set { this.partitionKey = value; }
        }

        /// <summary>
        /// Gets or sets row key. 
        /// </summary>
        public string RowKey
        {
            get { return this.rowKey; }
            set { this.rowKey = value; }
        }
    }

    /// <summary>
    /// Pushes notifications to observer
    /// </summary>
    public class PerfResultService
    {
        /// <summary>
        /// Observers that subscribe to the result service
        /// </summary>
        static List<PerfMonResultObserver> GraphEntityObservers = new List<PerfMonResultObserver>();

        public void Subscribe(PerfMonResultObserver paramObserver)
        {
            // A given observer is added only once, so it is never notified twice.
            if (!GraphEntityObservers.Contains(paramObserver))
            {
                GraphEntityObservers.Add(paramObserver);
            }
        }

        public void UnSubscribe(PerfMonResultObserver paramObserver)
        {
            if (GraphEntityObservers.Contains(paramObserver))
            {
                GraphEntityObservers.Remove(paramObserver);
            }
        }

        /// <summary>
        /// Calls every subscriber one after another on the caller's thread; the list is static, so
        /// all instances share one set of observers.
        /// </summary>
        public static void Notify()
        {
            foreach (PerfMonResultObserver observer in GraphEntityObservers)
            {
                observer.UpdateData();
            }
        }
    }

    /// <summary>
    /// Contains results from table operations. 
    /// </summary>
    public class PerfResultDataSource : PerfResultService
    {
        private PerfDataContext _PerfDataContext;
        private string tableBaseAddress;
        /// <summary>
        /// Gets or sets time to be used for fetching data from table.
        /// </summary>
        static DateTime startTime = DateTime.MinValue;

        /// <summary>
        /// Singleton instance
        /// </summary>
        private static PerfResultDataSource instance = null;

        /// <summary>
        /// Gets singleton instance 
        /// </summary>
        public static PerfResultDataSource Instance
        {
            // Created on first use (at Connect) with no locking, and again when a later Connect
            // names another storage account; the constructor reads account settings from the
            // configured application context. The CSV exporter is subscribed here, so it hears
            // the first fetch.
            get
            {
                if (null == instance || instance.tableBaseAddress != AlmeVel.PerfWorkbench.Azure.Monitor.Core.AzureMonInstanceContext.AzureApp.AppConnectionConfig.TableBaseAddress)
                {
                    instance = new PerfResultDataSource();
                    IsInitialized = false;
                    instance.Subscribe(result.CSVExport.ExportCSV);
                }
                return instance;
            }
        }

        /// <summary>
        /// Asynchronous executer
        /// </summary>
        /// <returns>Perf data rows</returns>
        public delegate IEnumerable<PerfDataRow> AsyncMethodCaller();

        public static bool IsInitialized = false;
        
        /// <summary>
        /// Holds complete result set.
        /// </summary>
        private List<PerfDataRow> resultSet = new List<PerfDataRow>();

        /// <summary>
        /// Maintain single list of data.
        /// </summary>
        private List<PerfDataRow> monData = new List<PerfDataRow>();

        /// <summary>
        /// Create a instance of PerfResultDataSource with context 
        /// </summary>
        private PerfResultDataSource()
        {
            StorageCredentials cred = new StorageCredentialsAccountAndKey(AlmeVel.PerfWorkbench.Azure.Monitor.Core.AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountName, AlmeVel.PerfWorkbench.Azure.Monitor.Core.AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountKey);
            tableBaseAddress = AlmeVel.PerfWorkbench.Azure.Monitor.Core.AzureMonInstanceContext.AzureApp.AppConnectionConfig.TableBaseAddress;
            _PerfDataContext = new PerfDataContext(tableBaseAddress, cred);
        }

        /// <summary>
        /// Gets or sets results loaded from table
        /// </summary>
        public List<PerfDataRow> MonData
        {
            get
            {
                return monData;
            }

            set
            {
                monData = value;
                Notify(); 
            }
        }

        /// <summary>
        /// common method used to fetch data from table.
        /// </summary>
        /// <returns>List of perfdata rows</returns>
        public IEnumerable<PerfDataRow> GetNext()
        {
            string  latestPartitionKey;

            if (!IsInitialized)
            {        
                // Looks back one minute first, doubling the window on each empty try, at most 10
                // tries in all.
                latestPartitionKey = GetLatestPartitionKey(TimeSpan.FromMinutes(1),10);
                if (null == latestPartitionKey)
                {
                    return null;
                }
                // The partition key is "0" followed by the tick count of a whole minute, so
                // dropping the first character and parsing gives that minute as a DateTime.
                startTime = new DateTime(long.Parse(latestPartitionKey.Substring(1)));
                IsInitialized = true;
            }


            ListRowsContinuationToken nextKeyInfo = null;

            try
            {
                do
                {
                    // This always asks for exactly one partition, the minute held in startTime, so
                    // each call reads one minute of counter rows.
                    var query = (DataServiceQuery<PerfDataRow>)from c in _PerfDataContext.PerfDataTable
                                where c.PartitionKey == "0" + startTime.Ticks.ToString()
                                select c;

                    // Filler values reset in loop with data returned 
                    if (null != nextKeyInfo)
                    {
                        // A query returns a limited segment; the continuation headers from the
                        // last response are passed back as query options to get the next segment.
                        query = query.AddQueryOption("NextPartitionKey", nextKeyInfo.PartitionKey);

                        if (null != nextKeyInfo.RowKey)
                        {
                            query = query.AddQueryOption("NextRowKey", nextKeyInfo.RowKey);
                        }
                    }

                    // Execute the query
                    var response = query.Execute() as QueryOperationResponse;

                    this.resultSet.AddRange(from PerfDataRow data in response
                                            select data);

                    // Without a NextPartitionKey header the last segment has been read and the
                    // loop ends; a NextRowKey alone is never looked for.
                    if (response.Headers.ContainsKey("x-ms-continuation-NextPartitionKey"))
                    {
                        nextKeyInfo = new ListRowsContinuationToken();
                        nextKeyInfo.PartitionKey = response.Headers["x-ms-continuation-NextPartitionKey"];

                        if (response.Headers.ContainsKey("x-ms-continuation-NextRowKey"))
                        {
                            nextKeyInfo.RowKey = response.Headers["x-ms-continuation-NextRowKey"];
                        }
                    }
                    else
                    {
                        nextKeyInfo = null;
                    }
                }
                while (null != nextKeyInfo);

                if (resultSet.Count()>0)
                {
                    // Setting MonData calls Notify, so observers read the rows here; MonData is a
                    // copy, so clearing resultSet leaves it whole.
                    MonData = new List<PerfDataRow>(resultSet);
                    resultSet.Clear();
                    result.CSVExport.ExportNow();
                }
                else
                {
                    // A minute with no rows is asked for again next time, unless a later minute
                    // already has rows: then this one never fills and is skipped.
                    var later = (DataServiceQuery<PerfDataRow>)(from c in _PerfDataContext.PerfDataTable
                                where c.PartitionKey.CompareTo("0" + startTime.Ticks.ToString()) > 0
                                select c).Take(1);
                    if (later.Execute().Any())
                    {
                        startTime = startTime.AddMinutes(1);
                    }
                    return null;
                }
            }
            catch (DataServiceQueryException)
            {
                resultSet.Clear();
                return null;
            }
            catch (DataServiceRequestException)
            {
                resultSet.Clear();
                return null;
            }
            catch (DataServiceClientException)
            {
                resultSet.Clear();
                return null;
            }

            // The minute moves on only once its rows were read; after a data-service exception
            // the method returns earlier and the same minute is asked for again next time.
            startTime = startTime.AddMinutes(1);
            return MonData;
        }

        /// <summary>
        /// Handles further calls to Azure table, if there are more than 1000 entities
        /// </summary>
        /// <param name="result">Asynchronous result of the query</param>
        private void BeginExecuteSegmentedIsDone(IAsyncResult result)
        {
            ListRowsContinuationToken nextKeyInfo = null;
           
            var query = result.AsyncState as DataServiceQuery<PerfDataRow>;

            // Calls EndExecute to get the results from Execute
            IEnumerable<PerfDataRow> results = query.EndExecute(result);
            
            // Accumulate the results before the calls
            this.resultSet.AddRange(results.ToList());

            var response = results as QueryOperationResponse;

            if (response.Headers.ContainsKey("x-ms-continuation-NextPartitionKey"))
            {
                nextKeyInfo = new ListRowsContinuationToken();
                nextKeyInfo.PartitionKey = response.Headers["x-ms-continuation-NextPartitionKey"];

                if (response.Headers.ContainsKey("x-ms-continuation-NextRowKey"))
                {
                    nextKeyInfo.RowKey = response.Headers["x-ms-continuation-NextRowKey"];
                }

                var nextQuery = (DataServiceQuery<PerfDataRow>)from c in _PerfDataContext.PerfDataTable
                            where c.PartitionKey == "0" + startTime.Ticks.ToString()
                            select c;

                nextQuery = nextQuery.AddQueryOption("NextPartitionKey", nextKeyInfo.PartitionKey);

                if (null != nextKeyInfo.RowKey)
                {
                    nextQuery = nextQuery.AddQueryOption("NextRowKey", nextKeyInfo.RowKey);
                }

                // The query is passed as the async state, since it is needed again in the callback
                // to call EndExecute.
                nextQuery.BeginExecute(BeginExecuteSegmentedIsDone, nextQuery);
            }
            else
            {
                nextKeyInfo = null;
            }

            MonData.AddRange(resultSet);
            // Assigning the property to itself runs the setter, which raises Notify after the rows
            // have been added in place.
            MonData=MonData;
            resultSet.Clear();
        }

        /// <summary>
        /// Finds the newest partition key within ScheduledTransferTime before the current minute,
        /// then steps one minute back from it. Returns null once totalretries reaches zero.
        /// </summary>
        private string GetLatestPartitionKey(TimeSpan ScheduledTransferTime,int totalretries)
        {
            if (totalretries == 0)
                return null;

            DateTime now=WebTimeClient.GetCurrentGMT();
            // Seconds are cut off so the range limits line up with the whole-minute partition
            // keys.
            DateTime curTime = new DateTime(now.Year, now.Month, now.Day, now.Hour, now.Minute, 0);
            DateTime prevTime = curTime.Subtract(ScheduledTransferTime);

            List<PerfDataRow> resList = new List<PerfDataRow>();

            ListRowsContinuationToken nextKeyInfo = null;

            do
            {
                // Keys are compared as strings; this keeps time order only while every key has the
                // same number of digits, which holds for tick counts of present-day dates.
                var query = (DataServiceQuery<PerfDataRow>)
                    from c in _PerfDataContext.PerfDataTable
                    where (c.PartitionKey.CompareTo("0" + prevTime.Ticks.ToString()) >= 0) && (c.PartitionKey.CompareTo("0" + curTime.Ticks.ToString()) <= 0)

                    select c;

                // Filler values reset in loop with data returned 
                if (null != nextKeyInfo)
                {
                    query = query.AddQueryOption("NextPartitionKey", nextKeyInfo.PartitionKey);

                    if (null != nextKeyInfo.RowKey)
                    {
                        query = query.AddQueryOption("NextRowKey", nextKeyInfo.RowKey);
                    }
                }
                try
                {
                    // Execute the query
                    var response = query.Execute() as QueryOperationResponse;

                    resList.AddRange(from PerfDataRow data in response
                                     select data);
                    if (response.Headers.ContainsKey("x-ms-continuation-NextPartitionKey"))
                    {
                        nextKeyInfo = new ListRowsContinuationToken();
                        nextKeyInfo.PartitionKey = response.Headers["x-ms-continuation-NextPartitionKey"];

                        if (response.Headers.ContainsKey("x-ms-continuation-NextRowKey"))
                        {
                            nextKeyInfo.RowKey = response.Headers["x-ms-continuation-NextRowKey"];
                        }
                    }
                    else
                    {
                        nextKeyInfo = null;
                    }
                }
                catch (Exception ex)
                {
                    Debug.WriteLine("exception occured {0} for key {1}", ex.Message, prevTime.Ticks.ToString());
                    Debug.WriteLine("retrying for  key {0}", prevTime.Ticks.ToString());
                    // Any query failure starts over with one retry fewer and the same window,
                    // dropping rows already gathered.
                    return GetLatestPartitionKey(ScheduledTransferTime, totalretries - 1);
                }
            }
            while (null != nextKeyInfo);

            if (resList.Count == 0)
            {
                // Nothing in the window: the window doubles, for example 1, 2, 4, 8 minutes, while
                // the retry count drops by one.
                return GetLatestPartitionKey(ScheduledTransferTime.Add(ScheduledTransferTime), totalretries - 1);
            }
            else
            {
                // The largest key as a string, which under the fixed-width rule above is the
                // latest minute.
                var latestPartitionKeyEntity = resList.OrderByDescending(a => a.PartitionKey).First();
                var latestPartitionKey=latestPartitionKeyEntity.PartitionKey;
                if(null == latestPartitionKey || latestPartitionKey=="")
                {
                    return GetLatestPartitionKey(ScheduledTransferTime.Add(ScheduledTransferTime), totalretries - 1);
                }
                else
                    return GetBufferedPartitionKey(latestPartitionKey);
            }
        }

        private string GetBufferedPartitionKey(string parampartitionkey)
        {
            //subtract buffer of 1 mins
            long latestpartitionkeyvalue = long.Parse(parampartitionkey.Substring(1));
            latestpartitionkeyvalue = latestpartitionkeyvalue - TimeSpan.TicksPerMinute;
            string latestpartitionkey = "0" + latestpartitionkeyvalue;

            return latestpartitionkey;
        }

        private string GetOldestPartitionKey()
        {
            return "";
        }
    }


    /// <summary>
    /// Represents mapping to Azure table
    /// </summary>
    public class PerfDataRow : TableServiceEntity
    {
        public PerfDataRow()
        {

        }

        public PerfDataRow(string partitionKey, string rowKey)
            : base(partitionKey, rowKey)
        {
        }

        private long eventTickCount;
        private string deploymentId;
        private string role;
        private string roleInstance;
        private string counterName;
        private double counterValue;

        public long EventTickCount
        {
            get { return this.eventTickCount; }
            set { this.eventTickCount = value; }
        }

        /// <summary>
        /// Gets or sets deployment id.
        /// </summary>       
        public string DeploymentId
        {
            get { return this.deploymentId; }
            set { this.deploymentId = value; }
        }

        /// <summary>
        /// Gets or sets role name.
        /// </summary>       
        public string Role
        {
            get { return this.role; }
            set { this.role = value; }
        }

        /// <summary>
        /// Gets or sets role instance id.
        /// </summary>       
        public string RoleInstance
        {
            get { return this.roleInstance; }
            set { this.roleInstance = value; }
        }

        /// <summary>
        /// Gets or sets counter name.
        /// </summary>       
        public string CounterName
        {
            get { return this.counterName; }
            set { this.counterName = value; }
        }

        /// <summary>
        /// Gets or sets counter value.
        /// </summary>       
        public double CounterValue
        {
            get { return this.counterValue; }
            set { this.counterValue = value; }
        }
    }

    public class WebTimeClient
    {
        public static DateTime GetCurrentGMT()
        {
            string url = "http://www.timeanddate.com/worldclock";
            HttpWebRequest req = (HttpWebRequest)HttpWebRequest.Create(url);
            string results;
            using (HttpWebResponse response = (HttpWebResponse)req.GetResponse())
            using (StreamReader sr = new StreamReader(response.GetResponseStream()))
            {
                results = sr.ReadToEnd();
            }

            string pattern = "<strong.*id=ctu>(?<time>.*)</strong>";

            // Regex that matches on the time; a page without it gives "", which fails to parse
            string time = Regex.Match(results, pattern, RegexOptions.IgnoreCase).Groups["time"].Value;
            DateTime CurrentTime;

            try
            {
                CurrentTime = DateTime.Parse(time);

            }
            catch (Exception)
            {
                // if parsing of time fails return current lower
                // resolution time
                return DateTime.UtcNow;
            }

            return CurrentTime;

        }
    }

    public class NtpClient
    {
        public static DateTime GetNetworkTime()
        {
            return GetNetworkTime("time-a.nist.gov");
        }

        public static DateTime GetNetworkTime(string ntpServer)
        {
            // Only the first resolved address is used, on the NTP port 123.
            System.Net.IPAddress[] addresslist = System.Net.Dns.GetHostEntry(ntpServer).AddressList;
            if (addresslist == null || addresslist.Length == 0)
                throw new ArgumentException("Could not resolve ip address from '" + ntpServer + "'.", "ntpServer");
            System.Net.IPEndPoint ep = new System.Net.IPEndPoint(addresslist[0], 123);
            return GetNetworkTime(ep);
        }

        public static DateTime GetNetworkTime(System.Net.IPEndPoint ep)
        {
            // NTP message size
            byte[] ntpData = new byte[48];

            // setting the Leap Indicator, Version Number and Mode values
            ntpData[0] = 0x1B; // LI = 0 (no warning), VN = 3, Mode = 3 (client)

            int i;
            // Create a UDP socket, create endpoint and connect to it
            using (System.Net.Sockets.Socket socket = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Dgram, System.Net.Sockets.ProtocolType.Udp))
            {
                socket.Connect(ep);
                // A lost reply ends the wait with a SocketException instead of blocking forever.
                socket.ReceiveTimeout = 3000;

                // zero out other bytes
                for (i = 1; i < 48; i++)
                    ntpData[i] = 0;

                socket.Send(ntpData);
                socket.Receive(ntpData);
            }

            // Offset to get to the "Transmit Timestamp" field (time at which the reply 
            // departed the server for the client, in 64-bit timestamp format."
            byte serverReplyTime = 40;

            // Get the seconds part
            ulong intpart = 0;

            // Get the seconds fraction
            ulong fractpart = 0;

            // The transmit timestamp is big-endian: 4 bytes of whole seconds since 1900, then 4
            // bytes of a binary fraction of a second.
            for (i = 0; i <= 3; i++)
                intpart = 256 * intpart + ntpData[serverReplyTime + i];

            for (i = 4; i <= 7; i++)
                fractpart = 256 * fractpart + ntpData[serverReplyTime + i];

            // The fraction is turned into milliseconds by scaling over 2^32; for example a
            // fraction of 0x80000000 gives 500 ms.
            ulong milliseconds = (intpart * 1000 + (fractpart * 1000) / 0x100000000L);

            // **UTC** time
            var time = TimeSpan.FromTicks((long)milliseconds * TimeSpan.TicksPerMillisecond);
            DateTime utc = new DateTime(1900, 1, 1);
            utc += time;
            // The value returned is local time, not UTC, because the machine's time-zone offset is
            // added.
            TimeSpan lTimeZoneOffset = TimeZone.CurrentTimeZone.GetUtcOffset(utc);
            DateTime lCurrentTime = utc + lTimeZoneOffset;

            return lCurrentTime;
        }
    }

    /// <summary>
    ///  Contains crucial azure work values 
    /// </summary>
    public class AzureDiagConstants
    {
        /// <summary>
        /// PerfCounters table name.
        /// </summary>
        public static string DIAGNOSTICSTABLENAME = "WADPerformanceCountersTable";
    }
}
