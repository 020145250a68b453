using System;
using System.Globalization;

// CSessParse's open and close and its line ending, CSessionInfo's reading of a session
// description ("Tag: value" CRLF lines, '#' comments), and the reset of the slm's statistics.
internal partial class Module1
{
	/// <summary>Consumes the LF after a CR: true when one more character was read and it is LF.</summary>
	internal static unsafe bool ConsumeLineFeed(CSessParse* e, sbyte* c)
	{
		return CFileRead((CFile*)e, c, 1u) == 1 && *c == 10;
	}

	/// <summary>Opens the description file for reading and clears the count of tags read.</summary>
	internal static unsafe bool OpenSessionParse(CSessParse* e, sbyte* path)
	{
		CFileInit((CFile*)e, FILE_READ);
		*(int*)((IntPtr)e + 64) = 0;
		return CFileOpen((CFile*)e, path) != 0;
	}

	internal static unsafe void CloseSessionParse(CSessParse* e)
	{
		CFileClose((CFile*)e);
	}

	/// <summary>
	/// Reads the description to its end into the session info: Name, Start (YYYY-MM-DD HH:MM:SS),
	/// Duration and Records; other tags and comment lines are skipped. False when a line is cut
	/// short or the start time cannot be read.
	/// </summary>
	internal static unsafe bool ReadSessionInfo(CSessionInfo* e, CSessParse* parse)
	{
		std.basic_string* tag = StringInit((std.basic_string*)@new(24u));
		std.basic_string* value = StringInit((std.basic_string*)@new(24u));
		sbyte c = 0;
		bool ok = true;
		while (ok && CFileAtEnd((CFile*)parse) == 0)
		{
			StringDestroy(tag);
			StringDestroy(value);
			ok = SessParseReadTag(parse, tag, &c);
			if (!ok)
				break;
			if (!SessParseIsColon(parse, &c))
			{
				ok = SessParseSkipLine(parse, &c);
				continue;
			}
			ok = SessParseReadValue(parse, value, &c);
			string name = new string(StringData(tag), 0, (int)tag->_Mysize);
			if (name == "Name")
			{
				uint n = Math.Min(value->_Mysize, 31u);
				memmove(e->info.name, StringData(value), n);
				e->info.name[n] = 0;
			}
			else if (name == "Start")
			{
				DateTime start;
				ok = DateTime.TryParseExact(new string(StringData(value), 0, (int)value->_Mysize), "yyyy-MM-dd HH:mm:ss",
					CultureInfo.InvariantCulture, DateTimeStyles.None, out start) && ok;
				e->info.start.wYear = (ushort)start.Year;
				e->info.start.wMonth = (ushort)start.Month;
				e->info.start.wDayOfWeek = (ushort)start.DayOfWeek;
				e->info.start.wDay = (ushort)start.Day;
				e->info.start.wHour = (ushort)start.Hour;
				e->info.start.wMinute = (ushort)start.Minute;
				e->info.start.wSecond = (ushort)start.Second;
				e->info.start.wMilliseconds = 0;
			}
			else if (name == "Duration")
				SessionInfoParseNumber(e, value, &e->info.duration);
			else if (name == "Records")
				SessionInfoParseNumber(e, value, &e->info.records);
		}
		StringDestroy(tag);
		StringDestroy(value);
		delete(tag);
		delete(value);
		return ok;
	}

	/// <summary>
	/// Clears the statistics of an interval: the sample count, the histogram, the energy and the
	/// overload flag; the minimum starts above and the maximum below any level. The short Leq
	/// (count 4, energy 11220, overload 11225) is left to SlmResetShortLeq.
	/// </summary>
	internal static unsafe void ResetMeter(slm* e)
	{
		byte* p = (byte*)e;
		*(int*)p = 0;
		for (int i = 8; i < 11208; i++)
			p[i] = 0;
		*(float*)(p + 11208) = float.MaxValue;
		*(float*)(p + 11212) = -float.MaxValue;
		*(float*)(p + 11216) = 0f;
		p[11224] = 0;
	}
}
