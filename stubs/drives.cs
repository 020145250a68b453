// Stand-in for the Windows drive and format calls Erase Disk makes (GetLogicalDriveStringsA,
// GetDriveTypeA from kernel32, FormatEx from fmifs.dll). The drives are "/" (fixed) and, when
// the environment variable REM_APP_CARD names an existing folder, that folder as the one
// removable card. Formatting the card empties the folder (files and subfolders).
using System;
using System.IO;

internal partial class Module1
{
	internal const uint DRIVE_NO_ROOT_DIR = 1, DRIVE_REMOVABLE = 2, DRIVE_FIXED = 3;
	internal const int FMIFS_REMOVABLE = 0x0B;
	internal const int FMIFS_PROGRESS = 0, FMIFS_DONE = 11;

	/// <summary>The format callback: Command, SubAction, ActionInfo (a percent for PROGRESS, a BOOLEAN for DONE); FALSE stops.</summary>
	internal unsafe delegate byte PFMIFSCALLBACK(int Command, uint SubAction, void* ActionInfo);

	/// <summary>The card folder's root ("/path/"), or null when the setting names no folder.</summary>
	private static string CardRoot()
	{
		string dir = Environment.GetEnvironmentVariable("REM_APP_CARD");
		if (string.IsNullOrEmpty(dir) || !Directory.Exists(dir))
			return null;
		return Path.GetFullPath(dir).TrimEnd('/') + "/";
	}

	/// <summary>Each root followed by a nul, then a final nul; returns the length without the final nul, or the size needed when the buffer is too small.</summary>
	internal static unsafe uint GetLogicalDriveStringsA(uint nBufferLength, sbyte* lpBuffer)
	{
		string card = CardRoot();
		string all = card == null || card == "/" ? "/\0" : "/\0" + card + "\0";
		byte[] bytes = System.Text.Encoding.Default.GetBytes(all);
		if (nBufferLength < bytes.Length + 1)
			return (uint)bytes.Length + 1;
		for (int i = 0; i < bytes.Length; i++)
			lpBuffer[i] = (sbyte)bytes[i];
		lpBuffer[bytes.Length] = 0;
		return (uint)bytes.Length;
	}

	internal static unsafe uint GetDriveTypeA(sbyte* lpRootPathName)
	{
		string root = new string(lpRootPathName);
		if (root == CardRoot())
			return DRIVE_REMOVABLE;
		return root == "/" ? DRIVE_FIXED : DRIVE_NO_ROOT_DIR;
	}

	/// <summary>Formats the card: deletes each entry of its folder, reporting progress; a callback answering FALSE stops it.</summary>
	internal static unsafe void FormatEx(char* DriveRoot, int MediaType, char* FileSystem, char* Label, byte QuickFormat, uint ClusterSize, PFMIFSCALLBACK Callback)
	{
		string root = new string(DriveRoot);
		byte ok = 0;
		if (root == CardRoot() && MediaType == FMIFS_REMOVABLE)
		{
			try
			{
				string[] entries = Directory.GetFileSystemEntries(root);
				for (int i = 0; i < entries.Length; i++)
				{
					if (Directory.Exists(entries[i]))
						Directory.Delete(entries[i], true);
					else
						File.Delete(entries[i]);
					uint percent = (uint)((i + 1) * 100 / entries.Length);
					if (Callback(FMIFS_PROGRESS, 0, &percent) == 0)
						return;
				}
				ok = 1;
			}
			catch (IOException) { }
			catch (UnauthorizedAccessException) { }
		}
		Callback(FMIFS_DONE, 0, &ok);
	}
}
