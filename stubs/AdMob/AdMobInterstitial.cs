// Stand-in for the AdMob interstitial ad, not the ad network: there is no ad to show, so Show prints
// one line and tells the registered callbacks at once that the ad closed.
using System;
using System.Collections.Generic;
using UnityEngine;

public class AdMobInterstitial : MonoBehaviour
{
    private static readonly List<EventHandler> Callbacks = new List<EventHandler>();

    public static void RegisterCallback(EventHandler callback)
    {
        Callbacks.Add(callback);
    }

    public static void RemoveCallback(EventHandler callback)
    {
        Callbacks.Remove(callback);
    }

    /// <summary>
    /// Calls a copy of the list, since a callback may remove itself.
    /// </summary>
    public static void Show()
    {
        Console.WriteLine("[AdMob] interstitial shown");
        foreach (var callback in Callbacks.ToArray())
        {
            callback(null, EventArgs.Empty);
        }
    }
}
