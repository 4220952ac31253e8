/*
 * Runs the simulator's replay, QueueManager.SimulatorDataOperation, against the DataHub server
 * under stubs and against a TCP output that has no server. DataHubServer starts that hub on a free
 * loopback port and collects the lines it prints from a background reader, which the tests poll
 * with WaitForLines. The first test checks that a definition's window is replayed in time order,
 * cycling, and that an empty window is marked. The second checks that a cancel stops the replay
 * between messages and that outputs never opened can still close.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using SimulatorManager.DAL;
using SimulatorManager.ViewModel;
using Xunit;

namespace Tests
{
    public class DataHubReplayTests
    {
        /// <summary>stubs/DataHub, started on a free loopback port; its printed lines are kept.</summary>
        private sealed class DataHubServer : IDisposable
        {
            private readonly Process _process;
            private readonly List<string> _lines = new List<string>();
            public readonly int Port = Net.FreePort();

            public DataHubServer()
            {
                // Tests run from tests/bin/<configuration>/net48; the hub is built beside them by the solution.
                var testDirectory = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
                // From tests/bin/Debug/net48, four Parent steps reach the folder that holds tests
                // and stubs, and Parent.Name gives Debug, so the hub is taken from
                // stubs/DataHub/bin/Debug/net10.0/DataHub.dll.
                string hub = Path.Combine(testDirectory.Parent.Parent.Parent.Parent.FullName, "stubs", "DataHub", "bin", testDirectory.Parent.Name, "net10.0", "DataHub.dll");
                _process = Process.Start(new ProcessStartInfo("dotnet", "\"" + hub + "\" --urls http://127.0.0.1:" + Port)
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                });
                // The handler runs on a reader thread while WaitForLines reads the list, hence the
                // lock on both sides; at the end of output the event brings null Data, which
                // WaitForLines skips.
                _process.OutputDataReceived += (s, e) => { lock (_lines) _lines.Add(e.Data); };
                _process.BeginOutputReadLine();
                Net.WaitForListener(Port);
            }

            /// <summary>Waits up to 30 s for count printed lines that contain text.</summary>
            public string[] WaitForLines(string text, int count)
            {
                // 300 tries 100 ms apart make the 30 s; on timeout it returns whatever lines it
                // has found, so the caller's assertion reports the shortfall.
                for (int i = 0; ; i++)
                {
                    string[] found;
                    lock (_lines) found = _lines.Where(l => l != null && l.Contains(text)).ToArray();
                    if (found.Length >= count || i == 300) return found;
                    Thread.Sleep(100);
                }
            }

            public void Dispose()
            {
                _process.Kill();
                _process.Dispose();
            }
        }

        [Fact]
        public void ReplaysADefinitionsWindowInOrderOverAndOverAndMarksAnEmptyWindow()
        {
            var definition = new MessageDef(Guid.NewGuid(), "Speed");
            DateTime start = new DateTime(2021, 3, 1, 10, 0, 0);
            // Added out of time order, with a fourth message at 12:00, outside the 10:00 to 11:00
            // window; if that one were sent, its last word would make the order check below fail.
            Db.AddMessage(definition.MessageDefinitionID, start.AddMinutes(3), "v3");
            Db.AddMessage(definition.MessageDefinitionID, start.AddMinutes(1), "v1");
            Db.AddMessage(definition.MessageDefinitionID, start.AddMinutes(2), "v2");
            Db.AddMessage(definition.MessageDefinitionID, start.AddHours(2), "after the window");

            using (var hub = new DataHubServer())
            {
                var output = new OutputDataHubViewModel { URL = "http://127.0.0.1", Port = hub.Port.ToString(), UpdateRate = "20" };
                SimulatorTemplate template = Db.ReadXml(Db.WriteXml(
                    Db.NewTemplate("2021-03-01 10:00", "2021-03-01 11:00", output, EnumOutputMode.OUTPUTMODE_DATAHUB, definition)));
                template.OutputVM.Open();

                var cancel = new CancellationTokenSource();
                // The replay runs on its own thread because it keeps going until cancelled; Join
                // then gives it 10 s to stop.
                var replay = new Thread(() => new QueueManager(template).SimulatorDataOperation(definition.MessageDefinitionID, cancel.Token));
                replay.Start();
                // Seven values cover two full cycles whichever value arrives first: starting at
                // v2, the run v2 v3 v1 v2 v3 v1 v2 shows v1 after v3 twice.
                string[] lines = hub.WaitForLines(definition.MessageDefinitionID.ToString(), 7);
                cancel.Cancel();
                Assert.True(replay.Join(10000));

                // Sends before the connection is up fail; from the first that arrives, each value
                // follows the one before it in time, and v1 follows v3 again.
                string[] values = lines.Select(l => l.Split(' ').Last()).ToArray();
                Assert.True(values.Length >= 7, string.Join(", ", values));
                // The expected value is the one after the previous value, taken by that value's
                // number mod 3: after v3, 3 % 3 = 0 picks v1; after v1, 1 picks v2.
                for (int i = 1; i < values.Length; i++)
                    Assert.Equal(new[] { "v1", "v2", "v3" }[(int.Parse(values[i - 1].Substring(1))) % 3], values[i]);
                // The hub prints the timestamp as yyyy-MM-dd HH:mm:ss, so this also checks that v1
                // arrived with its stored time, 10:01.
                Assert.Contains(definition.MessageDefinitionID + " 2021-03-01 10:01:00 v1", lines);

                // All the messages are in March, so this April window is empty.
                template.Timestamp_Start = "2021-04-01 10:00";
                template.Timestamp_End = "2021-04-01 11:00";
                // Ends by itself after the one marker; the token only bounds a replay that would not.
                new QueueManager(template).SimulatorDataOperation(definition.MessageDefinitionID, new CancellationTokenSource(5000).Token);

                Assert.Single(hub.WaitForLines("(NO DATA)", 1));
                Assert.Equal("(NO DATA)", template.RawDataToView);
            }
        }

        [Fact]
        public void CancelEndsTheReplayBeforeTheNextMessageAndOutputsThatNeverOpenedClose()
        {
            var definition = new MessageDef(Guid.NewGuid(), "Speed");
            DateTime start = new DateTime(2021, 5, 1, 10, 0, 0);
            for (int i = 1; i <= 3; i++)
                Db.AddMessage(definition.MessageDefinitionID, start.AddMinutes(i), "v" + i);
            // A TCP output whose server never opened: each send fails and is logged.
            SimulatorTemplate template = Db.NewTemplate("2021-05-01 10:00", "2021-05-01 11:00", new OutputTCPSocketViewModel { UpdateRate = "2000" },
                EnumOutputMode.OUTPUTMODE_TCPSOCKET, definition);

            var cancel = new CancellationTokenSource();
            var replay = new Thread(() => new QueueManager(template).SimulatorDataOperation(definition.MessageDefinitionID, cancel.Token));
            replay.Start();
            // Polls for up to 5 s, 50 ms apart, until v1 is shown, then cancels while it is.
            for (int i = 0; i < 100 && template.RawDataToView != "v1"; i++)
                Thread.Sleep(50);
            cancel.Cancel();
            Assert.True(replay.Join(5000));
            // Still v1 after the join: the cancel ended the replay before v2 was shown.
            Assert.Equal("v1", template.RawDataToView);

            // These lines pass only if Close, and Send on a hub output never opened, return
            // without throwing.
            template.OutputVM.Close();
            var hubOutput = new OutputDataHubViewModel();
            hubOutput.Send(new message { message_value = "v1" });
            hubOutput.Close();
        }
    }
}
