using System.Runtime.InteropServices;

/// <summary>A session's description, as CSessParse reads it from the card.</summary>
[StructLayout(LayoutKind.Sequential)]
public struct CSessionInfo
{
	public structSessInfo info;

	[StructLayout(LayoutKind.Sequential)]
	public unsafe struct structSessInfo
	{
		public fixed sbyte name[32];
		public _SYSTEMTIME start;
		public int duration;
		public int sample_rate;
		public int records;
	}
}
