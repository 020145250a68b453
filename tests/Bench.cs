using System;
using System.Diagnostics;
using System.IO;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The bench of stubs/bench, started for a test on the logger's port with a folder of its own.</summary>
internal sealed class Bench : IDisposable
{
	public static readonly string Root = FindRoot();
	public readonly string Folder;
	private readonly Process process;
	private readonly System.Text.StringBuilder output = new System.Text.StringBuilder();

	public Bench(string password = "1234", double level = 72.5, string extra = "")
	{
		Folder = Path.Combine(Path.GetTempPath(), "bench_" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(Folder);
		var info = new ProcessStartInfo("python3", string.Format(System.Globalization.CultureInfo.InvariantCulture,
			"-u \"{0}\" --port {1} --password {2} --folder \"{3}\" --level {4} {5}",
			Path.Combine(Root, "stubs", "bench", "bench.py"), rem_app.Form1.LOGGER_PORT, password, Path.Combine(Folder, "sessions"), level, extra))
		{ UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
		process = Process.Start(info);
		process.OutputDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.ErrorDataReceived += (s, e) => { lock (output) output.AppendLine(e.Data); };
		process.BeginOutputReadLine();
		process.BeginErrorReadLine();
		Watchdog.Start();
		for (int i = 0; i < 400 && !Log.Contains("logger listening") && !process.HasExited; i++)
			Thread.Sleep(50);
		if (!Log.Contains("logger listening"))
		{
			Dispose();
			throw new InvalidOperationException("the bench did not start: " + Log);
		}
	}

	/// <summary>What the bench printed so far.</summary>
	public string Log
	{
		get { lock (output) return output.ToString(); }
	}

	public void Dispose()
	{
		try { if (!process.HasExited) process.Kill(); } catch (InvalidOperationException) { }
		process.WaitForExit(2000);
		try { Directory.Delete(Folder, true); } catch (IOException) { }
	}

	/// <summary>
	/// Writes a session in the on-card form into dir: a record a second from start, LCeq 3 dB above
	/// LAeq, overload above 89.5 dB; returns the LAeq of each record.
	/// </summary>
	public static List<float> WriteSession(string dir, DateTime start, int count, Func<int, float> level)
	{
		Directory.CreateDirectory(dir);
		File.WriteAllText(Path.Combine(dir, "session.txt"), "# session\r\nName: " + Path.GetFileName(dir) + "\r\nStart: "
			+ start.ToString("yyyy-MM-dd HH:mm:ss") + "\r\nRecords: " + count + "\r\n");
		var levels = new List<float>();
		for (int i = 0; i < count; i++)
		{
			DateTime t = start.AddSeconds(i);
			float a = level(i);
			levels.Add(a);
			using (var w = new BinaryWriter(new FileStream(Path.Combine(dir, t.ToString("yyyyMMdd_HH") + ".lvl"), FileMode.Append)))
			{
				w.Write((ushort)t.Minute); w.Write((ushort)t.Second); w.Write((ushort)0); w.Write((ushort)(a > 89.5f ? 1 : 0));
				w.Write(a); w.Write(a + 3f);
			}
		}
		return levels;
	}

	private static string FindRoot()
	{
		string dir = Path.GetDirectoryName(typeof(Bench).Assembly.Location);
		while (dir != null && !File.Exists(Path.Combine(dir, "rem_app.csproj")))
			dir = Path.GetDirectoryName(dir);
		return dir;
	}
}

/// <summary>
/// Closes a modal dialog that nothing has answered for 2 minutes, and says so, so that a fault fails its
/// test instead of holding the whole run.
/// </summary>
internal static class Watchdog
{
	static Watchdog()
	{
		new Thread(() =>
		{
			var seen = new System.Collections.Generic.Dictionary<Form, DateTime>();
			for (;;)
			{
				Thread.Sleep(1000);
				Form[] open;
				try { open = Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.Visible).ToArray(); }
				catch (InvalidOperationException) { continue; }
				foreach (Form gone in seen.Keys.Except(open).ToList())
					seen.Remove(gone);
				foreach (Form f in open)
				{
					if (!seen.ContainsKey(f))
						seen[f] = DateTime.UtcNow;
					else if (DateTime.UtcNow - seen[f] > TimeSpan.FromSeconds(120))
					{
						seen[f] = DateTime.MaxValue;
						try
						{
							f.BeginInvoke((Action)(() =>
							{
								Console.Error.WriteLine("watchdog: closing the unanswered dialog " + f.Text + ": " + Ui.Text(f));
								f.DialogResult = DialogResult.Cancel;
							}));
						}
						catch (InvalidOperationException)
						{
							// Its window is already gone.
						}
					}
				}
			}
		}) { IsBackground = true }.Start();
	}

	public static void Start()
	{
	}
}

/// <summary>Drives the forms as a user would: answers the next modal dialog, pumps events, reads private controls.</summary>
internal static class Ui
{
	static Ui()
	{
		Watchdog.Start();
	}

