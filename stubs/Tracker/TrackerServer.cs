// Stand-in for the running CyveTor tracker: it accepts mtc's message connection on the address of
// the CYVETOR_TRACKER_ADDRESS setting and answers ExportActivityRequest from its own activity data
// file instead of the tracker's timeline database.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Oblatix.CyveTor.Common.Export.Messaging;
using Oblatix.CyveTor.Common.Messaging;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

namespace TrackerStandIn
{
	/// <summary>
	/// Data file: one activity a line, "start,end,schema,name" with times as yyyy-MM-dd HH:mm; the
	/// name is the rest of the line. Blank lines and lines starting with # are skipped.
	/// </summary>
	public class TrackerServer
	{
		private const string TimeFormat = "yyyy-MM-dd HH:mm";
		private static readonly string[] Schemas = { "CyveTor/Tags", "CyveTor/ComputerUsage", "CyveTor/Applications", "CyveTor/Documents" };
		private readonly string _dataFile;
		private readonly TcpListener _listener;

		public TrackerServer(string dataFile, string address)
		{
			_dataFile = dataFile;
			_listener = new TcpListener(MessageClient.ResolveEndPoint(address));
		}

		public void Start()
		{
			_listener.Start();
			Task.Run(AcceptAsync);
		}

		public void Stop()
		{
			_listener.Stop();
		}

		private async Task AcceptAsync()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = await _listener.AcceptTcpClientAsync();
				}
				catch (Exception)
				{
					return;
				}
				var _ = Task.Run(() => HandleAsync(client));
			}
		}

		private async Task HandleAsync(TcpClient client)
		{
			using (client)
			{
				try
				{
					var stream = client.GetStream();
					MessageFrame frame;
					while ((frame = await MessageFrame.ReadAsync(stream)) != null)
					{
						try
						{
							if (frame.TypeName != typeof(ExportActivityRequest).FullName)
								throw new NotSupportedException("No handler for " + frame.TypeName);
							await ExportAsync(frame.Get<ExportActivityRequest>(), stream);
							await MessageFrame.WriteAsync(stream, MessageKind.End, null);
						}
						catch (Exception ex)
						{
							await MessageFrame.WriteAsync(stream, MessageKind.Error, new ExceptionInfo { Message = ex.Message });
						}
					}
				}
				catch (IOException)
				{
					// mtc went away (cancelled) and the error could not be sent; the partial file is
					// already deleted.
				}
			}
		}

		private async Task ExportAsync(ExportActivityRequest request, Stream stream)
		{
			if (!Schemas.Contains(request.TimelineSchema))
				throw new ArgumentException("Unknown timeline schema '" + request.TimelineSchema + "'");
			if (!Path.IsPathRooted(request.FileName))
				throw new ArgumentException("File path must be a full path: " + request.FileName);

			var rows = ReadActivities()
				.Where(a => a[2] == request.TimelineSchema)
				.Where(a => request.FromDate == null || (int) new Date(Parse(a[0])) >= request.FromDate)
				.Where(a => request.ToDate == null || (int) new Date(Parse(a[0])) <= request.ToDate)
				.Where(a => request.QueryText == null || a[3].IndexOf(request.QueryText, StringComparison.OrdinalIgnoreCase) >= 0);
			var activities = (request.OrderAscending ? rows.OrderBy(a => Parse(a[0])) : rows.OrderByDescending(a => Parse(a[0]))).ToList();
			var delimiter = request.FileDelimiter == ExportFileDelimiter.Tab ? "\t" : ",";
			var maximum = Math.Max(activities.Count, 1);

			var writer = new StreamWriter(request.FileName);
			try
			{
				using (writer)
				{
					writer.WriteLine(string.Join(delimiter, "Start", "End", "Name"));
					await SendProgressAsync(stream, 0, maximum);
					for (var i = 0; i < activities.Count; i++)
					{
						var a = activities[i];
						writer.WriteLine(string.Join(delimiter, Parse(a[0]).ToString(TimeFormat), Parse(a[1]).ToString(TimeFormat), Quote(a[3], delimiter)));
						await SendProgressAsync(stream, i + 1, maximum);
					}
				}
			}
			catch
			{
				File.Delete(request.FileName);
				throw;
			}
		}

		private IEnumerable<string[]> ReadActivities()
		{
			return File.ReadAllLines(_dataFile)
				.Where(l => l.Trim() != "" && !l.StartsWith("#"))
				.Select(l => l.Split(new[] { ',' }, 4).Select(p => p.Trim()).ToArray())
				.Select(a => a.Length == 4 ? a : throw new FormatException("Bad activity line in " + _dataFile + ": " + string.Join(",", a)));
		}

		private static DateTime Parse(string time)
		{
			return DateTime.ParseExact(time, TimeFormat, CultureInfo.InvariantCulture);
		}

		private static string Quote(string value, string delimiter)
		{
			return value.Contains(delimiter) || value.Contains("\"") ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
		}

		private static Task SendProgressAsync(Stream stream, int current, int maximum)
		{
			return MessageFrame.WriteAsync(stream, MessageKind.Response,
				new ExportActivityProgress { CurrentProgress = current, MaximumProgress = maximum });
		}
	}
}
