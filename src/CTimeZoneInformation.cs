using System.Runtime.InteropServices;

/// <summary>
/// The system's time zones, as a list of regTimeZones ordered by GMT offset: built by
/// Module1.TimeZoneInformationInit, freed by Module1.TimeZoneInformationDestroy (Module1.TimeZones.cs).
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 8)]
public struct CTimeZoneInformation
{
	public std.zone_list zones;
}
