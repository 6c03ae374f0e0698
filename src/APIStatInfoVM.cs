/*
 * Pairs a stat definition's id, name, period id and decimal places with two API usage records, one
 * for the quota and one for the value. Each usage record names an API and a method by short code,
 * adds extra data and a value, and gives the stat it feeds.
 */
using System;

namespace IxroNor {
    public class APIStatInfoVM {
        /// <summary>
        /// Read-only alias of StatDefinitionID with no storage of its own.
        /// </summary>
        public Guid PrimaryKey { get { return StatDefinitionID; } }
        public Guid StatDefinitionID { get; set; }
        public string StatName { get; set; }
        public int TimePeriodID { get; set; }
        public int DecimalPlaces { get; set; }

        public MiniExternalAPIMethodUsage QuotaAPIData { get; set; }
        public MiniExternalAPIMethodUsage ValueAPIData { get; set; }
    }

    public class MiniExternalAPIMethodUsage {
        public String APIShortCode { get; set; }
        public String APIMethodShortCode { get; set; }
        public String ExtraData { get; set; }
        public String ExtraValue { get; set; }

        public Guid StatID { get; set; }
        public DateTime? LastDateAppliesEntered { get; set; }
    }
}
