/*
 * Tests the Erase Disk dialog against a temporary card folder. The constructor fills it with 200
 * files and a nested session file and points REM_APP_CARD at it, and Dispose clears the variable
 * and deletes whatever is left. One test erases through the main form's menu, one opens the dialog
 * with a missing card, and one cancels an erase under way.
 */
using System;
using System.IO;
using System.Windows.Forms;
using Xunit;

/// <summary>Erase Disk: the card is the folder REM_APP_CARD names (stubs/drives.cs).</summary>
public class DiskTests : IDisposable
{
	/// <summary>
	/// xUnit creates a new instance for each test, so each test gets its own card folder.
	/// </summary>
	private readonly string card = Path.Combine(Path.GetTempPath(), "card_" + Guid.NewGuid().ToString("N"));

	public DiskTests()
	{
		Directory.CreateDirectory(Path.Combine(card, "sessions", "s1"));
		for (int i = 0; i < 200; i++)
			File.WriteAllText(Path.Combine(card, "f" + i + ".bin"), "data");
		File.WriteAllText(Path.Combine(card, "sessions", "s1", "levels.dat"), "data");
		Environment.SetEnvironmentVariable("REM_APP_CARD", card);
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("REM_APP_CARD", null);
		if (Directory.Exists(card))
			Directory.Delete(card, true);
	}

	[Fact]
	public void EraseDiskFromTheMenuEmptiesTheCard()
	{
		var form = new rem_app.Form1(false, true);
		form.Show();
		string listed = null;
		bool started = false, back = false;
		Ui.Answering(() => Ui.Call(form, "mnu_erase_Click", null, EventArgs.Empty), f =>
		{
			// Only the erase form is driven. Its first call records the drive listed and whether
			// Start is enabled, then starts; a later call with Start and Cancel both enabled again
			// clicks Cancel.
			if (!(f is disk_frmt))
			{
				Ui.Ok(f);
				return;
			}
			var start = Ui.Field<Button>(f, "btn_start");
			if (!started)
			{
				listed = Ui.Field<ComboBox>(f, "comboBox1").Text;
				started = start.Enabled;
				Ui.Call(f, "btn_start_Click", null, EventArgs.Empty);
			}
			else if (start.Enabled && Ui.Field<Button>(f, "btn_cancel").Enabled)
			{
				back = true;
				Ui.Call(f, "btn_cancel_Click", null, EventArgs.Empty);
			}
		});
		form.Close();
		// The drive list shows the card path with a trailing slash.
		Assert.Equal(card + "/", listed);
		Assert.True(started && back);
		Assert.Empty(Directory.GetFileSystemEntries(card));
	}

	[Fact]
	public void WithNoCardStartStaysDisabledAndCancelClosesAndDisposesOnce()
	{
		// Points the card at a folder that does not exist.
		Environment.SetEnvironmentVariable("REM_APP_CARD", Path.Combine(card, "missing"));
		bool? enabled = null;
		int items = -1;
		using (var dlg = new disk_frmt())
		{
			Ui.Answering(() => dlg.ShowDialog(), f =>
			{
				enabled = Ui.Field<Button>(f, "btn_start").Enabled;
				items = Ui.Field<ComboBox>(f, "comboBox1").Items.Count;
				Ui.Call(f, "btn_cancel_Click", null, EventArgs.Empty);
			});
			// A second Dispose, which the dispose contract allows, frees the drive list only once.
			dlg.Dispose();
		}
		Assert.False(enabled);
		Assert.Equal(0, items);
	}

	[Fact]
	public void CancelStopsTheErase()
	{
		using (var dlg = new disk_frmt())
		{
			dlg.Show();
			Ui.Call(dlg, "btn_start_Click", null, EventArgs.Empty);
			Ui.Call(dlg, "btn_cancel_Click", null, EventArgs.Empty);
			Assert.True(Ui.PumpUntil(() => Ui.Field<Button>(dlg, "btn_start").Enabled, 10000));
			// Cancel must leave some of the card's entries behind.
			Assert.NotEmpty(Directory.GetFileSystemEntries(card));
		}
	}
}
