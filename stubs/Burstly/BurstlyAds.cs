// Stand-in for the ad SDK's Android plug-in (BurstlyAds): placements created, cached and shown; an interstitial enters and, after a short time on screen, leaves full screen through the callback GameObject.
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class BurstlyAds
{
	/// <summary>One placement as the SDK keeps it.</summary>
	public class Placement
	{
		public string Name;
		public string AppId;
		public string ZoneId;
		public bool IsBanner;
		public bool IsCached;
		public bool IsInView;
		public bool IsShown;
		public float X;
		public float Y;
		public float Width;
		public float Height;
		public string Targeting;
	}

	/// <summary>Seconds a shown interstitial stays on full screen before it is dismissed.</summary>
	public const float FullScreenSeconds = 1.0f;

	static string s_CallbackGameObjectName = string.Empty;
	static readonly Dictionary<string, Placement> s_Placements = new Dictionary<string, Placement>();
	static readonly HashSet<string> s_NoFill = new HashSet<string>();

	public static Placement GetPlacement(string placementName)
	{
		Placement p;
		return s_Placements.TryGetValue(placementName, out p) ? p : null;
	}

	/// <summary>Test-only: a placement with no fill never gets an ad cached, so showing it fails.</summary>
	public static void SetNoFill(string placementName, bool noFill)
	{
		if (noFill)
		{
			s_NoFill.Add(placementName);
			Placement p = GetPlacement(placementName);
			if (p != null)
			{
				p.IsCached = false;
			}
		}
		else
		{
			s_NoFill.Remove(placementName);
		}
	}

	public static void setCallbackGameObjectName(string callbackGameObjectName)
	{
		s_CallbackGameObjectName = callbackGameObjectName;
		Debug.Log("BurstlyAds: callback GameObject " + callbackGameObjectName);
	}

	public static void createBannerPlacement(string placementName, string appId, string zoneId, float x, float y, float width, float height)
	{
		Placement p = new Placement();
		p.Name = placementName;
		p.AppId = appId;
		p.ZoneId = zoneId;
		p.IsBanner = true;
		p.X = x;
		p.Y = y;
		p.Width = width;
		p.Height = height;
		s_Placements[placementName] = p;
		Debug.Log("BurstlyAds: banner placement " + placementName + " zone " + zoneId + " at " + Coords(x, y) + " size " + Coords(width, height));
	}

	/// <summary>An interstitial placement starts fetching its ad at once, so it is cached from creation unless it has no fill.</summary>
	public static void createInterstitialPlacement(string placementName, string appId, string zoneId)
	{
		Placement p = new Placement();
		p.Name = placementName;
		p.AppId = appId;
		p.ZoneId = zoneId;
		p.IsCached = !s_NoFill.Contains(placementName);
		s_Placements[placementName] = p;
		Debug.Log("BurstlyAds: interstitial placement " + placementName + " zone " + zoneId + (p.IsCached ? ", ad cached" : ", no fill"));
	}

	public static void cacheAd(string placementName)
	{
		Placement p = GetPlacement(placementName);
		if (p == null)
		{
			Debug.Log("BurstlyAds: cacheAd for unknown placement " + placementName);
			return;
		}
		p.IsCached = !s_NoFill.Contains(placementName);
		Debug.Log("BurstlyAds: cacheAd " + placementName + (p.IsCached ? ", ad cached" : ", no fill"));
	}

	public static bool isAdCached(string placementName)
	{
		Placement p = GetPlacement(placementName);
		return p != null && p.IsCached;
	}

	public static void setTargettingParameters(string placementName, string parameters)
	{
		Placement p = GetPlacement(placementName);
		if (p != null)
		{
			p.Targeting = parameters;
		}
		Debug.Log("BurstlyAds: targeting " + placementName + " = " + parameters);
	}

	public static void addBannerToView(string placementName)
	{
		Placement p = GetPlacement(placementName);
		if (p == null || !p.IsBanner)
		{
			return;
		}
		p.IsInView = true;
		Debug.Log("BurstlyAds: banner " + placementName + " added to view");
	}

	public static void removeBannerFromView(string placementName)
	{
		Placement p = GetPlacement(placementName);
		if (p == null || !p.IsBanner)
		{
			return;
		}
		p.IsInView = false;
		p.IsShown = false;
		Debug.Log("BurstlyAds: banner " + placementName + " removed from view");
	}

	public static void setBannerOrigin(string placementName, float x, float y)
	{
		Placement p = GetPlacement(placementName);
		if (p == null || !p.IsBanner)
		{
			return;
		}
		p.X = x;
		p.Y = y;
		Debug.Log("BurstlyAds: banner " + placementName + " origin " + Coords(x, y));
	}

	/// <summary>
	/// A banner in view shows its cached ad. An interstitial with a cached ad takes over the screen (its ad is used up
	/// until it is dismissed); one that was not created or has nothing cached fails.
	/// </summary>
	public static void showAd(string placementName)
	{
		Placement p = GetPlacement(placementName);
		if (p != null && p.IsBanner)
		{
			if (p.IsInView && p.IsCached)
			{
				p.IsShown = true;
				Debug.Log("BurstlyAds: banner " + placementName + " shown" + (p.Targeting != null ? " (targeting " + p.Targeting + ")" : ""));
			}
			else
			{
				Debug.Log("BurstlyAds: banner " + placementName + " not shown, " + (p.IsInView ? "no ad cached" : "not in view"));
				MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnBurstlyBannerFailed", placementName);
			}
			return;
		}
		if (p == null || !p.IsCached)
		{
			Debug.Log("BurstlyAds: interstitial " + placementName + " failed, " + (p == null ? "no placement" : "no ad cached"));
			MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnBurstlyInterstitialFailed", placementName);
			return;
		}
		p.IsCached = false;
		p.IsShown = true;
		Debug.Log("BurstlyAds: interstitial " + placementName + " full screen" + (p.Targeting != null ? " (targeting " + p.Targeting + ")" : ""));
		MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnBurstlyInterstitialEnterFullScreen", placementName);
		GameObject view = new GameObject("BurstlyFullScreenAd " + placementName);
		Object.DontDestroyOnLoad(view);
		view.AddComponent<BurstlyFullScreenView>().Placement = p;
	}

	/// <summary>Called by the full-screen view when its time is up: the ad leaves full screen and the next one is fetched.</summary>
	internal static void Dismiss(Placement p)
	{
		p.IsShown = false;
		p.IsCached = !s_NoFill.Contains(p.Name);
		Debug.Log("BurstlyAds: interstitial " + p.Name + " dismissed");
		MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnBurstlyInterstitialExitFullScreen", p.Name);
	}

	static string Coords(float a, float b)
	{
		return "(" + a.ToString(CultureInfo.InvariantCulture) + ", " + b.ToString(CultureInfo.InvariantCulture) + ")";
	}
}

/// <summary>The interstitial on screen: it counts its own time and then dismisses itself.</summary>
public class BurstlyFullScreenView : MonoBehaviour
{
	internal BurstlyAds.Placement Placement;
	float m_Elapsed;

	void Update()
	{
		m_Elapsed += Time.deltaTime;
		if (m_Elapsed >= BurstlyAds.FullScreenSeconds)
		{
			BurstlyAds.Dismiss(Placement);
			Object.Destroy(gameObject);
		}
	}
}
