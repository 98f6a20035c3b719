/*
 * Copies a file, or any stream, in fixed-size chunks, reporting the running byte count after each
 * write and observing cancellation between steps. CopyAsync opens both files and hands them to the
 * stream extension below, which runs the read-write loop.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace CyveTor.Client.Win.Migrator.Infrastructure
{
	public static class FileHelper
	{
		public static async Task CopyAsync(string sourceFileName,
			string destinationFileName,
			bool overwrite,
			Action<long> progress,
			CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			using (var source = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				cancellationToken.ThrowIfCancellationRequested();
				// With overwrite false, CreateNew throws if the destination already exists; Create
				// truncates an existing file instead.
				using (var destination = new FileStream(destinationFileName, overwrite ? FileMode.Create : FileMode.CreateNew))
				{
					cancellationToken.ThrowIfCancellationRequested();
					await source.CopyToAsync(destination, progress, cancellationToken);
				}
			}
		}

		public static async Task CopyToAsync(this Stream source, Stream destination, Action<long> progress, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();
			var buffer = new byte[81920];
			int bytesRead;
			long total = 0;

			while ((bytesRead = await source.ReadAsync(buffer, 0, buffer.Length, cancellationToken).ConfigureAwait(false)) > 0)
			{
				await destination.WriteAsync(buffer, 0, bytesRead, cancellationToken).ConfigureAwait(false);
				total += bytesRead;
                // Reports the cumulative total, not the chunk size: reads of 81920 then 100 bytes
                // report 81920, then 82020.
                progress?.Invoke(total);
			}
		}
	}
}
