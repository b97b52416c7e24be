using UnityEngine;
using Xunit;

namespace Tests
{
	public class StartTests
	{
		[Fact]
		public void IntroLoadsMain()
		{
			using (TestGame game = new TestGame())
			{
				Assert.Equal("Main", Application.loadedLevelName);
				Assert.Null(GameObject.Find("Intro"));
			}
		}
	}
}
