using System;
using System.Runtime.InteropServices;

// The connection to the logger and the messages over it (the frame is in msgs.cs).
internal partial class Module1
{
	internal static unsafe msgs* MsgsInit(msgs* self)
	{
		NetInit(&self->client);
		self->rx_header_got = 0;
		self->rx_got = 0;
		self->rx_buffer = 0;
		self->rx_capacity = 0;
		return self;
	}

	/// <summary>Closes the connection and frees the receive buffer.</summary>
	internal static unsafe void MsgsDestructor(msgs* self)
	{
		NetDestroy(&self->client);
		delete((void*)self->rx_buffer);
		self->rx_buffer = 0;
		self->rx_capacity = 0;
	}

	/// <summary>Opens a TCP connection to host (a dotted address) and port; false leaves nothing open.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NetOpenConnection(net* self, sbyte* host, ushort port)
	{
		NetClean(self);
		if (WSAStartup(514, &self->m_WsaData) != 0)
			return false;
		sockaddr_in addr;
		addr.sin_family = 2;
		addr.sin_port = htons(port);
		addr.sin_addr = inet_addr(host);
		uint sock = socket(2, 1, 6);
		if (addr.sin_addr == uint.MaxValue || sock == uint.MaxValue || connect(sock, &addr, sizeof(sockaddr_in)) != 0)
		{
			if (sock != uint.MaxValue)
				closesocket(sock);
			WSACleanup();
			return false;
		}
		self->m_Socket = (int)sock;
		return true;
	}

	/// <summary>Connects, then ties the socket's read and close events to a new event handle.</summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool NetConnectWithEvent(net* self, sbyte* addr, ushort port, void** socket_event)
	{
		if (!NetConnect(self, addr, port))
			return false;
		*socket_event = WSACreateEvent();
		if (WSAEventSelect((uint)self->m_Socket, *socket_event, FD_READ | FD_CLOSE) != 0)
		{
			NetClean(self);
			return false;
		}
		return true;
	}

	/// <summary>
	/// Sends the password and waits up to five seconds for the logger's answer: 1 when it takes it,
	/// 0 when it refuses it or says nothing.
	/// </summary>
	internal static unsafe int SendPassword(msgs* self, sbyte* pswd, int len)
	{
		if (self->write(msgs.message_id.password, len, pswd) <= 0)
			return 0;
		for (int waited = 0; waited < 5000; waited += 10)
		{
			int got = ReadMessage(self);
			if (got < 0)
				return 0;
			if (got > 0 && self->rx_id == msgs.message_id.password_response)
				return self->rx_length >= 4 && *(int*)self->rx_buffer != 0 ? 1 : 0;
			if (got == 0)
				Sleep(10);
		}
		return 0;
	}

	/// <summary>
	/// Reads what has arrived of the current message without blocking: 1 when a whole message is in
	/// (rx_id, rx_length, rx_buffer), 0 while it is incomplete, -1 on a broken link or frame.
	/// </summary>
	internal static unsafe int ReadMessage(msgs* self)
	{
		uint avail;
		if (self->client.m_Socket == -1 || ioctlsocket((uint)self->client.m_Socket, FIONREAD, &avail) != 0)
			return -1;
		for (;;)
		{
			if (self->rx_header_got < 8)
			{
				int want = (int)Math.Min(avail, (uint)(8 - self->rx_header_got));
				if (want == 0)
					return 0;
				int n = NetReceive(&self->client, (sbyte*)&self->rx_id + self->rx_header_got, want);
				if (n <= 0)
					return -1;
				self->rx_header_got += n;
				avail -= (uint)n;
				if (self->rx_header_got < 8)
					return 0;
				if (self->rx_length < 0)
					return -1;
				if (self->rx_length > self->rx_capacity)
				{
					delete((void*)self->rx_buffer);
					self->rx_buffer = (int)@new((uint)self->rx_length);
					self->rx_capacity = self->rx_length;
				}
				self->rx_got = 0;
			}
			if (self->rx_got < self->rx_length)
			{
				int want = (int)Math.Min(avail, (uint)(self->rx_length - self->rx_got));
				if (want == 0)
					return 0;
				int n = NetReceive(&self->client, (sbyte*)self->rx_buffer + self->rx_got, want);
				if (n <= 0)
					return -1;
				self->rx_got += n;
				avail -= (uint)n;
			}
			if (self->rx_got == self->rx_length)
			{
				self->rx_header_got = 0;
				return 1;
			}
		}
	}

