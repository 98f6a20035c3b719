// Start of the stand-in for the running CyveTor tracker (see TrackerServer).
using System;
using System.Threading;
using Oblatix.CyveTor.Shared;

namespace TrackerStandIn
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length != 1)
			{
				Console.WriteLine("Usage: Tracker <activity data file>");
				return 1;
			}
			var address = ApplicationSettings.Load().TrackerAddress;
			var server = new TrackerServer(args[0], address);
			server.Start();
			Console.WriteLine("Tracker stand-in listening on " + address + ", Ctrl+C stops it");
			var stopped = new ManualResetEvent(false);
			Console.CancelKeyPress += (sender, eventArgs) =>
			{
				eventArgs.Cancel = true;
				stopped.Set();
			};
			stopped.WaitOne();
			server.Stop();
			return 0;
		}
	}
}
