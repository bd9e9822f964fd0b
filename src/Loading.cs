/*
 * Fades a logo in and back out, then either shows the language picker or applies the language
 * saved in PlayerPrefs and loads scene 1. Update steps through the fade using Interpolation and
 * Reducing.
 */
using UnityEngine;
using System;
using UnityEngine.UI;
using Assets.Scripts.Google_Services;
using Assets.Scripts.Battle;
using Assets.Scripts.Misc;

public class Loading : MonoBehaviour
{
    public float FadeSpeed;
    public GameObject Logo;
    public GameObject LangSelect;

    private Image LogoImage { get; set; }
    private bool Reducing { get; set; }
    private bool Interpolation { get; set; }
    private Color IncreacingColor { get; set; }
    private Color ReducingColor { get; set; }

	private void Awake () 
    {
        LogoImage = Logo.GetComponent<Image>();
        IncreacingColor = new Color(LogoImage.color.r, LogoImage.color.g, LogoImage.color.b, 1);
        // The fade-out heads back to this starting alpha, and Update needs alpha below 0.001 to
        // finish, so the logo must start almost transparent for the sequence to end.
        ReducingColor = LogoImage.color;
        Interpolation = true;
	}

    public void SelectLanguage(int language)
    {
        // Values other than 0 and 1 leave BattleData.Language unchanged but are still saved under
        // Lang.
        if (language == 0)
            BattleData.Language = LanguageSystem.Language.English;
        else if (language == 1)
            BattleData.Language = LanguageSystem.Language.Russian;

        PlayerPrefs.SetInt("Lang", language);
        PlayerPrefs.Save();

        Application.LoadLevel(1);
    }

    private void CheckForLangs()
    {
        if (!PlayerPrefs.HasKey("Lang"))
            LangSelect.SetActive(true);
        else
        {
            SelectLanguage(PlayerPrefs.GetInt("Lang"));
        }
    }

    private void Update()
    {
        if (Interpolation && Reducing)
        {
            if (Math.Abs(LogoImage.color.a) < 0.001)
            {
                Interpolation = false;

                LogoImage.enabled = false;

                CheckForLangs();
            }
        }

        if (!Interpolation)
            return;

        if (LogoImage.color.a < 1 && !Reducing)
            LogoImage.color = Color.Lerp(LogoImage.color, IncreacingColor, Time.time * FadeSpeed);
        else
        {
            Reducing = true;

            LogoImage.color = Color.Lerp(LogoImage.color, ReducingColor, Time.deltaTime * 5);
        }
    }
}
