/*
 * Supplies the interface plumbing that lets one FreshBooksDailyTimeEntryPerProjectSequence object
 * act both as the enumerable of daily per-project time-entry documents and as its own enumerator.
 * GetEnumerator hands out either this same instance or a new one from EnumeratorFactory, and in
 * both cases copies Cancellation into cancelToken before returning it. Both Current properties
 * read the shared current field. The Release methods set state to a fixed value and then dispose
 * the disposable, connection or rowReader field they guard.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using CyveTor.Client.Win.Migrator.Commands.Migrate.Source.Plugins.FreshBooks;

namespace CyveTor.Client.Win.Migrator.Commands.Migrate.Source
{
    public partial class SourceDatabaseReader
    {
        internal sealed partial class FreshBooksDailyTimeEntryPerProjectSequence : IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>, IEnumerable, IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>, IDisposable, IEnumerator
        {
            /// <summary>
            /// Sets state to -1 before disposing, so the state has already changed even if dqh
            /// throws. The null check skips disposal when disposable was never assigned.
            /// </summary>
            private void ReleaseDisposable()
            {
                state = -1;
                if (disposable != null)
                {
                    DisposableHelper.dqh(disposable);
                }
            }

            /// <summary>
            /// Follows the same pattern as ReleaseDisposable for connection: state is set from
            /// ConstantHelper.dav(21) first, then connection goes to DisposableHelper.dqh only when
            /// it is non-null.
            /// </summary>
            private void ReleaseConnection()
            {
                state = ConstantHelper.dav(21);
                if (connection != null)
                {
                    DisposableHelper.dqh(connection);
                }
            }

            /// <summary>
            /// Follows the same pattern for rowReader: state is set from ConstantHelper.dav(33),
            /// then a non-null reader is handed to DisposableHelper.dqh.
            /// </summary>
            private void ReleaseRowReader()
            {
                state = ConstantHelper.dav(33);
                if (rowReader != null)
                {
                    DisposableHelper.dqh(rowReader);
                }
            }

            /// <summary>
            /// Returns the current field unchanged; the generic and non-generic Current getters
            /// read the same field, so they always agree.
            /// </summary>
            SourceFreshBooksDailyTimeEntryPerProjectDocument IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument>.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Restarting is not supported. Reset always throws the exception built by
            /// Exceptions.dpr(), so a new pass needs another GetEnumerator call.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            void System.Collections.IEnumerator.Reset()
            {
                throw Exceptions.dpr();
            }

            object System.Collections.IEnumerator.Current
            {
                [System.Diagnostics.DebuggerHidden]
                get
                {
                    return current;
                }
            }

            /// <summary>
            /// Reuses this object only when state equals ConstantHelper.dav(10) and ownerThreadId
            /// matches ThreadIds.dpn(). State is set to dav(0) as the object is handed out, so a
            /// later call sees the changed state rather than the one it was first checked against.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            IEnumerator<SourceFreshBooksDailyTimeEntryPerProjectDocument> IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>.GetEnumerator()
            {
                FreshBooksDailyTimeEntryPerProjectSequence sequence;
                if (state == ConstantHelper.dav(10) && ownerThreadId == ThreadIds.dpn())
                {
                    state = ConstantHelper.dav(0);
                    sequence = this;
                }
                else
                {
                    // Otherwise a new instance is created with EnumeratorFactory.gow(dav(0)) and
                    // given the same Owner. The new object has its own fields, so the two
                    // enumerations do not share position or state.
                    sequence = EnumeratorFactory.gow(ConstantHelper.dav(0));
                    sequence.Owner = Owner;
                }
                // Both branches copy this sequence's Cancellation into the returned object's
                // cancelToken, so the returned enumerator carries the token of the sequence it
                // came from.
                sequence.cancelToken = Cancellation;
                return sequence;
            }

            /// <summary>
            /// The non-generic path forwards to the generic GetEnumerator, so it follows the same
            /// reuse rule and token copy.
            /// </summary>
            [System.Diagnostics.DebuggerHidden]
            IEnumerator IEnumerable.GetEnumerator()
            {
                return ((IEnumerable<SourceFreshBooksDailyTimeEntryPerProjectDocument>)this).GetEnumerator();
            }
        }
    }
}
