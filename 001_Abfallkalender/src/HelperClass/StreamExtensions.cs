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
            stream.Read(bytes, 0, (int)stream.Length);
            string base64 = Convert.ToBase64String(bytes);

            return base64;
        }
    }
}
