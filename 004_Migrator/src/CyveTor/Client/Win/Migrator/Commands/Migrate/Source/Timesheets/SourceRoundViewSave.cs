/*
 * Mutable holder for a timesheet's saved rounding settings. It holds an on/off flag, an integer
 * precision, a RoundingOption from the shared timesheet library, and a flag against rounding to
 * zero. Values are stored as given; nothing here checks the precision or links the flags.
 */
using Oblatix.CyveTor.Shared.TimeSheet;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Timesheets
{
    public class SourceRoundViewSave
    {
        private bool enableRounding;

        /// <summary>
        /// Any int is accepted, including 0 or negative values.
        /// </summary>
        private int roundingPrecision;

        private RoundingOption roundingOption;

        private bool neverRoundToZero;

        public bool EnableRounding
        {
            get
            {
                return enableRounding;
            }
            set
            {
                enableRounding = value;
            }
        }

        public int RoundingPrecision
        {
            get
            {
                return roundingPrecision;
            }
            set
            {
                roundingPrecision = value;
            }
        }

        public RoundingOption RoundingOption
        {
            get
            {
                return roundingOption;
            }
            set
            {
                roundingOption = value;
            }
        }

        public bool NeverRoundToZero
        {
            get
            {
                return neverRoundToZero;
            }
            set
            {
                neverRoundToZero = value;
            }
        }
    }
}
