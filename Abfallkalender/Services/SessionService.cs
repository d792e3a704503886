namespace Abfallkalender.Services
{
    /// <summary>
    /// Holds the bearer token that HttpClientExtensions.Authenticate sends.
    /// </summary>
    public static class SessionService
    {
        public static string AccessToken { get; set; }
    }
}
