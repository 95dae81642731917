/*
 * Tests drive the program's own classes end to end against the storage server set up in Storage.
 * Storage.Connect makes a fresh account and resets the shared AzureMonInstanceContext, and
 * WriteInstance and WriteCounterRows fill that account's blobs and table. Each test then calls a
 * loader, ApplyModifiedConfig or PerfResultDataSource.GetNext, and checks the roles, the written
 * configuration, the fetched rows, the graph data or the export files. Static settings that a test
 * changes, such as MonitoringInterval, IsExportChecked, observers and the default web proxy, are
 * put back in finally blocks so that later tests start from the same state. The last two tests
 * check the web clock and the NTP client against replies served from loopback sockets.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using AlmeVel.PerfWorkbench.Azure.Monitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonitor;
using AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Xunit;

namespace AzureMonitor.Tests
{
    /// <summary>
    /// Each thing the program does, tested through its own classes against the storage stand-in.
    /// </summary>
    public class ProgramTests
    {
        const string Cpu = @"\Processor(_Total)\% Processor Time";
        const string Mem = @"\Memory\Available MBytes";

        /// <summary>
        /// The roles of the first deployment in the shared context, which each Connect replaces, so
        /// every read sees the current test's account.
        /// </summary>
        static List<AzureRole> Roles
        {
            get { return AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles; }
        }

        [Fact]
        public void ConnectLoadsRolesInstancesAndCounterSets()
        {
            string account = Storage.Connect("dep");
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_0", Cpu, Mem);
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_1", Cpu, Mem);
            Storage.WriteInstance(account, "dep", "WorkerRole", "WorkerRole_IN_0", Mem);

            // Reads each instance's configuration blob under the deployment: both WebRole
            // instances list Cpu and Mem, so they share counter set 0, while WorkerRole's Mem-only
            // list gets set 1.
            AzureCommandMgr.LoadAzureDeploymentConfig();

            Assert.Equal(new[] { "WebRole", "WorkerRole" }, Roles.Select(r => r.RoleName));
            AzureRoleInstance[] instances = Roles.SelectMany(r => r.Instances).ToArray();
            Assert.Equal(new[] { "WebRole_IN_0", "WebRole_IN_1", "WorkerRole_IN_0" }, instances.Select(i => i.RoleInstanceId));
            Assert.Equal(new[] { "WebRole", "WebRole", "WorkerRole" }, instances.Select(i => i.RoleName));
            Assert.All(instances, i => Assert.Equal("Application", i.AppName));
            Assert.Equal(new[] { 0, 0, 1 }, instances.Select(i => i.CounterSetIndex.Single()));
            Assert.Equal(new[] { Cpu, Mem }, AzureMonInstanceContext.ConfigCountersets.CtrSets[0].Counters.Select(c => c.ToString()));
            Assert.Equal(new[] { Mem }, AzureMonInstanceContext.ConfigCountersets.CtrSets[1].Counters.Select(c => c.ToString()));
            // IsChecked holds one flag per counter set, true at the instance's own set:
            // WebRole_IN_1 is in set 0 and WorkerRole_IN_0 is in set 1.
            Assert.Equal(new[] { true, false }, instances[1].IsChecked);
            Assert.Equal(new[] { false, true }, instances[2].IsChecked);

            // Connecting again lists each role once, with one flag a counter set.
            AzureCommandMgr.LoadAzureDeploymentConfig();
            Assert.Equal(new[] { "WebRole", "WorkerRole" }, Roles.Select(r => r.RoleName));
            Assert.Equal(new[] { false, true }, Roles[1].Instances[0].IsChecked);
        }

        [Fact]
        public void ConnectFailsWithWrongKeyOrUnknownDeployment()
        {
            string account = Storage.Connect("dep");
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_0", Cpu);
            AzureAppConnectionConfig config = AzureMonInstanceContext.AzureApp.AppConnectionConfig;

            // A valid Base64 key that differs from the one stored with the account, so the request
            // is refused and loading throws.
            config.AccountKey = Convert.ToBase64String(new byte[] { 1, 2, 3, 4 });
            Assert.ThrowsAny<Exception>(() => AzureCommandMgr.LoadAzureDeploymentConfig());

            config.AccountKey = Storage.Key;
            config.AppDeploymentId = "other";
            // The key is right again, but no blobs exist under "other", and the failed load leaves
            // no roles behind.
            Assert.ThrowsAny<Exception>(() => AzureCommandMgr.LoadAzureDeploymentConfig());
            Assert.Empty(Roles);
        }

        [Fact]
        public void ReloadAddsOnlyNewRoles()
        {
            string account = Storage.Connect("dep");
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_0", Cpu);
            AzureCommandMgr.LoadAzureDeploymentConfig();
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_1", Cpu);
            Storage.WriteInstance(account, "dep", "WorkerRole", "WorkerRole_IN_0", Mem);

            // Reload adds WorkerRole, which is new, but not WebRole_IN_1, whose role was already
            // loaded; the old instance's IsChecked grows to cover the second counter set.
            AzureCommandMgr.ReloadAzureDeploymentConfig();

            Assert.Equal(new[] { "WebRole", "WorkerRole" }, Roles.Select(r => r.RoleName));
            Assert.Equal(new[] { "WebRole_IN_0" }, Roles[0].Instances.Select(i => i.RoleInstanceId));
            AzureRoleInstance added = Roles[1].Instances.Single();
            Assert.Equal(new[] { "WorkerRole_IN_0", "WorkerRole", "Application" }, new[] { added.RoleInstanceId, added.RoleName, added.AppName });
            Assert.Equal(new[] { 1 }, added.CounterSetIndex);
            Assert.Equal(new[] { false, true }, added.IsChecked);
            Assert.Equal(new[] { true, false }, Roles[0].Instances[0].IsChecked);
        }

        [Fact]
        public void ConfigureWritesTickedCounterSetsToEachInstance()
        {
            string account = Storage.Connect("dep");
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_0", Cpu);
            Storage.WriteInstance(account, "dep", "WebRole", "WebRole_IN_1", Cpu);
            AzureCommandMgr.LoadAzureDeploymentConfig();
            // AddCounterSet returns the index of the new set, which the instances below then
            // reference.
            int memSet = AzureMonInstanceContext.ConfigCountersets.AddCounterSet(new List<PerfCounter> { PerfCounter.GetCounterFromString(null, Mem) });
            Roles[0].Instances[0].CounterSetIndex = new List<int> { 0, memSet };
            Roles[0].Instances[1].CounterSetIndex = new List<int> { memSet };
            // MonitoringInterval is static, so it is set back to 5 even if applying throws,
            // leaving other tests' sample rates unchanged.
            AzureAppDeployment.MonitoringInterval = 30;
            try
            {
                AzureMonInstanceContext.AzureApp.AppDeployment[0].ApplyModifiedConfig();
            }
            finally
            {
                AzureAppDeployment.MonitoringInterval = 5;
            }

            // Each instance's written configuration lists the counters of its sets in index order,
            // so WebRole_IN_0 gets Cpu then Mem and WebRole_IN_1 gets only Mem, all sampled every
            // 30 seconds.
            var written = Roles[0].Instances.Select(i => i.RoleInstanceDiagMgr.GetCurrentConfiguration().PerformanceCounters.DataSources).ToArray();
            Assert.Equal(new[] { Cpu, Mem }, written[0].Select(c => c.CounterSpecifier));
            Assert.Equal(new[] { Mem }, written[1].Select(c => c.CounterSpecifier));
            Assert.All(written.SelectMany(w => w), c => Assert.Equal(TimeSpan.FromSeconds(30), c.SampleRate));
        }

        class RecordingObserver : PerfMonResultObserver
        {
            /// <summary>
            /// One snapshot per UpdateData call; ToList copies the rows so that a later fetch
            /// cannot change an earlier entry.
            /// </summary>
            public readonly List<List<PerfDataRow>> Fetches = new List<List<PerfDataRow>>();

            public override void UpdateData()
            {
                Fetches.Add(PerfResultDataSource.Instance.MonData.ToList());
            }
        }

        [Fact]
        public void MonitoringDeliversOneWholeMinutePerCall()
        {
            // A second account with its own rows, used at the end once AccountName is switched to
            // it; the next Connect resets the context to a fresh account.
            string other = Storage.Connect("dep");
            Storage.WriteCounterRows(other, new[] { Storage.MinutesAgo(2), Storage.MinutesAgo(1) }, new[] { "Other_IN_0" }, 1, Cpu);
            string account = Storage.Connect("dep");
            DateTime older = Storage.MinutesAgo(3), newer = Storage.MinutesAgo(2), later = Storage.MinutesAgo(0);
            string table = Path.Combine(Storage.Folder, account, "tables", "WADPerformanceCountersTable.txt");
            // 300 samples for two instances and two counters give 1200 rows in the minute three
            // minutes back.
            Storage.WriteCounterRows(account, new[] { older }, new[] { "WebRole_IN_0", "WebRole_IN_1" }, 300, Cpu, Mem);
            // One row added by hand in the next minute, its fields in the header's order:
            // PartitionKey of "0" plus the minute's ticks, RowKey, tick count, deployment, role,
            // instance, counter and value.
            File.AppendAllLines(table, new[] { string.Join("\t", "0" + newer.Ticks, "x", newer.Ticks, "dep", "WebRole", "WebRole_IN_0", Cpu, "1") });
            RecordingObserver observer = new RecordingObserver();
            // Unsubscribed in finally because the observer list is static and would otherwise keep
            // this observer.
            PerfResultDataSource.Instance.Subscribe(observer);
            IEnumerable<PerfDataRow> first;
            try
            {
                // The first call fetches only the oldest minute and returns the same rows it hands
                // to subscribers; the second call gets just row x.
                first = PerfResultDataSource.Instance.GetNext();
                PerfResultDataSource.Instance.GetNext();
            }
            finally
            {
                PerfResultDataSource.Instance.UnSubscribe(observer);
            }

            Assert.Equal(2, observer.Fetches.Count);
            Assert.Equal(1200, observer.Fetches[0].Select(r => r.RowKey).Distinct().Count());
            Assert.All(observer.Fetches[0], r => Assert.Equal("0" + older.Ticks, r.PartitionKey));
            Assert.Equal(observer.Fetches[0], first);
            Assert.Equal("x", observer.Fetches[1].Single().RowKey);

            // A minute with no rows is asked for again until a later minute has rows, then passed over.
            Assert.Null(PerfResultDataSource.Instance.GetNext());
            File.AppendAllLines(table, new[] { string.Join("\t", "0" + later.Ticks, "y", later.Ticks, "dep", "WebRole", "WebRole_IN_0", Cpu, "2") });
            // Right after y is appended, the call still gives null; only the call after it returns
            // y.
            Assert.Null(PerfResultDataSource.Instance.GetNext());
            Assert.Equal("y", PerfResultDataSource.Instance.GetNext().Single().RowKey);

            // Connecting to another storage account reads that account's table.
            AzureMonInstanceContext.AzureApp.AppConnectionConfig.AccountName = other;
            Assert.Equal("Other_IN_0", PerfResultDataSource.Instance.GetNext().Single().RoleInstance);
        }

        [Fact]
        public void GraphPlotsOnlyThePickedCounterOfThePickedInstance()
        {
            string account = Storage.Connect("dep");
            DateTime older = Storage.MinutesAgo(2);
            // Three samples per minute at 10 ms steps for both instances and both counters; only
            // WebRole_IN_1's Cpu values should reach the graph.
            Storage.WriteCounterRows(account, new[] { older, Storage.MinutesAgo(1) }, new[] { "WebRole_IN_0", "WebRole_IN_1" }, 3, Cpu, Mem);
            GraphEntity graph = new GraphEntity();
            PerfCounter picked = PerfCounter.GetCounterFromString(null, Cpu);
            // Setting MachineName narrows the picked counter to one instance, because machine
            // names are compared only when both counters have one.
            picked.MachineName = "WebRole_IN_1";
            PerformanceData data = new PerformanceData(picked);
            graph.GraphContext.Add(picked, new GraphSeries(data, null));

            PerfResultDataSource.Instance.GetNext();

            // Cpu is counter 0, so Value(sample, 0) gives 0, 1 and 2, timed at older plus 0, 10
            // and 20 ms; the later minute is not fetched by this one call.
            Assert.Equal(new[] { 0.0, 1.0, 2.0 }, data.Select(p => p.Value));
            Assert.Equal(new[] { 0, 1, 2 }.Select(s => older.AddMilliseconds(10 * s)), data.Select(p => p.Time));
        }

        [Fact]
        public void ExportWritesTheFirstFetchToOneFilePerInstance()
        {
            string account = Storage.Connect("dep");
            DateTime older = Storage.MinutesAgo(2);
            Storage.WriteCounterRows(account, new[] { older, Storage.MinutesAgo(1) }, new[] { "WebRole_IN_0", "WebRole_IN_1" }, 2, Cpu, Mem);
            // WebRole_IN_2's first sample lacks its second counter.
            long t0 = older.Ticks, t1 = older.Ticks + TimeSpan.TicksPerSecond / 100;
            // Builds a WebRole_IN_2 row in the older minute for counter index c, following the
            // table's row key layout of nineteen-digit ticks, instance and counter index.
            Func<long, int, string, string> row = (ticks, c, value) => string.Join("\t", "0" + t0, ticks.ToString("D19") + "___WebRole_IN_2___" + c, ticks, "dep", "WebRole", "WebRole_IN_2", new[] { Cpu, Mem }[c], value);
            // Sample t0 has only Cpu (5) before t1 begins, and sample t1 has both Cpu (6) and Mem
            // (7).
            File.AppendAllLines(Path.Combine(Storage.Folder, account, "tables", "WADPerformanceCountersTable.txt"), new[] { row(t0, 0, "5"), row(t1, 0, "6"), row(t1, 1, "7") });
            // Export files are named by appending the instance id to this prefix.
            string exportFile = Path.Combine(Storage.Folder, account, "export-");
            AzureMonInstanceContext.ExportFileLocation = exportFile;
            AzureMonInstanceContext.IsExportChecked = true;
            try
            {
                PerfResultDataSource.Instance.GetNext();
            }
            finally
            {
                AzureMonInstanceContext.IsExportChecked = false;
            }

            foreach (string instance in new[] { "WebRole_IN_0", "WebRole_IN_1" })
            {
                // A header line plus one line per sample of the first minute, so two samples give
                // three lines.
                string[] lines = File.ReadAllLines(exportFile + instance);
                Assert.Equal(@"TimeStamp(GMT),\\" + instance + Cpu + @",\\" + instance + Mem + ",", lines[0]);
                Assert.Equal(3, lines.Length);
                // The last line is sample 1: Value(1, 0) = 1 and Value(1, 1) = 1.1, each followed
                // by a comma.
                Assert.EndsWith("," + 1.0 + "," + 1.1 + ",", lines[2]);
            }
            // The row cut short by the next timestamp is dropped, and the next one is whole.
            Assert.EndsWith(",6,7,", File.ReadAllLines(exportFile + "WebRole_IN_2").Last());
        }

        [Fact]
        public void WorldClockGivesCurrentUtcTime()
        {
            DateTime before = DateTime.UtcNow.AddSeconds(-1);

            DateTime gmt = WebTimeClient.GetCurrentGMT();

            // Parsed from the page, not the fallback clock, which would be a UTC DateTime.
            Assert.Equal(DateTimeKind.Unspecified, gmt.Kind);
            Assert.InRange(gmt, before, DateTime.UtcNow);

            // A page without the time gives the machine's UTC clock.
            IWebProxy proxy = WebRequest.DefaultWebProxy;
            // Port 0 lets the system pick a free port, which is read back from LocalEndpoint for
            // the proxy.
            TcpListener page = new TcpListener(IPAddress.Loopback, 0);
            page.Start();
            // Serves one request: it reads the request, replies with a 13-byte page that holds no
            // time, and closes the connection.
            Thread thread = new Thread(() =>
            {
                using (TcpClient client = page.AcceptTcpClient())
                using (NetworkStream stream = client.GetStream())
                {
                    stream.Read(new byte[4096], 0, 4096);
                    byte[] reply = System.Text.Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: 13\r\nConnection: close\r\n\r\n<html></html>");
                    stream.Write(reply, 0, reply.Length);
                }
            });
            thread.Start();
            // Routes the clock's request through the listener; the previous proxy is restored
            // afterwards because the other tests send their requests through it.
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)page.LocalEndpoint).Port);
            try
            {
                Assert.Equal(DateTimeKind.Utc, WebTimeClient.GetCurrentGMT().Kind);
            }
            finally
            {
                WebRequest.DefaultWebProxy = proxy;
                // Waits for the one served request to finish before the listener is stopped.
                thread.Join();
                page.Stop();
            }
        }

        [Fact]
        public void NtpGivesTheServersTransmitTimeInLocalTime()
        {
            DateTime sent = new DateTime(2026, 3, 4, 5, 6, 7, 500);
            using (UdpClient responder = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                Thread thread = new Thread(() =>
                {
                    IPEndPoint client = null;
                    responder.Receive(ref client);
                    byte[] reply = new byte[48];
                    // NTP counts seconds from 1900; the cast drops the 500 ms, which the fraction
                    // field carries instead.
                    uint seconds = (uint)(sent - new DateTime(1900, 1, 1)).TotalSeconds;
                    // Bytes 40 to 47 are the transmit timestamp in big-endian order, so
                    // BitConverter's bytes are reversed on a little-endian machine; 0x80000000 is
                    // half of the 2^32 fraction range, which is 500 ms.
                    BitConverter.GetBytes(seconds).Reverse().ToArray().CopyTo(reply, 40);
                    BitConverter.GetBytes(0x80000000u).Reverse().ToArray().CopyTo(reply, 44);
                    responder.Send(reply, reply.Length, client);
                });
                thread.Start();

                // Asks the loopback responder, so no outside server is involved.
                DateTime time = NtpClient.GetNetworkTime((IPEndPoint)responder.Client.LocalEndPoint);

                thread.Join();
                // The client turns the server's UTC time into local time by adding the machine's
                // UTC offset at that moment.
                Assert.Equal(sent + TimeZone.CurrentTimeZone.GetUtcOffset(sent), time);
            }
        }
    }
}
