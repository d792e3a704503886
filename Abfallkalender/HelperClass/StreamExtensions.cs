using System;
using System.IO;
using Xamarin.Essentials;

namespace Abfallkalender.HelperClass
{
    public static class StreamExtensions
    {
        /// <summary>
        /// Rewinds first, so the whole stream is encoded whatever its position; it must be seekable
        /// and report Length.
        /// </summary>
        public static string ConvertToBase64(this Stream stream)
        {
            byte[] bytes = new byte[stream.Length];
            stream.Seek(0, SeekOrigin.Begin);
            // Read may return fewer bytes than asked for, so it is called until the buffer is full.
            int read = 0;
            while (read < bytes.Length)
            {
                int got = stream.Read(bytes, read, bytes.Length - read);
                if (got == 0) break;
                read += got;
            }
            return Convert.ToBase64String(bytes);
        }
    }
}
