/*
 * Runs the program as its own process against the local UMS service that the collection fixture
 * starts, and checks the values left in that service's state file and the errors in the local
 * file.
 */
using System;
using System.Linq;
using System.Threading;
using Xunit;
using static IxroNor.Tests.StandIns;

namespace IxroNor.Tests {
    /// <summary>
    /// Shares one UMS service process with WelcomeTests, and tests run one at a time because
    /// parallelization is off for the assembly.
    /// </summary>
    [Collection("stand-ins")]
    public class GatheringTests {
        private const string Appointments = "00000000-0000-0000-0000-000000000001";
        private static readonly DateTime Today = DateTime.Today;
        private static readonly DateTime Month = new DateTime(Today.Year, Today.Month, 1);

        [Fact]
        public void NoservicePassSendsTheSampleValuesLogsTheUnknownStatAndResendsWithoutDuplicates() {
            Reset();
            RunProgram("noservice");

            Assert.Equal(2m, ValueAt(Appointments, Today));
            Assert.Equal(8, Values(Appointments).Count);
            Assert.Equal(0m, ValueAt(Appointments, Today.AddDays(-1)));
            Assert.Equal(150m, ValueAt("00000000-0000-0000-0000-000000000002", Month));
            Assert.Equal(100m, ValueAt("00000000-0000-0000-0000-000000000003", Today.AddDays(-(int)Today.DayOfWeek)));
            Assert.Equal(150m, ValueAt("00000000-0000-0000-0000-000000000004", new DateTime(Today.Year, (Today.Month - 1) / 3 * 3 + 1, 1)));
            Assert.Equal(130m, ValueAt("00000000-0000-0000-0000-000000000005", new DateTime(Today.Year, 1, 1)));
            Assert.Equal(140m, ValueAt("00000000-0000-0000-0000-000000000006", Month, true));
            Assert.Empty(Values("00000000-0000-0000-0000-000000000006"));
            Assert.Empty(Values("00000000-0000-0000-0000-000000000007"));
            Assert.Contains(Errors(), e => e.Contains("NOSUCHSTAT"));

            // Synced rows are not posted again, and the second pass's recomputed rows must not add
            // entries, so the count stays equal and today's value is still 2.
            int sent = State()["values"].Count();
            RunProgram("noservice");
            Assert.Equal(sent, State()["values"].Count());
            Assert.Equal(2m, ValueAt(Appointments, Today));
        }

        [Fact]
        public void RefusedRefreshTokenLogsTheErrorAndSendsNothing() {
            // With another refresh token, the pass must log an error holding 401 and send nothing.
            Reset(state => state["account"]["refresh_token"] = "another-token");
            RunProgram("noservice");

            Assert.Empty(State()["values"]);
            Assert.Contains(Errors(), e => e.Contains("401"));
        }

        /// <summary>
        /// Exposes the protected OnStart so the service starts in this process.
        /// </summary>
        private class StartedService : ELDANORDentrix {
            public void Start() { OnStart(new string[0]); }
        }

        [Fact]
        public void ServiceRunsItsFirstPassAboutTenSecondsAfterStart() {
            Reset();
            new StartedService().Start();
            // Nothing may be sent within five seconds; the loop then polls once a second, for up
            // to thirty seconds, for the first pass.
            Thread.Sleep(5000);
            Assert.Empty(State()["values"]);
            for (int i = 0; i < 30 && !Values(Appointments).Any(); i++) Thread.Sleep(1000);
            Assert.Equal(2m, ValueAt(Appointments, Today));
        }
    }
}
