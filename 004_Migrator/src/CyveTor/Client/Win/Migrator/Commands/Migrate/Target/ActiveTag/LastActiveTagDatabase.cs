/*
 * Writes four kinds of migration target documents into a DocumentDatabase. The constructor
 * registers each document type with the database, so every type is configured before any Update
 * method can run on the instance. Each Update method then hands its single object to CreateAsync
 * and awaits it, passing the caller's cancellation token through.
 */
using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.DocumentDb;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Target.ActiveTag
{
    public class LastActiveTagDatabase
    {
        public LastActiveTagDatabase(DocumentDatabase documentDatabase)
        {
            _documentDatabase = documentDatabase;

            // Configuration happens once per instance, and building another instance over the same
            // database calls Configure again for these four types.
            _documentDatabase.Configure(DocumentConfiguration.Create<LastActiveTagController>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastStopwatchTag>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastTimerDurations>());
            _documentDatabase.Configure(DocumentConfiguration.Create<LastPomodoroTag>());
        }

        public async Task UpdateLastActiveTagControllerAsync(LastActiveTagController lastActiveTagController, CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run without returning to the caller's
            // synchronization context, and the other three Update methods follow the same pattern.
            await _documentDatabase.CreateAsync(lastActiveTagController, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastStopwatchTagAsync(LastStopwatchTag lastStopwatchTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastStopwatchTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastPomodoroTagAsync(LastPomodoroTag lastPomodoroTag, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastPomodoroTag, cancellationToken).ConfigureAwait(false);
        }

        public async Task UpdateLastTimerDurationsAsync(LastTimerDurations lastTimerDurations, CancellationToken cancellationToken)
        {
            await _documentDatabase.CreateAsync(lastTimerDurations, cancellationToken).ConfigureAwait(false);
        }

        private readonly DocumentDatabase _documentDatabase;
    }
}
