/*
 * Where a test failure occurred, and which runtime a test targets.
 */
namespace NUnit.Framework.Internal
{
	public enum FailureSite
	{
		Test,
		SetUp,
		TearDown,
		Parent,
		Child
	}

	public enum RuntimeType
	{
		Any,
		Net,
		NetCF,
		SSCLI,
		Mono
	}
}
