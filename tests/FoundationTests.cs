/*
 * Tests the native building blocks reached through Module1: strings with find and stoi, the
 * results list, float and int vectors, CFile and CDate. Each test allocates its object with
 * Module1.new, initialises it and inspects its fields directly. So the checks cover layout as
 * well: the string's reserve, the vector's first-element pointer and the list's node links.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Xunit;

/// <summary>The native foundation's rules that every dialog rests on.</summary>
public unsafe class FoundationTests
{
	/// <summary>
	/// Builds the string one pushed char at a time, each narrowed to a signed byte.
	/// </summary>
	private static std.basic_string* Str(string text)
	{
		std.basic_string* s = Module1.StringInit((std.basic_string*)Module1.@new(24u));
		foreach (char c in text)
			Module1.StringPushBack(s, (sbyte)c);
		return s;
	}

	[Fact]
	public void StringsGrowPastTheInlineBufferAndCompareAsUnsigned()
	{
		// 34 characters exceed the 15 held inline, so the reserve grows to at least 16.
		std.basic_string* s = Str("Time zone name longer than fifteen");
		Assert.True(s->_Myres >= 16);
		Assert.Equal("Time zone name longer than fifteen", new string(Module1.StringData(s)));
		Assert.True(Module1.StringLess(Str("abc"), Str("abd")));
		Assert.True(Module1.StringLess(Str("ab"), Str("abc")));
		// é narrowed to a signed byte is negative, but compared unsigned it is 0xE9, above z at
		// 0x7A, so the result is 1.
		Assert.Equal(1, Module1.StringCompare(Str("\u00e9"), Str("z")));
		Assert.True(Module1.StringEquals(Str("same"), Str("same")));
		// Assigns four characters of the string's own data from offset 5, overlapping the source,
		// leaving zone.
		Module1.StringAssign(s, Module1.StringData(s) + 5, 4);
		Assert.Equal("zone", new string(Module1.StringData(s)));
	}

	[Fact]
	public void FindGivesThePositionOrNpos()
	{
		std.basic_string* s = Str("Start: 2027-03-05");
		sbyte* colon = stackalloc sbyte[] { (sbyte)':', 0 };
		sbyte* dash = stackalloc sbyte[] { (sbyte)'-', 0 };
		// The colon is at 5; searching from 12 finds the dash at 14; a colon searched from 6 is
		// not found and gives npos, uint.MaxValue. The string is 17 long, so offset 18 is out of
		// range.
		Assert.Equal(5u, Module1.StringFind(s, colon, 0));
		Assert.Equal(14u, Module1.StringFind(s, dash, 12));
		Assert.Equal(uint.MaxValue, Module1.StringFind(s, colon, 6));
		Assert.Throws<ArgumentOutOfRangeException>(() => Module1.StringCheckOffset((std.string_val*)s, 18));
	}

	[Fact]
	public void StoiReadsTheLeadingNumber()
	{
		// Leading spaces and a sign are read and trailing text is ignored; text with no leading
		// digits throws ArgumentException, and a value beyond int throws OverflowException.
		Assert.Equal(-42, Module1.StringToInt(Str("  -42 s"), null, 10));
		Assert.Throws<ArgumentException>(() => Module1.StringToInt(Str("dB"), null, 10));
		Assert.Throws<OverflowException>(() => Module1.StringToInt(Str("99999999999"), null, 10));
	}

	[Fact]
	public void ListInsertKeepsOrderAndFreeEmptiesIt()
	{
		std.results_list* list = Module1.ResultsListInit((std.results_list*)Module1.@new(8u));
		msgs.results_response r = default(msgs.results_response);
		for (int i = 1; i <= 3; i++)
		{
			r.spl_a = i;
			Module1.ResultsListPushBack(list, &r);
		}
		Assert.Equal(3u, Module1.ResultsListSize(list));
		// The list's first word is the head node; each node's first word is the next node, its
		// payload starts 8 bytes in, and the third node links back to the head.
		int head = *(int*)list;
		int node = *(int*)head;
		for (int i = 1; i <= 3; i++, node = *(int*)node)
			Assert.Equal(i, ((msgs.results_response*)(node + 8))->spl_a);
		Assert.Equal(head, node);
		Module1.ResultsListFreeNonHead(Module1.ResultsListGetAllocator(list), (std.results_list_node*)head);
		Assert.Equal(0u, Module1.ResultsListSize(list));
		// After freeing, the head links to itself.
		Assert.Equal(head, *(int*)head);
		Module1.ResultsListDestroy(list);
	}

	[Fact]
	public void VectorsGrowByHalfAgainAndKeepTheirValues()
	{
		std.float_vector* v = Module1.VectorInit((std.float_vector*)Module1.@new(12u));
		for (int i = 0; i < 10; i++)
		{
			float f = i;
			Module1.PushBack(v, &f);
		}
		Assert.Equal(10u, Module1.FloatVectorSize(v));
		// Growing by half again from 1 goes 1, 2, 3, 4, 6, 9, 13, so ten pushes leave capacity 13.
		Assert.Equal(13u, Module1.VectorCapacity(v));
		Assert.Equal(9f, v->_Mypair._Myval2._Myfirst[9]);
		Module1.VectorDestroy(v);
		Assert.True(v->_Mypair._Myval2._Myfirst == null);

		std.int_vector* ints = Module1.IntVectorConstruct((std.int_vector*)Module1.@new(12u));
		for (int i = 0; i < 5; i++)
			Module1.IntVectorPushBack(ints, &i);
		Assert.Equal(4, *Module1.IntVectorAt(ints, 4));
		Module1.IntVectorDestroy(ints);
	}

	[Fact]
	public void CFileReadsWritesAndSeeks()
	{
		string path = Path.GetTempFileName();
		IntPtr name = Marshal.StringToHGlobalAnsi(path);
		CFile* f = Module1.CFileInit((CFile*)Module1.@new(64u), Module1.FILE_WRITE);
		Assert.Equal(1, Module1.CFileOpen(f, (sbyte*)name));
		sbyte* text = stackalloc sbyte[] { (sbyte)'a', (sbyte)'b', (sbyte)'c', (sbyte)'d' };
		Assert.Equal(4, Module1.CFileWrite(f, text, 4));
		Module1.CFileClose(f);
		Assert.Equal(0, Module1.CFileIsOpen(f));

		Module1.CFileInit(f, Module1.FILE_READ);
		Assert.Equal(1, Module1.CFileOpen(f, (sbyte*)name));
		sbyte* buf = stackalloc sbyte[8];
		Assert.Equal(2, Module1.CFileRead(f, buf, 2));
		// After ab is read, seeking back 1 puts the position at b, so the next read gets the 3
		// bytes bcd and reaches the end.
		Module1.CFileSeek(f, -1);
		Assert.Equal(3, Module1.CFileRead(f, buf, 8));
		Assert.Equal((sbyte)'b', buf[0]);
		Assert.Equal(1, Module1.CFileAtEnd(f));
		Module1.CFileSeekToOrigin(f, 0);
		Assert.Equal(0, Module1.CFileAtEnd(f));
		Module1.CFileClose(f);
		Marshal.FreeHGlobal(name);
		File.Delete(path);
	}

	[Fact]
	public void CDateGivesTheGapInWholeSecondsWhateverTheKindOfTheOtherDate()
	{
		using (var date = new CDate(new DateTime(2027, 3, 5, 12, 0, 0).ToOADate()))
		{
			// 12:00:02.500 is 2 whole seconds after 12:00:00 and 11:59:58 is 2 before it; both
			// give 2, and the UTC time is compared by its clock fields.
			Assert.Equal(2, date.GetDiff_s(new DateTime(2027, 3, 5, 12, 0, 2, 500, DateTimeKind.Local)));
			Assert.Equal(2, date.GetDiff_s(new DateTime(2027, 3, 5, 11, 59, 58, DateTimeKind.Utc)));
		}
	}
}
