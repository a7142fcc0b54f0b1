using System;
using System.Text;

namespace Mice.Utility;
/// <summary>
/// A class for some string help functions
/// </summary>
internal static class StringHelper
{
	/// <summary>
	/// Encodes a string to base64
	/// </summary>
	/// <param name="plainText"></param>
	/// <returns></returns>
	public static string Base64Encode(this string plainText)
	{
		// Text is encoded as UTF-8 before Base64, so "é" becomes two bytes and then four Base64
		// characters.
		return Convert.ToBase64String(Encoding.UTF8.GetBytes(plainText));
	}

	/// <summary>
	/// Decodes a string from base64
	/// </summary>
	/// <param name="base64EncodedData"></param>
	/// <returns></returns>
	public static string Base64Decode(this string base64EncodedData)
	{
		// Throws FormatException on input that is not valid Base64; the bytes are read back as
		// UTF-8 to mirror Base64Encode.
		Byte[] base64EncodedBytes = Convert.FromBase64String(base64EncodedData);
		return Encoding.UTF8.GetString(base64EncodedBytes, 0, base64EncodedBytes.Length);
	}
}
