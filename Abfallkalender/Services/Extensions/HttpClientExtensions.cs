/*
 * Adds fluent helpers to HttpClient for bearer authentication, chunked transfer and JSON calls.
 * Get, Post and their decompressing variants all send to client.BaseAddress, so the caller must
 * set the full endpoint as BaseAddress before calling. On success each one deserializes the
 * response body with Json.NET, and on any non-success status it returns default(T). The
 * decompressing variants first unpack a Base64, length-prefixed GZip payload.
 */
using System;
using System.IO;
using System.Text;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Abfallkalender.Services.Extensions
{
	public static class HttpClientExtensions
	{
		const string MimeTypeJson = "application/json";

		static StringContent AddJsonBody(string json)
		{
			return new StringContent(json, Encoding.UTF8, MimeTypeJson);
		}

		/// <summary>
		/// Sets the bearer header on the client's default headers, so it stays on every later
		/// request until replaced; returning the client allows chaining.
		/// </summary>
		public static HttpClient Authenticate(this HttpClient client, string token)
		{
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
			return client;
		}

		/// <summary>
		/// Uses the access token held by SessionService at the moment of the call; later token
		/// changes need another call.
		/// </summary>
		public static HttpClient Authenticate(this HttpClient client)
		{
			client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", SessionService.AccessToken);
			return client;
		}

		public static async Task<T> Get<T>(this HttpClient client)
		{
			using (HttpResponseMessage response = await client.GetAsync(client.BaseAddress))
			{
				if (response.IsSuccessStatusCode)
					return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
				else return default(T);
			}
		}

		/// <summary>
		/// Expects Base64 text whose first four bytes give the uncompressed length, read by
		/// BitConverter in the machine's byte order, followed by the GZip stream. For example, a
		/// prefix of 0x10 0x00 0x00 0x00 on a little-endian device gives a 16-byte buffer.
		/// </summary>
		static async Task<string> Decompress(string compressedText)
		{
			byte[] gZipBuffer = Convert.FromBase64String(compressedText);
			using (var memoryStream = new MemoryStream())
			{

				int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
				memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

				var buffer = new byte[dataLength];
				// Rewinds the stream just written to, so GZipStream reads from the start.
				memoryStream.Position = 0;
				using (var gZipStream = new System.IO.Compression.GZipStream(memoryStream, System.IO.Compression.CompressionMode.Decompress))
				{
					int offset = 0;
					int read;
					// Read may return fewer bytes than requested, so the loop keeps reading until
					// the buffer is full or the stream ends.
					while (offset < buffer.Length && (read = gZipStream.Read(buffer, offset, buffer.Length - offset)) > 0)
						offset += read;
				}

				// Decodes the whole buffer as UTF-8, with its size taken from the prefix rather
				// than from the number of bytes read.
				return Encoding.UTF8.GetString(buffer, 0, buffer.Length);
			}
		}

		public static async Task<T> GetDecompressData<T>(this HttpClient client)
		{
			using (HttpResponseMessage response = await client.GetAsync(client.BaseAddress))
			{
				if (response.IsSuccessStatusCode)
					return JsonConvert.DeserializeObject<T>(await Decompress(await response.Content.ReadAsStringAsync()));
				else return default(T);
			}
		}

		public static async Task<T> Post<T>(this HttpClient client, object obj = null)
		{
			string serialized = string.Empty;
			if (obj != null)
				serialized = JsonConvert.SerializeObject(obj);
			else serialized = string.Empty;
			// A null obj sends the POST with no content at all rather than an empty JSON body.
			using (HttpResponseMessage response = await client.PostAsync(client.BaseAddress, string.IsNullOrEmpty(serialized) ? null : AddJsonBody(serialized)))
			{
				if (response.IsSuccessStatusCode)
					return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
				else return default(T);
			}
		}

		public static async Task<T> PostDecompressData<T>(this HttpClient client, object obj = null)
		{
			string serialized = string.Empty;
			if (obj != null)
				serialized = JsonConvert.SerializeObject(obj);
			else serialized = string.Empty;
			// Handles the request body the same way as Post, but unpacks the response through
			// Decompress before deserializing it.
			using (HttpResponseMessage response = await client.PostAsync(client.BaseAddress, string.IsNullOrEmpty(serialized) ? null : AddJsonBody(serialized)))
			{
				if (response.IsSuccessStatusCode)
					return JsonConvert.DeserializeObject<T>(await Decompress(await response.Content.ReadAsStringAsync()));
				else return default(T);
			}
		}

		public static HttpClient SetTransferEncodingChunked(
			this HttpClient client, bool isChunked)
		{
			// Changes the client's default headers, so every later request on this client uses the
			// chosen setting.
			client.DefaultRequestHeaders.TransferEncodingChunked = isChunked;
			return client;
		}
	}
}
