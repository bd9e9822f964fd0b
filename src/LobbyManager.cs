/*
 * Creates or joins a two-player lobby through PacketManager. The host receives a lobby id to
 * display. On LobbyFound, either side builds BattleData from the opponent's PlayerData and the
 * Cannon array, then loads scene 2.
 */
using UnityEngine;
using Assets.Scripts.Battle;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using UnityEngine.UI;

public class LobbyManager : MonoBehaviour
{
    public GameObject CreateLobbyPanel;
    public GameObject FindLobbyPanel;

    public void CreateLobby()
    {
        BattleData.Instance.Single = false;

        // Handlers are registered before sending so that a quick server reply already finds them.
        PacketManager.Instance.RegisterPostHandler(OnLobbyCreated, OPCODE.CreateLobby);
        PacketManager.Instance.RegisterPostHandler(OnLobbyFound, OPCODE.LobbyFound);
        PacketManager.Instance.Send(OPCODE.CreateLobby);
    }

    public void CancelLobby()
    {
        // Only the CreateLobby handler is dropped here; OnLobbyFound stays registered until a
        // LobbyFound packet arrives and removes it.
        PacketManager.Instance.RemovePostHandler(OnLobbyCreated, OPCODE.CreateLobby);
        PacketManager.Instance.Send(OPCODE.CancelLobby);
    }

    public void FindLobby()
    {
        BattleData.Instance.Single = false;
        PacketManager.Instance.RegisterPostHandler(OnLobbyFound, OPCODE.LobbyFound);

        var input = FindLobbyPanel.transform.FindChild("input_field").GetComponent<InputField>();

        if (input == null)
            return;

        // An empty or non-numeric field sends nothing.
        int id;
        if (int.TryParse(input.text, out id))
            PacketManager.Instance.Send(OPCODE.JoinLobby, id);
    }

    private void OnLobbyFound(object[] args)
    {
        PacketManager.Instance.RemovePostHandler(OnLobbyFound, OPCODE.LobbyFound);

        BattleData.Create(new[]
        {
            BattleData.Instance.Data, (PlayerData) args[0]
        }, (Cannon[]) args[1]);

        TaskExecutor.Instance.ScheduleTask(() =>
        {
            Application.LoadLevel(2);
        });
    }

    private void OnLobbyCreated(object[] args)
    {            
        // args[0] is shown as text under your_id/id; FindLobby sends JoinLobby with a number
        // parsed from its input field.
        TaskExecutor.Instance.ScheduleTask(() =>
        {
            CreateLobbyPanel.transform
                .FindChild("your_id").transform
                .FindChild("id").GetComponent<Text>().text = args[0].ToString();
        });
    }
}
