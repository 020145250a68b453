using System;
using System.Collections.Generic;
using System.IO;

// CFile over real files: the CFile keeps a handle into this table and its open mode.
internal partial class Module1
{
	internal const int FILE_READ = 0, FILE_WRITE = 1;

	private static readonly Dictionary<int, FileStream> file_table = new Dictionary<int, FileStream>();
	private static int file_next = 1;

	private static unsafe FileStream FileOf(CFile* e)
	{
		lock (file_table)
		{
			FileStream f;
			return e->handle != 0 && file_table.TryGetValue(e->handle, out f) ? f : null;
		}
	}

	/// <summary>Constructs a closed CFile that opens in the given mode.</summary>
	internal static unsafe CFile* CFileInit(CFile* e, int mode)
	{
		e->handle = 0;
		e->mode = mode;
		return e;
	}

	/// <summary>Opens the file at path in the CFile's mode; 1 on success, 0 on failure.</summary>
	internal static unsafe int CFileOpen(CFile* e, sbyte* path)
	{
		CFileClose(e);
		try
		{
			string name = new string(path).Replace('\\', Path.DirectorySeparatorChar);
			FileStream f = e->mode == FILE_READ ? new FileStream(name, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)
				: new FileStream(name, FileMode.Create, FileAccess.Write, FileShare.Read);
			lock (file_table)
			{
				e->handle = file_next++;
				file_table[e->handle] = f;
			}
			return 1;
		}
		catch (IOException) { return 0; }
		catch (UnauthorizedAccessException) { return 0; }
	}

	/// <summary>Flushes and closes; 1 when a file was open.</summary>
	internal static unsafe int CFileClose(CFile* e)
	{
		FileStream f = FileOf(e);
		if (f == null)
			return 0;
		lock (file_table)
			file_table.Remove(e->handle);
		e->handle = 0;
		f.Dispose();
		return 1;
	}

	/// <summary>Writes count bytes; returns the bytes written.</summary>
	internal static unsafe int CFileWrite(CFile* e, sbyte* buffer, uint count)
	{
		FileStream f = FileOf(e);
		if (f == null || !f.CanWrite)
			return 0;
		var data = new byte[count];
		System.Runtime.InteropServices.Marshal.Copy((IntPtr)buffer, data, 0, (int)count);
		f.Write(data, 0, (int)count);
		return (int)count;
	}

	/// <summary>Reads up to count bytes; returns the bytes read, short at the end of the file.</summary>
	internal static unsafe int CFileRead(CFile* e, sbyte* buffer, uint count)
	{
		FileStream f = FileOf(e);
		if (f == null || !f.CanRead)
			return 0;
		var data = new byte[count];
		int got = 0, n;
		while (got < count && (n = f.Read(data, got, (int)count - got)) > 0)
			got += n;
		System.Runtime.InteropServices.Marshal.Copy(data, 0, (IntPtr)buffer, got);
		return got;
	}

	internal static unsafe int CFileRead(CFile* e, int buffer, uint count)
	{
		return CFileRead(e, (sbyte*)buffer, count);
	}

	/// <summary>Seeks to the start (origin 0), the current place (1) or the end (2); nonzero on success.</summary>
	internal static unsafe int CFileSeekToOrigin(CFile* e, uint origin)
	{
		return CFileSeek(e, 0, origin);
	}

	/// <summary>Moves by offset from the current place, or from origin.</summary>
	internal static unsafe int CFileSeek(CFile* e, int offset, uint origin = 1)
	{
		FileStream f = FileOf(e);
		if (f == null || origin > 2)
			return 0;
		f.Seek(offset, origin == 0 ? SeekOrigin.Begin : origin == 1 ? SeekOrigin.Current : SeekOrigin.End);
		return 1;
	}

	/// <summary>Nonzero while the file is open.</summary>
	internal static unsafe int CFileIsOpen(CFile* e)
	{
		return FileOf(e) != null ? 1 : 0;
	}

	/// <summary>Nonzero at the end of the file, or when it is not open.</summary>
	internal static unsafe int CFileAtEnd(CFile* e)
	{
		FileStream f = FileOf(e);
		return f == null || f.Position >= f.Length ? 1 : 0;
	}

	/// <summary>Fills a WAV header from the format: RIFF/WAVE, the format block, an empty data chunk.</summary>
	internal static unsafe void WavFillHeader(CWavFile* e, CWavFile.structWaveHdr* hdr)
	{
		byte* p = (byte*)e;
		*(int*)(p + 64) = 1179011410;	// RIFF
		*(int*)(p + 68) = 36;
		*(int*)(p + 72) = 1163280727;	// WAVE
		*(CWavFile.structWaveHdr*)(p + 120) = *hdr;
		*(int*)(p + 120) = 544501094;	// fmt
		*(int*)(p + 124) = 16;
		*(int*)(p + 144) = 1635017060;	// data
		*(int*)(p + 148) = 0;
	}
}
