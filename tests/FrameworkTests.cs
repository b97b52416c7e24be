using Xunit;

namespace Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void Probe()
		{
			using (TestGame game = new TestGame())
			{
				System.IO.File.WriteAllText("/tmp/fw-probe.log", game.Log.ToString());
			}
		}
	}
}
