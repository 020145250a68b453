using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using Xunit;

/// <summary>Software Update: the wait for the logger's announcement and the TFTP write of boot.bin.</summary>
public class UpdateTests
{
	private static string Status(update_ui dlg)
	{
		return Ui.Field<Label>(dlg, "label1").Text;
	}

	/// <summary>
	/// A shown dialog that got text as the logger's announcement, its file dialog (if any) answered
	/// with this assembly, pumped until ended holds for its status or ms pass.
	/// </summary>
	private static update_ui Announced(string text, Func<string, bool> ended, int ms)
	{
		var dlg = new update_ui();
		dlg.Show();
		Ui.Pump(300);
		using (var udp = new UdpClient())
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			Ui.Answering(() =>
			{
				udp.Send(bytes, bytes.Length, "127.0.0.1", update_ui.ANNOUNCE_PORT);
				Ui.PumpUntil(() => ended(Status(dlg)), ms);
			}, f => Ui.Choose(f, typeof(UpdateTests).Assembly.Location));
		}
		return dlg;
	}

	[Fact]
	public void SoftwareUpdateSendsTheChosenFileToTheAnnouncingLoggerAsBootBin()
	{
		using (var bench = new Bench(extra: "--announce"))
		using (var form = new rem_app.Form1(false, true))
		{
			string file = Path.Combine(bench.Folder, "new software.bin");
			var data = new byte[3 * 512 + 77];
			new Random(10).NextBytes(data);
			File.WriteAllBytes(file, data);
			form.Show();
			string status = null;
			bool onFormThread = true;
			var end = DateTime.UtcNow.AddSeconds(20);
			Ui.Answering(() => Ui.Field<ToolStripMenuItem>(form, "mnu_update").PerformClick(), f =>
			{
				var dlg = f as update_ui;
				if (dlg == null)
				{
					// The label changes only on the form's thread, also when tftp.exe exits.
					var label = Ui.Field<Label>(Application.OpenForms.OfType<update_ui>().Single(), "label1");
					label.TextChanged += (s, e) => onFormThread &= !label.InvokeRequired;
					Ui.Choose(f, file);
				}
				else if (Status(dlg) == "Download Complete" || DateTime.UtcNow > end)
				{
					status = Status(dlg);
					f.DialogResult = DialogResult.Cancel;
				}
			});
			Assert.Equal("Download Complete", status);
			Assert.True(onFormThread);
			Assert.Equal(data, File.ReadAllBytes(Path.Combine(bench.Folder, "sessions", "boot.bin")));
		}
	}

	[Fact]
	public void TheWaitEndsInATimeoutOnCancelOrOnAnUnparsableAddressAndAFailedOrMissingTftpIsShown()
	{
		// No announcement before iListenWait seconds: the label says it timed out.
		using (var dlg = new update_ui())
		{
			dlg.Show();
			typeof(CUdp).GetField("iListenWait", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(Ui.Field<CUdp>(dlg, "m_UdpClient"), 1);
			Assert.True(Ui.PumpUntil(() => Status(dlg) == "Timed out waiting for the logger", 10000), Status(dlg));
		}
		// Cancel stops the wait long before the 60 seconds.
		using (var dlg = new update_ui())
		{
			dlg.Show();
			Ui.Pump(300);
			Ui.Field<Button>(dlg, "btnCancel").PerformClick();
			Assert.True(Ui.PumpUntil(() => !Ui.Field<System.ComponentModel.BackgroundWorker>(dlg, "bgnUdp").IsBusy, 10000));
			Assert.Equal("Waiting for the logger...", Status(dlg));
		}
		// An announcement that is no IP address starts nothing and shows the error text.
		using (var dlg = Announced("logger.local\0", status => status == "Error Starting TFTP Process", 10000))
			Assert.Equal("Error Starting TFTP Process", Status(dlg));
		// A logger that takes no file: tftp.exe fails and the dialog says so.
		using (var dlg = Announced("127.0.0.1", status => status.StartsWith("Download "), 20000))
			Assert.Equal("Download Failed", Status(dlg));
		// With no tftp.exe where the program runs, the dialog says so and Cancel works again.
		string home = Environment.CurrentDirectory;
		Environment.CurrentDirectory = Path.GetTempPath();
		try
		{
			using (var dlg = Announced("127.0.0.1", status => status.StartsWith("Error"), 10000))
			{
				Assert.Equal("Error Starting TFTP Process", Status(dlg));
				Assert.True(Ui.Field<Button>(dlg, "btnCancel").Enabled);
			}
		}
		finally
		{
			Environment.CurrentDirectory = home;
		}
	}
}
