using System.Runtime.InteropServices;

/// <summary>The link timeout: failed polls so far, the most allowed, whether it is on.</summary>
[StructLayout(LayoutKind.Sequential, Size = 20)]
public struct Counter
{
	public int m_nFails;
	public int m_nMax;
	public int m_nTimeout;
	public int m_nTotal;
	public int m_nSpare;
}
