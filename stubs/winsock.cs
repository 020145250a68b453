// Stand-in for Winsock 2: socket handles are small numbers over .NET sockets, event handles are
// small numbers, and the network events are found by polling. Error codes are Winsock's.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, Size = 16)]
public unsafe struct sockaddr_in
{
	public short sin_family;
	public ushort sin_port;		// network order
	public uint sin_addr;		// network order
	public fixed byte sin_zero[8];
}

internal partial class Module1
{
	internal const int WSAENOTSOCK = 10038, WSAECONNRESET = 10054, WSANOTINITIALISED = 10093;
	internal const int FD_READ = 1, FD_CLOSE = 32;
	internal const int FIONREAD = 0x4004667f;
	internal const uint WSA_WAIT_TIMEOUT = 258u;

	private class ws_socket
	{
		public Socket sock;
		public int events;		// what WSAEventSelect asked for
		public int ev;			// the event handle it signals
		public bool close_told;
	}

	private static readonly Dictionary<uint, ws_socket> ws_sockets = new Dictionary<uint, ws_socket>();
	private static uint ws_next_socket = 100;
	private static int ws_next_event = 1;
	private static int ws_started;
	[ThreadStatic] private static int ws_last_error;

	internal static unsafe int WSAStartup(int version, WSAData* data)
	{
		data->wVersion = (ushort)version;
		data->wHighVersion = 0x202;
		System.Threading.Interlocked.Increment(ref ws_started);
		return 0;
	}

	internal static int WSACleanup()
	{
		System.Threading.Interlocked.Decrement(ref ws_started);
		return 0;
	}

	internal static int WSAGetLastError() { return ws_last_error; }

	private static ws_socket ws_find(uint s)
	{
		lock (ws_sockets)
		{
			ws_socket w;
			if (ws_sockets.TryGetValue(s, out w))
				return w;
		}
		ws_last_error = WSAENOTSOCK;
		return null;
	}

	private static int ws_fail(SocketException ex)
	{
		ws_last_error = (int)ex.SocketErrorCode;
		return -1;
	}

	/// <summary>AF_INET 2; SOCK_STREAM 1, SOCK_DGRAM 2.</summary>
	internal static uint socket(int af, int type, int protocol)
	{
		if (ws_started <= 0)
		{
			ws_last_error = WSANOTINITIALISED;
			return uint.MaxValue;
		}
		// af and protocol are ignored, unlike Winsock: every handle is an IPv4 socket, UDP when
		// type is 2 and TCP otherwise.
		var w = new ws_socket { sock = new Socket(AddressFamily.InterNetwork, type == 2 ? SocketType.Dgram : SocketType.Stream, type == 2 ? ProtocolType.Udp : ProtocolType.Tcp) };
		lock (ws_sockets)
		{
			ws_sockets[ws_next_socket] = w;
			return ws_next_socket++;
		}
	}

	internal static unsafe uint inet_addr(sbyte* cp)
	{
		IPAddress a;
		if (cp == null || !IPAddress.TryParse(new string(cp), out a) || a.AddressFamily != AddressFamily.InterNetwork)
			return uint.MaxValue;
		return BitConverter.ToUInt32(a.GetAddressBytes(), 0);
	}

	internal static ushort htons(ushort v) { return (ushort)((v >> 8) | (v << 8)); }

	private static unsafe IPEndPoint ws_endpoint(sockaddr_in* name)
	{
		return new IPEndPoint(new IPAddress(name->sin_addr), htons(name->sin_port));
	}

