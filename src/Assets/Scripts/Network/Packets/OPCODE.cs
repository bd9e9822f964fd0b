namespace Assets.Scripts.Network.Packets
{
    /// <summary>
    /// First byte of every message between the client and the server.
    /// </summary>
    public enum OPCODE : byte
    {
        Authorization,
        CreateLobby,
        CancelLobby,
        JoinLobby,
        LobbyFound,
        StartMatchmaking,
        StopMatchmaking,
        MatchFound,
        LoadingCallback,
        StartBattle,
        GatlingShoot,
        CannonShoot,
        CannonCrash,
        GetTimeline,
        CloudAppear,
        CloudHide,
        LightningStrike,
        MonsterAppears,
        MonsterShoot,
        GetBattleResult,
        LeaveBattle
    }
}
