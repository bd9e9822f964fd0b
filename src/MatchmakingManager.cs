/*
 * Queues the player for an online match. When the server reports one, builds BattleData from the
 * local player, the opponent's PlayerData and the Cannon array, then loads scene 2.
 */
using Assets.Scripts.Battle;
using Assets.Scripts.Network;
using Assets.Scripts.Network.Packets;
using UnityEngine;

public class MatchmakingManager : MonoBehaviour
{
    private void OnMatchFound(object[] args)
    {
        // Removing itself first means a repeated MatchFound packet creates no second battle.
        PacketManager.Instance.RemovePostHandler(OnMatchFound, OPCODE.MatchFound);

        BattleData.Create(new[]
        {
            BattleData.Instance.Data, (PlayerData) args[0]
        }, (Cannon[]) args[1]);

        TaskExecutor.Instance.ScheduleTask(() =>
        {
            Application.LoadLevel(2);
        });
    }

    public void FindMatch()
    {
        BattleData.Instance.Single = false;

        PacketManager.Instance.RegisterPostHandler(OnMatchFound, OPCODE.MatchFound);
        PacketManager.Instance.Send(OPCODE.StartMatchmaking);
    }

    public void CancelMatch()
    {
        // Dropped before StopMatchmaking is sent, so a MatchFound that arrives after cancelling
        // starts nothing.
        PacketManager.Instance.RemovePostHandler(OnMatchFound, OPCODE.MatchFound);
        PacketManager.Instance.Send(OPCODE.StopMatchmaking);
    }
}
