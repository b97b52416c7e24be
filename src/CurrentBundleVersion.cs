using RensaVel.CoreUnitySystems;

/// <summary>
/// The build's version as the about screen shows it; it comes from the configuration.
/// </summary>
public static class CurrentBundleVersion
{
	public static string version
	{
		get { return EnvironmentManager.BundleVersion.ToString(); }
	}
}
