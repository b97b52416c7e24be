// Stand-in for the NUnit framework types src/NUnit names (empty: nothing uses their members).
namespace NUnit.Framework.Api
{
	public interface ITest
	{
	}

	public interface ITestResult
	{
	}

	public interface ITestCaseData
	{
	}

	public class TestOutput
	{
	}
}

namespace NUnit.Framework.Internal
{
	public abstract class Test
	{
	}

	public class TestSuite : Test
	{
	}
}

namespace NUnit.Framework.Constraints
{
	public abstract class Constraint
	{
	}
}
