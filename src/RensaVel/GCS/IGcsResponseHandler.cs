/*
 * Internal handler contract. It exposes a cached string-keyed dictionary with a last-modified time
 * and an updating flag, and it is queried by section and property codes.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace RensaVel.GCS
{
	internal interface IGcsResponseHandler
	{
		IGcsRequester requester { set; }
		System.DateTime lastModified { get; }
		bool isUpdating { get; }
		bool lockStatus { set; }
		IDictionary<string, object> cache { get; }
		/// <summary>
		/// When omitted, enforceType defaults to false and language to null.
		/// </summary>
		object queryValue(string sectionCode, string propertyCode, bool enforceType = false, string language = null);
		IDictionary<string, object> querySection(string sectionCode, string language = null);
	}
}
