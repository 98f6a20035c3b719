using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport : IDisposable
    {
        #region Private Data Members

        private int _totalPercent;
        private readonly List<ProgressStep> _reportInfo = new List<ProgressStep>();

        internal class ProgressStep
        {
            public double Weight { get; set; }
        }

        #endregion

        #region Public Methods

        public System.Action<long> GetReporter(long totalValue, double totalPct)
        {
            var reportInfo = new ProgressStep();
            _reportInfo.Add(reportInfo);

            return total =>
            {
                // Clamps to 0..totalValue, then scales to this step's share: totalValue 200,
                // totalPct 40 and total 50 give weight 10.
                reportInfo.Weight = Math.Max(Math.Min(total, totalValue), 0) * totalPct / totalValue;
                // Sums all steps and truncates, so 39.9 reports as 39.
                ReportPercent((int)_reportInfo.Sum(r => r.Weight));
            };
        }

        public void ReportCompleted()
        {
            ReportPercent(100);
        }

        public void Dispose()
        {
            _reportInfo.Clear();
        }

        #endregion

        #region Private Methods

        private void ReportPercent(int percent)
        {
            // Skips unchanged values, so an initial 0 is never sent.
            if (_totalPercent != percent) 
            {
                _totalPercent = percent;
                ProgressReportHandler.OnProgressReport(percent);
            }
        }

        #endregion
    }
}
