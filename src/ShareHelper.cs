/*
 * Shares text and a link through a singleton instance of an Android Java class, logging an error
 * if the class or its instance is missing.
 */
using UnityEngine;
using System;

public static class ShareHelper
{
	public static void Share( string appname, string text, string url, Vector2 screenPos, string call_to_action )
	{
		// The using block disposes the Java class reference once the call returns.
		using ( AndroidJavaClass AJC = new AndroidJavaClass( "com.cytera.sharehelper.ShareHelper" ) )
		{
			if ( AJC != null )
			{
				var AJO = AJC.CallStatic< AndroidJavaObject >( "GetInstance" );
				if ( AJO != null )
				{
					// Only four strings are passed to the Java Share call, in this order.
					AJO.Call( "Share", appname, text, url, call_to_action );
				}
				else
				{
					Debug.LogError( "getInstance JAVA Object MISSING from com.cytera.sharehelper.ShareHelper" );
				}
			}
			else
			{
				Debug.LogError( "com.cytera.sharehelper.ShareHelper  CLASS MISSING" );
			}
		}
	}
}
