/*
 * Holds one gathered stat value with its short code, parameter, entered and applies dates, quota
 * flag and target stat. ELDANORStatHistory copies four of these fields.
 */
using System;

namespace IxroNor {
    public class PluginHistory {
        public Guid PluginHistoryID { get; set; }
        public string StatShortCode { get; set; }
        public string StatParameter { get; set; }

        public Decimal EnteredValue { get; set; }
        public DateTime DateEntered { get; set; }
        public DateTime DateApplies { get; set; }
        public Boolean IsQuota { get; set; }
        public Guid StatID { get; set; }
        public DateTime? DateSynced { get; set; }

        public PluginHistory() {
            DateSynced = null;
        }
    }
}
