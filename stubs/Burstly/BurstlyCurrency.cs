// Stand-in for the ad SDK's Android currency plug-in (BurstlyCurrency): a balance per currency, changed on request and reported to the callback GameObject as "currency,balance".
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// An unseen currency reads as 0, and decreaseBalance subtracts with no lower bound, then sends
/// OnBurstlyCurrencyUpdated, even before any callback name is set.
/// </summary>
public static class BurstlyCurrency
{
	static string s_CallbackGameObjectName = string.Empty;
	static readonly Dictionary<string, int> s_Balances = new Dictionary<string, int>();

	public static void setCallbackGameObjectName(string callbackGameObjectName)
	{
		s_CallbackGameObjectName = callbackGameObjectName;
		Debug.Log("BurstlyCurrency: callback GameObject " + callbackGameObjectName);
	}

	public static void initialize(string publisherId, string userId)
	{
		Debug.Log("BurstlyCurrency: initialize publisher " + publisherId + " user " + userId);
	}

	public static int getBalance(string currency)
	{
		int balance;
		return s_Balances.TryGetValue(currency, out balance) ? balance : 0;
	}

	public static void decreaseBalance(string currency, int amount)
	{
		SetBalance(currency, getBalance(currency) - amount);
	}

	static void SetBalance(string currency, int balance)
	{
		s_Balances[currency] = balance;
		Debug.Log("BurstlyCurrency: " + currency + " balance " + balance);
		MainThreadQueue.UnitySendMessage(s_CallbackGameObjectName, "OnBurstlyCurrencyUpdated", currency + "," + balance);
	}
}
