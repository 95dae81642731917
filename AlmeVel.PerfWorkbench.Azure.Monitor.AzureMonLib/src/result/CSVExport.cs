/*
 * Writes performance rows to one CSV-style file per role instance when export is switched on.
 * ExportCSV observes PerfResultDataSource, so each time MonData is set, UpdateData fixes each
 * instance's counter columns from the distinct rows. It then feeds every row to that instance's
 * RoleInstanceResultData and appends the built text to the instance's file. Each call builds fresh
 * per-instance objects, so every append begins with a header line.
 */
using Microsoft.WindowsAzure.StorageClient;
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.IO;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.AzureMonLib.result
{
    public class CSVExport : PerfMonResultObserver
    {
        public static CSVExport ExportCSV = new CSVExport();

        /// <summary>
        /// Makes ExportCSV be built exactly at its first use, in PerfResultDataSource.Instance once
        /// the data source exists, rather than whenever the runtime chooses.
        /// </summary>
        static CSVExport()
        {
        }

        /// <summary>
        /// Subscribing here and again in PerfResultDataSource.Instance adds one entry, since
        /// Subscribe skips an observer already in the shared list.
        /// </summary>
        public CSVExport()
        {
            PerfResultDataSource.Instance.Subscribe(this);
        }

       

        /// <summary>
        /// Does nothing; GetNext calls it after setting MonData, whose Notify has already run
        /// UpdateData.
        /// </summary>
        public static void ExportNow()
        {
           
        }

        public override void UpdateData()
        {
            if (AzureMonInstanceContext.IsExportChecked)
            {
                PerfDataRowComparer dataRowComparer = new PerfDataRowComparer();
                // PerfDataRowComparer gives every row the same hash, so only role instance and
                // counter name decide matches; the first row of each pair is kept, which fixes
                // column order.
                IEnumerable<PerfDataRow> distinctCounters = PerfResultDataSource.Instance.MonData.Distinct(dataRowComparer);

                IDictionary<string, RoleInstanceResultData> instanceDataMap = this.GetDistinctRoleInstance(distinctCounters);

                // Every row's instance is a key, because the map was built from these same rows.
                foreach (PerfDataRow row in PerfResultDataSource.Instance.MonData)
                {
                    instanceDataMap[row.RoleInstance].AddValue(row);
                }

                foreach (RoleInstanceResultData data in instanceDataMap.Values)
                {
                    data.WriteToFile();
                }

            }
        }

        //create header
        public string GetHeader(IEnumerable<PerfDataRow> paramDistinctCounters)
        {
            StringBuilder sb = new StringBuilder();
            foreach (var perfValue in paramDistinctCounters)
            {
                sb.Append(@"\\");
                sb.Append(perfValue.RoleInstance);
                sb.Append(perfValue.CounterName);
                sb.Append(",");
            }
            if (sb.Length > 0)
            {
                // Drops the trailing comma; instance r1 with counters c1 and c2 gives
                // \\r1c1,\\r1c2, and no counters give an empty string.
                return sb.Remove(sb.ToString().Count() - 1, 1).ToString();
            }
            else return "";
        }


        //group distinct counters by role instance
        public Dictionary<string, RoleInstanceResultData> GetDistinctRoleInstance(IEnumerable<PerfDataRow> paramDistinctCounters)
        {
            Dictionary<string, RoleInstanceResultData> instanceDataMap = new Dictionary<string, RoleInstanceResultData>();


            foreach (var perfValue in paramDistinctCounters)
            {
                // Rows (r1,c1), (r2,c1), (r1,c2) give r1 the columns c1, c2 and r2 the column c1.
                if (!instanceDataMap.Keys.Contains(perfValue.RoleInstance))
                {
                    RoleInstanceResultData data = new RoleInstanceResultData(perfValue.RoleInstance);
                    data.DistinctCntrs.Add(perfValue.CounterName);
                    instanceDataMap.Add(perfValue.RoleInstance, data);

                }
                else
                {
                    instanceDataMap[perfValue.RoleInstance].DistinctCntrs.Add(perfValue.CounterName);
                }

            }
            return instanceDataMap;

        }

    }

    public class RoleInstanceResultData
    {
        public String RoleInstance;
        public List<TimeValue> DataRowValues = new List<TimeValue>();
        public StringBuilder DataInstance = new StringBuilder();
        public List<string> DistinctCntrs = new List<string>();
        private bool HeaderParsed = false;
        private bool IsTimeSame = true;

        public RoleInstanceResultData(string paramRoleInstance)
        {
            RoleInstance = paramRoleInstance;
        }

        /// <summary>
        /// Writes the header once, then gathers values for one timestamp into column slots and
        /// emits them as a line.
        /// </summary>
        public void AddValue(PerfDataRow row)
        {
            if (!HeaderParsed)
            {
                DataInstance.Append("TimeStamp(GMT),");
                foreach (string cntr in DistinctCntrs)
                {
                    DataInstance.Append(@"\\" + RoleInstance + cntr + ",");
                }
                DataInstance.AppendLine("");
                HeaderParsed = true;
            }

            // A counter not among the columns gives -1, whose Insert below throws and is
            // swallowed, so that row adds nothing.
            int j = DistinctCntrs.IndexOf(row.CounterName);
            // A held value from another timestamp marks a new one, so IsTimeSame is true again by
            // the check below.
            foreach (TimeValue tmval in DataRowValues)
            {
                if (tmval.time != row.EventTickCount)
                {
                    IsTimeSame = false;
                    break;
                }
            }

            if (!IsTimeSame)
            {
                // A new timestamp began before the last one's row was complete: that row is
                // dropped and this timestamp's row starts here.
                DataRowValues.Clear();
                IsTimeSame = true;
            }

            if(IsTimeSame)
            {
                try
                {
                    // A counter missing before this one leaves its column empty.
                    while (DataRowValues.Count < j)
                    {
                        DataRowValues.Add(new TimeValue(row.EventTickCount, ""));
                    }
                    // With columns c1, c2, c3 and c3 arriving first, two empty slots are padded,
                    // then the value goes in at index 2.
                    DataRowValues.Insert(j, new TimeValue(row.EventTickCount, row.CounterValue.ToString()));
                }
                catch (Exception)
                {
                }
            }

            // Only the last column's row emits a line: the time from the row's ticks, then each
            // slot with a trailing comma. With c1=5 and c2=7 this gives time,5,7, and the slots
            // clear.
            if (j == DistinctCntrs.Count() - 1)
            {
                DataInstance.Append(new DateTime(row.EventTickCount) + ",");
                foreach (TimeValue tmVal in DataRowValues)
                {
                    DataInstance.Append(tmVal.value);
                    DataInstance.Append(",");
                }
                DataInstance.AppendLine("");
                DataRowValues.Clear();
            }
        }

        public void WriteToFile()
        {

            // The path joins ExportFileLocation directly to RoleInstance with nothing between
            // them; a missing file is created empty before the text is appended.
            if (!File.Exists(AzureMonInstanceContext.ExportFileLocation + RoleInstance))
            {
                FileStream fs = File.Create(AzureMonInstanceContext.ExportFileLocation + RoleInstance);
                fs.Close();
            }


            File.AppendAllText(AzureMonInstanceContext.ExportFileLocation + RoleInstance, DataInstance.ToString());

        }

    }

    /// <summary>
    /// One column slot: the event ticks it belongs to and its value as text, empty for a gap.
    /// </summary>
    public class TimeValue
    {
        public long time;
        public string value;
        public TimeValue(long paramTime, string paramValue)
        {
            time = paramTime;
            value = paramValue;
        }
    }

    public class PerfDataRowComparer : IEqualityComparer<PerfDataRow>
    {

        /// <summary>
        /// Rows match when role instance and counter name are equal; timestamps and values are
        /// ignored.
        /// </summary>
        public bool Equals(PerfDataRow x, PerfDataRow y)
        {
            if (x.RoleInstance.Equals(y.RoleInstance) && x.CounterName.Equals(y.CounterName))
            {
                return true;
            }
            else
                return false;
        }

        public int GetHashCode(PerfDataRow obj)
        {
            return base.GetHashCode();
        }
    }
}
