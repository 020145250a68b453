/*
 * Tests the session download form against the Bench: the session list, a detailed download split
 * across several CSV files, a statistics download whose settings come from an el_conversion
 * dialog, cancellation and failure, and rcv_buffer on a raw loopback socket. WriteSession writes a
 * session to the bench's card and returns the CSV rows a detailed download should produce.
 * Download selects a row, picks the kind and folder, clicks download and answers every dialog.
 * PointerField reaches the pointer fields the tests read and set.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using static System.Reflection.Emit.OpCodes;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Xunit;
using rem_app;

/// <summary>Session Download against the bench: the list, both kinds of download, and the rules they rest on.</summary>
public unsafe class DownloadTests
{
	private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

	/// <summary>Writes a session on the bench's card, one record a second from start; returns its records as CSV rows.</summary>
	private static List<string> WriteSession(Bench bench, string name, DateTime start, int count, Func<int, float> level)
	{
		// Each row is date, time with .000, the level and the level plus 3 at two decimals, and 1
		// when above 89.5; a level of 60.25 ends the row with 60.25,63.25,0.
		return Bench.WriteSession(Path.Combine(bench.Folder, "sessions", name), start, count, level).Select((a, i) => start.AddSeconds(i).ToString("yyyy-MM-dd,HH:mm:ss", Inv)
			+ ".000," + a.ToString("F2", Inv) + "," + (a + 3f).ToString("F2", Inv) + "," + (a > 89.5f ? 1 : 0)).ToList();
	}

	private static sbyte* Text(string text)
	{
		// Each char is narrowed to one signed byte.
		sbyte* p = (sbyte*)Module1.@new((uint)text.Length + 1u);
		for (int i = 0; i < text.Length; i++)
			p[i] = (sbyte)text[i];
		return p;
	}

	private static download_frm Open()
	{
		var form = new download_frm(Text("127.0.0.1"), Text("1234"), 4, false);
		form.Show();
		return form;
	}

	/// <summary>Downloads a row into folder as the user would; during runs while it goes; returns the dialogs' texts.</summary>
	private static List<string> Download(download_frm form, int row, bool stats, string folder, Action<Form> gather = null, Action during = null)
	{
		Directory.CreateDirectory(folder);
		var grid = Ui.Field<DataGridView>(form, "gridSessData");
		// Setting CurrentCell selects the session row that is downloaded.
		grid.CurrentCell = grid.Rows[row].Cells[0];
		Ui.Field<RadioButton>(form, stats ? "rad_stat_dload" : "rad_detail_dload").Checked = true;
		Ui.Field<FolderBrowserDialog>(form, "folder_dialog").SelectedPath = folder;
		bool ended = false;
		return Ui.Answering(() =>
		{
			Ui.Call(form, "btn_dload_click", null, EventArgs.Empty);
			if (during != null)
				during();
			// Waits up to 30 s for a dialog titled Success, Error or with no title; every dialog
			// is closed with OK.
			Ui.PumpUntil(() => ended, 30000);
		}, f =>
		{
			if (f is el_conversion && gather != null)
				gather(f);
			ended |= f.Text == "Success" || f.Text == "Error" || f.Text == "";
			f.DialogResult = DialogResult.OK;
		});
	}

	private delegate uint Receive(sbyte* buffer, uint size);

	/// <summary>Reads a pointer field, or sets it to a nonzero value (Mono's reflection takes no pointer fields).</summary>
	private static IntPtr PointerField(object o, string name, IntPtr value)
	{
		FieldInfo field = o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
		var dm = new DynamicMethod(name, typeof(IntPtr), new[] { typeof(object), typeof(IntPtr) }, o.GetType(), true);
		ILGenerator il = dm.GetILGenerator();
		il.Emit(Ldarg_0);
		il.Emit(Castclass, o.GetType());
		// A zero value only reads, so this never sets a field to zero.
		if (value != IntPtr.Zero)
		{
			// Dup keeps the object on the stack after Stfld takes one copy, so the Ldfld that
			// follows returns the value just stored.
			il.Emit(Dup);
			il.Emit(Ldarg_1);
			il.Emit(Stfld, field);
		}
		il.Emit(Ldfld, field);
		il.Emit(Ret);
		return (IntPtr)dm.Invoke(null, new object[] { o, value });
	}

	private static string[] Rows(string dir, string file) => File.ReadAllLines(Path.Combine(dir, file)).Skip(1).ToArray();

	[Fact]
	public void ListsTheSessionsAndWritesEveryRecordAsARowRollingOverPastTheLineLimit()
	{
		using (var bench = new Bench())
		{
			List<string> a = WriteSession(bench, "Alpha", new DateTime(2027, 3, 5, 10, 59, 30), 100, i => 60f + i % 7 * 0.25f);
			WriteSession(bench, "Beta", new DateTime(2027, 3, 5, 12, 0, 0), 30, i => 70f);
			// CSV_MAX_LINES is lowered to 40 and restored to 65000 in the finally block, so later
			// tests see the usual limit.
			FieldInfo max = typeof(download_frm).GetField("CSV_MAX_LINES", BindingFlags.Static | BindingFlags.NonPublic);
			using (download_frm form = Open())
			{
				var grid = Ui.Field<DataGridView>(form, "gridSessData");
				Assert.Equal(2, grid.Rows.Count);
				Assert.Equal(new object[] { "Alpha", "2/2", "Beta", "1/1" }, new[] { 0, 1 }.SelectMany(r => new[] { grid.Rows[r].Cells[0].Value, grid.Rows[r].Cells[1].Value }));
				long bytes = new DirectoryInfo(Path.Combine(bench.Folder, "sessions", "Alpha")).GetFiles().Sum(f => f.Length);
				// The size column is the session folder's bytes in MiB, 1048576 bytes each.
				Assert.Equal(bytes / 1048576.0, double.Parse((string)grid.Rows[0].Cells[2].Value, Inv), 9);
				max.SetValue(null, 40u);
				try
				{
					string dir = Path.Combine(bench.Folder, "out");
					Assert.Contains(Download(form, 0, false, dir), t => t.StartsWith("Success"));
					// 100 records at 40 lines a file give 40, 40 and 20 rows across Alpha, Alpha1
					// and Alpha2, together the expected rows in order; Rows skips each file's
					// header line.
					Assert.Equal(40, Rows(dir, "Alpha.csv").Length);
					Assert.Equal(40, Rows(dir, "Alpha1.csv").Length);
					Assert.Equal(a, Rows(dir, "Alpha.csv").Concat(Rows(dir, "Alpha1.csv")).Concat(Rows(dir, "Alpha2.csv")));
				}
				finally
				{
					max.SetValue(null, 65000u);
				}
			}
		}
	}

	[Fact]
	public void StatisticsAskWithTheChosenSettingsAndTheLoggersLinesLandInTheirFilesInOrder()
	{
		using (var bench = new Bench())
		{
			WriteSession(bench, "Gamma", new DateTime(2027, 3, 5, 10, 0, 0), 960, i => 50f + i % 45);
			using (download_frm form = Open())
			{
				// The request pointer is read before the download so its fields can be checked
				// once it ends.
				var req = (msgs.stat_download_message*)PointerField(form, "m_stat_parameters", IntPtr.Zero);
				string dir = Path.Combine(bench.Folder, "out");
				Assert.Contains(Download(form, 0, true, dir, f =>
				{
					Ui.Field<RadioButton>(f, "rad_c_weight").Checked = true;
					Ui.Field<CheckBox>(f, "chk_leq_enable").Checked = true;
					Ui.Field<ComboBox>(f, "cmb_short_leq_interval").SelectedIndex = 4;	// 10sec
					Ui.Call(f, "btn_ok_Click", null, EventArgs.Empty);
				}), t => t.StartsWith("Success"));
				Assert.Equal(new[] { 0, 1, 1, 10 }, new[] { req->session, req->weighting, req->leq_enabled, req->leq_interval });
				Assert.True(Ui.PumpUntil(() => bench.Log.Contains("done:"), 5000));
				// Substring(18) drops the 18-character prefix, leaving the file index, a space and
				// the line sent.
				string[] sent = bench.Log.Split('\n').Where(l => l.StartsWith("[bench] stat line ")).Select(l => l.Trim().Substring(18)).ToArray();
				// 960 one-second records give 96 ten-second Leq lines for file 1, and file 0 gets
				// two stats lines.
				Assert.Equal(new[] { 2, 96 }, new[] { "0 ", "1 " }.Select(k => sent.Count(l => l.StartsWith(k))));
				Assert.Equal(sent.Where(l => l.StartsWith("0 ")).Select(l => l.Substring(2)), Rows(dir, "Gamma_stats.csv"));
				Assert.Equal(sent.Where(l => l.StartsWith("1 ")).Select(l => l.Substring(2)), Rows(dir, "Gamma_leq.csv"));
			}
		}
	}

	[Fact]
	public void CancelClosingOrAFailureStopsTheWorkerAndTheBenchAndTheNextDownloadGetsOnlyItsOwnRecords()
	{
		using (var bench = new Bench())
		{
			// Long's 10800 records keep the first download running while it is cancelled; Small's
			// rows are kept to check the later downloads.
			WriteSession(bench, "Long", new DateTime(2027, 3, 5, 10, 0, 0), 10800, i => 55f);
			List<string> small = WriteSession(bench, "Small", new DateTime(2027, 3, 5, 9, 0, 0), 50, i => 65.5f);
			using (download_frm form = Open())
			{
				string dir = Path.Combine(bench.Folder, "out");
				List<string> seen = Download(form, 0, false, dir, null, () =>
				{
					Assert.True(Ui.PumpUntil(() => Ui.Field<ProgressBar>(form, "progress").Value > 0, 10000));
					Ui.Call(form, "cancel_button_click", null, EventArgs.Empty);
				});
				Assert.Contains(seen, t => t.StartsWith("Error"));
				Assert.True(Ui.PumpUntil(() => bench.Log.Contains("download cancelled after"), 5000));
				// The count is the first word after the bench's cancel message, and it must fall
				// short of all 10800 records.
				int sent = int.Parse(bench.Log.Split(new[] { "download cancelled after " }, StringSplitOptions.None)[1].Split(' ')[0]);
				Assert.InRange(sent, 1, 10799);
				Assert.DoesNotContain("done:", bench.Log);
				// The output holds at least one row and no more rows than were sent.
				Assert.InRange(Rows(dir, "Long.csv").Length, 1, sent);
				Assert.Contains(Download(form, 1, false, dir), t => t.StartsWith("Success"));
				// Small.csv must hold exactly Small's rows, with none left from the cancelled
				// download.
				Assert.Equal(small, Rows(dir, "Small.csv"));
				// A file that cannot be created fails the download, and the logger is told to stop.
				string taken = Path.Combine(bench.Folder, "taken");
				// A directory named Long.csv takes the place of the output file.
				Directory.CreateDirectory(Path.Combine(taken, "Long.csv"));
				Assert.Contains(Download(form, 0, false, taken), t => t.StartsWith(": Unable to create the output file"));
				Assert.Contains(Download(form, 1, false, dir), t => t.StartsWith("Success"));
				Assert.Equal(small, Rows(dir, "Small.csv"));
				// Closing from the title bar while a download runs cancels it and keeps the form open.
				seen = Download(form, 0, false, dir, null, () =>
				{
					Assert.True(Ui.PumpUntil(() => Ui.Field<ProgressBar>(form, "progress").Value > 0, 10000));
					form.Close();
				});
				Assert.Contains(seen, t => t.StartsWith("Error"));
				Assert.False(form.IsDisposed);
			}
		}
	}

	[Fact]
	public void ReceiveGivesUpAfterTenWouldBlocksTakesWhatArrivesAndEndsOnAClosedLink()
	{
		var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		listener.Start();
		net* con = Module1.NetInit((net*)Module1.@new(404u));
		Assert.True(Module1.NetOpenConnection(con, Text("127.0.0.1"), (ushort)((System.Net.IPEndPoint)listener.LocalEndpoint).Port));
		var peer = listener.AcceptSocket();
		listener.Stop();
		Assert.Equal(0, Module1.WSAEventSelect((uint)con->m_Socket, Module1.WSACreateEvent(), Module1.FD_READ));	// non-blocking
		// Built through its non-public parameterless constructor; only download_con is set before
		// rcv_buffer is called.
		var form = (download_frm)Activator.CreateInstance(typeof(download_frm), true);
		PointerField(form, "download_con", (IntPtr)con);
		var rcv = (Receive)Delegate.CreateDelegate(typeof(Receive), form, typeof(download_frm).GetMethod("rcv_buffer", BindingFlags.Instance | BindingFlags.NonPublic));
		sbyte* buf = (sbyte*)Module1.@new(8u);
		// Nothing has been sent yet, so the call gives up and returns 0.
		Assert.Equal(0u, rcv(buf, 8u));
		peer.Send(new byte[] { 1, 2, 3, 4, 5, 6, 7, 8 });
		System.Threading.Thread.Sleep(200);
		// All 8 bytes sent are returned, the last being 8.
		Assert.Equal(8u, rcv(buf, 8u));
		Assert.Equal(8, buf[7]);
		peer.Close();
		System.Threading.Thread.Sleep(200);
		// Once the peer has closed, the call returns 0.
		Assert.Equal(0u, rcv(buf, 8u));
		Module1.NetDestroy(con);
	}
}
