// Stand-in for the Windows SDK headers: the structures the decompiled code passes to Win32 and Winsock.
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
public struct _SYSTEMTIME
{
	public ushort wYear, wMonth, wDayOfWeek, wDay, wHour, wMinute, wSecond, wMilliseconds;
}

[StructLayout(LayoutKind.Sequential, Size = 172)]
public unsafe struct _TIME_ZONE_INFORMATION
{
	public int Bias;
	public fixed char StandardName[32];
	public _SYSTEMTIME StandardDate;
	public int StandardBias;
	public fixed char DaylightName[32];
	public _SYSTEMTIME DaylightDate;
	public int DaylightBias;
}

[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _FILETIME { public uint dwLowDateTime, dwHighDateTime; }
[StructLayout(LayoutKind.Sequential, Size = 16)] public struct _GUID { }
[StructLayout(LayoutKind.Sequential, Size = 8)] public struct _EXCEPTION_POINTERS { }
[StructLayout(LayoutKind.Sequential, Size = 80)] public struct EHExceptionRecord { }
[StructLayout(LayoutKind.Sequential, Size = 4)] public struct HWND__ { }
/// <summary>
/// Only the two version fields are declared; the Windows WSADATA also holds description, status and
/// limit fields, left here as unnamed bytes.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 400)] public struct WSAData { public ushort wVersion, wHighVersion; }

[StructLayout(LayoutKind.Sequential, Size = 44)]
public unsafe struct _WSANETWORKEVENTS
{
	public int lNetworkEvents;
	public fixed int iErrorCode[10];
}
