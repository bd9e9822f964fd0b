/*
 * Fills the InputField on this object with the decimal ID of the history entry at index.
 */
using Assets.Scripts.Battle;
using UnityEngine;
using UnityEngine.UI;

public class SetID : MonoBehaviour
{
    public void SetText(int index)
    {
        var input = GetComponent<InputField>();
        input.text = BattleData.Instance.Data.History[index].ID.ToString();
    }
}
