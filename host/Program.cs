using System;

namespace Host
{
	/// <summary>
	/// The start: plays the engine's part for the game. Builds the scenes in code, runs frames at a
	/// fixed step and turns the commands typed on standard input, one a line, into touches and keys.
	/// </summary>
	public static class Program
	{
		public static int Main(string[] args)
		{
			HostSession session = new HostSession(Console.Out);
			// --no-config-server: start without the GCS configuration server, as when it can't be reached.
			session.Start(Array.IndexOf(args, "--no-config-server") >= 0 ? null : GcsServerStandIn.ConfigServer.DefaultDataFilePath);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				if (!session.Execute(line))
					break;
			}
			session.Stop();
			return 0;
		}
	}
}
