using System;
using System.IO;
using Host;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
	/// <summary>Starts the game as host/ does, on a data folder of its own, and keeps what it logs.</summary>
	public sealed class TestGame : IDisposable
	{
		const int SEED = 3;

		public readonly HostSession Session;
		public readonly StringWriter Log = new StringWriter();
		public readonly string DataPath;
		readonly TextWriter m_PreviousOut;

		public TestGame(string dataPath = null)
		{
			DataPath = dataPath ?? NewDataPath();
			Directory.CreateDirectory(DataPath);
			EngineHost.PersistentDataPath = DataPath;
			m_PreviousOut = Console.Out;
			Console.SetOut(Log);
			// Which products spawn, and where, comes from UnityEngine.Random: a fixed seed makes every run the same.
			UnityEngine.Random.seed = SEED;
			Session = new HostSession(Log);
			Session.Start();
		}

		/// <summary>A new, empty data folder of the test's own.</summary>
		public static string NewDataPath()
		{
			string path = Path.Combine(Path.GetTempPath(), "checkout-tests", Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(path);
			return path;
		}

		public void Run(params string[] commands)
		{
			foreach (string c in commands)
				Session.Execute(c);
		}

		public void Dispose()
		{
			Session.Stop();
			Console.SetOut(m_PreviousOut);
		}
	}
}
