// Stand-in for the product's update server (a host outside this program): the console start of
// Server, which serves a folder to the update check on this machine.
using System;
using System.Globalization;
using System.Threading;

namespace UpdateServer
{
	internal static class Program
	{
		/// <summary>
		/// UpdateServer folder [port]: serves the folder (version.txt and the update file) on
		/// http://localhost:port/ (port 8080 unless given) until the process is stopped.
		/// </summary>
		private static int Main(string[] args)
		{
			if (args.Length < 1 || args.Length > 2)
			{
				Console.Error.WriteLine("Usage: UpdateServer folder [port]");
				return 1;
			}
			int port = args.Length > 1 ? int.Parse(args[1], CultureInfo.InvariantCulture) : 8080;
			using (Server server = new Server(args[0], port))
			{
				Console.WriteLine("Serving {0} on {1}; in Studio.exe.config set:", args[0], server.Prefix);
				Console.WriteLine("  GetVersionInfoUri = {0}version", server.Prefix);
				Console.WriteLine("  GetFileInfoUri    = {0}fileinfo", server.Prefix);
				Console.WriteLine("Ctrl+C stops it.");
				Thread.Sleep(Timeout.Infinite);
			}
			return 0;
		}
	}
}
