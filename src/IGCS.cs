/// <summary>
/// Callback signature that pairs a success flag with a string result.
/// </summary>
public delegate void GCSEventHandler(bool success, string result);
