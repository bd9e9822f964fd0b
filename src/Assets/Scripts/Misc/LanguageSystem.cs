namespace Assets.Scripts.Misc
{
    /// <summary>
    /// The game's languages; the prefs store English as 0 and Russian as 1.
    /// </summary>
    public static class LanguageSystem
    {
        public enum Language
        {
            English,
            Russian
        }
    }
}
