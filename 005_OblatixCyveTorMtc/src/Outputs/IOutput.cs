/*
 * Output contract with formatted lines, buffering that is started and flushed, and a console mode
 * switch.
 */
namespace Oblatix.CyveTor.Mtc.Outputs
{
	public interface IOutput
	{
		void WriteLine(string format, params object[] args);
		void StartBuffer();
		void FlushBuffer();
		void SetConsoleMode(bool consoleMode);
	}
}
