/*
 * Stores migrated timesheets in the document database as one new document per call. Duplicates and
 * failures are handled by DocumentDatabase.CreateAsync alone.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace Shared.Storage.Timesheets
{
    public class TimesheetDatabase
    {
        private readonly DocumentDatabase documentDatabase;

        public TimesheetDatabase(DocumentDatabase documentDatabase)
        {
            this.documentDatabase = documentDatabase;
        }

        public Task MigrateTimesheetAsync(Timesheet timesheet, CancellationToken cancellationToken) =>
            documentDatabase.CreateAsync(timesheet, cancellationToken);
    }
}
