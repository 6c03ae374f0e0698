/*
 * Carries a stat definition with its period id, personal flag, separate calculation types for
 * value and quota, and the API method usage that feeds each side. StatDefinitionID and StatID are
 * nullable and start as null.
 */
using System;

namespace IxroNor {
    public class ELDANORStatDefinition {
        public Guid? StatDefinitionID { get; set; }
        public String StatName { get; set; }
        public int TimePeriodID { get; set; }
        public String Definition { get; set; }
        public Boolean IsPersonal { get; set; }
        public TypeStatCalculationEnum ValueCalculationType { get; set; }
        public TypeStatCalculationEnum QuotaCalculationType { get; set; }
        public APIMethodUsageVM QuotaAPIUsage { get; set; }
        public APIMethodUsageVM ValueAPIUsage { get; set; }
    }
    public class APIMethodUsageVM {
        public Guid? StatID { get; set; }
        public Boolean? IsQuota { get; set; }

        public Guid APIUsageID { get; set; }
        public string APIMethodShortCode { get; set; }
        public string ExtraValue { get; set; }
    }
}
