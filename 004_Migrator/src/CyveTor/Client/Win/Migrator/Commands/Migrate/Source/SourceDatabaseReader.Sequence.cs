/*
 * A hand-written enumerator over the FreshBooks daily time entry per project documents the owner
 * reader returns as pending. The first MoveNext asks Owner for its enumerator, and each later call
 * moves that enumerator on by one and keeps the document in current. When the rows run out,
 * MoveNext releases what the sequence holds and returns false. Owner must be set before the first
 * MoveNext.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        /// <summary>
        /// Enumerates ReadPendingFreshBooksDailyTimeEntryPerProjectDocuments of its owner.
        /// </summary>
        internal sealed partial class FreshBooksDailyTimeEntryPerProjectSequence
        {
            /// <summary>
            /// Set by the constructor. It moves to 1 once the owner's enumerator has been fetched;
            /// any other value makes MoveNext return false.
            /// </summary>
            private int state;
            private IDisposable disposable;
            private IDisposable connection;
            private IDisposable rowReader;
            private SourceFreshBooksDailyTimeEntryPerProjectDocument current;
            private readonly int ownerThreadId;
            private CancellationToken cancelToken;
            public SourceDatabaseReader Owner;
            public CancellationToken Cancellation;

            public FreshBooksDailyTimeEntryPerProjectSequence(int state)
            {
                this.state = state;
                // Stores the thread id that ThreadIds.dpn() gives at construction time.
                ownerThreadId = ThreadIds.dpn();
            }

            public bool MoveNext()
            {
                // The enumerator is fetched only on the call where state matches
                // ConstantHelper.dav(0), so later calls reuse it.
                if (state == ConstantHelper.dav(0))
                {
                    disposable = Owner.ReadPendingFreshBooksDailyTimeEntryPerProjectDocuments(cancelToken).GetEnumerator();
                    state = 1;
                }
                if (state != 1)
                    return false;
                // disposable holds the owner's enumerator; the cast gets its typed MoveNext and
                // Current back.
                var rows = (IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>)disposable;
                if (rows.MoveNext())
                {
                    current = rows.Current;
                    return true;
                }
                // Releases everything as soon as the rows are used up, before false is returned.
                Dispose();
                return false;
            }

            public void Dispose()
            {
                // Releases the row reader, then the connection, then the enumerator held in
                // disposable.
                ReleaseRowReader();
                ReleaseConnection();
                ReleaseDisposable();
            }
        }
    }
}
