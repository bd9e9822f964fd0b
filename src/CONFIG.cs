/// <summary>
/// Build settings: the free build shows interstitials; the game's server is on this machine unless
/// set otherwise.
/// </summary>
public static class CONFIG
{
    public const bool PRO = false;

    public static string ServerHost { get; set; } = "localhost";

    public static int ServerPort { get; set; } = 14242;
}
