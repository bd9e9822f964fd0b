/*
 * Waits for the Darkness whose Enemy flag matches its own, then shows BG and fades its own Image
 * and BG toward opaque, activating Result at alpha 0.9. Subscribing in Awake and unsubscribing in
 * OnDestroy stops the static event from calling a destroyed object.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class GodRays : MonoBehaviour
{
    public static event Action OnFinish;

    public GameObject Result;
    public bool Enemy;
    public Image BG;

    public Image This { get; set; }

    private bool Finished { get; set; }

    private Color IncreaseColor { get; set; }

    private void Awake()
    {
        Darkness.OnFinish += OnDarknessFinished;
    }

    private void OnDestroy()
    {
        Darkness.OnFinish -= OnDarknessFinished;
    }

    private void OnDarknessFinished(bool enemy)
    {
        if (enemy != Enemy) 
            return;

        BG.gameObject.SetActive(true);

        // This stays null until the matching Darkness finishes, which keeps Update idle before
        // then.
        This = GetComponent<Image>();
        IncreaseColor = new Color(This.color.r, This.color.g, This.color.b, 1f);
    }

    private void Update()
    {
        if (This == null)
            return;

        if (!Finished)
        {
            if (Math.Abs(This.color.a) >= 0.9)
            {
                Result.SetActive(true);
                Finished = true;
            }
        }

        if (!Finished)
        {
            This.color = Color.Lerp(This.color, IncreaseColor, Time.deltaTime * 0.8f);
            // BG lerps toward IncreaseColor, which holds this Image's RGB, so BG's tint also
            // shifts toward that colour.
            BG.color = Color.Lerp(BG.color, IncreaseColor, Time.deltaTime * 0.8f);
        }
    }
}
