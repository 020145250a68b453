using System.Runtime.InteropServices;

/// <summary>
/// The sound level meter of the conversion: samples 0, short-Leq samples 4, the 2800-bin 0.1 dB
/// histogram from 8, min 11208, max 11212, energy 11216, short energy 11220, overloads 11224/11225.
/// </summary>
[StructLayout(LayoutKind.Sequential, Size = 11228)]
public struct slm { }
