// Stand-in for Plugin.FirebasePushNotification: a per-install token kept in a file, token-refresh and data-message events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification.Abstractions
{
    /// <summary>
    /// The plugin's interface has more members, among them OnNotificationOpened and topic Subscribe
    /// and Unsubscribe. This stub offers only these four.
    /// </summary>
    public interface IFirebasePushNotification
    {
        string Token { get; }
        Task<string> GetTokenAsync();
        event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
    }
}

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current => FirebasePushNotificationManager.Instance;
    }

    /// <summary>
    /// The token is made once per install (random) and kept in LocalApplicationData/Abfallkalender/push-token.
    /// Initialize raises OnTokenRefresh; if no handler is attached yet, the event is kept and delivered to
    /// the first handler that attaches afterwards.
    /// </summary>
    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        internal static readonly FirebasePushNotificationManager Instance = new FirebasePushNotificationManager();
        readonly object gate = new object();
        EventHandler<FirebasePushNotificationTokenEventArgs> tokenRefresh;
        bool refreshPending;

        /// <summary>Called from the Android activity; context is the activity (unused). resetToken makes a new token.</summary>
        public static void Initialize(object context, bool resetToken = false)
        {
            string token = resetToken ? Instance.NewToken() : Instance.Token;
            EventHandler<FirebasePushNotificationTokenEventArgs> handlers;
            lock (Instance.gate)
            {
                handlers = Instance.tokenRefresh;
                Instance.refreshPending = handlers == null;
            }
            handlers?.Invoke(Instance, new FirebasePushNotificationTokenEventArgs(token));
        }

        /// <summary>The host delivers a push message: OnNotificationReceived gets Data { "body": message }.</summary>
        public static void Receive(string message)
        {
            // Only a body key is filled here, whereas the plugin passes the received message's
            // data payload as Data.
            var data = new Dictionary<string, object> { ["body"] = message };
            Instance.OnNotificationReceived?.Invoke(Instance, new FirebasePushNotificationDataEventArgs(data));
        }

        static string TokenFile()
        {
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData,
                Environment.SpecialFolderOption.DoNotVerify), "Abfallkalender");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, "push-token");
        }

        string NewToken()
        {
            var bytes = new byte[32];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            // The 32 random bytes become 64 lowercase hex digits once BitConverter's dashes are
            // removed. The plugin's token is issued by Firebase instead.
            string token = BitConverter.ToString(bytes).Replace("-", "").ToLowerInvariant();
            File.WriteAllText(TokenFile(), token);
            return token;
        }

        public string Token
        {
            get
            {
                lock (gate)
                {
                    string file = TokenFile();
                    string token = File.Exists(file) ? File.ReadAllText(file).Trim() : "";
                    return token.Length > 0 ? token : NewToken();
                }
            }
        }

        public Task<string> GetTokenAsync() => Task.FromResult(Token);

        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh
        {
            add
            {
                bool deliver;
                lock (gate)
                {
                    tokenRefresh += value;
                    deliver = refreshPending;
                    refreshPending = false;
                }
                if (deliver) value?.Invoke(this, new FirebasePushNotificationTokenEventArgs(Token));
            }
            remove { lock (gate) tokenRefresh -= value; }
        }
    }
}
