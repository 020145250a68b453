using System.Runtime.InteropServices;

namespace vcnet
{
	/// <summary>The sweep's frequencies, their bands (1 for 1/1, 3 for 1/3 octave) and the levels measured at them: three float vectors of 12 bytes.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 36)]
	public struct CFreqTable
	{
		public std.float_vector freqs;
		public std.float_vector bands;
		public std.float_vector levels;
	}
}