	internal static unsafe int connect(uint s, sockaddr_in* name, int namelen)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		try
		{
			w.sock.Connect(ws_endpoint(name));
			return 0;
		}
		catch (SocketException ex) { return ws_fail(ex); }
	}

	internal static unsafe int bind(uint s, sockaddr_in* name, int namelen)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		try
		{
			// Winsock's bind leaves SO_REUSEADDR alone; this stub sets it before every bind.
			w.sock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
			w.sock.Bind(ws_endpoint(name));
			return 0;
		}
		catch (SocketException ex) { return ws_fail(ex); }
	}

	internal static int closesocket(uint s)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		lock (ws_sockets)
			ws_sockets.Remove(s);
		w.sock.Close();
		return 0;
	}

	internal static unsafe int recv(uint s, sbyte* buf, int len, int flags)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		try
		{
			// flags is ignored here and in send, unlike Winsock, so MSG_PEEK and MSG_OOB have no
			// effect.
			var data = new byte[len];
			int n = w.sock.Receive(data, 0, len, SocketFlags.None);
			Marshal.Copy(data, 0, (IntPtr)buf, n);
			return n;
		}
		catch (SocketException ex) { return ws_fail(ex); }
		catch (ObjectDisposedException) { ws_last_error = WSAENOTSOCK; return -1; }
	}

	internal static unsafe int send(uint s, sbyte* buf, int len, int flags)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		try
		{
			var data = new byte[len];
			Marshal.Copy((IntPtr)buf, data, 0, len);
			return w.sock.Send(data, 0, len, SocketFlags.None);
		}
		catch (SocketException ex) { return ws_fail(ex); }
		catch (ObjectDisposedException) { ws_last_error = WSAENOTSOCK; return -1; }
	}

	/// <summary>FIONREAD gives the bytes that can be read without blocking.</summary>
	internal static unsafe int ioctlsocket(uint s, int cmd, uint* argp)
	{
		// cmd is ignored, so every command answers as FIONREAD does, where Winsock fails on
		// commands it does not support.
		var w = ws_find(s);
		if (w == null)
			return -1;
		*argp = (uint)w.sock.Available;
		return 0;
	}

	internal static unsafe void* WSACreateEvent()
	{
		return (void*)System.Threading.Interlocked.Increment(ref ws_next_event);
	}

	/// <summary>Ties the socket's events to hEvent and makes the socket non-blocking, as Winsock does.</summary>
	internal static unsafe int WSAEventSelect(uint s, void* hEvent, int lNetworkEvents)
	{
		var w = ws_find(s);
		if (w == null)
			return -1;
		w.events = lNetworkEvents;
		w.ev = (int)hEvent;
		w.sock.Blocking = false;
		return 0;
	}

	private static int ws_pending(ws_socket w)
	{
		int found = 0;
		try
		{
			if (w.sock.Poll(0, SelectMode.SelectRead))
			{
				if (w.sock.Available > 0 || w.sock.SocketType == SocketType.Dgram)
					found |= FD_READ;
				else if (!w.close_told)
					found |= FD_CLOSE;
			}
		}
		catch (SocketException) { found |= w.close_told ? 0 : FD_CLOSE; }
		catch (ObjectDisposedException) { }
		return found & w.events;
	}

	/// <summary>Reports the events pending on the socket; a closed connection is told once.</summary>
	internal static unsafe int WSAEnumNetworkEvents(uint s, void* hEvent, _WSANETWORKEVENTS* lpNetworkEvents)
	{
		var w = ws_find(s);
		// hEvent is ignored and iErrorCode is never written; Winsock resets the event and fills
		// the error codes.
		lpNetworkEvents->lNetworkEvents = 0;
		if (w == null)
			return -1;
		int found = ws_pending(w);
		if ((found & FD_CLOSE) != 0)
			w.close_told = true;
		lpNetworkEvents->lNetworkEvents = found;
		return 0;
	}

	/// <summary>Waits until a socket tied to one of the events has something pending, or the timeout.</summary>
	internal static unsafe uint WSAWaitForMultipleEvents(uint cEvents, void** lphEvents, bool fWaitAll, uint dwTimeout, bool fAlertable)
	{
		var start = DateTime.UtcNow;
		for (;;)
		{
			// fWaitAll and fAlertable are ignored: this returns the index of the first event with
			// a pending socket, even where Winsock would wait for all.
			for (uint i = 0; i < cEvents; i++)
			{
				ws_socket[] all;
				lock (ws_sockets)
					all = new List<ws_socket>(ws_sockets.Values).ToArray();
				foreach (var w in all)
					if (w.ev == (int)lphEvents[i] && ws_pending(w) != 0)
						return i;
			}
			if ((DateTime.UtcNow - start).TotalMilliseconds >= dwTimeout)
				return WSA_WAIT_TIMEOUT;
			System.Threading.Thread.Sleep(10);
		}
	}
}
