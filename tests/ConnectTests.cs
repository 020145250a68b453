/*
 * Tests connecting Form1 to a Bench with the right password, a wrong one and no address. Also
 * tests the native pieces under the link: the counter that decides when quiet polls time the link
 * out, and ReadMessage reassembling a frame that arrives in pieces over a loopback socket.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;

/// <summary>Connecting with a password and watching the live levels.</summary>
public unsafe class ConnectTests
{
	[Fact]
	public void ConnectsWithThePasswordAndShowsLevelsStateAndVersion()
	{
		// The bench is given the password the form must send and the level it reports, here
		// expected as LAeq 72.5 with the bar at 72.
		using (var bench = new Bench("1234", 72.5))
		using (var form = new rem_app.Form1(false, true))
		{
			form.Show();
			Assert.Equal(new[] { "Logger Password: Password :" }, Ui.Connect(form, "127.0.0.1", "1234"));
			Assert.True(Ui.IsConnected(form));
			Assert.True(Ui.PumpUntil(() => Ui.Field<Label>(form, "lbl_level_a").Text == "LAeq 72.5", 10000));
			Assert.Equal(72, Ui.Field<ProgressBar>(form, "bar_a").Value);
			Assert.Contains("idle", Ui.Field<Label>(form, "lbl_state").Text);
			Assert.Equal("Software 10.25", Ui.Field<Label>(form, "lbl_version").Text);

			// Disposing the bench mid-test drops the link, which the form must notice within 10 s.
			bench.Dispose();
			Assert.True(Ui.PumpUntil(() => !Ui.IsConnected(form), 10000));
			Assert.Equal("Connection lost", Ui.Field<Label>(form, "lbl_state").Text);
			// Closing the window disposes it; the second Dispose, at the using's end, frees nothing again.
			form.Close();
		}
		// A new form built after the first has closed still offers the address that was connected
		// to.
		using (var restarted = new rem_app.Form1(false, true))
			Assert.Contains("127.0.0.1", Ui.Field<TextBox>(restarted, "txt_address").AutoCompleteCustomSource.Cast<string>());
	}

	[Fact]
	public void AWrongPasswordOrNoAddressIsRefusedAndLeavesNothingOpen()
	{
		using (var bench = new Bench("1234", 60))
		using (var form = new rem_app.Form1(false, true))
		{
			form.Show();
			var told = Ui.Connect(form, "127.0.0.1", "4321");
			Assert.False(Ui.IsConnected(form));
			Assert.Contains(told, t => t.Contains("refused the password"));
			// A socket field of -1 shows the refused attempt left no socket open.
			Assert.Equal(-1, rem_app.Form1.m_messages->client.m_Socket);
			Assert.Contains("password refused", bench.Log);

			told = Ui.Connect(form, "", "1234");
			Assert.Contains(told, t => t.Contains("Enter the logger's address"));
			Assert.False(Ui.IsConnected(form));
		}
	}

	[Fact]
	public void TheLinkTimesOutAfterMaxQuietPollsOnlyWhenTimeoutIsOn()
	{
		Counter c;
		// With a maximum of 3 and timeout on, the third quiet poll in a row fails, and a reset in
		// between starts the count again; with timeout off no poll ever fails.
		Module1.CounterInit(&c, 3, true);
		Assert.False(Module1.CounterFail(&c));
		Assert.False(Module1.CounterFail(&c));
		Module1.CounterReset(&c);
		Assert.False(Module1.CounterFail(&c));
		Assert.False(Module1.CounterFail(&c));
		Assert.True(Module1.CounterFail(&c));

		Module1.CounterInit(&c, 3, false);
		for (int i = 0; i < 10; i++)
			Assert.False(Module1.CounterFail(&c));
	}

	[Fact]
	public void AFrameSplitAcrossReadsIsReadWhole()
	{
		// Port 0 lets the system pick a free port, read back from LocalEndpoint.
		var listener = new TcpListener(IPAddress.Loopback, 0);
		listener.Start();
		msgs* m = Module1.MsgsInit((msgs*)Module1.@new(4524u));
		IntPtr host = Marshal.StringToHGlobalAnsi("127.0.0.1");
		Assert.True(Module1.NetConnect(&m->client, (sbyte*)host, (ushort)((IPEndPoint)listener.LocalEndpoint).Port));
		using (Socket peer = listener.AcceptSocket())
		{
			// A 12-byte frame: a 4-byte id, a 4-byte length of 4, then the float payload. The
			// parts of 3, 7 and 2 bytes split both the header and the payload.
			var frame = new byte[8 + 4];
			BitConverter.GetBytes((int)msgs.message_id.logger_software_version).CopyTo(frame, 0);
			BitConverter.GetBytes(4).CopyTo(frame, 4);
			BitConverter.GetBytes(9.5f).CopyTo(frame, 8);
			foreach (var part in new[] { new ArraySegment<byte>(frame, 0, 3), new ArraySegment<byte>(frame, 3, 7), new ArraySegment<byte>(frame, 10, 2) })
			{
				// ReadMessage returns 0 while the frame is incomplete, including before any byte
				// has arrived.
				Assert.Equal(0, Module1.ReadMessage(m));
				peer.Send(part.Array, part.Offset, part.Count, SocketFlags.None);
				System.Threading.Thread.Sleep(50);
			}
			Assert.Equal(1, Module1.ReadMessage(m));
			Assert.Equal(msgs.message_id.logger_software_version, m->rx_id);
			Assert.Equal(9.5f, *(float*)m->rx_buffer);
			Assert.Equal(0, Module1.ReadMessage(m));

			// An id of 99 followed by a length of -5 makes ReadMessage return -1.
			peer.Send(BitConverter.GetBytes(99), SocketFlags.None);
			peer.Send(BitConverter.GetBytes(-5), SocketFlags.None);
			System.Threading.Thread.Sleep(50);
			Assert.Equal(-1, Module1.ReadMessage(m));
		}
		Module1.DestroyMsgs(m, 1u);
		Marshal.FreeHGlobal(host);
		listener.Stop();
	}
}
