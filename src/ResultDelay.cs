/*
 * Fades its This image toward opaque. Once alpha reaches 0.9, it shows an interstitial in online
 * games without CONFIG.PRO, waits Delay seconds, then reveals TapObject and enables the button.
 * Finished, Activated and Ads make each step run once.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Assets.Scripts.Battle;

public class ResultDelay : MonoBehaviour
{
    public float Delay;
    public GameObject TapObject;
    public Image This;
    public AudioSource Source;

    private Button Button { get; set; }

    private float Elapsed { get; set; }

    private bool Activated { get; set; }

    private AdMobInterstitial Interstitial { get; set; }

    private bool Finished { get; set; }

    private Color IncreaseColor { get; set; }

    private bool Ads { get; set; }

    private void Awake()
    {
        Interstitial = GetComponent<AdMobInterstitial>();

        Button = GetComponent<Button>();
        // The button stays disabled until the delay in Update has passed, so the result cannot be
        // tapped early.
        Button.interactable = false;

        Source.enabled = false;

        Activated = false;

        IncreaseColor = new Color(This.color.r, This.color.g, This.color.b, 1f);
    }

    private void Start()
    {
        
    }

    private void Show()
    {
    }

    private void Update()
    {
        if (!Finished)
        {
            if (Math.Abs(This.color.a) >= 0.9)
            {
                Activated = true;
                Finished = true;
            }
        }

        if (!Finished)
        {
            This.color = Color.Lerp(This.color, IncreaseColor, Time.deltaTime * 0.8f);
        }

        if (!Activated)
            return;

        if (!Ads)
        {
            if (!BattleData.Instance.Single && !CONFIG.PRO)
            {
                AdMobInterstitial.RegisterCallback(OnAdClosed);
                AdMobInterstitial.Show();
                Ads = true;
            }
            else
            {
                Ads = true;
            }
        }
        if(!Ads) 
            return;

        // Elapsed counts from the frame where Activated became true; with Delay 2 the tap prompt
        // appears about 2 seconds after the fade ends.
        Elapsed += Time.deltaTime;

        if (Elapsed < Delay)
            return;

        TapObject.SetActive(true);
        Button.interactable = true;
        // Clearing Activated stops Update here for good, because Finished keeps it from being set
        // again.
        Activated = false;
    }

    private void OnAdClosed(object sender, EventArgs args)
    {
        // Removing itself keeps this callback from running for later interstitials.
        AdMobInterstitial.RemoveCallback(OnAdClosed);
    }
}
