/*
 * Bang turns the image opaque white, and Update makes it transparent after Delay seconds; a Bang
 * while it is still shown is ignored and does not restart the timer.
 */
using UnityEngine;
using UnityEngine.UI;

public class MuzzleFlash : MonoBehaviour
{
	public float Delay;

	private Image Flash { get; set; }

	private float Elapsed { get; set; }
	private bool Shown { get; set; }

	private Color Alpha { get; set; }
	void Awake()
	{
		Flash = GetComponent<Image>();

		Alpha = new Color(1, 1, 1, 0);
	}

	public void Bang()
	{
		if (Shown) return;

		Elapsed = 0;
		Flash.color = Color.white;
		Shown = true;
	}

	void Update()
	{
		if (!Shown) return;

		Elapsed += Time.deltaTime;

		if (Delay <= Elapsed)
		{
			Shown = false;
			Flash.color = Alpha;
		}
	}
}
