/*
 * Models five reporting periods as small objects identified by an integer id from 1 to 5, each
 * with display names and an average length in days. Every static accessor and GetObjectOrNull
 * builds a new instance. So periods must be compared with Equals, which checks only the id, not
 * with ==, which for this class compares references. Ordering uses the day counts rather than the
 * ids, because Quarterly is id 5 and Yearly is id 4.
 */
using System;

namespace IxroNor {
    public class TypeTimePeriod : IComparable<TypeTimePeriod> {
        //ENUM VALUES FOR time, blank avg days
        private int id;
        private string name;
        public readonly string SingleUnitName;
        public readonly string MultiUnitName;
        private int averageDays;

        /// <summary>
        /// A null id and an id outside 1 to 5 both give null instead of an object with no name.
        /// </summary>
        public static TypeTimePeriod GetObjectOrNull(int? id) {
            if (!id.HasValue) return null;
            return GetObjectOrNull(id.Value);
        }
        public static TypeTimePeriod GetObjectOrNull(int id) {
            if (id < 1 || id > 5) return null;
            return new TypeTimePeriod(id);
        }
        public static TypeTimePeriod Daily { get { return new TypeTimePeriod(1); } }
        public static TypeTimePeriod Weekly { get { return new TypeTimePeriod(2); } }
        public static TypeTimePeriod Monthly { get { return new TypeTimePeriod(3); } }
        public static TypeTimePeriod Quarterly { get { return new TypeTimePeriod(5); } }
        public static TypeTimePeriod Yearly { get { return new TypeTimePeriod(4); } }

        /// <summary>
        /// An id the switch does not cover, such as 0 or 6, leaves the name and unit names null and
        /// averageDays at 0. Only GetObjectOrNull filters such ids out.
        /// </summary>
        public TypeTimePeriod(int ID) {
            id = ID;
            switch (ID) {
                case 1: //Daily
                    averageDays = 1;
                    name = "Daily";
                    SingleUnitName = "Day";
                    MultiUnitName = "Days";
                    break;
                case 2: //Weekly
                    averageDays = 7;
                    name = "Weekly";
                    SingleUnitName = "Week";
                    MultiUnitName = "Weeks";
                    break;
                case 3: //Monthly
                    averageDays = 30;
                    name = "Monthly";
                    SingleUnitName = "Month";
                    MultiUnitName = "Months";
                    break;
                case 5: //Quarterly
                    averageDays = 92;
                    name = "Quarterly";
                    SingleUnitName = "Quarter";
                    MultiUnitName = "Quarters";
                    break;
                case 4: //Annual
                    averageDays = 365;
                    name = "Yearly";
                    SingleUnitName = "Year";
                    MultiUnitName = "Years";
                    break;
            }
        }

        /// <summary>
        /// Assigning to TypeName throws NotSupportedException, so the name is fixed by the id.
        /// </summary>
        public String TypeName {
            get { return name; }
            set { throw new NotSupportedException(); }
        }
        public int AverageDays {
            get { return averageDays; }
        }

        #region Useless Standard Overrides
        /// <summary>
        /// Equality depends on TypeTimePeriodID alone, so any two Weekly instances are equal.
        /// </summary>
        public override bool Equals(object obj) {
            if (obj != null && obj is TypeTimePeriod) {
                return ((TypeTimePeriod)obj).TypeTimePeriodID.Equals(this.TypeTimePeriodID);
            } else return false;
        }

        /// <summary>
        /// Returns the difference in average days. Quarterly against Yearly gives 92 - 365 = -273,
        /// so Quarterly sorts first even though its id is larger. A null argument throws
        /// NullReferenceException.
        /// </summary>
        public int CompareTo(TypeTimePeriod obj) {
            return this.AverageDays - obj.AverageDays;
        }
        #endregion

        public int TypeTimePeriodID {
            get { return id; }
        }
        #region Useless Operator Overrides
        /// <summary>
        /// Each operator delegates to CompareTo on its left operand and so follows the day-based
        /// order: Monthly &lt; Quarterly is true because 30 - 92 &lt; 0.
        /// </summary>
        public static Boolean operator <(TypeTimePeriod periodType1, TypeTimePeriod periodType2) {
            return periodType1.CompareTo(periodType2) < 0;
        }
        public static Boolean operator >(TypeTimePeriod periodType1, TypeTimePeriod periodType2) {
            return periodType1.CompareTo(periodType2) > 0;
        }
        public static Boolean operator <=(TypeTimePeriod periodType1, TypeTimePeriod periodType2) {
            return periodType1.CompareTo(periodType2) <= 0;
        }
        public static Boolean operator >=(TypeTimePeriod periodType1, TypeTimePeriod periodType2) {
            return periodType1.CompareTo(periodType2) >= 0;
        }
        #endregion

        /// <summary>
        /// Builds a fresh Weekly and compares ids, so this is true exactly when the id is 2.
        /// </summary>
        public bool IsWeekly { get { return this.Equals(TypeTimePeriod.Weekly); } }
    }
}
