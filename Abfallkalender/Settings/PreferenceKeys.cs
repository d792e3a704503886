namespace Abfallkalender
{
    /// <summary>
    /// Keys of the values kept in Preferences.
    /// </summary>
    public static class PreferenceKeys
    {
        public const string WASTE_TYPES = "WasteTypes";
    }
}
