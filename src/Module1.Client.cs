/*
 * Client-side networking over a socket kept in net.m_Socket, where -1 means no socket is open.
 * ConnectClient connects the msgs object's embedded client through NetConnectWithEvent and then
 * sends the password, while CleanClient and GetNetworkEvents forward to the net routines on that
 * same client. NetReceive and NetSend loop until the whole buffer has moved and return a negative
 * Winsock error code on failure. NetClean and NetDestroy close the socket, call WSACleanup and
 * reset the sentinel, so a second call does nothing. MessageSize maps message ids to fixed byte
 * counts.
 */
using System.Runtime.InteropServices;

internal partial class Module1
{
	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ConnectClient(msgs* self, sbyte* addr, void** socket_event, ushort port_number, ref bool con_stat, sbyte* pswd, int len)
	{	
		// The password is sent only after the connection succeeds; a failed connect returns false
		// without sending it.
		if (!NetConnectWithEvent(&self->client, addr, port_number, socket_event))
			return (false);
		
		// Success means SendPassword returned a nonzero value.
		return (SendPassword(self, pswd, len) != 0);
	}

	
	
	internal static unsafe void CleanClient(msgs* self)
	{	
		NetClean(&self->client);
	}

	
	
	internal static unsafe void GetNetworkEvents(msgs* self, void** event_handle, _WSANETWORKEVENTS* net_events)
	{	
		NetEnumEvents(&self->client, event_handle, net_events);
	}

	
	
	internal static int MessageSize(msgs.message_id id)
	{	
		int msg_size = 0;
		// Ids not listed keep the size 0, e.g. id 3 returns 0.
		switch ((int)id)
		{
			case 0:
			msg_size = 84;
			break;
			
			case 1:
			msg_size = 4;
			break;
			
			case 2:
			msg_size = 4;
			break;
			
			case 7:
			msg_size = 1676;
			break;
			
			case 11:
			msg_size = 72;
			break;
			
			case 15:
			msg_size = 56;
			break;
			
			case 20:
			msg_size = 188;
			break;
			
			case 23:
			msg_size = 4;
			break;
			
			case 38:
			msg_size = 172;
			break;
			
			case 40:
			msg_size = 160;
			break;
			
			case 52:
			msg_size = 4;
			break;
			
			case 57:
			msg_size = 4;
			break;
			
			case 58:
			msg_size = 4;
			break;
			
			case 66:
			msg_size = 64;
			break;
		}

		return (msg_size);
	}

	
	
	internal static unsafe net* NetInit(net* self)
	{	
		self->m_Socket = -1;
		return (self);
	}

	
	
	internal static unsafe void NetDestroy(net* self)
	{	
		// Casting to uint makes the -1 sentinel equal to uint.MaxValue.
		uint sock = (uint)self->m_Socket;
		if (sock != uint.MaxValue)
		{	
			closesocket(sock);
			WSACleanup();
			self->m_Socket = -1;
		}
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NetConnect(net* self, sbyte* host, ushort port)
	{	
		return (NetOpenConnection(self, host, port));
	}

	
	
	internal static unsafe void NetClean(net* self)
	{	
		uint sock = (uint)self->m_Socket;
		if (sock != uint.MaxValue)
		{	
			closesocket(sock);
			WSACleanup();
			self->m_Socket = -1;
		}
	}

	
	
	internal static unsafe int NetReceive(net* self, sbyte* buf, int buflen)
	{	
		int recvd_bytes = 0;
		// With no socket or a length of zero or less, the loop is skipped and 0 is returned; on
		// success the result equals buflen.
		if (self->m_Socket != -1 && 0 < buflen)
			do
			{	
				int bytesrecv = recv((uint)self->m_Socket, buf + recvd_bytes, buflen - recvd_bytes, 0);
				// recv gives 0 once the other end has closed: that ends the loop as a reset link.
				if (bytesrecv <= 0)
				{	
					// A failure replaces the count with a negative error, so bytes already read
					// are not reported.
					recvd_bytes = bytesrecv == 0 ? -WSAECONNRESET : -WSAGetLastError();
					break;
				}

				recvd_bytes += bytesrecv;
			}
		while (recvd_bytes < buflen);

		return (recvd_bytes);
	}

	
	
	internal static unsafe int NetSend(net* self, sbyte* buf, int buflen)
	{	
		int sent_bytes = 0;
		if (self->m_Socket != -1 && 0 < buflen)
			do
			{	
				int bytessent = send((uint)self->m_Socket, buf + sent_bytes, buflen - sent_bytes, 0);
				// Only -1 counts as failure. A partial send resumes at sent_bytes, e.g. after 100
				// of 300 bytes the next send starts at offset 100.
				if (bytessent == -1)
				{	
					sent_bytes = -WSAGetLastError();
					break;
				}

				sent_bytes += bytessent;
			}
		while (sent_bytes < buflen);

		return (sent_bytes);
	}

	
	
	internal static unsafe void NetEnumEvents(net* self, void** event_handle, _WSANETWORKEVENTS* net_event)
	{	
		WSAEnumNetworkEvents((uint)self->m_Socket, *event_handle, net_event);
	}
}
