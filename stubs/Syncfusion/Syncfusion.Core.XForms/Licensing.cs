// Stand-in for Syncfusion.Licensing.SyncfusionLicenseProvider (Syncfusion.Core.XForms): keeps the key, never validates it.
namespace Syncfusion.Licensing
{
    public static class SyncfusionLicenseProvider
    {
        /// <summary>The key last registered, kept as given. No check is made and none is passed.</summary>
        internal static string RegisteredKey { get; private set; }

        public static void RegisterLicense(string licenseKey) => RegisteredKey = licenseKey;
    }
}
