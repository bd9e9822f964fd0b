namespace Assets.Scripts.Misc
{
    /// <summary>
    /// Country names by id. Flag and emblem sprites carry the names upper-cased.
    /// </summary>
    public static class CountryManager
    {
        private static readonly string[] Names = { "Russia", "Germany", "France", "Britain", "America" };

        public static string GetName(int id)
        {
            return Names[id];
        }
    }
}
