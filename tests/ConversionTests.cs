using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>EL conversion: a session folder in the on-card form converted through el_conversion.</summary>
public unsafe class ConversionTests
{
	/// <summary>Writes a session of one record a second from start, LAeq from a fixed sequence, LCeq 3 dB above.</summary>
	private static List<float> WriteSession(string dir, DateTime start, int seconds)
	{
		var levels = new List<float>();
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "session.txt"), "# session description\r\nName: " + Path.GetFileName(dir) + "\r\nStart: "
			+ start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nDuration: " + seconds + "\r\nRecords: " + seconds + "\r\nFiles: 1\r\n");
		uint x = 12345;
		for (int i = 0; i < seconds; i++)
		{
			DateTime t = start.AddSeconds(i);
			x = x * 1103515245 + 12345;
			float a = 40f + (x >> 16) % 500 / 10f;
			levels.Add(a);
			using (var w = new BinaryWriter(File.Open(Path.Combine(dir, t.ToString("yyyyMMdd_HH") + ".lvl"), FileMode.Append)))
			{
				w.Write((ushort)t.Minute); w.Write((ushort)t.Second); w.Write((ushort)0); w.Write((ushort)(a > 89.5f ? 1 : 0));
				w.Write(a); w.Write(a + 3f);
			}
		}
		return levels;
	}

	private static double Leq(IEnumerable<float> l) { return 10 * Math.Log10(l.Average(v => Math.Pow(10, v / 10.0))); }

	/// <summary>Lp by hand: the highest level with more than p% of the samples at or above it.</summary>
	private static float Percentile(List<float> l, float p)
	{
		return l.OrderByDescending(v => v).First(v => l.Count(u => u >= v) * 100 > p * l.Count);
	}

	private static string F(double v) { return v.ToString("F1", System.Globalization.CultureInfo.InvariantCulture); }

	[Fact]
	public void ConvertsASessionThroughTheFormWithShortLeq()
	{
		string root = Path.Combine(Path.GetTempPath(), "conv_" + Guid.NewGuid().ToString("N"));
		string dir = Path.Combine(root, "harbour");
		DateTime start = new DateTime(2026, 8, 1, 10, 5, 13);
		List<float> levels = WriteSession(dir, start, 1174);	// to 10:24:46
		var form = new rem_app.el_conversion();
		form.Show();
		Ui.Field<CheckBox>(form, "chk_leq_enable").Checked = true;
		Ui.Field<ComboBox>(form, "cmb_short_leq_interval").SelectedIndex = 4;	// 10sec
		Ui.Field<FolderBrowserDialog>(form, "folder_dialog").SelectedPath = dir;
		var seen = Ui.Answering(() =>
		{
			Ui.Call(form, "btn_ok_Click", null, EventArgs.Empty);
			Ui.PumpUntil(() => !Ui.Field<System.ComponentModel.BackgroundWorker>(form, "wrk_conversion_worker").IsBusy, 20000);
			Ui.Pump(500);
		}, f =>
		{
			if (f.Text.StartsWith("Enter location"))
			{
				Ui.AllControls(f).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.Text == "").Text = Path.Combine(root, "site.csv");
				Ui.AllControls(f).OfType<Button>().First(b => b.Text.Contains("Save")).PerformClick();
			}
			else
				f.DialogResult = DialogResult.OK;
		});
		Assert.Contains(seen, t => t.StartsWith("Completed"));
		string[] stats = File.ReadAllLines(Path.Combine(root, "site_stats.csv"));
		Assert.StartsWith("Session,harbour,Start,2026-08-01 10:05:13,Weighting,A,Format,EL-316,Interval,15min", stats[0]);
		Assert.Equal("Date,Time,Leq,L1,L5,L10,L25,L50,L75,L90,L99,Lmin,Lmax,Overload", stats[1]);
		Assert.Equal(4, stats.Length);
		var intervals = new[] { levels.Take(587).ToList(), levels.Skip(587).ToList() };	// 10:05:13 to 10:14:59, 10:15:00 on
		for (int i = 0; i < 2; i++)
		{
			string[] row = stats[2 + i].Split(',');
			var l = intervals[i];
			Assert.Equal(i == 0 ? "10:05:13" : "10:15:00", row[1]);
			Assert.Equal(Leq(l), double.Parse(row[2], System.Globalization.CultureInfo.InvariantCulture), 1);
			Assert.Equal(new[] { 1f, 5, 10, 25, 50, 75, 90, 99 }.Select(p => F(Percentile(l, p))).Concat(new[] { F(l.Min()), F(l.Max()), "1" }), row.Skip(3));
		}
		string[] leq = File.ReadAllLines(Path.Combine(root, "site_leq.csv"));
		Assert.Equal(2 + 1 + 117, leq.Length);	// 10:05:13, then every 10 s from 10:05:20 to 10:24:40
		for (int r = 3; r < leq.Length; r++)
		{
			string[] row = leq[r].Split(',');
			Assert.Equal(start.AddSeconds(7 + 10 * (r - 3)).ToString("HH:mm:ss"), row[1]);
			Assert.Equal(Leq(levels.Skip(7 + 10 * (r - 3)).Take(10)), double.Parse(row[2], System.Globalization.CultureInfo.InvariantCulture), 1);
		}
		form.Dispose();
		Directory.Delete(root, true);
	}

	private static readonly System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic;

	[Fact]
	public void PercentilesMustRiseFromZeroToBelowHundredAndDataGatherFillsTheRequest()
	{
		var req = (msgs.stat_download_message*)Module1.@new((uint)sizeof(msgs.stat_download_message));
		var form = new rem_app.el_conversion(req);
		form.Show();
		var boxes = Enumerable.Range(1, 8).Select(i => Ui.Field<TextBox>(form, "percentile" + i)).ToArray();
		foreach (string bad in new[] { "5,1,90,95,96,97,98,99", "x,5,10,25,50,75,90,99", "-1,5,10,25,50,75,90,99", "1,5,10,25,50,75,90,100" })
		{
			string[] v = bad.Split(',');
			for (int i = 0; i < 8; i++)
				boxes[i].Text = v[i];
			var seen = Ui.Answering(() => { Ui.Call(form, "btn_ok_Click", null, EventArgs.Empty); Ui.Pump(300); }, Ui.Ok);
			Assert.True(seen.Count == 1 && seen[0].StartsWith("Error"), bad);
			Assert.Equal(0, req->num_percentiles);
		}
		Ui.Field<RadioButton>(form, "rad_c_weight").Checked = true;
		Ui.Field<RadioButton>(form, "rad_215_style").PerformClick();
		Ui.Field<ComboBox>(form, "cmb_interval").SelectedIndex = 9;	// 60min
		Ui.Field<CheckBox>(form, "chk_leq_enable").Checked = true;
		Ui.Field<ComboBox>(form, "cmb_short_leq_interval").SelectedIndex = 4;	// 10sec
		Ui.Call(form, "btn_ok_Click", null, EventArgs.Empty);
		Assert.Equal(DialogResult.OK, form.DialogResult);
		Assert.Equal(new[] { 1, 60, 1, 10, 7 }, new[] { req->weighting, req->interval, req->leq_enabled, req->leq_interval, req->num_percentiles });
		Assert.Equal(new[] { 1f, 5, 10, 50, 90, 95, 99, 0 }, Enumerable.Range(0, 8).Select(i => req->percentiles[i]));
	}

	[Fact]
	public void HistogramGivesTheLevelExceededByMoreThanEachShare()
	{
		slm* m = (slm*)Module1.@new(11228u);
		Module1.ResetMeter(m);
		var levels = new List<float>();
		foreach (var (level, count) in new[] { (80.0f, 3), (70.3f, 37), (60.0f, 61), (50.0f, 99) })
			for (int i = 0; i < count; i++)
			{
				float l = level;
				levels.Add(l);
				Module1.btv(m, &l, &l, level > 75f);
			}
		float[] shares = { 0f, 0.01f, 0.05f, 0.1f, 0.2f, 0.25f, 0.5f, 0.505f, 0.99f, 1f };	// 0.2 and 0.505 are ties: not more than
		float* got = stackalloc float[10];
		float leq;
		fixed (float* req = shares)
			Module1.bub(m, 10, req, got, &leq);
		Assert.Equal(new[] { "80.0", "80.0", "70.3", "70.3", "60.0", "60.0", "60.0", "50.0", "50.0", "-140.0" }, Enumerable.Range(0, 10).Select(i => F(got[i])));
		Assert.Equal(Leq(levels), leq, 3);
		Assert.Equal(new[] { 50f, 80f }, new[] { Module1.bty(m), Module1.btz(m) });
		Assert.True(Module1.bue(m));

		Module1.ResetMeter(m);	// 3600 s of 40.0 to 49.9 dB, 36 s each: every whole percent is a tie
		for (int i = 0; i < 3600; i++)
		{
			float l = 40f + i % 100 / 10f;
			Module1.btv(m, &l, &l, false);
		}
		shares = new[] { 0.01f, 0.1f, 0.25f, 0.5f, 0.75f, 0.9f, 0.99f };
		fixed (float* req = shares)
			Module1.bub(m, 7, req, got, &leq);
		Assert.Equal(new[] { "49.8", "48.9", "47.4", "44.9", "42.4", "40.9", "40.0" }, Enumerable.Range(0, 7).Select(i => F(got[i])));
	}

	[Fact]
	public void IntervalsStartOnTheirBoundariesAndFullFilesRollToTheNextNumber()
	{
		var form = new rem_app.el_conversion();
		Func<string, uint, bool, bool> reached = (hms, interval, stat) =>
		{
			var t = TimeSpan.Parse(hms);
			var st = new _SYSTEMTIME { wHour = (ushort)t.Hours, wMinute = (ushort)t.Minutes, wSecond = (ushort)t.Seconds };
			return (bool)Ui.Call(form, stat ? "reached_stat_interval" : "reached_leq_interval", (IntPtr)(&st), interval);
		};
		Assert.Equal(new[] { true, false, false, true, false, true },
			new[] { reached("10:15:00", 15, true), reached("10:15:01", 15, true), reached("10:20:00", 15, true), reached("11:00:00", 0, true), reached("11:30:00", 0, true), reached("11:31:00", 1, true) });
		Assert.Equal(new[] { true, false, true, false },
			new[] { reached("10:05:20", 10, false), reached("10:05:25", 10, false), reached("10:06:00", 0, false), reached("10:06:30", 0, false) });

		string root = Path.Combine(Path.GetTempPath(), "roll_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		var files = new[] { "m_fileStats", "m_fileLeq" }.Select(n =>
		{
			CFile* f = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
			typeof(rem_app.el_conversion).GetField(n, Private).SetValue(form, (IntPtr)f);
			return (object)(IntPtr)f;
		}).ToArray();
		typeof(rem_app.el_conversion).GetField("m_pSessionInfo", Private).SetValue(form, (IntPtr)Module1.@new(64u));
		typeof(rem_app.el_conversion).GetField("m_leq_enabled", Private).SetValue(form, true);
		typeof(rem_app.el_conversion).GetField("m_baseFile", Private).SetValue(form, Path.Combine(root, "site"));
		Assert.True((bool)Ui.Call(form, "file_open", files[0], files[1], Path.Combine(root, "site")));
		typeof(rem_app.el_conversion).GetField("m_stats_lines", Private).SetValue(form, 65001u);
		Assert.True((bool)Ui.Call(form, "file_reopen", files[0], files[1]));
		Assert.Equal(new[] { "site_leq.csv", "site_stats.csv", "site_stats1.csv" }, Directory.GetFiles(root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		Assert.Equal(1u, Ui.Field<uint>(form, "m_stats_lines"));
		Assert.Equal("/d/site_leq2.csv", Ui.Call(form, "cleanFilename", "/d/site_leq.csv", "_leq", ".csv", 2u));
		Module1.bir((CFile*)(IntPtr)files[0]);
		Module1.bir((CFile*)(IntPtr)files[1]);
		Directory.Delete(root, true);
		form.Dispose();
	}
}
