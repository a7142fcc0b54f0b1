using System;
using System.IO;
using System.Text.RegularExpressions;

namespace Mice.Utility.StringUtils;
/// <summary>
/// Static class containing auxiliary methods used for IO/String related operations
/// </summary>
internal static class IOStringHelper
{
	/// <summary>
	/// The first branch replaces a trailing run of dots, together with any invalid characters just
	/// before them, by one underscore; the second collapses each run of invalid characters into one
	/// underscore.
	/// </summary>
	private static Regex fileNameRegex = new Regex(String.Format("([{0}]*\\.+$)|([{0}]+)", Regex.Escape(new string(Path.GetInvalidFileNameChars()))), RegexOptions.Compiled);

	/// <summary>
	/// Replaces all illegal filename characters in filename with '_'.
	/// </summary>
	/// <param name="name"> The filename. </param>
	/// <returns> The filename with no illegal characters. </returns>
	public static string MakeValidFileName(string name)
	{
		// For example "a:b*c." becomes "a_b_c_".
		return fileNameRegex.Replace(name, "_");
	}
}
