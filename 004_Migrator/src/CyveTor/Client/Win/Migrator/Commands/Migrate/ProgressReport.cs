/*
 * Combines progress from several weighted steps into one overall percentage. It forwards that
 * percentage to ProgressReportHandler only when the integer value changes. Each GetReporter call
 * registers a step and returns a callback that sets that step's weight. The total is the sum of
 * all step weights, truncated to int.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate
{
    public class ProgressReport : IDisposable
    {
        #region Private Data Members

        private int _totalPercent;
        private readonly List<ProgressStep> _steps = new List<ProgressStep>();

        internal class ProgressStep
        {
            public double Weight { get; set; }
        }

        #endregion

        #region Public Methods

        public System.Action<long> GetReporter(long totalValue, double totalPct)
        {
            var step = new ProgressStep();
            _steps.Add(step);

            // Every call re-sums all registered steps, so the total can reach 100 only if the
            // steps' totalPct values add up to at least that.
            return value =>
            {
                // Clamps to 0..totalValue, then scales to this step's share: totalValue 200,
                // totalPct 40 and value 50 give weight 10.
                step.Weight = Math.Max(Math.Min(value, totalValue), 0) * totalPct / totalValue;
                ReportPercent((int)_steps.Sum(r => r.Weight));
            };
        }

        public void ReportCompleted()
        {
            ReportPercent(100);
        }

        public void Dispose()
        {
            _steps.Clear();
        }

        #endregion

        #region Private Methods

        private void ReportPercent(int percent)
        {
            // This suppresses repeated notifications. Because _totalPercent starts at 0, an
            // initial report of 0 is never forwarded.
            if (_totalPercent != percent) 
            {
                _totalPercent = percent;
                ProgressReportHandler.OnProgressReport(percent);
            }
        }

        #endregion
    }
}
