/*
 * Tests pin the rules for counters and counter sets: how GetCounterFromString splits a path and
 * prints it back, when two PerfCounter values are equal, how CounterSets hands out and finds
 * indices, and how a deployment finds a role instance by id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AlmeVel.PerfWorkbench.Azure.Monitor.CommandLib;
using AlmeVel.PerfWorkbench.Azure.Monitor.Core;
using Microsoft.WindowsAzure.Diagnostics;
using Xunit;

namespace AzureMonitor.Tests
{
    public class RuleTests
    {
        [Theory]
        [InlineData(@"\Processor(_Total)\% Processor Time", "Processor", "_Total", "% Processor Time")]
        [InlineData(@"\Memory\Available MBytes", "Memory", "", "Available MBytes")]
        [InlineData(@"Processor(1)\% Idle Time", "Processor", "1", "% Idle Time")]
        [InlineData(@"Memory\Committed Bytes", "Memory", "", "Committed Bytes")]
        public void CounterPathsParseIntoTheirParts(string path, string category, string instance, string name)
        {
            // A leading backslash is optional, and a path without parentheses gets an empty
            // instance.
            PerfCounter counter = PerfCounter.GetCounterFromString("WebRole_IN_0", path);

            Assert.Equal(new[] { "WebRole_IN_0", category, instance, name }, new[] { counter.MachineName, counter.Category, counter.Instance, counter.CounterName });
            // With a machine name, the text starts with two backslashes and the machine; with
            // null, it starts with a single backslash.
            Assert.Equal(@"\\WebRole_IN_0\" + path.TrimStart('\\'), counter.ToString());
            Assert.Equal("\\" + path.TrimStart('\\'), PerfCounter.GetCounterFromString(null, path).ToString());
        }

        [Fact]
        public void CountersEqualWithWildcardInstanceAndMachineNamesOnlyWhenBothSet()
        {
            PerfCounter total = new PerfCounter("A", "Processor", "% Processor Time", "_Total");

            // "*" as the instance matches any instance, here _Total.
            Assert.True(total.Equals(new PerfCounter("A", "Processor", "% Processor Time", "*")));
            // A null machine name matches "A", since machine names are compared only when both
            // counters have one.
            Assert.True(new PerfCounter(null, "Processor", "% Processor Time", "*").Equals(total));
            Assert.False(total.Equals(new PerfCounter("B", "Processor", "% Processor Time", "_Total")));
            Assert.False(total.Equals(new PerfCounter("A", "Processor", "% Processor Time", "0")));
            Assert.False(total.Equals(new PerfCounter("A", "Processor", "% Idle Time", "_Total")));
        }

        static List<PerformanceCounterConfiguration> Config(params string[] specifiers)
        {
            return specifiers.Select(s => new PerformanceCounterConfiguration { CounterSpecifier = s }).ToList();
        }

        [Fact]
        public void SameCountersShareOneCounterSetIndex()
        {
            CounterSets sets = new CounterSets();

            // A new list of counters gets the next index and a set named after it; the same list
            // again returns the existing index and adds nothing, so two sets remain.
            Assert.Equal(0, sets.GetCountersetIndex(Config(@"\Memory\Available MBytes", @"\Processor(_Total)\% Processor Time")));
            Assert.Equal(1, sets.GetCountersetIndex(Config(@"\Memory\Available MBytes")));
            Assert.Equal(0, sets.GetCountersetIndex(Config(@"\Memory\Available MBytes", @"\Processor(_Total)\% Processor Time")));
            Assert.Equal("CounterSet - 1", sets.CtrSets[1].Name);
            Assert.Equal(2, sets.CtrSets.Count);
        }

        [Fact]
        public void CounterSetIndicesAfterGaps()
        {
            CounterSets sets = new CounterSets();
            foreach (int index in new[] { 4, 0, 1 })
            {
                // CtrSets is keyed by index, so sets can be added with gaps, here at 0, 1 and 4.
                sets.CtrSets.Add(index, new CounterSet(new List<PerfCounter>()) { Index = index });
            }

            // The next index is one past the highest key, which is 5, not the gap at 2.
            Assert.Equal(5, sets.NextAvailableIndex);
            // GetCounterSet(1) returns the stored object itself, while 4 and -1 give null.
            Assert.Same(sets.CtrSets[1], sets.GetCounterSet(1));
            Assert.Null(sets.GetCounterSet(4));
            Assert.Null(sets.GetCounterSet(-1));
        }

        [Fact]
        public void InstanceIdDuplicatedInARoleIsSkipped()
        {
            string account = Storage.Connect("dep");
            Storage.WriteInstance(account, "dep", "WebRole", "X", @"\Memory\Available MBytes");
            AzureCommandMgr.LoadAzureDeploymentConfig();
            // Loads one instance with id X to copy from.
            AzureRoleInstance loaded = AzureMonInstanceContext.AzureApp.AppDeployment[0].Roles[0].Instances[0];
            AzureAppDeployment deployment = new AzureAppDeployment();
            AzureRole first = new AzureRole("First"), second = new AzureRole("Second");
            // Each copy is a separate object, so Assert.Same can tell which one the lookup
            // returned.
            AzureRoleInstance only = new AzureRoleInstance(loaded);
            first.Instances.Add(new AzureRoleInstance(loaded));
            first.Instances.Add(new AzureRoleInstance(loaded));
            second.Instances.Add(only);
            deployment.Roles.Add(first);
            deployment.Roles.Add(second);

            // X appears twice in First and once in Second; the lookup passes over First's
            // duplicated id and returns Second's instance.
            Assert.Same(only, deployment.GetRoleInstanceByInstanceId("X"));
            Assert.Null(deployment.GetRoleInstanceByInstanceId("Y"));
        }
    }
}
