using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Mice.Forms;

namespace Mice.Utility.UI;

/// <summary>
/// Helper class for displaying message dialoges
/// </summary>
internal static class Dialog
{
	/// <summary>
	/// Global switch to turn dialoges on or off
	/// </summary>
	public static bool Quiet = false;

	/// <summary>
	/// Displays a messagebox
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	public static void Message(string title, string message)
	{
		// Quiet suppresses only plain messages; Ask, AskYesNoCancel, the file dialogs and license
		// notices still show.
		if (!Dialog.Quiet)
		{
			DialogForm dlg = new(title, message);
			dlg.ShowDialog();
		}
	}

	/// <summary>
	/// Asks a yes or no question
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	/// <returns></returns>
	public static bool Ask(string title, string message, string trueOption = null, string falseOption = null)
	{
		// Missing button captions fall back to "YES" and "NO"; only a DialogResult.OK result
		// counts as yes.
		DialogForm dlg = new DialogForm(title, message, trueOption ?? "YES", falseOption == null ? "NO" : falseOption);
		return dlg.ShowDialog() == DialogResult.OK;
	}

	/// <summary>
	/// Asks a yes, no or cancel question
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	/// <returns></returns>
	public static DialogResult AskYesNoCancel(string title, string message, string yesOption, string noOption, string cancelOption)
	{
		DialogForm dlg = new DialogForm(title, message, yesOption, noOption, cancelOption);
		// Returns the form's raw result, so callers must know which DialogResult each of the three
		// buttons produces.
		return dlg.ShowDialog();
	}

	/// <summary>
	/// Opens a save file dialog
	/// </summary>
	/// <param name="fileEndings"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool SaveFile(string[] fileEndings, out FileInfo fi)
	{

		var sfd = new XtraSaveFileDialog();
		string filterstring = "";
		foreach (string fileEnding in fileEndings)
		{
			// Normalises "*.PNG", ".png" and "png" alike to "png", giving the filter entry "PNG
			// (*.png)|*.png|".
			string ouputType = fileEnding.Replace("*", "").Replace(".", "").Trim().ToLower();
			filterstring += ouputType.ToUpper() + " (*." + ouputType + ")|*." + ouputType + "|";
		}
		// The catch-all entry is always appended, so an empty ending list still produces a usable
		// filter.
		sfd.Filter = filterstring + "All Files(*.*) | *.*";
		// FilterIndex is 1-based, so the first listed ending is preselected, or "All Files" when
		// none were given.
		sfd.FilterIndex = 1;
		if (sfd.ShowDialog() != DialogResult.OK)
		{
			fi = null;
			return false;
		}
		// The returned file need not exist yet.
		fi = new FileInfo(sfd.FileName);
		return true;
	}

	/// <summary>
	/// Selects a folder
	/// </summary>
	/// <param name="folder"></param>
	/// <param name="title"></param>
	/// <returns></returns>
	public static bool SelectFolder(out string folder, string title = null)
	{
		using (var dialog = new XtraFolderBrowserDialog
		{
			DialogStyle = DevExpress.Utils.CommonDialogs.FolderBrowserDialogStyle.Wide,
			Title = "Select Folder"
		})
		{
			// A null title keeps the default "Select Folder" caption.
			if (title != null)
			{
				dialog.Title = title;
			}
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				folder = dialog.SelectedPath;
				return true;
			}
			// Folder is null whenever the dialog is not confirmed.
			folder = null;
			return false;
		}
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fileEnding"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFiles(string fileEnding, out List<FileInfo> fi)
	{
		return OpenFiles(new string[] { fileEnding }, out fi);
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fileEndings"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFiles(string[] fileEndings, out List<FileInfo> fi)
	{
		return OpenFiles(fileEndings, out fi, true);
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fileEnding"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFile(string fileEnding, out FileInfo fi)
	{
		if (OpenFiles(new string[] { fileEnding }, out var fn, false))
		{
			// Multiselect is off, so a confirmed dialog yields exactly one file.
			fi = fn[0];
			return true;
		}
		fi = null;
		return false;
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fileEndings"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFile(string[] fileEndings, out FileInfo fi)
	{
		if (OpenFiles(fileEndings, out var fn, false))
		{
			fi = fn[0];
			return true;
		}
		fi = null;
		return false;
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFile(out FileInfo fi)
	{
		// No endings means the filter offers only "All Files".
		if (OpenFiles(new string[] { }, out var fn, false))
		{
			fi = fn[0];
			return true;
		}
		fi = null;
		return false;
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool OpenFiles(out List<FileInfo> fi)
	{
		if (OpenFiles(new string[] { }, out var fn, true))
		{
			fi = fn;
			return true;
		}
		fi = null;
		return false;
	}

	/// <summary>
	/// Opens a file dialog
	/// </summary>
	/// <param name="fileEndings"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	private static bool OpenFiles(string[] fileEndings, out List<FileInfo> fi, bool multiselect)
	{
		var ofd = new XtraOpenFileDialog();
		// Replaced by null on cancel, so callers must check the return value before using the
		// list.
		fi = new List<FileInfo>();
		string filterstring = "";
		foreach (string fileEnding in fileEndings)
		{
			// Same normalisation as SaveFile, giving entries such as "PNG (*.png)|*.png|".
			string ouputType = fileEnding.Replace("*", "").Replace(".", "").Trim().ToLower();
			filterstring += ouputType.ToUpper() + " (*." + ouputType + ")|*." + ouputType + "|";
		}
		ofd.Filter = filterstring + "All Files(*.*) | *.*";
		ofd.FilterIndex = 1;
		ofd.Multiselect = multiselect;
		if (ofd.ShowDialog() != DialogResult.OK)
		{
			fi = null;
			return false;
		}
		// FileNames holds one entry when multiselect is off.
		foreach (string fn in ofd.FileNames)
		{
			fi.Add(new FileInfo(fn));
		}
		return true;

	}

	/// <summary>
	/// Opens a save file dialog
	/// </summary>
	/// <param name="fileEnding"></param>
	/// <param name="fi"></param>
	/// <returns></returns>
	public static bool SaveFile(string fileEnding, out FileInfo fi)
	{
		return SaveFile(new string[] { fileEnding }, out fi);
	}

	/// <summary>
	/// Displays a messagebox licensing information
	/// </summary>
	/// <param name="title"></param>
	/// <param name="message"></param>
	public static void LicenseNotice(string title, string message)
	{
		var dlg = new LicenseNoticeForm(title, message);
		dlg.ShowDialog();
	}

	/// <summary>
	/// Displays a messagebox licensing information
	/// </summary>
	/// <param name="message"></param>
	public static void LicenseNotice(string message)
	{
		var dlg = new LicenseNoticeForm(message);
		dlg.ShowDialog();
	}

	/// <summary>
	/// Asks for a string
	/// </summary>
	/// <param name="title"></param>
	/// <param name="currentString"></param>
	/// <param name="newString"></param>
	/// <returns></returns>
	public static bool AskForString(string title, string currentString, out string newString)
	{
		var dlg = new GetStringForm(title, currentString);
		var res = dlg.ShowDialog();
		if (res == DialogResult.OK)
		{
			// Whitespace is trimmed; an empty result still returns true.
			newString = dlg.NewName.Trim();
			return true;
		}
		newString = null;
		return false;
	}
}
