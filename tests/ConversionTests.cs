/*
 * Tests the EL conversion form and the native statistics under it. A generated session is
 * converted in full and checked against statistics computed here, and bad percentile entries are
 * refused while good ones fill a stat_download_message. The meter's histogram percentiles are
 * checked, and so are the interval-boundary and file-rollover rules. Leq, Percentile, Min and Max
 * are worked out in managed code from the same levels the session was written with, so expected
 * CSV values come from a separate calculation.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>EL conversion: a session folder in the on-card form converted through el_conversion.</summary>
public unsafe class ConversionTests
{
	/// <summary>
	/// Energy average: 10·log10 of the mean of 10^(L/10); for 40 and 50 dB the mean is 55000,
	/// giving about 47.4 dB.
	/// </summary>
	private static double Leq(IEnumerable<float> l) { return 10 * Math.Log10(l.Average(v => Math.Pow(10, v / 10.0))); }
	private static double Num(string s) { return double.Parse(s, CultureInfo.InvariantCulture); }
	/// <summary>
	/// One decimal with invariant formatting, the form the CSV values are compared in.
	/// </summary>
	private static string F(double v) { return v.ToString("F1", CultureInfo.InvariantCulture); }
	/// <summary>
	/// Writes a private instance field by name; a wrong name makes GetField return null and the
	/// SetValue call throw.
	/// </summary>
	private static void Set(object o, string name, object value) { o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(o, value); }

	/// <summary>Lp by hand: the highest level with more than p% of the samples at or above it.</summary>
	private static float Percentile(List<float> l, float p) { return l.OrderByDescending(v => v).First(v => l.Count(u => u >= v) * 100 > p * l.Count); }

	[Fact]
	public void ConvertsASessionThroughTheFormWithShortLeq()
	{
		string root = Path.Combine(Path.GetTempPath(), "conv_" + Guid.NewGuid().ToString("N")), dir = Path.Combine(root, "harbour");
		DateTime start = new DateTime(2026, 8, 1, 10, 5, 13);
		uint x = 12345;
		// A fixed-seed linear congruential sequence gives repeatable levels from 40.0 to 89.9 dB
		// in 0.1 dB steps, since (x >> 16) % 500 runs 0 to 499.
		List<float> levels = Bench.WriteSession(dir, start, 1174, i => { x = x * 1103515245 + 12345; return 40f + (x >> 16) % 500 / 10f; });	// to 10:24:46
		var form = new rem_app.el_conversion();
		form.Show();
		Ui.Field<CheckBox>(form, "chk_leq_enable").Checked = true;
		Ui.Field<ComboBox>(form, "cmb_short_leq_interval").SelectedIndex = 4;	// 10sec
		Ui.Field<FolderBrowserDialog>(form, "folder_dialog").SelectedPath = dir;
		// The file prompt is answered with site.csv in the root, and the _stats and _leq files
		// read below carry that name; any other dialog is accepted.
		var seen = Ui.Answering(() =>
		{
			Ui.Call(form, "btn_ok_Click", null, EventArgs.Empty);
			// Waits for the worker to finish, then pumps a further 500 ms so the completion
			// message is shown.
			Ui.PumpUntil(() => !Ui.Field<System.ComponentModel.BackgroundWorker>(form, "wrk_conversion_worker").IsBusy, 20000);
			Ui.Pump(500);
		}, f =>
		{
			if (f.Text.StartsWith("Enter location"))
				Ui.Choose(f, Path.Combine(root, "site.csv"));
			else
				f.DialogResult = DialogResult.OK;
		});
		Assert.StartsWith("Completed", seen.Last());
		string[] stats = File.ReadAllLines(Path.Combine(root, "site_stats.csv"));
		Assert.Equal("Session,harbour,Start,2026-08-01 10:05:13,Weighting,A,Format,EL-316,Interval,15min", stats[0]);
		Assert.Equal("Date,Time,Leq,L1,L5,L10,L25,L50,L75,L90,L99,Lmin,Lmax,Overload", stats[1]);
		// Two header lines, then one row for each of the two 15-minute intervals the session
		// touches.
		Assert.Equal(4, stats.Length);
		var intervals = new[] { levels.Take(587).ToList(), levels.Skip(587).ToList() };	// 10:05:13 to 10:14:59, then 10:15:00 on
		for (int i = 0; i < 2; i++)
		{
			string[] row = stats[2 + i].Split(',');
			Assert.Equal(i == 0 ? "10:05:13" : "10:15:00", row[1]);
			Assert.Equal(Leq(intervals[i]), Num(row[2]), 1);
			// Percentile scans from the highest level down for the first with more than p% of
			// samples at or above it. For 1, 2, 3, 4 and p = 50, the levels 4 and 3 reach only 25%
			// and 50%, so 2, with 75%, is taken; any p below 100 is met by the lowest level. The
			// last column must be 1.
			Assert.Equal(new[] { 1f, 5, 10, 25, 50, 75, 90, 99 }.Select(p => F(Percentile(intervals[i], p)))
				.Concat(new[] { F(intervals[i].Min()), F(intervals[i].Max()), "1" }), row.Skip(3));
		}
		string[] leq = File.ReadAllLines(Path.Combine(root, "site_leq.csv"));
		Assert.Equal(2 + 1 + 117, leq.Length);	// 10:05:13, then every 10 s from 10:05:20 to 10:24:40
		for (int r = 3; r < leq.Length; r++)
		{
			string[] row = leq[r].Split(',');
			// From row 3 each row covers ten seconds, starting 7 s after the start, and row 2 is
			// not checked. The last row, at offset 1167, has only the 7 samples left of 1174,
			// which Take returns as they are.
			Assert.Equal(start.AddSeconds(7 + 10 * (r - 3)).ToString("HH:mm:ss"), row[1]);
			Assert.Equal(Leq(levels.Skip(7 + 10 * (r - 3)).Take(10)), Num(row[2]), 1);
		}
		form.Dispose();
		Directory.Delete(root, true);
	}

	[Fact]
	public void PercentilesMustRiseFromZeroToBelowHundredAndDataGatherFillsTheRequest()
	{
		var req = (msgs.stat_download_message*)Module1.@new((uint)sizeof(msgs.stat_download_message));
		var form = new rem_app.el_conversion(req);
		form.Show();
		var boxes = Enumerable.Range(1, 8).Select(i => Ui.Field<TextBox>(form, "percentile" + i)).ToArray();
		// Four bad sets: descending, non-numeric, negative, and one reaching 100; each must show
		// exactly one error dialog and leave the request unfilled.
		foreach (string bad in new[] { "5,1,90,95,96,97,98,99", "x,5,10,25,50,75,90,99", "-1,5,10,25,50,75,90,99", "1,5,10,25,50,75,90,100" })
		{
			for (int i = 0; i < 8; i++)
				boxes[i].Text = bad.Split(',')[i];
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
		// C weighting shows as 1, and after the 215 style is picked seven percentiles are set
		// while the eighth slot stays 0.
		Assert.Equal(new[] { 1, 60, 1, 10, 7 }, new[] { req->weighting, req->interval, req->leq_enabled, req->leq_interval, req->num_percentiles });
		Assert.Equal(new[] { 1f, 5, 10, 50, 90, 95, 99, 0 }, Enumerable.Range(0, 8).Select(i => req->percentiles[i]));
	}

	private static string[] Percentiles(slm* m, float[] shares)
	{
		// Results go into stack memory and the requested shares are pinned for the native call;
		// the Leq output is ignored.
		float* got = stackalloc float[shares.Length];
		float leq;
		fixed (float* req = shares)
			Module1.SlmGetPercentiles(m, (uint)shares.Length, req, got, &leq);
		return Enumerable.Range(0, shares.Length).Select(i => F(got[i])).ToArray();
	}

	[Fact]
	public void HistogramGivesTheLevelExceededByMoreThanEachShare()
	{
		slm* m = (slm*)Module1.@new(11228u);
		Module1.ResetMeter(m);	// 3600 s of 40.0 to 49.9 dB, 36 s each: every whole percent is a tie, not more than
		for (int i = 0; i < 3600; i++)
		{
			// Each level from 40.0 to 49.9 appears 36 times, and only sample 7 is marked as an
			// overload.
			float l = 40f + i % 100 / 10f;
			Module1.SlmAddSample(m, &l, &l, i == 7);
		}
		Assert.Equal(new[] { 40f, 49.9f, 1 }, new[] { Module1.SlmGetMin(m), Module1.SlmGetMax(m), Module1.SlmGetOverload(m) ? 1 : 0 });
		// Share 0.5 gives 44.9, because levels from 45.0 up hold exactly 50% of samples, not more,
		// while 44.9 and up hold 51%. Share 1 leaves no level exceeded by more than all samples,
		// giving -140.0.
		Assert.Equal(new[] { "49.9", "49.8", "48.9", "47.4", "44.9", "42.4", "40.9", "40.0", "-140.0" },
			Percentiles(m, new[] { 0f, 0.01f, 0.1f, 0.25f, 0.5f, 0.75f, 0.9f, 0.99f, 1f }));
	}

	[Fact]
	public void IntervalsStartOnTheirBoundariesAndFullFilesRollToTheNextNumber()
	{
		var form = new rem_app.el_conversion();
		Func<string, string, uint, bool> reached = (kind, hms, interval) =>
		{
			var t = TimeSpan.Parse(hms);
			// Only hour, minute and second are set; every other field stays zero.
			var st = new _SYSTEMTIME { wHour = (ushort)t.Hours, wMinute = (ushort)t.Minutes, wSecond = (ushort)t.Seconds };
			return (bool)Ui.Call(form, "reached_" + kind + "_interval", (IntPtr)(&st), interval);
		};
		// A 15-minute stat interval is reached at 10:15:00 but not a second later or at 10:20:00.
		// Interval 0 is reached at 11:00:00 but not 11:30:00. A 10-second Leq interval is reached
		// at 10:05:20 but not 10:05:25.
		Assert.Equal(new[] { true, false, false, true, false, true, false }, new[] { reached("stat", "10:15:00", 15), reached("stat", "10:15:01", 15),
			reached("stat", "10:20:00", 15), reached("stat", "11:00:00", 0), reached("stat", "11:30:00", 0), reached("leq", "10:05:20", 10), reached("leq", "10:05:25", 10) });

		string root = Path.Combine(Path.GetTempPath(), "roll_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(root);
		var files = new[] { "m_fileStats", "m_fileLeq" }.Select(n =>
		{
			var f = (IntPtr)Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
			Set(form, n, f);
			return (object)f;
		}).ToArray();
		Set(form, "m_pSessionInfo", (IntPtr)Module1.@new(64u));
		Set(form, "m_leq_enabled", true);
		Set(form, "m_baseFile", Path.Combine(root, "site"));
		Assert.True((bool)Ui.Call(form, "file_open", files[0], files[1], Path.Combine(root, "site")));
		// A line count of 65001 makes file_reopen start site_stats1.csv and reset the count to 1,
		// while the Leq file keeps its name.
		Set(form, "m_stats_lines", 65001u);
		Assert.True((bool)Ui.Call(form, "file_reopen", files[0], files[1]));
		Assert.Equal(new[] { "site_leq.csv", "site_stats.csv", "site_stats1.csv" }, Directory.GetFiles(root).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
		Assert.Equal(1u, Ui.Field<uint>(form, "m_stats_lines"));
		foreach (object f in files)
			Module1.CFileClose((CFile*)(IntPtr)f);
		Directory.Delete(root, true);
		form.Dispose();
	}
}
