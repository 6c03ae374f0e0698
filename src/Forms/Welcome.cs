/*
 * The constructor builds a two-column table of caption and control rows, reads the current
 * settings and calls the UMS API for the account. Choosing a group refills the stat list and
 * enables the parameter box or the category list; Create turns the choices into a stat definition
 * and posts it. Outcomes land in the Account and Result labels instead of being thrown, and the
 * controls are public so they can be read and driven from outside.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using RestSharp;

namespace IxroNor.Forms {
    /// <summary>
    /// The setup window: shows the Dentrix install and the UMS account, edits the look-back
    /// settings and creates a stat on the UMS API from the Dentrix catalogue.
    /// </summary>
    public class Welcome : Form {
        public readonly Label DentrixInstall = new Label { AutoSize = true };
        public readonly Label Account = new Label { AutoSize = true };
        public readonly Label Result = new Label { AutoSize = true };
        /// <summary>Daily, Weekly, Monthly, Quarterly and Yearly, as TypeTimePeriod ids 1, 2, 3, 5, 4.</summary>
        public readonly NumericUpDown[] LookBack = new NumericUpDown[5];
        public readonly Button SaveLookBack = new Button { Text = "Save look-back", AutoSize = true };
        public readonly ComboBox Group = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
        /// <summary>
        /// The KeyValuePair's Value is shown, while its Key is what CreateNewStat sends.
        /// </summary>
        public readonly ComboBox Stat = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "Value" };
        public readonly TextBox Parameter = new TextBox { Width = 300 };
        public readonly ComboBox Category = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "Value" };
        public readonly ComboBox Period = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300, DisplayMember = "TypeName" };
        public readonly TextBox StatName = new TextBox { Width = 300 };
        public readonly Button CreateStat = new Button { Text = "Create stat", AutoSize = true };

        /// <summary>
        /// FillStats indexes this by the selected group name, and FillStats and CreateNewStat
        /// compare against the same literal names, so they must stay in step.
        /// </summary>
        private readonly Dictionary<string, IEnumerable<KeyValuePair<string, string>>> groups = new Dictionary<string, IEnumerable<KeyValuePair<string, string>>> {
            { "General", ELDANORSettings.ELDANORDentrixStatsAvailableGeneral },
            { "Provider", ELDANORSettings.ELDANORDentrixStatsAvailableProvider },
            { "Referral", ELDANORSettings.ELDANORDentrixStatsAvailableReferral },
            { "Category", ELDANORSettings.ELDANORDentrixStatsAvailableCategory },
            { "Code", ELDANORSettings.ELDANORDentrixStatsAvailableCode },
        };
        /// <summary>
        /// Maps each LookBack index to its period id, in the same order as lookBackValues and the
        /// indexes in SaveLookBackSettings.
        /// </summary>
        private static readonly int[] LookBackPeriods = { 1, 2, 3, 5, 4 };
        /// <summary>
        /// Two columns make each AddRow pair one row.
        /// </summary>
        private readonly TableLayoutPanel layout = new TableLayoutPanel { ColumnCount = 2, AutoSize = true, Dock = DockStyle.Fill };

        public Welcome() {
            Text = "ELDANOR Dentrix setup";
            AutoSize = true;
            Controls.Add(layout);

            DentrixInstall.Text = "Dentrix folder: " + ELDANORSettings.DENTRIX_DIRECTORY + Environment.NewLine
                + "Dentrix version: " + ELDANORSettings.DENTRIX_VERSION + Environment.NewLine
                + "Dentrix server: " + ELDANORSettings.DENTRIX_ServerMachineName;
            AddRow("Dentrix", DentrixInstall);
            // Two network calls happen during construction; any failure only changes the Account
            // text.
            ShowAccount();
            AddRow("UMS account", Account);

            int[] lookBackValues = { ELDANORSettings.DailyNEWSTATGOBACK, ELDANORSettings.WeeklyNEWSTATGOBACK, ELDANORSettings.MonthlyNEWSTATGOBACK, ELDANORSettings.QuarterlyNEWSTATGOBACK, ELDANORSettings.YearlyNEWSTATGOBACK };
            for (int i = 0; i < LookBack.Length; i++) {
                TypeTimePeriod period = TypeTimePeriod.GetObjectOrNull(LookBackPeriods[i]);
                // Maximum is set first because NumericUpDown rejects a Value above its Maximum
                // (100 by default), and Math.Abs keeps the value above the default Minimum of 0.
                LookBack[i] = new NumericUpDown { Maximum = Int32.MaxValue, Value = Math.Abs(lookBackValues[i]) };
                AddRow(period.TypeName + " look-back (" + period.MultiUnitName + ")", LookBack[i]);
            }
            SaveLookBack.Click += (s, e) => SaveLookBackSettings();
            AddRow("", SaveLookBack);

            Group.Items.AddRange(groups.Keys.ToArray());
            Group.SelectedIndexChanged += (s, e) => FillStats();
            AddRow("Stat group", Group);
            AddRow("Stat", Stat);
            AddRow("Provider, referral or code", Parameter);
            foreach (KeyValuePair<string, string> category in ELDANORSettings.ELDANORDentrixCodeCategories) Category.Items.Add(category);
            AddRow("Category", Category);
            // Ids 1 to 5 in order, so index = id - 1: index 2 is id 3, Monthly, unlike the
            // LookBack order.
            for (int id = 1; id <= 5; id++) Period.Items.Add(TypeTimePeriod.GetObjectOrNull(id));
            Period.SelectedIndex = 0;
            AddRow("Time period", Period);
            AddRow("Stat name", StatName);
            CreateStat.Click += (s, e) => CreateNewStat();
            AddRow("", CreateStat);
            AddRow("", Result);
            // Set only after the handler is attached, so FillStats runs now, fills Stat and sets
            // which inputs are enabled.
            Group.SelectedIndex = 0;
            Category.SelectedIndex = 0;
        }

        private void AddRow(string caption, Control control) {
            layout.Controls.Add(new Label { Text = caption, AutoSize = true });
            layout.Controls.Add(control);
        }

        /// <summary>
        /// When either call is refused, only the company response's status goes into the message.
        /// </summary>
        private void ShowAccount() {
            try {
                RestClient client = ELDANORSettings.GetRSClient(ELDANORSettings.UMSAPIURL, ELDANORSettings.UMSREFRESHTOKEN);
                IRestResponse<ELDANORCompany> company = client.Execute<ELDANORCompany>(new RestRequest("api/v1/account/company", Method.GET));
                IRestResponse<ELDANORPerson> person = client.Execute<ELDANORPerson>(new RestRequest("api/v1/account/person", Method.GET));
                if (company.StatusCode == HttpStatusCode.OK && person.StatusCode == HttpStatusCode.OK) Account.Text = company.Data.CompanyName + Environment.NewLine + person.Data.EmailAddress;
                else Account.Text = "The UMS API refused the API key: " + (int)company.StatusCode + " " + company.StatusDescription + " " + company.ErrorMessage;
            } catch (Exception exe) {
                Account.Text = "The UMS API could not be reached: " + exe.Message;
            }
        }

        /// <summary>
        /// The settings receive the non-negative box values as they are; any limit applied when
        /// they are stored belongs to the settings.
        /// </summary>
        private void SaveLookBackSettings() {
            ELDANORSettings.DailyNEWSTATGOBACK = (int)LookBack[0].Value;
            ELDANORSettings.WeeklyNEWSTATGOBACK = (int)LookBack[1].Value;
            ELDANORSettings.MonthlyNEWSTATGOBACK = (int)LookBack[2].Value;
            ELDANORSettings.QuarterlyNEWSTATGOBACK = (int)LookBack[3].Value;
            ELDANORSettings.YearlyNEWSTATGOBACK = (int)LookBack[4].Value;
            Result.Text = "Look-back saved.";
        }

        /// <summary>
        /// General leaves both Parameter and Category disabled; Category enables only the category
        /// list; Provider, Referral and Code enable only the text box.
        /// </summary>
        private void FillStats() {
            string group = (string)Group.SelectedItem;
            Stat.Items.Clear();
            foreach (KeyValuePair<string, string> stat in groups[group]) Stat.Items.Add(stat);
            Stat.SelectedIndex = 0;
            Category.Enabled = group == "Category";
            Parameter.Enabled = group == "Provider" || group == "Referral" || group == "Code";
        }

        private void CreateNewStat() {
            string group = (string)Group.SelectedItem;
            // Category group sends the chosen category's key, an enabled text box sends its text
            // even when empty, and otherwise null.
            string parameter = group == "Category" ? ((KeyValuePair<string, string>)Category.SelectedItem).Key : Parameter.Enabled ? Parameter.Text : null;
            // Only the value side is an API usage; the quota stays manual with no usage.
            ELDANORStatDefinition definition = new ELDANORStatDefinition {
                StatName = StatName.Text,
                TimePeriodID = ((TypeTimePeriod)Period.SelectedItem).TypeTimePeriodID,
                ValueCalculationType = TypeStatCalculationEnum.API,
                QuotaCalculationType = TypeStatCalculationEnum.Manual,
                ValueAPIUsage = new APIMethodUsageVM { APIMethodShortCode = ((KeyValuePair<string, string>)Stat.SelectedItem).Key, ExtraValue = parameter, IsQuota = false }
            };
            // Errors go to Result: a non-OK answer shows its status and body, an exception its
            // message.
            try {
                RestClient client = ELDANORSettings.GetRSClient(ELDANORSettings.UMSAPIURL, ELDANORSettings.UMSREFRESHTOKEN);
                RestRequest request = new RestRequest("api/v1/stats", Method.POST);
                request.AddJsonBody(definition);
                IRestResponse<ELDANORStatDefinition> response = client.Execute<ELDANORStatDefinition>(request);
                if (response.StatusCode == HttpStatusCode.OK) Result.Text = "Created stat " + response.Data.StatName + " (" + response.Data.StatDefinitionID + ").";
                else Result.Text = "The UMS API refused the stat: " + (int)response.StatusCode + " " + response.StatusDescription + " " + response.Content;
            } catch (Exception exe) {
                Result.Text = "The UMS API could not be reached: " + exe.Message;
            }
        }
    }
}
