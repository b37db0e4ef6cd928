using System.Diagnostics;
using System.Threading;
using Weldatix.Machine;
using Weldatix.Text;
using Xunit;

namespace Weldatix.Tests.Weldatix
{
    public class MachineTest
    {
        // The memory appender must listen before the code under test logs.
        public MachineTest() => Temp.Logged("");

        [Fact]
        public void ThreadMonitorListsTheThreadsOfThisProcess()
        {
            int pid = Process.GetCurrentProcess().Id;
            // Mono lists the threads without their details.
            Assert.Contains(System.Type.GetType("Mono.Runtime") != null ? "not implemented under mono" : "  thread:  ", ThreadMonitor.GetWorikingThreads(pid));
            Assert.Equal("", ThreadMonitor.GetWorikingThreads(-2));
            var monitor = new ThreadMonitor(60);
            monitor.Start();
            for (int i = 0; i < 200 && !Temp.Logged(" id: " + pid); i++)
                Thread.Sleep(100);
            monitor.Dispose();
            Assert.True(Temp.Logged(" id: " + pid));
        }

        [Fact]
        public void MultithreadTestEstimatesPi()
        {
            MultithreadTest.Run(1);
            Assert.True(Temp.Logged("Pi: 3.14"));
        }

        class Step : global::Weldatix.IShowProgress
        {
            public global::Weldatix.ProgressEntry ProgressEntry { get; set; }
            public global::Weldatix.IShowProgress Parent { get; set; }
        }

        [Fact]
        public void ProgressEntryReportsUpThroughItsParents()
        {
            var parent = new Step();
            parent.ProgressEntry = new global::Weldatix.ProgressEntry(parent, "Export");
            var child = new Step { Parent = parent };
            child.ProgressEntry = new global::Weldatix.ProgressEntry(child, "Layers", 2);
            object seen = null;
            parent.ProgressEntry.UpdateProgess += (sender, e) => seen = sender;

            child.ProgressEntry.IncrementProgressAndSetNextOperationDetails("layer 2");
            Assert.Same(child, seen);
            Assert.False(child.ProgressEntry.Done);
            seen = null;
            child.ProgressEntry.UpdateCurrentOperationDetails("layer 2");
            Assert.Null(seen);
            child.ProgressEntry.IncrementProgressAndSetNextOperationDetails("done");
            Assert.True(child.ProgressEntry.Done);
        }

        [Fact]
        public void ItemListToTableDrawsSortedRows()
        {
            var table = new ItemListToTable { Description = "Hosts" };
            table.SetTableHeader("name", "n");
            table.AddRow("lan", 10);
            table.AddRow("wan", 2);
            table.SortAsc(System.TypeCode.Int32, 1);
            Assert.Equal("Hosts\n\n+----+--+\n|name|n |\n+----+--+\n|wan | 2|\n+----+--+\n|lan |10|\n+----+--+\n", table.ToString());
            Assert.ThrowsAny<System.Exception>(() => table.AddRow("x"));
            Assert.ThrowsAny<System.Exception>(() => table.SortAsc(System.TypeCode.Double, 1));
        }

        [Fact]
        public void ItemDetailsToStringLinesUpTheValues()
        {
            var details = new ItemDetailsToString { Indent = "  " };
            details.AddParameter("a", 1);
            details.AddParameter("abc", null);
            Assert.Equal("  a   1\n  abc null\n", details.ToString());
            Assert.Equal("a 1; abc null; ", details.ToOneLine());
        }
    }
}
