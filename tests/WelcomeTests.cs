/*
 * Drives the setup window in this process against the UMS service: account display, look-back
 * saving, a created category stat, a refused one, and a program pass that gathers the new stat.
 */
using System.Configuration;
using System.Linq;
using IxroNor.Forms;
using Newtonsoft.Json.Linq;
using Xunit;
using static IxroNor.Tests.StandIns;

namespace IxroNor.Tests {
    [Collection("stand-ins")]
    public class WelcomeTests {
        [Fact]
        public void WindowShowsTheAccountSavesTheLookBackAndCreatesAStatThatTheNextPassGathers() {
            Reset();
            using (Welcome window = new Welcome()) {
                window.Show();
                Assert.Contains("Stand-in 1.0", window.DentrixInstall.Text);
                Assert.Contains("Smile Dental Stand-in", window.Account.Text);
                Assert.Contains("office@smile.example", window.Account.Text);

                window.LookBack[0].Value = 3;
                window.LookBack[4].Value = 9;
                window.SaveLookBack.PerformClick();
                KeyValueConfigurationCollection saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
                Assert.Equal("3", saved["DailyNEWSTATGOBACK"].Value);
                // The window writes the box value, and the stored yearly look-back is expected to
                // be 6, not 9.
                Assert.Equal("6", saved["YearlyNEWSTATGOBACK"].Value);

                // Selecting the group runs FillStats, which picks its first stat,
                // GROSSPRODBYCATEGORY, and enables Category; Period index 2 is id 3, Monthly.
                window.Group.SelectedItem = "Category";
                window.Category.SelectedIndex = 2;
                window.Period.SelectedIndex = 2;
                window.StatName.Text = "Restorative";
                window.CreateStat.PerformClick();
                Assert.Contains("Created stat Restorative", window.Result.Text);
                JToken usage = State()["stats"].Single(s => (string)s["StatName"] == "Restorative")["ValueAPIData"];
                // CreateNewStat sends no APIShortCode, yet the stored usage is expected to carry
                // DENTRIX.
                Assert.Equal("DENTRIX", (string)usage["APIShortCode"]);
                Assert.Equal("GROSSPRODBYCATEGORY", (string)usage["APIMethodShortCode"]);
                Assert.Equal("3", (string)usage["ExtraValue"]);

                window.StatName.Text = "";
                window.CreateStat.PerformClick();
                // An empty name must come back as a 400 shown in Result.
                Assert.Contains("400", window.Result.Text);
                Assert.Equal(8, State()["stats"].Count());

                RunProgram("noservice");
                string statId = (string)usage["StatID"];
                // The new monthly stat is dated on the first of the current month, as PeriodStart
                // gives.
                Assert.Equal(150m, ValueAt(statId, new System.DateTime(System.DateTime.Today.Year, System.DateTime.Today.Month, 1)));
            }
        }
    }
}
