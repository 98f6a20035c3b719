using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Oblatix.CyveTor.Mtc.Outputs
{
	/// <summary>
	/// Writes lines to the console, or to the trace listeners when not in console mode; while
	/// buffering, lines are held until <see cref="FlushBuffer"/>.
	/// </summary>
	public class ConsoleOutput : IOutput
	{
		private List<string> _buffer;
		private bool _consoleMode = true;

		public void WriteLine(string format, params object[] args)
		{
			// A message without arguments is printed as it is, braces included.
			var text = args == null || args.Length == 0 ? format : string.Format(format, args);
			if (_buffer != null)
				_buffer.Add(text);
			else
				Write(text);
		}

		public void StartBuffer()
		{
			_buffer = _buffer ?? new List<string>();
		}

		public void FlushBuffer()
		{
			var lines = _buffer;
			_buffer = null;
			lines?.ForEach(Write);
		}

		public void SetConsoleMode(bool consoleMode)
		{
			_consoleMode = consoleMode;
		}

		private void Write(string text)
		{
			if (_consoleMode)
				Console.WriteLine(text);
			else
				Trace.WriteLine(text);
		}
	}
}
