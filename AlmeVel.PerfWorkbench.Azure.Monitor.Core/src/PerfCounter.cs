/*
 * Represents one performance counter as machine, category, instance and counter name, and converts
 * to and from the backslash path form used in counter specifiers. GetCounterFromString splits a
 * path into these parts and ToString rebuilds it. Equals treats "*" as a wildcard instance, which
 * is what lets CounterSets match counter lists with SequenceEqual.
 */
using System;
using System.Linq;

namespace AlmeVel.PerfWorkbench.Azure.Monitor.Core
{
    public class PerfCounter
    {
        private string machineName;
        private string category;
        private string counterName;
        private string instance;

        public string MachineName
        {
            get { return machineName; }
            set { machineName = value; }
        }
        public string Category
        {
            get { return category; }
            set { category = value; }
        }
        public string CounterName
        {
            get { return counterName; }
            set { counterName = value; }
        }
        public string Instance
        {
            get { return instance; }
            set { instance = value; }
        }

        public PerfCounter()
        { }

        public PerfCounter(PerfCounter paramCopyCounter)
        {
            this.MachineName = paramCopyCounter.MachineName;
            this.Category = paramCopyCounter.Category;
            this.CounterName = paramCopyCounter.CounterName;
            this.Instance = paramCopyCounter.Instance;
        }

        public PerfCounter(string paramMachineName, string paramCategory, string paramCounterName, string paramInstance)
        {
            this.MachineName = paramMachineName;
            this.Category = paramCategory;
            this.CounterName = paramCounterName;
            this.Instance = paramInstance;
        }

        public static PerfCounter GetCounterFromString(string paramMachineName, string paramCounter)
        {
            PerfCounter counter = null;
            // ValidateStringCounterFormat returns true, so this branch always runs and the method
            // never returns null.
            if (ValidateStringCounterFormat(paramCounter))
            {
                counter = new PerfCounter();

                if (null != paramMachineName)
                {
                    counter.MachineName = paramMachineName;
                }
                // For example, \Processor(_Total)\% Processor Time splits into an empty first
                // part, Processor(_Total) and % Processor Time.
                string[] constituents = paramCounter.Split('\\');
                // With three or more parts, part 0 is skipped and only parts 1 and 2 are read,
                // which fits a path with one leading backslash.
                if (constituents.Length > 2)
                {
                    if (constituents[1].Contains('('))
                    {
                        // Only the first '(' and the first ')' are used: the instance is the text
                        // between them, and the category is the text before. In the example this
                        // gives Processor and _Total.
                        int startPos = constituents[1].IndexOf('(');
                        int endPos = constituents[1].IndexOf(')');

                        counter.Category = constituents[1].Substring(0, startPos);
                        counter.Instance = constituents[1].Substring(startPos + 1, endPos - startPos - 1);
                        counter.CounterName = constituents[2];
                    }
                    else
                    {
                        counter.Category = constituents[1];
                        counter.CounterName = constituents[2];
                        counter.Instance = "";
                    }
                }
                // Exactly one backslash, for example Memory\Available MBytes, gives category
                // Memory, counter Available MBytes and an empty instance.
                if (constituents.Length == 2)
                {
                    if (constituents[0].Contains('('))
                    {
                        int startPos = constituents[0].IndexOf('(');
                        int endPos = constituents[0].IndexOf(')');

                        counter.Category = constituents[0].Substring(0, startPos);
                        counter.Instance = constituents[0].Substring(startPos + 1, endPos - startPos - 1);
                        counter.CounterName = constituents[1];
                    }
                    else
                    {
                        counter.Category = constituents[0];
                        counter.CounterName = constituents[1];
                        counter.Instance = "";
                    }

                }
            }
            // A string with no backslash forms a single part and matches neither branch, leaving
            // category, counter name and instance null.
            return counter;
        }

        public static Boolean ValidateStringCounterFormat(string paramCounter)
        {
            return true;
        }
        public override string ToString()
        {
            // Reverses the parsing, producing \Category\Counter or \Category(Instance)\Counter.
            // When a machine name is set, two backslashes and the machine name come first.
            if (String.IsNullOrEmpty(Instance))
            {
                if (String.IsNullOrEmpty(MachineName))
                {
                    return "\\" + Category + "\\" + CounterName;
                }
                else
                {
                    return "\\\\" + MachineName + "\\" + Category + "\\" + CounterName;
                }
            }
            else
            {
                if (String.IsNullOrEmpty(MachineName))
                {
                    return  "\\" + Category + "(" + Instance + ")\\" + CounterName;
                }
                else
                {
                    return "\\\\" + MachineName + "\\" + Category + "(" + Instance + ")\\" + CounterName;
                }
            }
        }
        public override Boolean Equals(object obj)
        {
            // The argument is cast directly: a non-PerfCounter argument throws
            // InvalidCastException, and a null argument throws on the first field access.
            PerfCounter counter = (PerfCounter)obj;
            // Machine names take part only when both sides have one; otherwise, counters that
            // differ only by machine compare equal.
            if ((null != counter.MachineName) && (null != this.MachineName))
            {
                if(counter.MachineName.Equals(this.MachineName) 
                && counter.category.Equals(this.Category) 
                && counter.counterName.Equals(this.CounterName)
                && (counter.instance.Equals("*") || this.Instance.Equals("*") || counter.instance.Equals(this.Instance)))
                {
                    return true;
                }
            }
            else
            {
                // For example, Processor(*) equals Processor(_Total) when category and counter
                // name match, because "*" on either side matches any instance.
                if (counter.category.Equals(this.Category)
                && counter.counterName.Equals(this.CounterName)
                && (counter.instance.Equals("*") || this.Instance.Equals("*") || counter.instance.Equals(this.Instance)))
                {
                    return true;
                }
            }
            return false;
        }
        public object Clone()
        {
            // Builds a new counter from the same four field values.
            return new PerfCounter(this.MachineName, this.Category, this.CounterName, this.Instance);
        }
    }
}
