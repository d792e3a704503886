/*
 * Holds the server addresses, URL roots, app id, app version and default map position. The
 * constructor fills in every value, and a non-empty ABFALLKALENDER_SERVER environment variable
 * replaces both endpoints. Later, SetURL can replace only the main endpoint.
 */
namespace Abfallkalender.Settings.Implementation
{
    public class SettingsRepository
    {
        private string _ServerEndPoint;
        private string _urlRoot;
        private string _ServerEndPointCBM;
        private string _urlRootCBM;
        private string _appId;
        private string appVersion;
        public string ServerEndPoint { get { return _ServerEndPoint; } }
        public string UrlRoot { get { return _urlRoot; } }

        public string ServerEndPointCBM { get { return _ServerEndPointCBM; } }
        public string UrlRootCBM { get { return _urlRootCBM; } }

        public string AppId { get { return _appId; } }
        public bool IsActived {get; set;}
        public double DefaultLatitude {get; set;}
        public double DefaultLongitude { get; set; }
        public string AppVersion
        {
            get { return appVersion; }
            // A null value is stored as an empty string, so the getter never returns null.
            set { if(value == null) 
                    value = "";
                appVersion = value; }
        }

        public SettingsRepository()          
        {
            _ServerEndPoint = "https://cysavik.example/"; //Software server
            // The start view model builds icon URLs as endpoint + root + "/img/" with no
            // separator, so the endpoint needs its trailing slash.
            _urlRoot = "BmsAbfallkalenderBrivotec";
            DefaultLatitude = 50.099270;
            DefaultLongitude = 8.78920;
            _appId = "OF";
            AppVersion = "5.1";


            //CBM for push notification
            _ServerEndPointCBM = "https://cysavik.example/";//Production
            _urlRootCBM = "BmsAbfallkalenderNotificationWebservice";

            // ABFALLKALENDER_SERVER, when set, points both endpoints at that server.
            string server = System.Environment.GetEnvironmentVariable("ABFALLKALENDER_SERVER");
            // An empty variable leaves both endpoints as they are.
            if (!string.IsNullOrEmpty(server))
            {
                // The value is joined the same way as the default, so it also needs a trailing
                // slash.
                _ServerEndPoint = server;
                _ServerEndPointCBM = server;
            }
        }


        /// <summary>
        /// The CBM endpoint keeps its value.
        /// </summary>
        public void SetURL(string URL)
        {
            _ServerEndPoint = URL;
        }
    }
}
