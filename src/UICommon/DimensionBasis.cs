namespace UICommon {
	/// <summary>
	/// Which side of a rect is kept as given when the other is derived from it (aspect, grid cells).
	/// </summary>
	public enum DimensionBasis
	{
		Width,
		Height
	}
}
