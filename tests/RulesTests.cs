/*
 * Checks rules in this process: time period order and ids, look-back settings as saved and read,
 * registry and assembly-resolve fallbacks, catalogue grouping and DentrixActions' period
 * arithmetic.
 */
using System;
using System.Configuration;
using System.Linq;
using System.Reflection;
using IxroNor.Code;
using Microsoft.Win32;
using Xunit;

namespace IxroNor.Tests {
    public class RulesTests {
        [Fact]
        public void TimePeriodsOrderByLengthNotIdAndOnlyIdsOneToFiveExist() {
            // Comparison goes by period length, not id: quarterly (5) ranks above monthly (3), and
            // yearly (4) above quarterly.
            Assert.True(TypeTimePeriod.Quarterly > TypeTimePeriod.Monthly);
            Assert.True(TypeTimePeriod.Yearly > TypeTimePeriod.Quarterly);
            Assert.Equal("Quarterly", TypeTimePeriod.GetObjectOrNull(5).TypeName);
            Assert.Null(TypeTimePeriod.GetObjectOrNull(0));
            Assert.Null(TypeTimePeriod.GetObjectOrNull(6));
            Assert.Null(TypeTimePeriod.GetObjectOrNull((int?)null));
        }

        [Fact]
        public void LookBackIsClampedWhenSavedAndDefaultsWhenMissing() {
            // Setting a value writes it to the exe's config, where -500 weekly is expected to be
            // stored as 104 and -5 monthly as given.
            ELDANORSettings.WeeklyNEWSTATGOBACK = -500;
            ELDANORSettings.MonthlyNEWSTATGOBACK = -5;
            KeyValueConfigurationCollection saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings;
            Assert.Equal("104", saved["WeeklyNEWSTATGOBACK"].Value);
            Assert.Equal("-5", saved["MonthlyNEWSTATGOBACK"].Value);

            // This process read its config before anything was saved, and Mono keeps that copy.
            Assert.Equal(-7, ELDANORSettings.DailyNEWSTATGOBACK);
            Assert.Equal(-3, ELDANORSettings.YearlyNEWSTATGOBACK);
            // Eighteen months back means quarterly reads -6 here (3 × -6 months), and three years
            // back matches yearly -3.
            Assert.Equal(new DateTime(2025, 6, 13), DentrixActions.LookBackStart(TypeTimePeriod.Quarterly, new DateTime(2026, 12, 13)));
            Assert.Equal(new DateTime(2023, 12, 13), DentrixActions.LookBackStart(TypeTimePeriod.Yearly, new DateTime(2026, 12, 13)));
        }

        [Fact]
        public void MissingRegistrySectionAndMissingAssemblyFallBackInsteadOfThrowing() {
            string section = "Missing" + Guid.NewGuid().ToString("N");
            Assert.Equal("none", ELDANORSettings.ReadDtxRegistryValue(section, "ExePath", "none"));
            // DeleteSubKey throws on a missing key, so this cleans up and also requires the read
            // to have left the section under the current user.
            Registry.CurrentUser.DeleteSubKey(ELDANORSettings.DTXREGISTRY32 + @"\" + section);

            MethodInfo resolve = typeof(ELDANORSettings).Assembly.GetType("IxroNor.Program").GetMethod("CurrentDomain_AssemblyResolve", BindingFlags.NonPublic | BindingFlags.Static);
            // An unknown name must resolve to null rather than throw, even with a null sender.
            Assert.Null(resolve.Invoke(null, new object[] { null, new ResolveEventArgs("NoSuchAssembly, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null") }));
        }

        [Fact]
        public void CatalogueGroupsHoldEveryStatOnce() {
            var groups = new[] { ELDANORSettings.ELDANORDentrixStatsAvailableGeneral, ELDANORSettings.ELDANORDentrixStatsAvailableProvider,
                ELDANORSettings.ELDANORDentrixStatsAvailableReferral, ELDANORSettings.ELDANORDentrixStatsAvailableCategory, ELDANORSettings.ELDANORDentrixStatsAvailableCode };
            // Equal sorted key lists mean the five groups together hold every catalogue key
            // exactly once.
            Assert.Equal(ELDANORSettings.ELDANORDentrixStatsAvailable.Keys.OrderBy(k => k), groups.SelectMany(g => g.Select(s => s.Key)).OrderBy(k => k));
            Assert.Contains(groups[0], s => s.Key == "GROSSHYGIENEPROD");
            Assert.Equal(new[] { "GROSSPRODBYCATEGORY", "ADJUSTEDPRODBYCATEGORY" }, groups[3].Select(s => s.Key));
        }

        [Fact]
        public void PeriodsRunFromTheOneHoldingTheStartThroughToday() {
            DateTime today = new DateTime(2026, 12, 13);
            // The given today is a Sunday and so starts its own week, ending the list; the
            // quarterly start in month 8 falls in the month 7 quarter, and the list stops at
            // October because January is after today.
            Assert.Equal(new[] { new DateTime(2026, 12, 6), today }, DentrixActions.Periods(TypeTimePeriod.Weekly, new DateTime(2026, 12, 9), today));
            Assert.Equal(new[] { new DateTime(2026, 7, 1), new DateTime(2026, 10, 1) }, DentrixActions.Periods(TypeTimePeriod.Quarterly, new DateTime(2026, 8, 31), today));
            Assert.Equal(new[] { new DateTime(2025, 1, 1), new DateTime(2026, 1, 1) }, DentrixActions.Periods(TypeTimePeriod.Yearly, new DateTime(2025, 12, 31), today));
            Assert.Equal(new[] { new DateTime(2026, 11, 1), new DateTime(2026, 12, 1) }, DentrixActions.Periods(TypeTimePeriod.Monthly, new DateTime(2026, 11, 30), today));
            Assert.Equal(new DateTime(2027, 1, 1), DentrixActions.NextPeriodStart(TypeTimePeriod.Quarterly, new DateTime(2026, 10, 1)));
        }
    }
}
