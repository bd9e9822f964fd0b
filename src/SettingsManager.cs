/// <summary>
/// Sound settings. Music and SFX are on until the prefs say otherwise.
/// </summary>
public static class SettingsManager
{
    public static bool FirstRun { get; set; }

    public static bool Music { get; set; } = true;

    public static bool SFX { get; set; } = true;
}
