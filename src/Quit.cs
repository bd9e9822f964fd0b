/*
 * Quits the Android app. Builds without CONFIG.PRO show an AdMob interstitial first and quit from
 * its registered callback; PRO builds quit at once. Both paths sign out of Google Play Games when
 * signed in, send the activity to the background, then call Application.Quit.
 */
using UnityEngine;
using GooglePlayGames;
using System;

public class Quit : MonoBehaviour
{
    public void QuitGame()
    {
        if (!CONFIG.PRO)
        {
            // QuitCallback is registered before Show, so it is in place whenever the interstitial
            // invokes it.
            AdMobInterstitial.RegisterCallback(QuitCallback);
            AdMobInterstitial.Show();
        }
        else
        {
            if(PlayGamesPlatform.Instance.localUser.authenticated)
                ((PlayGamesPlatform)Social.Active).SignOut();

            AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
            jo.Call<bool>("moveTaskToBack", true); // go to background!
            Application.Quit();
        }
    }

    private void QuitCallback(object sender, EventArgs eventArgs)
    {
        if (PlayGamesPlatform.Instance.localUser.authenticated)
            ((PlayGamesPlatform)Social.Active).SignOut();

        AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
        AndroidJavaObject jo = jc.GetStatic<AndroidJavaObject>("currentActivity");
        jo.Call<bool>("moveTaskToBack", true); // go to background!
        Application.Quit();
    }
}
