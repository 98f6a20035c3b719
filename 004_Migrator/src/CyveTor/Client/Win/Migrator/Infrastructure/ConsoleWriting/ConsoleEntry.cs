/*
 * Models console output as one of three nested entry kinds: an informational text, an error text,
 * or an integer progress value.
 */
namespace CyveTor.Client.Win.Migrator.Infrastructure.ConsoleWriting
{
	public class ConsoleEntry
	{
		/// <summary>
		/// Private, so only the nested kinds can derive from this base.
		/// </summary>
		private ConsoleEntry()
		{
		}

		public class Info : ConsoleEntry
		{
			public string Message { get; }

			public Info(string message)
			{
				Message = message;
			}
		}
		public class Error : ConsoleEntry
		{
			public string Message { get; }

			public Error(string message)
			{
				Message = message;
			}
		}
		public class Progress : ConsoleEntry
		{
			public int Value { get; }

			public Progress(int value)
			{
				Value = value;
			}
		}
	}
}
