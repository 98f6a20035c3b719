using System.Threading;
using System.Threading.Tasks;
using Shared.Storage.Databases;

namespace Shared.Storage.Databases.Sql
{
    /// <summary>
    /// Opens a new write transaction, which the caller owns and must dispose.
    /// </summary>
    public interface ISqlDatabase
    {
        Task<IDatabaseTransaction> BeginTransactionAsync(CancellationToken cancellationToken);
    }
}
