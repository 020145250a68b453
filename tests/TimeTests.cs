/*
 * These tests drive time_frm both through Form1's menu against the bench and directly on a
 * natively allocated time_message. Set puts the date in the calendar, the time in the picker and
 * the zone in the combo box. The first test checks three buttons: OK sends the chosen clock and
 * zone to the bench's log, Cancel sends nothing, and btn_clone sends the PC clock and local zone.
 * The second test checks how the dialog fills itself from a message and what btn_OK writes back
 * into it.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Xunit;

/// <summary>Setting the logger's clock and zone: Form1 -> time_frm -> the bench, and the dialog's rules.</summary>
public unsafe class TimeTests
{
	private static void Set(Form f, DateTime when, string zone)
	{
		Ui.Field<MonthCalendar>(f, "monthCalendar1").SelectionStart = when.Date;
		Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value = when;
		ComboBox zones = Ui.Field<ComboBox>(f, "cmbTimeZone");
		// If the zone is not listed, IndexOf gives -1, which clears the selection.
		zones.SelectedIndex = zones.Items.IndexOf(zone);
	}

	[Fact]
	public void OkSetsTheBenchClockAndZonePcTimeSendsThePcClockCancelSendsNothing()
	{
		using (var bench = new Bench())
		using (var form = Ui.Connected())
		{
			string sydney = "(UTC+10:00) Australia/Sydney";
			string shown = null;
			Ui.Answering(() => Ui.Call(form, "mnu_time_Click", null, EventArgs.Empty), f =>
			{
				shown = (string)Ui.Field<ComboBox>(f, "cmbTimeZone").SelectedItem;
				Set(f, new DateTime(2027, 3, 5, 14, 30, 0), sydney);
				Ui.Field<Button>(f, "btn_OK").PerformClick();
			});
			Assert.Equal("(UTC+00:00) Europe/London", shown);
			// Bias is the offset negated, in minutes: UTC+10:00 is 600 minutes, so the log shows
			// -600.
			Assert.True(Ui.PumpUntil(() => bench.Log.Contains("clock set to 2027-03-05 14:30:00 bias -600 Australia/Sydney"), 10000), bench.Log);

			DateTime date = default(DateTime), time = default(DateTime);
			Ui.Answering(() => Ui.Call(form, "mnu_time_Click", null, EventArgs.Empty), f =>
			{
				date = Ui.Field<MonthCalendar>(f, "monthCalendar1").SelectionStart;
				time = Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value;
				shown = (string)Ui.Field<ComboBox>(f, "cmbTimeZone").SelectedItem;
				Ui.Field<Button>(f, "btn_Cancel").PerformClick();
			});
			Assert.Equal(new DateTime(2027, 3, 5), date.Date);
			// The bench's clock runs on from 14:30:00, so a few seconds later is accepted.
			Assert.InRange(time - new DateTime(2027, 3, 5, 14, 30, 0), TimeSpan.Zero, TimeSpan.FromSeconds(10));
			Assert.Equal(sydney, shown);

			Ui.Answering(() => Ui.Call(form, "mnu_time_Click", null, EventArgs.Empty), f => Ui.Field<Button>(f, "btn_clone").PerformClick());
			// The count stays at two because the Cancel in between sent nothing.
			Assert.True(Ui.PumpUntil(() => Regex.Matches(bench.Log, "clock set to").Count == 2, 10000), bench.Log);
			// The lookahead rejects any match followed by another "clock set", so this captures
			// the last line: time, bias and zone.
			Match m = Regex.Match(bench.Log, @"clock set to (\S+ \S+) bias (-?\d+) (.*)\r?\n(?![\s\S]*clock set)");
			Assert.InRange(DateTime.Now - DateTime.Parse(m.Groups[1].Value), TimeSpan.Zero, TimeSpan.FromSeconds(10));
			// BaseUtcOffset excludes daylight saving, so a UTC+01:00 zone gives -60.
			Assert.Equal(-(int)TimeZoneInfo.Local.BaseUtcOffset.TotalMinutes, int.Parse(m.Groups[2].Value));
			// Trim drops a "\r" that the greedy .* can capture before the optional \r?.
			Assert.Equal(TimeZoneInfo.Local.Id, m.Groups[3].Value.Trim());
		}
	}

	[Fact]
	public void ZonesRunByBiasTheLoggersIsSelectedAndAYearOf2000OrLessShowsThePcClock()
	{
		time_message* msg = (time_message*)Module1.@new(188u);
		// A year of 2000 makes the dialog show the PC's date and time instead of the message's.
		msg->time = new _SYSTEMTIME { wYear = 2000, wMonth = 6, wDay = 7, wHour = 8, wMinute = 9, wSecond = 10 };
		msg->zone.Bias = -600;
		for (int i = 0; i < "Australia/Sydney".Length; i++)
			msg->zone.StandardName[i] = "Australia/Sydney"[i];
		using (var f = new time_frm(msg))
		{
			Assert.Equal(DateTime.Today, Ui.Field<MonthCalendar>(f, "monthCalendar1").SelectionStart);
			Assert.InRange(DateTime.Now - Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value, TimeSpan.Zero, TimeSpan.FromSeconds(10));

			ComboBox combo = Ui.Field<ComboBox>(f, "cmbTimeZone");
			Assert.Equal(TimeZoneInfo.GetSystemTimeZones().Count, combo.Items.Count);
			// This parses "(UTC+10:00)": s[4] is the sign, 5–6 are the hours, 8–9 the minutes,
			// giving 600. Each offset must be no greater than the one before, so eastern zones
			// come first.
			int[] offsets = combo.Items.Cast<string>().Select(s => (s[4] == '-' ? -1 : 1) * (int.Parse(s.Substring(5, 2)) * 60 + int.Parse(s.Substring(8, 2)))).ToArray();
			for (int i = 1; i < offsets.Length; i++)
				Assert.True(offsets[i - 1] >= offsets[i], combo.Items[i - 1] + " before " + combo.Items[i]);
			Assert.Equal("(UTC+10:00) Australia/Sydney", combo.SelectedItem);

			// The time of day comes from the picker and the date from the calendar, so 2030-01-01
			// 23:59:58 combined with 2027-03-05 becomes 2027-03-05 23:59:58.
			Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value = new DateTime(2030, 1, 1, 23, 59, 58);
			Ui.Field<MonthCalendar>(f, "monthCalendar1").SelectionStart = new DateTime(2027, 3, 5);
			combo.SelectedItem = "(UTC-05:00) America/New_York";
			Ui.Call(f, "btn_OK_Click", null, EventArgs.Empty);
		}
		// 2027-03-05 is a Friday, hence wDayOfWeek 5.
		Assert.Equal(new ushort[] { 2027, 3, 5, 5, 23, 59, 58 }, new[] { msg->time.wYear, msg->time.wMonth, msg->time.wDayOfWeek, msg->time.wDay, msg->time.wHour, msg->time.wMinute, msg->time.wSecond });
		// UTC-05:00 is -300 minutes, negated to 300.
		Assert.Equal(300, msg->zone.Bias);
		Assert.Equal("America/New_York", new string(msg->zone.StandardName));
		// Daylight time from the second Sunday of March, standard time from the first Sunday of November.
		Assert.Equal(new ushort[] { 3, 0, 2 }, new[] { msg->zone.DaylightDate.wMonth, msg->zone.DaylightDate.wDayOfWeek, msg->zone.DaylightDate.wDay });
		// wDayOfWeek 0 is Sunday and wDay counts its occurrences in the month, so {11, 0, 1} means
		// the first Sunday in November.
		Assert.Equal(new ushort[] { 11, 0, 1 }, new[] { msg->zone.StandardDate.wMonth, msg->zone.StandardDate.wDayOfWeek, msg->zone.StandardDate.wDay });
		// -60 puts the clock one hour ahead during daylight time.
		Assert.Equal(-60, msg->zone.DaylightBias);

		// With a year above 2000, the picker shows the message's own time, as written back above.
		msg->time.wYear = 2001;
		using (var f = new time_frm(msg))
			Assert.Equal(new DateTime(2001, 3, 5, 23, 59, 58), Ui.Field<DateTimePicker>(f, "dateTimePicker1").Value);
		Module1.delete(msg);
	}
}
