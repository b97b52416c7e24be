/*
 * NUnit constraint helpers: a delegate that supplies the actual value, constraint resolution, and
 * tolerance modes.
 */
namespace NUnit.Framework.Constraints
{
	public delegate object ActualValueDelegate();

	public interface IResolveConstraint
	{
		Constraint Resolve();
	}

	public enum ToleranceMode
	{
		None,
		Linear,
		Percent,
		Ulps
	}
}
