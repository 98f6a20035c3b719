/*
 * Contract every mtc command implements: description, help output, execution on raw arguments and
 * cancellability.
 */
namespace Oblatix.CyveTor.Mtc.Commands
{
	public interface ICommand
	{
		string Info { get; }
		void Help();
		CommandResult Execute(string[] args);
		bool CanCancel { get; }
	}
}
