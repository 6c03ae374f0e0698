using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using LiteDB;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxroNor.Tests {
    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<UmsStandIn> { }

    /// <summary>
    /// Runs the UMS stand-in on the port that App.config names, over a state file that each test
    /// sets up; the Dentrix stand-in is brought up by stubs/dentrix/setup.sh before the run.
    /// </summary>
    public class UmsStandIn : IDisposable {
        private readonly Process ums;

        public UmsStandIn() {
            StandIns.Reset();
            ums = Process.Start(new ProcessStartInfo("python3", "\"" + Path.Combine(StandIns.Root, "stubs", "ums", "ums.py") + "\" 8765 \"" + StandIns.StatePath + "\"") { UseShellExecute = false });
            for (int i = 0; i < 50; i++) {
                try { new TcpClient("127.0.0.1", 8765).Close(); break; } catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose() {
            ums.Kill();
        }
    }

    public static class StandIns {
        public static readonly string Root = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));
        public static readonly string StatePath = Path.Combine(Path.GetTempPath(), "ums-test-state.json");
        public static readonly string BinFolder = Path.GetDirectoryName(typeof(ELDANORSettings).Assembly.Location);

        /// <summary>
        /// The sample state, keeping the access tokens already handed out (the program caches its
        /// token per process); the local file is removed.
        /// </summary>
        public static void Reset(Action<JObject> edit = null) {
            JObject state = JObject.Parse(File.ReadAllText(Path.Combine(Root, "stubs", "ums", "sample.json")));
            if (File.Exists(StatePath)) state["tokens"] = State()["tokens"];
            if (edit != null) edit(state);
            File.WriteAllText(StatePath, state.ToString());
            File.Delete(ELDANORSettings.ELDANORFileName);
        }

        public static JObject State() {
            return JObject.Parse(File.ReadAllText(StatePath));
        }

        public static List<JToken> Values(string statId, bool isQuota = false) {
            return State()["values"].Where(v => (string)v["StatID"] == statId && (bool)v["IsQuota"] == isQuota).ToList();
        }

        public static decimal ValueAt(string statId, DateTime dateApplies, bool isQuota = false) {
            return Values(statId, isQuota).Where(v => (DateTime)v["DateApplies"] == dateApplies).Select(v => (decimal)v["EnteredValue"]).Single();
        }

        public static List<string> Errors() {
            using (LiteDatabase db = new LiteDatabase(ELDANORSettings.ELDANORFileName)) {
                return db.GetCollection(ELDANORSettings.ELDANORErrorTableName).FindAll().Select(e => e["ErrorText"].AsString).ToList();
            }
        }

        /// <summary>
        /// Runs ELDANORDentrix.exe as a user would, in a process of its own.
        /// </summary>
        public static void RunProgram(string args) {
            Process program = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(BinFolder, "ELDANORDentrix.exe") + "\" " + args) { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            string err = program.StandardError.ReadToEnd() + program.StandardOutput.ReadToEnd();
            Assert.True(program.WaitForExit(120000), err);
            Assert.True(program.ExitCode == 0, err);
        }
    }
}
