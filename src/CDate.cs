/*
 * Holds one DateTime and gives int-returning (1 or 0) set, compare, shift and difference
 * operations on it. Each OADate or field-based Set converts to a DateTime and funnels into
 * Set(DateTime). The OADate comparison overloads build a temporary CDate, compare through the
 * CDate overload, and dispose it. The public double constructor allocates two native time buffers,
 * which Dispose releases.
 */
using System;
using System.Runtime.InteropServices;

public partial class CDate : System.IDisposable
{
	private static long _SECONDS = 10000000L;

	/// <summary>
	/// Releases the two native buffers allocated by the double constructor and nulls both fields.
	/// </summary>
	private unsafe void free_native_times()
	{
		Module1.delete((void*)this.m_sysTime);
		Module1.delete((void*)this.m_fTime);
		this.m_sysTime = null;
		this.m_fTime = null;
		GC.KeepAlive(this);
	}

	/// <summary>
	/// Allocates nothing, so both native pointers stay null.
	/// </summary>
	private CDate()
	{
	}

	public unsafe CDate(double OADate)
	{
		// The 16 and 8 byte sizes match the Win32 SYSTEMTIME and FILETIME layouts.
		this.m_sysTime = (_SYSTEMTIME*)Module1.@new(16u);
		this.m_fTime = (_FILETIME*)Module1.@new(8u);
		this.Set(OADate);
	}

	/// <summary>
	/// Keeps the time; returns 1.
	/// </summary>
	public int Set(System.DateTime sysDateTime)
	{
		this.m_sysDateTime = sysDateTime;
		GC.KeepAlive(this);
		return 1;
	}

	public int Set(double OADate)
	{
		// FromOADate reads the whole part as days and the fraction as time of day, so 0.5 adds
		// twelve hours; values outside the OLE Automation range throw ArgumentException.
		System.DateTime sysDateTime = System.DateTime.FromOADate(OADate);
		int result = this.Set(sysDateTime);
		GC.KeepAlive(this);
		return result;
	}

	public int Set(int year, int month, int day, int hour, int minute, int seconds, int mseconds)
	{
		// Out-of-range parts, such as month 13, throw ArgumentOutOfRangeException and leave the
		// stored time unchanged.
		System.DateTime sysDateTime = new System.DateTime(year, month, day, hour, minute, seconds, mseconds);
		int result = this.Set(sysDateTime);
		GC.KeepAlive(this);
		return result;
	}

	public System.DateTime GetSysDateTime()
	{
		return this.m_sysDateTime;
	}

	public double GetOADate()
	{
		double oaDate = this.m_sysDateTime.ToOADate();
		GC.KeepAlive(this);
		return oaDate;
	}