	/// <summary>Hands the message just read to the member made for it; messages it does not know are left.</summary>
	internal static unsafe void DispatchMessage(msgs* self, results_marshall* results)
	{
		void* p = (void*)self->rx_buffer;
		int size = MessageSize(self->rx_id);
		if (size != 0 && self->rx_length != size)
			return;
		switch (self->rx_id)
		{
			case msgs.message_id.results:
				if (self->rx_length == sizeof(msgs.results_response))
					SetLatestResults(results, (msgs.results_response*)p);
				break;
			case msgs.message_id.bp_results: SetBpResults(results, (msgs.bp_results_response*)p); break;
			case msgs.message_id.logger_state: SetLoggerState(results, (msgs.logger_state_response*)p); break;
			case msgs.message_id.logger_oper_cfg: SetOperationConfig(results, (msgs.logger_oper_cfg_response*)p); break;
			case msgs.message_id.take_ref:
				if (self->rx_length == sizeof(msgs.take_ref_response))
					SetRefResponse(results, (msgs.take_ref_response*)p);
				break;
			case msgs.message_id.logger_software_version: Update(results, (msgs.logger_software_version_response*)p); break;
			case msgs.message_id.logger_config: Update(results, (msgs.logger_config_message*)p); break;
			case msgs.message_id.trigger_params: Update(results, (msgs.trigger_params_message*)p); break;
			case msgs.message_id.email_desc: Update(results, (msgs.email_desc_message*)p); break;
			case msgs.message_id.aux_output_params: Update(results, (msgs.aux_output_params_message*)p); break;
			case msgs.message_id.noise_cloud: Update(results, (msgs.noise_cloud_message*)p); break;
			case msgs.message_id.noise_cloud_orig: Update(results, (msgs.noise_cloud_message_orig*)p); break;
			case msgs.message_id.current_logger_warnings: SetLoggerWarnings(results, (msgs.current_logger_warnings*)p); break;
			case msgs.message_id.req_slm_t_weight: SetRequestedTimeWeighting(results, (msgs.req_slm_t_weight_message*)p); break;
			case msgs.message_id.session_description:
				if (self->rx_length == sizeof(msgs.session_description_response))
					Update(results, (msgs.session_description_response*)p);
				break;
			case msgs.message_id.alarm_desc:
				if (self->rx_length == sizeof(msgs.alarm_desc_message))
					Update(results, (msgs.alarm_desc_message*)p);
				break;
			case msgs.message_id.logger_status:
				msgs.logger_status_response* status = (msgs.logger_status_response*)p;
				results->logger_status.current_operation_type = (msgs.logger_operation_type)status->operation;
				results->logger_status.operation_starting = status->starting;
				results->sess_state = (msgs.session_state)status->state;
				results->sess_error = (msgs.session_error)status->error;
				results->get_new_logger_status = false;
				break;
			case msgs.message_id.buffer_status:
				if (self->rx_length == sizeof(msgs.buffer_status_message))
					rem_app.buffer_chain_frm.update_buffers((msgs.buffer_status_message*)p);
				break;
			case msgs.message_id.trigger_status:
				if (self->rx_length == 50 * sizeof(msgs.trigger_status_type))
					trigger_frm.update_triggers((msgs.trigger_status_type*)p);
				break;
		}
	}

	/// <summary>Shows an error message.</summary>
	internal static void ShowErrorBox(string message)
	{
		System.Windows.Forms.MessageBox.Show(message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Hand);
	}
}

public unsafe partial struct msgs
{
	/// <summary>Sends one frame: id, length, then length bytes of data. Returns the bytes sent; 0 or less is failure.</summary>
	public int write(message_id id, int length, void* data)
	{
		fixed (msgs* self = &this)
		{
			sbyte* frame = (sbyte*)Module1.@new((uint)(8 + length));
			*(int*)frame = (int)id;
			*(int*)(frame + 4) = length;
			if (length > 0)
				Module1.memmove(frame + 8, data, (uint)length);
			int sent = Module1.NetSend(&self->client, frame, 8 + length);
			Module1.delete(frame);
			return sent;
		}
	}
}
