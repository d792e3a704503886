/*
 * Shares one ConnectionTester through the static Instance property, which creates it on first
 * access. The instance holds an online flag that callers set and read, a public cancellation token
 * source, and the interval between connection checks, which the constructor sets once.
 */
using System;
using System.Threading;

namespace Abfallkalender.Services
{
    public sealed class ConnectionTester
    {
        static ConnectionTester _instance;
        bool _isOnline;

        public TimeSpan TimeForCheckConnection { get; private set; }

        public CancellationTokenSource tokenSource = new CancellationTokenSource();

        public ConnectionTester()
        {
            try
            {
             // The interval is 30 minutes; only the catch branch uses one minute. The private
             // setter means no outside code can change it.
             TimeForCheckConnection = TimeSpan.FromMinutes(30);
            }
            catch (Exception e)
            {
                TimeForCheckConnection = TimeSpan.FromMinutes(1);
                
            }
            
        }
        public static ConnectionTester Instance
        {
            get
            {
                if (_instance == null)
                {
                    return _instance = new ConnectionTester();
                }
                return _instance;
            }
        }
        /// <summary>
        /// Stores whatever callers assign; nothing in this class tests the connection itself.
        /// </summary>
        public bool IsOnline
        {
            get
            {
                return _isOnline;
            }
            set
            {
                _isOnline = value;
            }
        }
    }
}
