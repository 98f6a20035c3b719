namespace Oblatix.CyveTor.Mtc.Commands
{
	/// <summary>
	/// What a command hands back to the start once it has run.
	/// </summary>
	public class CommandResult
	{
	}
}
