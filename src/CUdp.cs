using System;

internal partial class CUdp : IDisposable
{
	private int iListenPort;

	private int iMsgCount;

	private int iListenWait;

	private int iRecvBuffers;

	private bool bSuccess;

	private unsafe WSAData* m_WsaData;

	private uint m_Sock;

	public unsafe CUdp(int iPort, void** phEvent)
	{
		iListenPort = iPort;
		iMsgCount = 1;
		iListenWait = 60;
		iRecvBuffers = 0;
		bSuccess = false;
		m_WsaData = null;
		m_Sock = uint.MaxValue;
		// If malloc fails, phEvent is left untouched and Listen is not called.
		WSAData* ptr = (WSAData*)Module1.malloc(400u);
		m_WsaData = ptr;
		if ((IntPtr)ptr != IntPtr.Zero)
		{
			Module1.WSAStartup(514, ptr);
			*(int*)phEvent = -1;
			Listen(phEvent);
		}
	}

	protected virtual unsafe void Dispose(bool disposing)
	{
		// Only a CUdp whose malloc succeeded started Winsock; a second Dispose finds nothing left.
		if ((IntPtr)m_WsaData != IntPtr.Zero)
		{
			if (m_Sock != uint.MaxValue)
			{
				Module1.closesocket(m_Sock);
				m_Sock = uint.MaxValue;
			}
			Module1.WSACleanup();
			Module1.free(m_WsaData);
			m_WsaData = null;
		}
	}

	public void Dispose()
	{
		Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}

	public unsafe int Read(sbyte* pcBuffer, uint dwLen)
	{
		// A failed recv returns the WSAGetLastError code negated, so a result below zero is an
		// error.
		int num = Module1.recv(m_Sock, pcBuffer, (int)dwLen, 0);
		if (num == -1)
		{
			int num2 = Module1.WSAGetLastError();
			num = -num2;
		}
		GC.KeepAlive(this);
		return num;
	}

	/// <summary>Seconds a listener waits for a message (iListenWait).</summary>
	public int ListenWait => iListenWait;

	// Binds a UDP socket to iListenPort on every local address (a logger announces itself to the
	// PC's address) and ties its read events to a new event handle, returned through phEvent.
	// On failure phEvent keeps -1 and bSuccess stays false.
	private unsafe void Listen(void** phEvent)
	{
		m_Sock = Module1.socket(2, 2, 17);
		if (m_Sock != uint.MaxValue)
		{
			sockaddr_in addr = default(sockaddr_in);
			addr.sin_family = 2;
			addr.sin_port = Module1.htons((ushort)iListenPort);
			addr.sin_addr = 0;
			if (Module1.bind(m_Sock, &addr, sizeof(sockaddr_in)) == 0)
			{
				void* hEvent = Module1.WSACreateEvent();
				if (Module1.WSAEventSelect(m_Sock, hEvent, Module1.FD_READ) == 0)
				{
					*phEvent = hEvent;
					bSuccess = true;
				}
			}
		}
		GC.KeepAlive(this);
	}
}
