/*
 * A swipe slider that, once active, raises OnSlide when dragged to at least 0.3, then resets
 * itself to 0 and hides until Activate runs again.
 */
using UnityEngine;
using UnityEngine.UI;

public class Lightning : MonoBehaviour
{
	public event System.Action OnSlide;

	private bool Active { get; set; }

	void Awake()
	{
		Active = true;
	}
	public void Activate()
	{
		this.gameObject.SetActive(true);
		Active = true;
	}
	public void DeActivate()
	{
		this.gameObject.SetActive(false);
		Active = false;
	}
	public void SetFill(Slider slider)
	{
		if (!Active) return;
		if (slider.value < 0.3f) return;
		if (OnSlide != null) OnSlide();
		Active = false;
		slider.value = 0f;
		this.gameObject.SetActive(false);
	}
}
