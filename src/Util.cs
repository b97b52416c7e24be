using UnityEngine;
using System.Collections.Generic;
using LitJson;
using RensaVel.CoreUnitySystems;

public static class Util
{
	/// <summary>
	/// Creates a Dictionary object from a list of arguments. Every two arguments are exptected to
	/// be key/value pairs. Key is converted to a string as part of this process.
	/// </summary>
	/// <param name="args"> A list of object arguments of the form key0, value0, key1, value1, ..., keyn, valuen</param>
	public static Dictionary<string, object> Dict( params object[] args )
	{
		// Capacity is half the argument count; Dict("a", 1, "b", 2) yields two entries.
		Dictionary<string, object> dict = new Dictionary<string, object>( args.Length/2 );

		if ( args.Length % 2 != 0 )
		{
			Logger.LogFatal( typeof(Util), "Util Error: Dict requires an even number of arguments!" , Logger.TagFlags.NO_TAG );
			return null;
		}

		for ( int i = 0; i < args.Length - 1; i += 2 )
		{
			object val = args[ i + 1 ];

			if ( val == null )
			{
				Logger.LogFatal( typeof(Util), "null value passed for key " + args[ i ].ToString() , Logger.TagFlags.NO_TAG );
				// Null values are stored as the string "null" after logging, not dropped.
				val = "null";
			}

			// A repeated key keeps the last value.
			dict[ args[ i ].ToString() ] = val;
		}

		return dict;
	}
}
