/*
 * Builds a stat history record from a gathered PluginHistory, copying its date, value, stat id and
 * quota flag.
 */
using System;

namespace IxroNor {
    public class ELDANORStatHistory {
        /// <summary>
        /// The constructor does not set this, so it stays null.
        /// </summary>
        public Guid? StatHistoryID { get; set; }
        public DateTime DateApplies { get; set; }
        public Decimal EnteredValue { get; set; }
        public Guid StatID { get; set; }
        public Boolean IsQuota { get; set; }
        public String Notes { get; set; }

        /// <summary>
        /// A null pluginHistory throws, because every field is copied from it.
        /// </summary>
        public ELDANORStatHistory(PluginHistory pluginHistory) {
            this.DateApplies = pluginHistory.DateApplies;
            this.EnteredValue = pluginHistory.EnteredValue;
            this.StatID = pluginHistory.StatID;
            this.IsQuota = pluginHistory.IsQuota;
            // Notes is not copied from the source; every record gets the fixed DentrixShortCode
            // value.
            this.Notes = ELDANORSettings.DentrixShortCode;
        }
    }
}
