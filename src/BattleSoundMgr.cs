/*
 * Enables or disables the sound-effects source at Awake to match SettingsManager.SFX.
 */
using UnityEngine;

public class BattleSoundMgr : MonoBehaviour
{
    public AudioSource SFXSource;

    void Awake()
    {
        this.SFXSource.enabled = SettingsManager.SFX;
    }
}
