using System.Runtime.InteropServices;

/// <summary>One TCP connection: the socket (-1 when none) and its Winsock start-up data.</summary>
[StructLayout(LayoutKind.Sequential, Size = 404)]
public struct net
{
	public int m_Socket;
	public WSAData m_WsaData;
}
