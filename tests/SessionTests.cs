/*
 * These tests open Form1's menus against a running Bench and answer every modal form the action
 * raises through a callback posted to the message loop. An exception thrown inside an answer is
 * kept in a shared field and rethrown once the action returns, so a failed assertion inside a
 * dialog fails the test. The tests cover rejecting and then accepting a session name, the folder
 * and log it leaves, and saving configuration values from the start dialog. The last test checks
 * start_sess's length bounds directly, using native buffers from Module1.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

/// <summary>Starting and stopping a session, and the logger's configuration, as Form1 drives them.</summary>
public unsafe class SessionTests
{
	/// <summary>
	/// Holds the first exception from any posted answer; later ones are dropped by the ?? so the
	/// root cause is kept.
	/// </summary>
	private Exception failure;

	/// <summary>
	/// Answers each form once at a time, posted to the message loop: Mono's timer does not tick while
	/// its own handler runs, and an answer may open another modal form to be answered.
	/// </summary>
	private Action<Form> Posted(Action<Form> answer)
	{
		// A form whose answer is still queued or running is skipped, so repeated calls for it
		// queue only one answer.
		var busy = new HashSet<Form>();
		return f =>
		{
			if (!busy.Add(f))
				return;
			f.BeginInvoke((Action)(() =>
			{
				// On failure the form is cancelled so its modal loop ends instead of hanging. The
				// finally lets a form left open, such as after a rejected name, be answered again.
				try { answer(f); }
				catch (Exception e) { failure = failure ?? e; f.DialogResult = DialogResult.Cancel; }
				finally { busy.Remove(f); }
			}));
		};
	}

	private List<string> Answering(Action action, Action<Form> answer)
	{
		var texts = Ui.Answering(action, Posted(answer));
		// Rethrown here because an exception inside BeginInvoke never reaches the test method
		// itself.
		if (failure != null)
			throw failure;
		return texts;
	}

	private static Control Field(Form f, string name)
	{
		// First throws if no control has that name, so a renamed control fails loudly.
		return Ui.AllControls(f).First(c => c.Name == name);
	}

	[Fact]
	public void SessionStartsIsRecordedShownRunningAndStops()
	{
		using (var bench = new Bench())
		using (var form = Ui.Connected())
		{
			// "bad/name" is rejected and the dialog stays open, so it is answered a second time
			// with the valid name. The empty queue checked below proves both names were entered.
			var names = new Queue<string>(new[] { "bad/name", "Site 4_north-2" });
			var texts = Answering(() => Ui.Call(form, "mnu_start_Click", null, EventArgs.Empty), f =>
			{
				if (f is start_sess)
				{
					Ui.Field<TextBox>(f, "txt_session_name").Text = names.Dequeue();
					((Button)Field(f, "btn_ok")).PerformClick();
				}
				else
					f.DialogResult = DialogResult.OK;
			});
			Assert.Empty(names);
			Assert.Contains(texts, t => t.StartsWith("Invalid Session Name"));
			Label session = Ui.Field<Label>(form, "lbl_session");
			// The label text is the failure message, showing what the form reported instead.
			Assert.True(Ui.PumpUntil(() => session.Text.StartsWith("Session: running, session"), 10000), session.Text);
			string folder = Path.Combine(bench.Folder, "sessions", "Site 4_north-2");
			Assert.True(Ui.PumpUntil(() => Directory.Exists(folder) && Directory.GetFiles(folder, "*.lvl").Length == 1, 10000));
			Assert.Contains("Name: Site 4_north-2\r\n", File.ReadAllText(Path.Combine(folder, "session.txt")));
			// Exactly one folder exists, so the rejected name created none.
			Assert.Single(Directory.GetDirectories(Path.Combine(bench.Folder, "sessions")));

			Ui.Call(form, "mnu_stop_Click", null, EventArgs.Empty);
			Assert.True(Ui.PumpUntil(() => session.Text == "Session: stopped", 10000), session.Text);
			Assert.Contains("session stopped: Site 4_north-2", bench.Log);
		}
	}

	[Fact]
	public void ChangedConfigurationIsWhatTheLoggerThenReports()
	{
		using (var bench = new Bench())
		using (var form = Ui.Connected())
		{
			var texts = Answering(() => Ui.Call(form, "mnu_start_Click", null, EventArgs.Empty), f =>
			{
				if (f is start_sess)
				{
					// The nested cfg_frm opened here is answered by the same callback before the
					// start dialog is cancelled.
					Ui.Call(f, "btn_update_config_Click", null, EventArgs.Empty);
					f.DialogResult = DialogResult.Cancel;
				}
				else if (f is cfg_frm)
				{
					// btn_ok becomes enabled once the logger's values are loaded, so the fields
					// are read only after that.
					Assert.True(Ui.PumpUntil(() => Field(f, "btn_ok").Enabled, 10000));
					Assert.Equal("1", Field(f, "txt_0_12").Text);
					Field(f, "txt_0_12").Text = "ten";
					// This uses the current culture's formatting, the same formatting as the
					// comparison in the second dialog.
					Field(f, "txt_74_4").Text = 85.5f.ToString();
					((Button)Field(f, "btn_ok")).PerformClick();
					// "ten" is not accepted: OK leaves the form visible without an OK result.
					Assert.True(f.Visible && f.DialogResult != DialogResult.OK);
					Field(f, "txt_0_12").Text = "10";
					((Button)Field(f, "btn_ok")).PerformClick();
				}
				else
					f.DialogResult = DialogResult.OK;
			});
			Assert.Contains(texts, t => t.StartsWith("Configuration:"));
			Assert.True(Ui.PumpUntil(() => bench.Log.Contains("configuration 74 set"), 10000));
			Assert.Contains("configuration 0 set", bench.Log);
			// txt_11_4 was left as loaded, and no "configuration 11 set" entry appears.
			Assert.DoesNotContain("configuration 11 set", bench.Log);

			// From the main menu the measurement settings are shown, not changed.
			Answering(() => Ui.Call(form, "mnu_config_Click", null, EventArgs.Empty), f =>
			{
				Assert.True(Ui.PumpUntil(() => Field(f, "btn_ok").Enabled, 10000));
				Assert.Equal("10", Field(f, "txt_0_12").Text);
				Assert.Equal(85.5f.ToString(), Field(f, "txt_74_4").Text);
				Assert.False(Field(f, "txt_0_12").Enabled);
				Assert.False(Field(f, "txt_11_4").Enabled);
				Assert.True(Field(f, "txt_74_4").Enabled);
				f.DialogResult = DialogResult.Cancel;
			});
		}
	}

	[Fact]
	public void NameHasOneTo31LettersDigitsSpacesHyphensOrUnderscores()
	{
		sbyte* name = (sbyte*)Module1.@new(32u);
		bool* ok = (bool*)Module1.@new(4u);
		bool* isInm = (bool*)Module1.@new(4u);
		var cases = new Dictionary<string, bool>
		{
			{ "", false }, { new string('x', 32), false }, { new string('x', 31), true },
		};
		foreach (var c in cases)
		{
			// A fresh dialog per case makes DialogResult start at None.
			using (var dlg = new start_sess(null, null, name, 32, ok, isInm))
			{
				Ui.Field<TextBox>(dlg, "txt_session_name").Text = c.Key;
				var texts = Ui.Answering(() => Ui.Call(dlg, "btn_ok_Click", null, EventArgs.Empty), Ui.Ok);
				Assert.True(c.Value == *ok, c.Key);
				// A rejected name leaves the dialog open (None) after exactly one message. An
				// accepted name closes it with OK and no message.
				Assert.Equal(c.Value ? DialogResult.OK : DialogResult.None, dlg.DialogResult);
				Assert.Equal(c.Value ? 0 : 1, texts.Count);
				if (c.Value)
					Assert.Equal(c.Key, new string(name));
			}
		}
	}
}
