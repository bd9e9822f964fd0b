/*
 * Shows the player's win and loss counts on load and, when RefreshHistory is called, writes each
 * history entry's Name into the History text slot with the same index.
 */
using Assets.Scripts.Battle;
using UnityEngine;
using UnityEngine.UI;

public class HistoryManager : MonoBehaviour
{

    public Text Wins;
    public Text Loses;
    public Text[] History;

    private void Awake()
    {

        if (BattleData.Instance == null)
            return;

        Wins.text = BattleData.Instance.Data.Wins.ToString();
        Loses.text = BattleData.Instance.Data.Loses.ToString();
    }

    public void RefreshHistory()
    {
        // History needs at least as many slots as there are entries; slots past the entry count
        // keep their old text.
        for (var i = 0; i < BattleData.Instance.Data.History.Count; i++)
        {
            History[i].text = BattleData.Instance.Data.History[i].Name;
        }
    }
}
