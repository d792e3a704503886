/*
 * Holds one process-wide CancellationTokenSource. Current creates the holder on first access, and
 * CreateInstance replaces it, so later readers of Current get a fresh token source.
 */
using System.Threading;

namespace Abfallkalender.Services
{
    public class CancellationTaskHelper
    {
        private static CancellationTaskHelper _current;

        public static CancellationTaskHelper Current
        {
            get { return _current ?? (_current = new CancellationTaskHelper()); }
        }

        public static void CreateInstance()
        {
            _current = new CancellationTaskHelper();
        }

        public CancellationTokenSource TokenSource { get; set; } = new CancellationTokenSource();
    }
}
