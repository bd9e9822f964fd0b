/*
 * Counts 3, 2, 1 on a Text label, one step per Delay seconds, then sets BattleManager.Started and
 * hides its parent panel and itself.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Assertions.Must;
using UnityEngine.UI;

[RequireComponent(typeof(Text))]
public class Countdown : MonoBehaviour
{
    public GameObject WaitingPanel;
    public GameObject ParentPanel;
    public bool Run;
    public float Delay;

    public string[] TextStrings;

    private int CurrentIndex { get; set; }

    public float Elapsed { get; set; }

    private Text Label { get; set; }

    private void Awake()
    {
        Label = GetComponent<Text>();
        // With Delay 1 the label reads 3 at once, 2 after 1s and 1 after 2s; at 3s the index is 0,
        // so the battle starts and 0 is never shown.
        CurrentIndex = 3;
        StartCoroutine(CountDown());
    }

    private IEnumerator CountDown()
    {
        // Run must already be true from the inspector, because the coroutine starts in Awake and
        // exits at once otherwise.
        while (Run)
        {
            if (CurrentIndex == 0)
            {
                BattleManager.Started = true;
                StopCoroutine(CountDown());
                ParentPanel.SetActive(false);
                gameObject.SetActive(false);
                Run = false;
                break;
            }

            Label.text = CurrentIndex.ToString();

            CurrentIndex--;

            yield return new WaitForSeconds(Delay);
        }
    }
}
