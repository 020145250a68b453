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

	protected virtual void Dispose(bool disposing)
	{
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

	// PENDING (issue 10)
	private unsafe void Listen(void** phEvent) { }
}
