using System.Runtime.InteropServices;

/// <summary>A file: its handle in Module1's file table (0 when closed), its open mode, its path.</summary>
[StructLayout(LayoutKind.Explicit, Size = 64)]
public struct CFile
{
	[FieldOffset(0)] public int handle;
	[FieldOffset(4)] public int mode;
}

/// <summary>A WAV file: the CFile, the RIFF header 64, chunks 84/92, buffer 112, mode 116, format 120, data 144.</summary>
[StructLayout(LayoutKind.Sequential, Size = 152)]
public struct CWavFile
{
	[StructLayout(LayoutKind.Sequential, Size = 24)]
	public struct structWaveHdr { }
}

/// <summary>The reader of a session's description file: a CFile, then the count of tags read at 64.</summary>
[StructLayout(LayoutKind.Sequential, Size = 68)]
public struct CSessParse { }
