using System.Collections.Generic;

public static class MIGSMiniJsonExtensions
{
    public static string toMIGSJson(this Dictionary<string, object> obj)
    {
        return MIGSMiniJSON.Json.Serialize(obj);
    }

    /// <summary>
    /// Each cast throws InvalidCastException if the JSON root is not of the requested shape.
    /// </summary>
    public static List<object> listFromMIGSJson(this string json)
    {
        return (List<object>)MIGSMiniJSON.Json.Deserialize(json);
    }

    /// <summary>
    /// Deserialize builds lists of object, so each element is cast in turn; throws InvalidCastException if one is not an object.
    /// </summary>
    public static List<Dictionary<string, object>> dictionaryListFromMIGSJson(this string json)
    {
        List<object> list = (List<object>)MIGSMiniJSON.Json.Deserialize(json);
        return list == null ? null : list.ConvertAll(o => (Dictionary<string, object>)o);
    }

    public static Dictionary<string, object> dictionaryFromMIGSJson(this string json)
    {
        return (Dictionary<string, object>)MIGSMiniJSON.Json.Deserialize(json);
    }
}
