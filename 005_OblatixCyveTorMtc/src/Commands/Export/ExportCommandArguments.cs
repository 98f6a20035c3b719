/*
 * Parses mtc export arguments: the first two are the timeline schema and the file path, and the
 * rest are /fd, /td, /q and /tab options. An option error stops parsing at once. The later checks
 * for missing values all run in turn, so a later message overwrites an earlier one.
 */
using System;
using System.Globalization;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace Oblatix.CyveTor.Mtc.Commands.Export
{
	public class ExportCommandArguments
	{
		public string Error { get; private set; }
		public string TimelineSchema { get; private set; }
		public string FilePath { get; private set; }
		public int? From { get; private set; }
		public int? To { get; private set; }
		public ExportFileDelimiter Delimiter { get; private set; }
		public string QueryText { get; private set; }

		public ExportCommandArguments(string[] args)
		{
			// With fewer than two arguments both schema and path stay null, and Error ends as
			// "File path not set".
			if (args.Length > 1)
			{
				TimelineSchema = args[0];
				FilePath = args[1];
			}

			foreach (var arg in args.Skip(2))
			{
				if (arg.StartsWith("/fd:"))
				{
					// A missing value gives null, which fails TryParseExact. The "yyyy-M-d" format
					// accepts both 2017-1-1 and 2017-01-31.
					if (!DateTime.TryParseExact(GetArgumentValue(arg),
						ExportCommand.InputDateFormat, 
						DateTimeFormatInfo.CurrentInfo, 
						DateTimeStyles.AssumeLocal, out var fromDate))
					{
						Error = "Invalid 'from date' parameter";
						return;
					}
					
						From = (int)new Date(fromDate);
				}
				else if (arg.StartsWith("/td:"))
				{
					if (!DateTime.TryParseExact(GetArgumentValue(arg), 
						ExportCommand.InputDateFormat, 
						DateTimeFormatInfo.CurrentInfo, 
						DateTimeStyles.AssumeLocal, out var toDate))
					{
						Error = "Invalid 'to date' parameter";
						return;
					}
					To = (int)new Date(toDate);
				}
				else if (arg.StartsWith("/q:"))
				{
					// An empty /q value leaves QueryText null rather than setting an error.
					QueryText = GetArgumentValue(arg);
				}
				else if (arg == "/tab")
				{
					Delimiter = ExportFileDelimiter.Tab;
				}
				else
				{
					Error = "Invalid command argument: " + arg;
					return;
				}
			}

			if (TimelineSchema == null)
				Error = "Timeline schema not set";

			if (FilePath == null)
				Error = "File path not set";

			// A date range must be closed, so giving only one of the two dates is an error.
			if ((From != null || To != null))
			{
				if(From == null || To == null)
					Error = "When limiting export date, both 'from' and 'to' parameters have to be specified.";
			}
		}

		private static string GetArgumentValue(string arg)
		{
			var pos = arg.IndexOf(':');
			if (pos != -1)
			{
				var value = arg.Substring(pos + 1);
				if (value.Trim() != "")
					return value.Trim();
			}
			return null;
		}
	}
}
