using System.Runtime.InteropServices;

namespace vcnet
{
	/// <summary>The sweep's frequencies and their band names: three float vectors of 12 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 36)]
	public struct CFreqTable
	{
		public std.rs freqs;
		public std.rs bands;
		public std.rs levels;
	}
}
