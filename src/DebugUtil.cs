using UnityEngine;
using System;
using System.Collections.Generic;

using Path=System.IO.Path;
using StackFrame =  System.Diagnostics.StackFrame;

public class DebugUtil
{
	public static bool ADD_STACK_TRACE = false;

	/// <summary>
	/// Throws a plain Exception, so a failed check stops the caller in every build, not only debug
	/// ones.
	/// </summary>
	public static void  Assert( bool condition, string message)
	{
		if(condition == false)
		{
			//throw the required
			throw new  Exception(message);
		}
	}



	public static void Log(string message)
	{
		if(Debug.isDebugBuild)
		{
			if(ADD_STACK_TRACE)
			{
				Debug.Log(message);
			}
			else
			{
				Debug.Log(message);
			}
		}
	}

	//simple handy way to debug a list of integer values to verify it
	public static void LogIntList( List<int> intList)
	{
		string buffer = string.Empty;
		//process the list
		foreach(int value in intList)
		{
			// Each value is followed by ", ", so [1, 2] logs "1, 2, ".
			buffer += (value.ToString() + ", ");
		}

		//log the result
		Log(buffer);
	}
}
