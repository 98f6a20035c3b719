using System.Threading;

namespace Oblatix.CyveTor.Mtc.Helpers
{
	/// <summary>
	/// Carries the token that Ctrl+C cancels to a command that can be cancelled.
	/// </summary>
	public class CommandExecutionContext
	{
		public CancellationToken CancellationToken { get; }

		public CommandExecutionContext(CancellationToken cancellationToken)
		{
			CancellationToken = cancellationToken;
		}
	}
}
