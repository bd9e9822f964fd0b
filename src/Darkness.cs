/*
 * Fades its Image up toward full opacity and, once alpha reaches 0.9, raises the static OnFinish
 * event once with its Enemy flag.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

public class Darkness : MonoBehaviour
{
    public static event Action<bool> OnFinish;

    public bool Enemy;

    private Color IncreaseColor { get; set; }

    private Image Img { get; set; }

    private bool Finished { get; set; }

    private void Awake()
    {
        Img = GetComponent<Image>();
        IncreaseColor = new Color(Img.color.r, Img.color.g, Img.color.b, 1f);
    }

    private void Update()
    {
        if (!Finished)
        {
            if (Math.Abs(Img.color.a) >= 0.9)
            {
                if (OnFinish != null)
                    OnFinish(Enemy);
                Finished = true;
            }
        }

        if (!Finished)
        {
            // Each frame closes deltaTime*0.8 of the remaining gap, so alpha only approaches 1; at
            // 60 fps from 0 it passes 0.9 after about 172 frames, near 2.9 seconds.
            Img.color = Color.Lerp(Img.color, IncreaseColor, Time.deltaTime * 0.8f);
        }
    }
}
