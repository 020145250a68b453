using System;

// CTimeZoneInformation: the system's time zones (TimeZoneInfo stands for the registry the original
// read) as a list of regTimeZones, sorted by GMT offset with compare_gmt.
internal partial class Module1
{
	/// <summary>Builds the list: one regTimeZones a zone, "(UTC+hh:mm) id" and its zone information, sorted.</summary>
	internal static unsafe CTimeZoneInformation* TimeZoneInformationInit(CTimeZoneInformation* e)
	{
		std.zone_list* list = ZoneListInit((std.zone_list*)e);
		regTimeZones* zone = (regTimeZones*)@new(196u);
		foreach (TimeZoneInfo info in TimeZoneInfo.GetSystemTimeZones())
		{
			TimeSpan offset = info.BaseUtcOffset;
			string display = string.Format("(UTC{0}{1:hh\\:mm}) {2}", offset < TimeSpan.Zero ? '-' : '+', offset, info.Id);
			StringInit(&zone->display);
			foreach (char c in display)
				StringPushBack(&zone->display, (sbyte)c);
			ZoneInformation(info, &zone->tzi);
			ZoneListPushBack(list, zone);
			StringDestroy(&zone->display);
		}
		delete(zone, 196u);
		SortTimeZones(list);
		return e;
	}

	/// <summary>Frees the list and its nodes.</summary>
	internal static unsafe void TimeZoneInformationDestroy(CTimeZoneInformation* e)
	{
		ZoneListDestroy((std.zone_list*)e);
	}

	/// <summary>The index'th zone of the list, or null past its end.</summary>
	internal static unsafe regTimeZones* TimeZoneAt(CTimeZoneInformation* e, int index)
	{
		std.zone_list_node* head = (std.zone_list_node*)*(int*)e;
		std.zone_list_iterator it;
		ZoneIteratorInit(&it, (std.zone_list_node*)*(int*)head, (std.zone_list_val*)e);
		for (; *(int*)&it != (int)head; ZoneIteratorInit(&it, (std.zone_list_node*)*(int*)*(int*)&it, (std.zone_list_val*)e))
		{
			if (index-- == 0)
				return ZoneIteratorDereference(&it);
		}
		return null;
	}

	/// <summary>Sorts the list by compare_gmt (ascending bias), stably: each node is spliced before the first greater one.</summary>
	internal static unsafe void SortTimeZones(std.zone_list* e)
	{
		std.zone_list_node* head = (std.zone_list_node*)*(int*)e;
		std.zone_list_node* node = (std.zone_list_node*)*(int*)head;
		while (node != head)
		{
			std.zone_list_node* next = (std.zone_list_node*)*(int*)node;
			std.zone_list_const_iterator place, it;
			ZoneConstIteratorInit(&place, (std.zone_list_node*)*(int*)head, (std.zone_list_val*)e);
			ZoneConstIteratorInit(&it, node, (std.zone_list_val*)e);
			while (ZoneConstIteratorsDiffer(&place, &it) && !compare_gmt(ZoneConstIteratorDereference(&it), ZoneConstIteratorDereference(&place)))
				ZoneConstIteratorInit(&place, (std.zone_list_node*)*(int*)*(int*)&place, (std.zone_list_val*)e);
			if (ZoneConstIteratorsDiffer(&place, &it))
				ZoneListSplice((std.zone_list_node*)*(int*)&place, node, next);
			node = next;
		}
	}

	/// <summary>
	/// Fills a TIME_ZONE_INFORMATION as Windows keeps it: bias = -UTC offset in minutes, the names
	/// (31 characters at most; the standard name is the zone's id, which names one zone as the
	/// registry's standard names do, where TimeZoneInfo.StandardName can be an abbreviation many
	/// zones share), and the daylight rule in force from today on, its dates in the month / day of
	/// week / week (5 = last) form.
	/// </summary>
	internal static unsafe void ZoneInformation(TimeZoneInfo info, _TIME_ZONE_INFORMATION* tzi)
	{
		*tzi = default(_TIME_ZONE_INFORMATION);
		tzi->Bias = -(int)info.BaseUtcOffset.TotalMinutes;
		for (int i = 0; i < 31 && i < info.Id.Length; i++)
			tzi->StandardName[i] = info.Id[i];
		for (int i = 0; i < 31 && i < info.DaylightName.Length; i++)
			tzi->DaylightName[i] = info.DaylightName[i];
		DateTime today = DateTime.Today;
		foreach (TimeZoneInfo.AdjustmentRule rule in info.GetAdjustmentRules())
		{
			if (rule.DaylightDelta != TimeSpan.Zero && rule.DateEnd >= today && rule.DateStart <= today.AddYears(1))
			{
				TransitionDate(rule.DaylightTransitionStart, rule.DateStart.Year, &tzi->DaylightDate);
				TransitionDate(rule.DaylightTransitionEnd, rule.DateEnd.Year, &tzi->StandardDate);
				tzi->DaylightBias = -(int)rule.DaylightDelta.TotalMinutes;
				break;
			}
		}
	}

	/// <summary>A transition as SYSTEMTIME: month, day of week, week of the month (5 = last), time of day.</summary>
	private static unsafe void TransitionDate(TimeZoneInfo.TransitionTime t, int year, _SYSTEMTIME* st)
	{
		int week = t.Week;
		DayOfWeek day = t.DayOfWeek;
		if (t.IsFixedDateRule)
		{
			int days = DateTime.DaysInMonth(year, t.Month);
			DateTime date = new DateTime(year, t.Month, Math.Min(t.Day, days));
			week = date.Day + 7 > days ? 5 : (date.Day - 1) / 7 + 1;
			day = date.DayOfWeek;
		}
		st->wMonth = (ushort)t.Month;
		st->wDayOfWeek = (ushort)day;
		st->wDay = (ushort)week;
		st->wHour = (ushort)t.TimeOfDay.Hour;
		st->wMinute = (ushort)t.TimeOfDay.Minute;
		st->wSecond = (ushort)t.TimeOfDay.Second;
	}
}
