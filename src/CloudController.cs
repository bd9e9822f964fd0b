using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A side's lightning cloud. Activate shows it; it hides by itself after ShowTime seconds and
/// raises OnHide, unless a strike hides it first.
/// </summary>
public class CloudController : MonoBehaviour
{
    public float ShowTime = 5f;

    public event Action OnAppear, OnHide;

    private Image Cloud { get; set; }

    private float Elapsed { get; set; }

    private bool Shown { get; set; }

    private void Awake()
    {
        Cloud = GetComponent<Image>();
    }

    public void Activate()
    {
        Cloud.enabled = true;
        Elapsed = 0;
        Shown = true;
        if (OnAppear != null) OnAppear();
    }

    /// <summary>
    /// The lightning hits: the cloud goes at once, without OnHide, since a strike is no miss.
    /// </summary>
    public void Strike()
    {
        Shown = false;
        Cloud.enabled = false;
    }

    public void SafeActivate()
    {
        TaskExecutor.Instance.ScheduleTask(Activate);
    }

    public void SafeStrike()
    {
        TaskExecutor.Instance.ScheduleTask(Strike);
    }

    /// <summary>
    /// Hides the cloud on the main thread without waiting for the timer, as a strike does.
    /// </summary>
    public void SafeHide()
    {
        TaskExecutor.Instance.ScheduleTask(Strike);
    }

    private void Update()
    {
        if (!Shown) return;
        Elapsed += Time.deltaTime;
        if (Elapsed < ShowTime) return;
        Strike();
        if (OnHide != null) OnHide();
    }
}
