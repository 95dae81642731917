/*
 * Registry of counter sets keyed by integer index. GetCountersetIndex turns configured data
 * sources into a PerfCounter list, then either finds a set with equal counters in the same order
 * or registers a new one under the next free key. Instances with identical configuration therefore
 * share one set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.WindowsAzure.Diagnostics;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class CounterSets
    {
        #region "Properties"
        public IDictionary<Int32, CounterSet> CtrSets { get; set; } = new SortedDictionary<Int32, CounterSet>();
        public Int32 NextAvailableIndex
        {
            get
            {
                // With the default SortedDictionary the keys are sorted, so Last is the largest
                // key. With keys 0, 1 and 4 the next index is 5, and gaps are not reused.
                if (CtrSets.Keys.Count == 0)
                {
                    return 0;
                }
                return CtrSets.Keys.Last() +1;
            }
        }
        #endregion

        public CounterSets() { }

        public CounterSets(IDictionary<Int32, CounterSet> paramCtrSets)
        {
            CtrSets = paramCtrSets;
        }

        public Int32 AddCounterSet(IList<PerfCounter> paramCntrs)
        {
            CounterSet cs = new CounterSet(paramCntrs);
            Int32 nextindex = NextAvailableIndex;

            // For example, the first set added to an empty registry gets key 0 and the name
            // "CounterSet - 0".
            cs.Name = "CounterSet - " + nextindex;

            cs.Index = nextindex;
            CtrSets.Add(nextindex, cs);
            return nextindex;
        }
        public Boolean ContainsCntrSet(IList<PerfCounter> paramCntrs)
        {
            // SequenceEqual compares with PerfCounter.Equals, so order matters and a "*" instance
            // on either side matches any instance.
            var csets = (from ctr 
                         in CtrSets 
                         where ctr.Value.Counters.SequenceEqual(paramCntrs)
                         select ctr.Key);
            if (csets.Count() > 0)
            {
                return true;
            }
            return false;
        }
        public Int32 GetCountersetIndex(IList<PerformanceCounterConfiguration> paramAzPerfConf)
        {
            var ctrs = GetCounters(paramAzPerfConf);
            if (ContainsCntrSet(ctrs))
            {
                var csets = from ctr in CtrSets where
                            ctr.Value.Counters.SequenceEqual(ctrs) select ctr.Key;
                return csets.FirstOrDefault();
            }

            return AddCounterSet(ctrs);   
        }
        public static IList<PerfCounter> GetCounters(IList<PerformanceCounterConfiguration> paramAzPerfConf)
        {
            IList<PerfCounter> ctrs = new List<PerfCounter>();
            foreach (PerformanceCounterConfiguration specifier in paramAzPerfConf)
            {
                ctrs.Add(PerfCounter.GetCounterFromString(null, specifier.CounterSpecifier));
            }
            return ctrs;
        }
        public CounterSet GetCounterSet(Int32 index)
        {
            // Accepts only indexes 0 through Count-1; for example, Count 3 accepts 0, 1 and 2, and
            // any other index returns null.
            if (CtrSets.Count > index && index >= 0)
            {
                return CtrSets[index];
            }
            return null;
        }
    }
}
