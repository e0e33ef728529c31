using System;
using System.Security.Cryptography;
using System.Text;

namespace Dispatcher.Controls.Helpers
{
	/// <summary>
	/// Protects what the client types into an input: with a public key (the XML form of an RSA
	/// key, as the server hands it) the text is encrypted with it (PKCS#1 v1.5) and returned as
	/// base64; without a key, or for empty text, the text is returned as it is.
	/// </summary>
	public static class TextDataEncoder
	{
		public static string EncodeData(string text, string publicKey)
		{
			if (string.IsNullOrEmpty(publicKey) || string.IsNullOrEmpty(text))
			{
				return text;
			}

			using (var rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(publicKey);
				var encrypted = rsa.Encrypt(Encoding.UTF8.GetBytes(text), false);
				return Convert.ToBase64String(encrypted);
			}
		}
	}
}
