using System.Collections;
using System.Collections.Generic;

namespace RensaVel.CoreUnitySystems
{
	public static class ObjectExtension
	{
		/// <summary>
		/// Retrieves the Object as a dictionary.
		/// </summary>
		/// <param name="obj">An object expected to be a dictionary.</param>
		/// <returns>If the Object is a dictionary return it, otherwise return null.</returns>
		public static IDictionary<string, object> AsDic(this object obj)
		{
			IDictionary<string, object> dic = null;
			
			// Tests the non-generic IDictionary, so a dictionary with other type arguments passes
			// here yet casts to null without a log.
			if (obj is IDictionary) 
			{
				dic = obj as IDictionary<string, object>;
			} 
			else 
			{
				// null also lands here; the result is null after the fatal log.
				Logger.LogFatal(obj, "Attempting to access a dictionary using a context does not contain a dictionary is not a dictionary", Logger.TagFlags.CORE | Logger.TagFlags.INIT);
			}
			
			return dic;
		}
	}
}
