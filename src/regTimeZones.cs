using System.Runtime.InteropServices;

/// <summary>A time zone: its display name, then its TIME_ZONE_INFORMATION (the bias at 24).</summary>
[StructLayout(LayoutKind.Sequential, Size = 196)]
public struct regTimeZones
{
	public std.basic_string display;
	public _TIME_ZONE_INFORMATION tzi;
}
