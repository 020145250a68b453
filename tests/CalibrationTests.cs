/*
 * Tests the calibration dialog and the native code under it. One test runs a full-octave sweep
 * from the main form and checks the generator commands in the Bench log. One checks CArb's
 * clipping and decibel steps, and one fills a frequency table directly. In the sweep test,
 * TablePointer fetches the dialog's native table and Floats copies its float vectors into managed
 * arrays for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Calibration;
using Xunit;

/// <summary>The octave calibration sweep: CArb's rules, the frequency table, and the sweep from Form1.</summary>
public unsafe class CalibrationTests
{
	/// <summary>
	/// Port goes to the Bench as its serial option; NoDevice exists only while the first dialog
	/// runs, as an empty regular file.
	/// </summary>
	private const string Port = "/dev/ttyUSB19";
	private const string NoDevice = "/dev/ttyUSB18";

	[Fact]
	public void FullOctaveSweepSettlesAtTheReferenceStepsEachOctaveAndCancelOrClosingReturnsToLocal()
	{
		using (var bench = new Bench(extra: "--serial " + Port))
		{
			// A port that is no serial device fails to open and is skipped.
			File.WriteAllText(NoDevice, "");
			var form = Ui.Connected();
			// Results are kept in locals and asserted only at the end, after both dialogs and the
			// main form have closed.
			bool answered = false, startEnabled = false, done = false;
			float[] freqs = null, levels = null;
			Ui.Answering(() => Ui.Call(form, "mnu_calibration_Click", null, EventArgs.Empty), f =>
			{
				// The flag lets only the first call of the handler run the sweep; any later call
				// returns at once.
				if (answered)
					return;
				answered = true;
				startEnabled = Ui.Field<Button>(f, "btnStart").Enabled;
				Ui.Field<CheckBox>(f, "chkFull").Checked = true;
				Ui.Call(f, "btnStart_Click", null, EventArgs.Empty);
				// Waits up to 60 s for the label to read Sweep done; on timeout done stays false
				// and the final assertion fails.
				done = Ui.PumpUntil(() => Ui.Field<Label>(f, "lblOctave").Text == "Sweep done", 60000);
				// The table is read through the dialog's pointer before Cancel is clicked.
				var table = (vcnet.CFreqTable*)TablePointer((CalibrationFrm)f);
				freqs = Floats(&table->freqs);
				levels = Floats(&table->levels);
				Ui.Call(f, "btnCancel_Click", null, EventArgs.Empty);
			});
			// Cancel must put a local-mode command in the log before the second dialog opens.
			Ui.PumpUntil(() => bench.Log.Contains("SYST:LOC"), 10000);
			File.Delete(NoDevice);
			// Closed from the title bar, the form returns the generator to local too.
			Ui.Answering(() => Ui.Call(form, "mnu_calibration_Click", null, EventArgs.Empty), f => f.Close());
			// Counts log lines holding the local-mode command, so the wait ends once the title-bar
			// close has added a second one.
			Ui.PumpUntil(() => bench.Log.Split('\n').Count(l => l.Contains("SYST:LOC")) == 2, 10000);
			form.Close();

			Assert.True(startEnabled && done);
			// Ten octaves from 31.25 Hz, each doubling the last: 31.25 × 2^9 = 16000.
			Assert.Equal(new[] { 31.25f, 62.5f, 125f, 250f, 500f, 1000f, 2000f, 4000f, 8000f, 16000f }, freqs);
			Assert.Equal(10, levels.Length);
			Assert.All(levels, l => Assert.InRange(l, 118.99f, 119.01f));
			// Each command is the text starting two characters past the line's first colon,
			// trimmed.
			string[] commands = bench.Log.Split('\n').Where(l => l.Contains("command:")).Select(l => l.Substring(l.IndexOf(':') + 2).Trim()).ToArray();
			Assert.Equal(new[] { "SYST:REM", "*IDN?", "APPL:SIN 1000, 1" }, commands.Take(3));
			// The reference: the last 1 kHz setting before the sweep, about 5.03 Vpp for 119 dB.
			int first = Array.FindIndex(commands, c => c.StartsWith("APPL:SIN 31.25, "));
			Assert.StartsWith("APPL:SIN 1000, 5.02", commands[first - 1]);
			string level = commands[first - 1].Substring("APPL:SIN 1000, ".Length);
			// Every octave must reuse the reference level text exactly; invariant formatting gives
			// 31.25 and 1000 with no trailing zeros.
			Assert.Equal(freqs.Select(x => "APPL:SIN " + x.ToString(System.Globalization.CultureInfo.InvariantCulture) + ", " + level), commands.Skip(first).Take(10));
			// After the ten settings come the first dialog's return to local, the second dialog's
			// remote and identify, and its return to local on closing.
			Assert.Equal(new[] { "SYST:LOC", "SYST:REM", "*IDN?", "SYST:LOC" }, commands.Skip(first + 10));
		}
	}

	[Fact]
	public void SetClipsToTheGeneratorsRangeAndChangeStepsInDecibels()
	{
		var arb = new CArb();
		// Both 20 MHz and 20 are out of range, so Set returns false and stores the clipped 15 MHz
		// and 10.
		Assert.False(arb.Set(20e6f, 20f));
		Assert.Equal(15e6f, Ui.Field<float>(arb, "m_freq"));
		Assert.Equal(10f, Ui.Field<float>(arb, "m_level"));
		arb.Set(0f, 0f);
		Assert.Equal(0.0001f, Ui.Field<float>(arb, "m_freq"));
		Assert.Equal(0.05f, Ui.Field<float>(arb, "m_level"));

		arb.Set(1000f, 1f);
		// -20 dB on 1 gives 1 × 10^(-20/20) = 0.1; the following 6.0206 dB multiplies by about 2,
		// giving 0.2.
		arb.Change(-20f);
		Assert.Equal(0.1f, Ui.Field<float>(arb, "m_level"), 5);
		arb.Change(6.0206f);
		Assert.Equal(0.2f, Ui.Field<float>(arb, "m_level"), 4);
		arb.SetFreq(250f);
		Assert.Equal(0.2f, Ui.Field<float>(arb, "m_level"), 4);
		// +40 dB on 0.2 would give 20, so the level clips to 10, and the frequency set before
		// stays 250.
		arb.Change(40f);
		Assert.Equal(10f, Ui.Field<float>(arb, "m_level"));
		Assert.Equal(250f, Ui.Field<float>(arb, "m_freq"));
	}

	[Fact]
	public void TableHoldsFullThenThirdOctavesWithTheirBands()
	{
		var t = Module1.FreqTableInit((vcnet.CFreqTable*)Module1.@new(36u), 10);
		Assert.Equal(10u, Module1.VectorCapacity(&t->freqs));
		Assert.Empty(Floats(&t->freqs));
		// Octaves -5 to 4 around 1000 Hz give ten entries, 31.25 to 16000. Third octaves -16 to 12
		// give 29 more, from 1000 × 2^(-16/3) ≈ 24.803, with 1000 at index 26 and 1000 × 2^(1/3) ≈
		// 1259.921 at 27.
		Module1.FreqTableAddOctaves(t, -5, 4);
		Module1.FreqTableAddThirdOctaves(t, -16, 12);
		float[] freqs = Floats(&t->freqs), bands = Floats(&t->bands);
		Assert.Equal(39, freqs.Length);
		Assert.Equal(new[] { 31.25f, 1000f, 16000f }, new[] { freqs[0], freqs[5], freqs[9] });
		Assert.Equal(24.803f, freqs[10], 3);
		Assert.Equal(1259.921f, freqs[10 + 17], 2);
		Assert.Equal(1000f, freqs[10 + 16], 3);
		Assert.Equal(16000f, freqs[38], 2);
		// Octave entries carry band 1 and third-octave entries band 3; no levels are added.
		Assert.Equal(Enumerable.Repeat(1f, 10).Concat(Enumerable.Repeat(3f, 29)), bands);
		Assert.Empty(Floats(&t->levels));
		Module1.FreqTableDestroy(t);
		Assert.True(t->freqs._Mypair._Myval2._Myfirst == null && t->bands._Mypair._Myval2._Myfirst == null);
		Module1.delete(t, 36u);
	}

	/// <summary>The form's m_freqs (Mono's reflection cannot read a pointer field).</summary>
	private static IntPtr TablePointer(CalibrationFrm form)
	{
		var field = typeof(CalibrationFrm).GetField("m_freqs", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
		// Owned by CalibrationFrm with visibility checks skipped, the dynamic method can load the
		// private field and return it boxed as IntPtr.
		var read = new System.Reflection.Emit.DynamicMethod("m_freqs", typeof(IntPtr), new[] { typeof(CalibrationFrm) }, typeof(CalibrationFrm), true);
		var il = read.GetILGenerator();
		il.Emit(System.Reflection.Emit.OpCodes.Ldarg_0);
		il.Emit(System.Reflection.Emit.OpCodes.Ldfld, field);
		il.Emit(System.Reflection.Emit.OpCodes.Ret);
		return (IntPtr)read.Invoke(null, new object[] { form });
	}

	private static float[] Floats(std.float_vector* v)
	{
		// Copies FloatVectorSize elements from the vector's first-element pointer; an empty vector
		// gives an empty array.
		var result = new float[Module1.FloatVectorSize(v)];
		for (int i = 0; i < result.Length; i++)
			result[i] = v->_Mypair._Myval2._Myfirst[i];
		return result;
	}
}
