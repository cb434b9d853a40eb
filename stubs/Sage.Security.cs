// Stand-in for the outside library Sage.Security: the encoding that COM clients use to hand in
// passwords, written from its callers.
using System;
using System.Text;

namespace Sage.Security
{
	/// <summary>
	/// Encodes and decodes keys handed between processes.
	/// </summary>
	public sealed class StringEncoder
	{
		private StringEncoder()
		{
		}

		/// <summary>
		/// Encodes a key as Base64 of its UTF-8 bytes.
		/// </summary>
		public static string EncodeKey(string key)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(key));
		}

		/// <summary>
		/// Decodes a key that EncodeKey encoded.
		/// </summary>
		public static string DecodeKey(string encodedKey)
		{
			return Encoding.UTF8.GetString(Convert.FromBase64String(encodedKey));
		}
	}
}
