// Stand-in for the Windows TFTP client (tftp.exe) that update_ui starts: a binary (octet) TFTP
// write, RFC 1350, of a local file to a host and port. Built on its own (see the README), not
// into rem_app; Mono finds it in the working directory.
//
//     mono tftp.exe -i [-pPORT] HOST PUT SOURCE [DESTINATION]
//
// Sends WRQ, then DATA blocks of 512 bytes, each after the ACK of the one before, from the port
// the server answers from; a packet is sent again after a second without its ACK, five times at
// most. Exits 0 when the last block is acknowledged, 1 otherwise.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

internal static class tftp
{
	private const int BLOCK = 512, TRIES = 5;

	private static int Main(string[] args)
	{
		int port = 69, i = 0;
		bool binary = false;
		for (; i < args.Length && args[i].StartsWith("-"); i++)
		{
			if (args[i] == "-i")
				binary = true;
			else if (args[i].StartsWith("-p"))
				port = int.Parse(args[i].Substring(2));
		}
		IPAddress host;
		if (!binary || args.Length - i < 3 || !args[i + 1].Equals("PUT", StringComparison.OrdinalIgnoreCase) || !IPAddress.TryParse(args[i], out host))
		{
			Console.Error.WriteLine("usage: tftp -i [-pPORT] host PUT source [destination]  (binary writes only)");
			return 1;
		}
		string source = args[i + 2];
		string destination = args.Length - i > 3 ? args[i + 3] : Path.GetFileName(source);
		try
		{
			byte[] data = File.ReadAllBytes(source);
			var start = DateTime.UtcNow;
			Put(new IPEndPoint(host, port), destination, data);
			Console.WriteLine("Transfer successful: {0} bytes in {1:0.0} seconds", data.Length, (DateTime.UtcNow - start).TotalSeconds);
			return 0;
		}
		catch (Exception ex) when (ex is IOException || ex is SocketException || ex is UnauthorizedAccessException)
		{
			Console.Error.WriteLine("Transfer failed: " + ex.Message);
			return 1;
		}
	}

	private static void Put(IPEndPoint server, string name, byte[] data)
	{
		using (var sock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
		{
			sock.ReceiveTimeout = 1000;
			var ms = new MemoryStream();
			ms.Write(new byte[] { 0, 2 }, 0, 2);
			byte[] text = Encoding.ASCII.GetBytes(name + "\0octet\0");
			ms.Write(text, 0, text.Length);
			// The server answers the WRQ from a port of its own (its transfer id); the rest goes there.
			EndPoint peer = Exchange(sock, server, ms.ToArray(), 0, true);
			int block = 0;
			for (int offset = 0; ; offset += BLOCK)
			{
				block++;
				int n = Math.Min(BLOCK, data.Length - offset);
				var packet = new byte[4 + n];
				packet[1] = 3;
				packet[2] = (byte)(block >> 8);
				packet[3] = (byte)block;
				Buffer.BlockCopy(data, offset, packet, 4, n);
				Exchange(sock, peer, packet, (ushort)block, false);
				if (n < BLOCK)
					return;
			}
		}
	}

	/// <summary>Sends packet until the ACK of block comes back from to (or, first, from any port of its host).</summary>
	private static EndPoint Exchange(Socket sock, EndPoint to, byte[] packet, ushort block, bool anyPort)
	{
		var reply = new byte[4 + BLOCK];
		for (int attempt = 0; attempt < TRIES; attempt++)
		{
			sock.SendTo(packet, to);
			var until = DateTime.UtcNow.AddSeconds(1);
			while (DateTime.UtcNow < until)
			{
				EndPoint from = new IPEndPoint(IPAddress.Any, 0);
				int n;
				try { n = sock.ReceiveFrom(reply, ref from); }
				catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut) { break; }
				var f = (IPEndPoint)from;
				var t = (IPEndPoint)to;
				if (!f.Address.Equals(t.Address) || (!anyPort && f.Port != t.Port) || n < 4)
					continue;
				int op = reply[1];
				if (op == 5)
					throw new IOException("server error " + reply[3] + ": " + Encoding.ASCII.GetString(reply, 4, n - 4).TrimEnd('\0'));
				if (op == 4 && (reply[2] << 8 | reply[3]) == block)
					return from;
			}
		}
		throw new IOException("no acknowledgement of block " + block);
	}
}