	/// <summary>
	/// Runs action, and when a modal form other than those open before shows, hands it to answer
	/// (which must close it). Returns the text of every modal form answered.
	/// </summary>
	public static System.Collections.Generic.List<string> Answering(Action action, Action<Form> answer)
	{
		var seen = new System.Collections.Generic.List<string>();
		var before = Application.OpenForms.Cast<Form>().ToList();
		var timer = new System.Windows.Forms.Timer { Interval = 100 };
		timer.Tick += (s, e) =>
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
				if (!before.Contains(f) && f.Modal && f.Visible)
				{
					seen.Add(f.Text + ": " + Text(f));
					answer(f);
				}
		};
		timer.Start();
		try { action(); }
		finally { timer.Stop(); timer.Dispose(); }
		return seen;
	}

	/// <summary>Connects form to address as a user does, answering the password dialog; returns the dialogs' texts.</summary>
	public static List<string> Connect(rem_app.Form1 form, string address = "127.0.0.1", string password = "1234")
	{
		Field<TextBox>(form, "txt_address").Text = address;
		return Answering(() => form.Connect(), f =>
		{
			if (f is psw_dlg)
			{
				Field<TextBox>(f, "txt_pswd").Text = password;
				Call(f, "btn_ok_Click_1", null, EventArgs.Empty);
			}
			f.DialogResult = DialogResult.OK;
		});
	}

	/// <summary>Whether the main window shows a connection: its button offers to disconnect.</summary>
	public static bool IsConnected(rem_app.Form1 form)
	{
		return Field<Button>(form, "btn_connect").Text == "Disconnect";
	}

	/// <summary>A shown main window connected to the bench.</summary>
	public static rem_app.Form1 Connected()
	{
		var form = new rem_app.Form1(false, true);
		form.Show();
		Connect(form);
		Assert.True(IsConnected(form));
		return form;
	}

	/// <summary>What a dialog says: a message box's text (Mono draws it), or its labels.</summary>
	public static string Text(Form f)
	{
		FieldInfo text = f.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
		return text != null ? (string)text.GetValue(f) : string.Join(" ", AllControls(f).OfType<Label>().Select(l => l.Text));
	}

	/// <summary>Closes each modal form with OK.</summary>
	public static void Ok(Form f)
	{
		f.DialogResult = DialogResult.OK;
	}

	/// <summary>Types path into Mono's file dialog and presses Open or Save.</summary>
	public static void Choose(Form dialog, string path)
	{
		// The dialog shows the folder it showed last, or the desktop once that is gone, and takes
		// no name while the folder it shows is missing: a user's desktop is there.
		Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
		AllControls(dialog).OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown).Text = path;
		AllControls(dialog).OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
	}

	public static System.Collections.Generic.IEnumerable<Control> AllControls(Control c)
	{
		foreach (Control child in c.Controls)
		{
			yield return child;
			foreach (Control grand in AllControls(child))
				yield return grand;
		}
	}

	public static T Field<T>(object o, string name)
	{
		return (T)o.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(o);
	}

	public static object Call(object o, string name, params object[] args)
	{
		return o.GetType().GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(o, args);
	}

	/// <summary>Lets the forms' timers and events run for ms milliseconds.</summary>
	public static void Pump(int ms)
	{
		var end = DateTime.UtcNow.AddMilliseconds(ms);
		while (DateTime.UtcNow < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
	}

	/// <summary>Pumps until the condition holds or ms pass; returns the condition.</summary>
	public static bool PumpUntil(Func<bool> condition, int ms)
	{
		var end = DateTime.UtcNow.AddMilliseconds(ms);
		while (!condition() && DateTime.UtcNow < end)
		{
			Application.DoEvents();
			Thread.Sleep(10);
		}
		return condition();
	}
}