	public int IsBefore(double OADate)
	{
		CDate date = null;

		int result;

		// The temporary is disposed in the finally only when the comparison throws; on the normal
		// path the line after the finally disposes it.
		CDate cDate = new CDate(OADate);

		bool flag = false;
		try
		{
			date = cDate;
			GC.KeepAlive(this);
			result = this.IsBefore(date);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((CDate)date).Dispose();
			}
		}
		((CDate)date).Dispose();
		return result;
	}

	public int IsBefore(System.DateTime sysDateTime)
	{
		int result; ;
		// Returns 1 when this time is earlier than or equal to the argument, so equal times count
		// as both before and after.
		if (this.m_sysDateTime.CompareTo(sysDateTime) > 0)
		{
			result = 0;
		}
		else
		{
			result = 1; ;
		}
		GC.KeepAlive(this);
		return result;
	}

	public int IsBefore(CDate Date)
	{
		// Date must not be null, because its field is read directly.
		System.DateTime sysDateTime = Date.m_sysDateTime;
		int result;
		if (this.m_sysDateTime.CompareTo(sysDateTime) > 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		GC.KeepAlive(this);
		return result;
	}

	public int IsAfter(double OADate)
	{
		CDate date = null;

		int result;

		CDate cDate = new CDate(OADate);

		bool flag = false;
		try
		{
			date = cDate;
			GC.KeepAlive(this);
			result = this.IsAfter(date);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((CDate)date).Dispose();
			}
		}
		((CDate)date).Dispose();
		return result;
	}

	public int IsAfter(System.DateTime sysDateTime)
	{
		int result;
		// This mirrors IsBefore: it returns 1 when this time is later than or equal to the
		// argument.
		if (this.m_sysDateTime.CompareTo(sysDateTime) < 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		GC.KeepAlive(this);
		return result;
	}

	public int IsAfter(CDate Date)
	{
		System.DateTime sysDateTime = Date.m_sysDateTime;
		int result;
		if (this.m_sysDateTime.CompareTo(sysDateTime) < 0)
		{
			result = 0;
		}
		else
		{
			result = 1;
		}
		GC.KeepAlive(this);
		return result;
	}

	public int Matches(double OADate)
	{
		CDate date = null;

		int result;

		CDate cDate = new CDate(OADate);

		bool flag = false;
		try
		{
			date = cDate;
			GC.KeepAlive(this);
			result = this.Matches(date);
			flag = true;
		}
		finally
		{
			if (!flag)
			{
				((CDate)date).Dispose();
			}
		}
		((CDate)date).Dispose();
		return result;
	}

	public int Matches(System.DateTime sysDateTime)
	{
		// CompareTo equality is tick-exact, so times one 100 ns tick apart do not match.
		bool result = this.m_sysDateTime.CompareTo(sysDateTime) == 0;
		GC.KeepAlive(this);
		return (!result) ? 0 : 1;
	}

	public int Matches(CDate Date)
	{
		System.DateTime sysDateTime = Date.m_sysDateTime;
		bool result = this.m_sysDateTime.CompareTo(sysDateTime) == 0;
		GC.KeepAlive(this);
		return (!result) ? 0 : 1;
	}

	public int Add_ms(int iMs)
	{
		// A negative iMs moves the time back; leaving the DateTime range throws before Set runs.
		System.DateTime sysDateTime = this.m_sysDateTime.AddMilliseconds((double)iMs);
		int result = this.Set(sysDateTime);
		GC.KeepAlive(this);
		return result;
	}

	public int GetDiff_s(System.DateTime sysDateTime)
	{
		int num; ;
		// num is 1 when this time is not earlier, and it selects the subtraction that keeps the
		// difference non-negative.
		if (this.m_sysDateTime.CompareTo(sysDateTime) < 0)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		GC.KeepAlive(this);
		int result;
		if (num != 0)
		{
			// A tick is 100 ns, so a second is 10,000,000 ticks; integer division truncates, so
			// times 25,000,000 ticks apart give 2.
			result = (int)((this.m_sysDateTime.Ticks - sysDateTime.Ticks) / 10000000L);
		}
		else
		{
			result = (int)((sysDateTime.Ticks - this.m_sysDateTime.Ticks) / 10000000L); ;
		}
		GC.KeepAlive(this);
		return result;
	}

	public int GetDiff_ms(System.DateTime sysDateTime)
	{
		int num;
		if (this.m_sysDateTime.CompareTo(sysDateTime) < 0)
		{
			num = 0;
		}
		else
		{
			num = 1;
		}
		GC.KeepAlive(this);
		int result;
		if (num != 0)
		{
			// There are 10,000 ticks per millisecond, so 15,000 ticks give 1; the int result holds
			// gaps up to about 24.8 days.
			result = (int)((this.m_sysDateTime.Ticks - sysDateTime.Ticks) / 10000L);
		}
		else
		{
			result = (int)((sysDateTime.Ticks - this.m_sysDateTime.Ticks) / 10000L);
		}
		GC.KeepAlive(this);
		return result;
	}
	/// <summary>
	/// Native memory is freed only on the disposing path.
	/// </summary>
	protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
	{
		if (disposing)
		{
			this.free_native_times();
		}
	}

	public void Dispose()
	{
		this.Dispose(true);
		GC.SuppressFinalize(this);
		GC.KeepAlive(this);
	}

	private System.DateTime m_sysDateTime;

	private unsafe _SYSTEMTIME* m_sysTime;

	private unsafe _FILETIME* m_fTime;
}
