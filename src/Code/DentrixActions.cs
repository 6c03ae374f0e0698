/*
 * Each pass fetches the stat list from the UMS API and opens one ODBC connection through the
 * Dentrix API. For every value or quota usage aimed at Dentrix, it stores one row per due period
 * in the LiteDB file, then posts every row that still has no sync date. Rows stay in the file
 * across passes, so rows left unsynced by a refused send go out with a later pass. A failure
 * inside one usage is logged and the pass goes on, while a failure fetching, connecting or sending
 * ends the pass with one logged error.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Net;
using System.Runtime.InteropServices;
using System.Text;
using LiteDB;
using RestSharp;

namespace IxroNor.Code {
    /// <summary>
    /// One gathering pass: reads the DENTRIX stats from the UMS API, computes each due period's
    /// value from the Dentrix data, keeps every value in the local file and sends the unsent ones.
    /// </summary>
    public static class DentrixActions {
        /// <summary>
        /// OpenDentrix counts a registration as successful only when this returns 0.
        /// </summary>
        [DllImport("Dentrix.API.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern int DENTRIXAPI_RegisterUser(string keyFilePath);
        [DllImport("Dentrix.API.dll", CharSet = CharSet.Ansi, CallingConvention = CallingConvention.StdCall)]
        private static extern void DENTRIXAPI_GetConnectionString(string user, string password, StringBuilder connectionString, int size);

        /// <summary>
        /// Appended after the date range, hence the leading space and AND; this keeps rows whose
        /// provider is flagged as a hygienist, and Doctors keeps the rest.
        /// </summary>
        private static readonly string Hygienists = " AND provid IN (SELECT provid FROM admin.v_provider WHERE hygienist = 1)";
        private static readonly string Doctors = " AND provid IN (SELECT provid FROM admin.v_provider WHERE hygienist = 0)";

        private static readonly string Completed = " AND status = 'C'";

        /// <summary>
        /// The sum of the view's amounts over the period, narrowed by extra and then by {0}.
        /// </summary>
        private static string Sum(string view, string dateColumn, string extra) {
            // Sum("v_payment", "pay_date", " AND insurance = 1") yields SELECT
            // COALESCE(SUM(amount), 0) FROM admin.v_payment WHERE pay_date >= ? AND pay_date < ?
            // AND insurance = 1{0}, leaving {0} for String.Format in Compute. COALESCE turns an
            // empty period's NULL into 0, where Convert.ToDecimal would throw on DBNull.
            return "SELECT COALESCE(SUM(amount), 0) FROM admin." + view + " WHERE " + dateColumn + " >= ? AND " + dateColumn + " < ?" + extra + "{0}";
        }

        /// <summary>
        /// Each stat without its BY… suffix, as the queries whose results are added up. Every query
        /// takes the period's start and end, then {0} is where the suffix's condition goes.
        /// </summary>
        private static readonly Dictionary<string, string[]> Measures = new Dictionary<string, string[]> {
            { "APPOINTMENTS", new[] { "SELECT COUNT(*) FROM admin.v_appt WHERE broken = 0 AND appt_date >= ? AND appt_date < ?{0}" } },
            { "OFFICEVISITS", new[] { "SELECT COUNT(*) FROM (SELECT DISTINCT patid, proc_date FROM admin.v_proclog WHERE status = 'C' AND proc_date >= ? AND proc_date < ?{0}) v" } },
            { "NEWPATIENTS", new[] { "SELECT COUNT(*) FROM admin.v_patient WHERE first_visit >= ? AND first_visit < ?{0}" } },
            { "VALUEPRESENTED", new[] { Sum("v_proclog", "proc_date", " AND status = 'TP'") } },
            { "VALUEPRESENTEDAVERAGE", new[] { "SELECT COALESCE(SUM(amount) / NULLIF(COUNT(DISTINCT patid), 0), 0) FROM admin.v_proclog WHERE status = 'TP' AND proc_date >= ? AND proc_date < ?{0}" } },
            { "GROSSPROD", new[] { Sum("v_proclog", "proc_date", Completed) } },
            { "GROSSHYGIENEPROD", new[] { Sum("v_proclog", "proc_date", Completed + Hygienists) } },
            { "GROSSDOCTORPROD", new[] { Sum("v_proclog", "proc_date", Completed + Doctors) } },
            { "ADJUSTEDPROD", new[] { Sum("v_proclog", "proc_date", Completed), Sum("v_adjustment", "adj_date", "") } },
            { "ADJUSTEDHYGIENEPROD", new[] { Sum("v_proclog", "proc_date", Completed + Hygienists), Sum("v_adjustment", "adj_date", Hygienists) } },
            { "ADJUSTEDDOCTORPROD", new[] { Sum("v_proclog", "proc_date", Completed + Doctors), Sum("v_adjustment", "adj_date", Doctors) } },
            { "COLLECTIONS", new[] { Sum("v_payment", "pay_date", "") } },
            { "COLLECTIONSINSURANCE", new[] { Sum("v_payment", "pay_date", " AND insurance = 1") } },
            { "COLLECTIONSREGULAR", new[] { Sum("v_payment", "pay_date", " AND insurance = 0") } },
        };

        /// <summary>
        /// The condition that each BY… suffix adds, taking ExtraValue as its parameter.
        /// </summary>
        private static readonly Dictionary<string, string> Filters = new Dictionary<string, string> {
            { "BYDOC", " AND provid = ?" },
            { "BYREFERRAL", " AND patid IN (SELECT patid FROM admin.v_patient WHERE referral_id = ?)" },
            { "BYCODE", " AND proc_code = ?" },
            { "BYCATEGORY", " AND category = ?" },
        };

        /// <summary>
        /// One LiteDB connection serves the whole pass: stats first, then all gathering on one
        /// Dentrix connection, then a single send.
        /// </summary>
        public static void KickOffStatGathering() {
            using (LiteDatabase db = new LiteDatabase(ELDANORSettings.ELDANORFileName)) {
                ILiteCollection<PluginHistory> history = db.GetCollection<PluginHistory>(ELDANORSettings.ELDANORStatTableName);
                ILiteCollection<PluginError> errors = db.GetCollection<PluginError>(ELDANORSettings.ELDANORErrorTableName);
                try {
                    RestClient client = ELDANORSettings.GetRSClient(ELDANORSettings.UMSAPIURL, ELDANORSettings.UMSREFRESHTOKEN);
                    IRestResponse<List<APIStatInfoVM>> stats = client.Execute<List<APIStatInfoVM>>(new RestRequest("api/v1/stats/" + ELDANORSettings.DentrixShortCode, Method.GET));
                    // Stops before any Dentrix work; the numeric status code goes into the logged
                    // message, so a refused token shows as 401.
                    if (stats.StatusCode != HttpStatusCode.OK) throw new ApplicationException("The UMS API refused the stats request: " + (int)stats.StatusCode + " " + stats.ErrorMessage);

                    // Shared by every stat and closed before sending; if opening fails, nothing is
                    // gathered and SendUnsent is skipped for this pass.
                    using (OdbcConnection connection = OpenDentrix()) {
                        foreach (APIStatInfoVM stat in stats.Data) {
                            GatherUsage(connection, stat, stat.ValueAPIData, false, history, errors);
                            GatherUsage(connection, stat, stat.QuotaAPIData, true, history, errors);
                        }
                    }
                    // Runs after gathering, so this pass's rows go out in the same request as any
                    // left unsynced by earlier passes.
                    SendUnsent(client, history);
                } catch (Exception exe) {
                    errors.Insert(new PluginError("ELDANOR Dentrix Error: the gathering pass stopped: " + exe.Message, exe));
                }
            }
        }

        private static OdbcConnection OpenDentrix() {
            if (DENTRIXAPI_RegisterUser(ELDANORSettings.UMSINSTALLEDKEYFILE) != 0) throw new ApplicationException("Dentrix did not register the key file " + ELDANORSettings.UMSINSTALLEDKEYFILE);
            StringBuilder connectionString = new StringBuilder(1024);
            DENTRIXAPI_GetConnectionString(ELDANORSettings.DentrixUserName, ELDANORSettings.DentrixPassword, connectionString, connectionString.Capacity);
            OdbcConnection connection = new OdbcConnection(connectionString.ToString());
            connection.Open();
            return connection;
        }

        /// <summary>
        /// Inserts one row per period, valued over [period start, next period start), with
        /// DateSynced unset so SendUnsent picks it up. Rows inserted before a failure stay; the
        /// failure becomes one error row naming the stat.
        /// </summary>
        private static void GatherUsage(OdbcConnection connection, APIStatInfoVM stat, MiniExternalAPIMethodUsage usage, bool isQuota, ILiteCollection<PluginHistory> history, ILiteCollection<PluginError> errors) {
            if (usage == null || usage.APIShortCode != ELDANORSettings.DentrixShortCode) return;
            try {
                TypeTimePeriod period = TypeTimePeriod.GetObjectOrNull(stat.TimePeriodID);
                if (period == null) throw new ApplicationException("Unknown time period " + stat.TimePeriodID);
                // A stored last date has its own period computed again, since Periods starts at
                // the period holding start, so a monthly stat last applied mid-month gets that
                // month refreshed. Without one, the look-back setting picks the start.
                DateTime start = usage.LastDateAppliesEntered ?? LookBackStart(period, DateTime.Today);
                foreach (DateTime periodStart in Periods(period, start, DateTime.Today)) {
                    // The end is exclusive, as every query compares with < ?.
                    decimal value = Compute(connection, usage.APIMethodShortCode, usage.ExtraValue, periodStart, NextPeriodStart(period, periodStart));
                    // Math.Round on a decimal rounds halves to even: 2.345 at 2 places gives 2.34.
                    history.Insert(new PluginHistory {
                        StatShortCode = usage.APIMethodShortCode, StatParameter = usage.ExtraValue,
                        EnteredValue = Math.Round(value, stat.DecimalPlaces), DateEntered = DateTime.Now,
                        DateApplies = periodStart, IsQuota = isQuota, StatID = usage.StatID
                    });
                }
            } catch (Exception exe) {
                errors.Insert(new PluginError("ELDANOR Dentrix Error: stat " + stat.StatName + " (" + usage.APIMethodShortCode + ") failed: " + exe.Message, exe));
            }
        }

        /// <summary>
        /// Splits the code into measure and suffix, runs each query of the measure with the
        /// suffix's condition and adds the results. GROSSPRODBYCATEGORY gives measure GROSSPROD
        /// with " AND category = ?"; ADJUSTEDPRODBYDOC runs the production and adjustment queries,
        /// each with provid = ?, and returns their sum. A code with no known suffix is looked up
        /// whole.
        /// </summary>
        private static decimal Compute(OdbcConnection connection, string shortCode, string parameter, DateTime start, DateTime end) {
            string suffix = Filters.Keys.FirstOrDefault(s => shortCode != null && shortCode.EndsWith(s)) ?? "";
            string measure = shortCode == null ? null : shortCode.Substring(0, shortCode.Length - suffix.Length);
            if (measure == null || !Measures.ContainsKey(measure)) throw new ApplicationException("Unknown Dentrix stat " + shortCode);

            decimal total = 0;
            foreach (string sql in Measures[measure]) {
                using (OdbcCommand command = new OdbcCommand(String.Format(sql, suffix == "" ? "" : Filters[suffix]), connection)) {
                    // ODBC binds ? markers by position, not by name, so start, end, parameter must
                    // follow the queries' order, where the date range always precedes {0}.
                    command.Parameters.AddWithValue("start", start);
                    command.Parameters.AddWithValue("end", end);
                    // A null ExtraValue is bound as an empty string.
                    if (suffix != "") command.Parameters.AddWithValue("parameter", parameter ?? "");
                    total += Convert.ToDecimal(command.ExecuteScalar());
                }
            }
            return total;
        }

        /// <summary>
        /// Posts all unsynced rows as one JSON array and stamps them only after an OK; a refusal
        /// throws and leaves them for the next pass. An empty list sends nothing.
        /// </summary>
        private static void SendUnsent(RestClient client, ILiteCollection<PluginHistory> history) {
            List<PluginHistory> unsent = history.Find(h => h.DateSynced == null).ToList();
            if (unsent.Count == 0) return;
            RestRequest request = new RestRequest("api/v1/stathistory", Method.POST);
            request.AddJsonBody(unsent.Select(h => new ELDANORStatHistory(h)).ToList());
            IRestResponse response = client.Execute(request);
            if (response.StatusCode != HttpStatusCode.OK) throw new ApplicationException("The UMS API refused the values: " + (int)response.StatusCode + " " + response.ErrorMessage);
            foreach (PluginHistory sent in unsent) {
                sent.DateSynced = DateTime.Now;
                history.Update(sent);
            }
        }

        /// <summary>
        /// Today moved back by the look-back setting of the stat's period, which is negative.
        /// </summary>
        public static DateTime LookBackStart(TypeTimePeriod period, DateTime today) {
            // Weekly counts in 7-day steps and quarterly in 3-month steps: a quarterly setting of
            // -6 reaches 18 months back. Ids outside 1, 2, 3 and 5 take the yearly branch.
            switch (period.TypeTimePeriodID) {
                case 1: return today.AddDays(ELDANORSettings.DailyNEWSTATGOBACK);
                case 2: return today.AddDays(7 * ELDANORSettings.WeeklyNEWSTATGOBACK);
                case 3: return today.AddMonths(ELDANORSettings.MonthlyNEWSTATGOBACK);
                case 5: return today.AddMonths(3 * ELDANORSettings.QuarterlyNEWSTATGOBACK);
                default: return today.AddYears(ELDANORSettings.YearlyNEWSTATGOBACK);
            }
        }

        /// <summary>
        /// The first day of the period that holds the date: weeks run Sunday to Saturday and
        /// quarters start in January, April, July and October.
        /// </summary>
        public static DateTime PeriodStart(TypeTimePeriod period, DateTime date) {
            // Dropping the time keeps starts at midnight, so DateApplies values from different
            // passes compare equal.
            date = date.Date;
            switch (period.TypeTimePeriodID) {
                case 1: return date;
                // Sunday is 0 in DayOfWeek, so a Wednesday (3) moves back three days and a Sunday
                // stays.
                case 2: return date.AddDays(-(int)date.DayOfWeek);
                case 3: return new DateTime(date.Year, date.Month, 1);
                // Month 8 gives (8 - 1) / 3 * 3 + 1 = 7, month 12 gives 10, months 1 to 3 give 1.
                case 5: return new DateTime(date.Year, (date.Month - 1) / 3 * 3 + 1, 1);
                default: return new DateTime(date.Year, 1, 1);
            }
        }

        /// <summary>
        /// Expects a start from PeriodStart; three months on from an October start is January of
        /// the next year.
        /// </summary>
        public static DateTime NextPeriodStart(TypeTimePeriod period, DateTime periodStart) {
            switch (period.TypeTimePeriodID) {
                case 1: return periodStart.AddDays(1);
                case 2: return periodStart.AddDays(7);
                case 3: return periodStart.AddMonths(1);
                case 5: return periodStart.AddMonths(3);
                default: return periodStart.AddYears(1);
            }
        }

        /// <summary>
        /// The first days of the periods from the one holding start through the one holding today.
        /// </summary>
        public static IEnumerable<DateTime> Periods(TypeTimePeriod period, DateTime start, DateTime today) {
            // Today counts, so its unfinished period is included; if the period holding start
            // begins after today, nothing is yielded.
            for (DateTime day = PeriodStart(period, start); day <= today; day = NextPeriodStart(period, day)) yield return day;
        }
    }
}
