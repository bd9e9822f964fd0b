/*
 * Prepares the main menu. Outside a live connection it builds placeholder BattleData and loads
 * saved settings; on the first run or in online play it also starts the network and waits on the
 * connection panel for authorization. OnConnect swaps in the server's PlayerData, GoOffline shows
 * the offline panel for two seconds before the menu, and PlayOfflind starts a single-player
 * battle. State is shared through static members of BattleData, SettingsManager and Network, and
 * SavePrefs writes back the keys LoadPlayerPrefs reads.
 */
using System.Collections;
using Assets.Scripts.Battle;
using Assets.Scripts.Network.Packets.Battle;
using UnityEngine;
using UnityEngine.UI;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using Assets.Scripts.Misc;
using Assets.Scripts.AI;
using System;
using Assets.Scripts.Google_Services;
using Lidgren.Network;

public class MainMenuManager : MonoBehaviour
{
    public GameObject ConnectionPanel;
    public GameObject MenuPanel;
    public GameObject OfflinePanel;
    public InputField NameField;
    public Text Wins;
    public Text Loses;

    /// <summary>
    /// Needs BattleData.Instance to exist, because a saved Name replaces its player data; Awake
    /// calls this right after BattleData.Create.
    /// </summary>
    private void LoadPlayerPrefs()
    {
        if (PlayerPrefs.HasKey("LeftHand"))
        {
            BattleData.LeftHand = PlayerPrefs.GetInt("LeftHand") == 1;
        }
        else
        {
            BattleData.LeftHand = false;
        }

        if (PlayerPrefs.HasKey("Name"))
        {
            BattleData.Instance.SetData(new PlayerData(-1, PlayerPrefs.GetString("Name")));
        }

        if (PlayerPrefs.HasKey("Music"))
        {
            SettingsManager.FirstRun = true;
            SettingsManager.Music = PlayerPrefs.GetInt("Music") == 1;
        }

        if (PlayerPrefs.HasKey("SFX"))
        {
            SettingsManager.FirstRun = true;
            SettingsManager.SFX = PlayerPrefs.GetInt("SFX") == 1;
        }
    }

    public static void SavePrefs()
    {
        PlayerPrefs.SetInt("LeftHand", BattleData.LeftHand ? 1 : 0);
        PlayerPrefs.SetString("Name", BattleData.Instance.Data.Name);
        PlayerPrefs.SetInt("Music", SettingsManager.Music ? 1 : 0);
        PlayerPrefs.SetInt("SFX", SettingsManager.SFX ? 1 : 0);
        // Any language other than English is saved as 1, matching the 0 and 1 values
        // Loading.SelectLanguage reads back.
        PlayerPrefs.SetInt("Lang", BattleData.Language == LanguageSystem.Language.English ? 0 : 1);
        PlayerPrefs.Save();
    }

    private void Awake()
    {
        if (Network.Instance.Status != NetConnectionStatus.Connected)
        {
            // Placeholder with id -1, an empty name, no opponent and no cannons; OnConnect
            // replaces it with the server's data.
            BattleData.Create(new[]
            {
                new PlayerData(-1, string.Empty), null
            }, null);

            LoadPlayerPrefs();

            Achievement.Init();
        }

        try
        {
            if (Network.Instance.Status == NetConnectionStatus.Disconnected ||
                Network.Instance.Status == NetConnectionStatus.InitiatedConnect)
            {
                // Registered before PacketManager.Init and Network.Init, so the reply to the
                // connection that follows already has a handler.
                PacketManager.Instance.RegisterPostHandler(OnConnect, OPCODE.Authorization);

                PacketManager.Init();

                if (BattleData.FirstRun || Network.OnlinePlaying)
                {
                    ConnectionPanel.SetActive(true);

                    Network.Init();
                    Network.OnOfflineMode += GoOffline;

                    // With FirstRun cleared, a later Awake while disconnected goes straight to the
                    // menu unless Network.OnlinePlaying is set.
                    BattleData.FirstRun = false;
                }
                else
                {
                    ConnectionPanel.SetActive(false);
                    MenuPanel.SetActive(true);
                }
            }
            else
            {
                // Already connected or in another status: no connection is started here, so the
                // offline callback is detached and the menu shown.
                Network.OnOfflineMode -= GoOffline;

                ConnectionPanel.SetActive(false);
                MenuPanel.SetActive(true);
            }
        }
        catch (Exception)
        {
        }
    }

    /// <summary>
    /// The handlers of a destroyed menu must not run when the server answers or the game goes
    /// offline later.
    /// </summary>
    private void OnDestroy()
    {
        PacketManager.Instance.RemovePostHandler(OnConnect, OPCODE.Authorization);
        Network.OnOfflineMode -= GoOffline;
    }

    public void PlayOfflind(int dificulty)
    {
        BattleData.Instance.Single = true;

        // Values outside 0–3 leave BattleData.Dif unchanged; scene 2 is the same scene online
        // matches load.
        switch (dificulty)
        {
            case 0: BattleData.Dif = Dificulty.Easy; break;
            case 1: BattleData.Dif = Dificulty.Normal; break;
            case 2: BattleData.Dif = Dificulty.Hard; break;
            case 3: BattleData.Dif = Dificulty.Impossible; break;
        }

        Application.LoadLevel(2);
    }

    private void GoOffline()
    {
        // The coroutine is started through TaskExecutor, not directly from the Network event.
        TaskExecutor.Instance.ScheduleTask(() =>
        {
            StartCoroutine(Offline());
        });
    }

    private IEnumerator Offline()
    {
        OfflinePanel.SetActive(true);
        ConnectionPanel.SetActive(false);

        yield return new WaitForSeconds(2);

        MenuPanel.SetActive(true);
        OfflinePanel.SetActive(false);
    }

    private void OnConnect(object[] args)
    {
        // Detached first, so a later offline event does not replace the menu with the offline
        // panel.
        Network.OnOfflineMode -= GoOffline;

        var data = (PlayerData)args[0];

        BattleData.Create(new[]
            {
                data, null
            }, null);

        // Each UI change is skipped when its field is unassigned and otherwise deferred through
        // TaskExecutor, as are the scene and UI changes in the other packet handlers.
        if (NameField != null)
        {
            TaskExecutor.Instance.ScheduleTask(() =>
                NameField.text = data.Name);
        }

        if (Wins != null)
        {
            TaskExecutor.Instance.ScheduleTask(() =>
                Wins.text = data.Wins.ToString());
        }

        if (Loses != null)
        {
            TaskExecutor.Instance.ScheduleTask(() =>
                Loses.text = data.Loses.ToString());
        }

        if (ConnectionPanel != null)
        {
            TaskExecutor.Instance.ScheduleTask(() =>
                ConnectionPanel.SetActive(false));
        }

        if (MenuPanel != null)
            TaskExecutor.Instance.ScheduleTask(() =>
                MenuPanel.SetActive(true));
    }
}
