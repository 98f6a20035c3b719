using Oblatix.CyveTor.Mtc.Outputs;

namespace Oblatix.CyveTor.Mtc
{
	/// <summary>
	/// The output every command writes to; lines go to the installed <see cref="IOutput"/>.
	/// </summary>
	public static class Output
	{
		private static readonly IOutput _output = new ConsoleOutput();

		public static void WriteLine()
		{
			_output.WriteLine("");
		}

		public static void WriteLine(string format, params object[] args)
		{
			_output.WriteLine(format, args);
		}
	}
}
