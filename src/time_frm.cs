/*
 * A dialog that edits a caller's time message in place. The constructor builds a list of the
 * system's time zones, selects the message's zone, and loads the message's date and time into the
 * calendar and time picker. OK writes the chosen date, time and zone back through the message
 * pointer. PC Time first sets the controls to the PC clock and flags that the local zone is
 * wanted, then runs the same OK path. The form owns the zone list and frees it in Dispose; the
 * message stays the caller's.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Windows.Forms;

public partial class time_frm : Form
{
	/// <summary>
	/// TimeZoneAt indexes this list in the order the combo box items were added. A selected index
	/// therefore maps straight back to its zone.
	/// </summary>
	private unsafe CTimeZoneInformation* m_CTimeZones = null;

	private unsafe time_message* m_ptrTimeMsg = null;

	/// <summary>
	/// Set by PC Time so that btn_OK_Click takes the local zone instead of the combo box choice.
	/// </summary>
	private bool m_Clone = false;

	private System.ComponentModel.Container components;

	private MonthCalendar monthCalendar1;

	private DateTimePicker dateTimePicker1;

	private Button btn_OK;

	private Button btn_clone;

	private Button btn_Cancel;

	private ComboBox cmbTimeZone;

	protected time_frm()
	{
	}

	[HandleProcessCorruptedStateExceptions]
	protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			try
			{
				unsafe
				{
					// The list is destroyed before its 8-byte block is deleted, matching the
					// new(8) and Init pair in the constructor. Nulling the pointer keeps a second
					// Dispose from repeating this.
					if (m_CTimeZones != null)
					{
						Module1.TimeZoneInformationDestroy(m_CTimeZones);
						Module1.delete(m_CTimeZones, 8u);
						m_CTimeZones = null;
					}
				}
				System.ComponentModel.Container container = components;
				if (container != null)
				{
					((IDisposable)container).Dispose();
				}
				GC.KeepAlive(this);
			}
			finally
			{
				base.Dispose(true);
			}
		}
		else
		{
			base.Dispose(false);
		}
	}

	private void InitializeComponent()
	{
		monthCalendar1 = new MonthCalendar();
		dateTimePicker1 = new DateTimePicker();
		btn_OK = new Button();
		btn_clone = new Button();
		btn_Cancel = new Button();
		cmbTimeZone = new ComboBox();
		this.SuspendLayout();
		monthCalendar1.Location = new Point(78, 18);
		monthCalendar1.Name = "monthCalendar1";
		monthCalendar1.TabIndex = 0;
		dateTimePicker1.Format = DateTimePickerFormat.Time;
		dateTimePicker1.Location = new Point(78, 185);
		dateTimePicker1.Name = "dateTimePicker1";
		dateTimePicker1.ShowUpDown = true;
		dateTimePicker1.Size = new Size(178, 20);
		dateTimePicker1.TabIndex = 1;
		btn_OK.DialogResult = DialogResult.OK;
		btn_OK.Location = new Point(78, 238);
		btn_OK.Name = "btn_OK";
		btn_OK.Size = new Size(50, 24);
		btn_OK.TabIndex = 2;
		btn_OK.Text = "OK";
		btn_OK.UseVisualStyleBackColor = true;
		btn_OK.Click += new EventHandler(btn_OK_Click);
		btn_clone.DialogResult = DialogResult.OK;
		btn_clone.Location = new Point(134, 238);
		btn_clone.Name = "btn_clone";
		btn_clone.Size = new Size(66, 24);
		btn_clone.TabIndex = 1;
		btn_clone.Text = "PC Time";
		btn_clone.UseVisualStyleBackColor = true;
		btn_clone.Click += new EventHandler(btn_clone_Click);
		btn_Cancel.DialogResult = DialogResult.Cancel;
		btn_Cancel.Location = new Point(206, 238);
		btn_Cancel.Name = "btn_Cancel";
		btn_Cancel.Size = new Size(50, 24);
		btn_Cancel.TabIndex = 3;
		btn_Cancel.Text = "Cancel";
		btn_Cancel.UseVisualStyleBackColor = true;
		cmbTimeZone.DropDownStyle = ComboBoxStyle.DropDownList;
		cmbTimeZone.FormattingEnabled = true;
		cmbTimeZone.Location = new Point(18, 211);
		cmbTimeZone.Name = "cmbTimeZone";
		cmbTimeZone.Size = new Size(302, 21);
		cmbTimeZone.TabIndex = 4;
		this.AutoScaleDimensions = new SizeF(6f, 13f);
		this.AutoScaleMode = AutoScaleMode.Font;
		this.ClientSize = new Size(332, 271);
		this.Controls.Add(cmbTimeZone);
		this.Controls.Add(btn_OK);
		this.Controls.Add(btn_clone);
		this.Controls.Add(btn_Cancel);
		this.Controls.Add(dateTimePicker1);
		this.Controls.Add(monthCalendar1);
		this.FormBorderStyle = FormBorderStyle.FixedToolWindow;
		this.Name = "time_frm";
		this.StartPosition = FormStartPosition.CenterParent;
		this.Text = "Update Logger Time";
		this.ResumeLayout(false);
	}

	private void btn_clone_Click(object sender, EventArgs e)
	{
		// The calendar supplies only the date and the picker only the time, so each control gets
		// its own value.
		DateTime value = DateTime.Today;
		monthCalendar1.SelectionStart = value;
		value = DateTime.Now;
		dateTimePicker1.Value = value;
		m_Clone = true;
		// btn_clone also has DialogResult OK, so the dialog closes once the message has been
		// written.
		btn_OK_Click(sender, e);
	}

	private unsafe void SetCalendar(time_message* time_msg)
	{
		// The first field is the year. A year of 2000 or less is treated as unset, and the PC
		// clock is shown instead.
		ushort num = *(ushort*)time_msg;
		if (num > 2000)
		{
			// Year, month, day, hour, minute and second are read at byte offsets 0, 2, 6, 8, 10
			// and 12. The day of week at offset 4 is skipped, as in a SYSTEMTIME.
			DateTime dateTime = new DateTime((int)num, *(ushort*)((byte*)time_msg + 2), *(ushort*)((byte*)time_msg + 6), *(ushort*)((byte*)time_msg + 8), *(ushort*)((byte*)time_msg + 10), *(ushort*)((byte*)time_msg + 12));
			monthCalendar1.SelectionStart = dateTime;
			dateTime = new DateTime(*(ushort*)time_msg, *(ushort*)((byte*)time_msg + 2), *(ushort*)((byte*)time_msg + 6), *(ushort*)((byte*)time_msg + 8), *(ushort*)((byte*)time_msg + 10), *(ushort*)((byte*)time_msg + 12));
			dateTimePicker1.Value = dateTime;
		}
		else
		{
			DateTime value = DateTime.Today;
			monthCalendar1.SelectionStart = value;
			value = DateTime.Now;
			dateTimePicker1.Value = value;
		}
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Lists the system's zones in GMT order, selects the first whose bias and standard name are
	/// the message's (none when no zone has them), and shows the message's date and time.
	/// </summary>
	public unsafe time_frm(time_message* msg)
	{
		bool flag = false;
		try
		{
			m_ptrTimeMsg = msg;
			InitializeComponent();
			// new(8) allocates the list object. TimeZoneInformationInit fills it and returns the
			// pointer that Dispose later releases.
			m_CTimeZones = Module1.TimeZoneInformationInit((CTimeZoneInformation*)Module1.@new(8u));
			regTimeZones* zone;
			// TimeZoneAt returns null past the last zone, which ends the loop.
			for (int i = 0; (zone = Module1.TimeZoneAt(m_CTimeZones, i)) != null; i++)
			{
				cmbTimeZone.Items.Add(new string(Module1.StringData(&zone->display)));
				int c = 0;
				// c counts the leading characters the two names share. It stops at 32, at the
				// first difference, or at a NUL both names have.
				while (c < 32 && zone->tzi.StandardName[c] == msg->zone.StandardName[c] && zone->tzi.StandardName[c] != '\0')
					c++;
				// The names match when all 32 characters compared equal or when c stopped on a
				// shared NUL. For example, two "GMT Standard Time" names stop at c 17 on equal
				// NULs. The SelectedIndex < 0 test keeps the first match when several zones share
				// a bias and name.
				if (cmbTimeZone.SelectedIndex < 0 && zone->tzi.Bias == msg->zone.Bias && (c == 32 || zone->tzi.StandardName[c] == msg->zone.StandardName[c]))
					cmbTimeZone.SelectedIndex = i;
			}
			SetCalendar(msg);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				base.Dispose(true);
			}
		}
	}

	/// <summary>
	/// Writes the calendar's date and the picker's time into the message, and the chosen zone (the
	/// PC's own zone after "PC Time"); with no zone chosen the message keeps its zone.
	/// </summary>
	private unsafe void btn_OK_Click(object sender, EventArgs e)
	{
		DateTime date = monthCalendar1.SelectionStart;
		DateTime time = dateTimePicker1.Value;
		_SYSTEMTIME* st = &m_ptrTimeMsg->time;
		st->wYear = (ushort)date.Year;
		st->wMonth = (ushort)date.Month;
		// The day of week is derived from the calendar date, so it always agrees with the year,
		// month and day.
		st->wDayOfWeek = (ushort)date.DayOfWeek;
		st->wDay = (ushort)date.Day;
		st->wHour = (ushort)time.Hour;
		st->wMinute = (ushort)time.Minute;
		st->wSecond = (ushort)time.Second;
		st->wMilliseconds = (ushort)time.Millisecond;
		if (m_Clone)
		{
			// Fills the message's zone from TimeZoneInfo.Local, whatever the combo box shows.
			Module1.ZoneInformation(TimeZoneInfo.Local, &m_ptrTimeMsg->zone);
		}
		else if (cmbTimeZone.SelectedIndex >= 0)
		{
			// Copies the whole zone record by value from the list entry the combo box index names.
			m_ptrTimeMsg->zone = Module1.TimeZoneAt(m_CTimeZones, cmbTimeZone.SelectedIndex)->tzi;
		}
		GC.KeepAlive(this);
	}
}
