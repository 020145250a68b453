using System;
using System.Globalization;

// std::string and the library's throws.
internal partial class Module1
{
	internal static unsafe sbyte* StringData(std.basic_string* s)
	{
		return s->_Myres < 16 ? s->_Bx._Buf : s->_Bx._Ptr;
	}

	/// <summary>Constructs an empty string: inline, capacity 15.</summary>
	internal static unsafe std.basic_string* StringInit(std.basic_string* e)
	{
		e->_Bx._Ptr = null;
		e->_Mysize = 0;
		e->_Myres = 15;
		return e;
	}

	/// <summary>Frees a string's heap text and leaves it empty.</summary>
	internal static unsafe void StringDestroy(std.basic_string* e)
	{
		if (e->_Myres >= 16)
			delete(e->_Bx._Ptr);
		StringInit(e);
	}

	/// <summary>Makes room for at least count characters, keeping the text; growth is by half again.</summary>
	private static unsafe void StringReserve(std.basic_string* e, uint count)
	{
		if (count <= e->_Myres)
			return;
		if (count > 0x7ffffffeu)
			ThrowLengthError();
		uint cap = Math.Max(count | 15u, e->_Myres + (e->_Myres >> 1));
		sbyte* text = (sbyte*)@new(cap + 1);
		memmove(text, StringData(e), e->_Mysize + 1);
		if (e->_Myres >= 16)
			delete(e->_Bx._Ptr);
		e->_Bx._Ptr = text;
		e->_Myres = cap;
	}

	/// <summary>assign(text, count); text may lie inside the string itself.</summary>
	internal static unsafe std.basic_string* StringAssign(std.basic_string* e, sbyte* text, uint count)
	{
		if (count > e->_Myres)
		{
			sbyte* copy = (sbyte*)@new(count + 1);
			memmove(copy, text, count);
			StringReserve(e, count);
			memmove(StringData(e), copy, count);
			delete(copy);
		}
		else
			memmove(StringData(e), text, count);
		e->_Mysize = count;
		StringData(e)[count] = 0;
		return e;
	}

	/// <summary>push_back.</summary>
	internal static unsafe void StringPushBack(std.basic_string* e, sbyte ch)
	{
		if (e->_Mysize == e->_Myres)
			StringReserve(e, e->_Mysize + 1);
		sbyte* text = StringData(e);
		text[e->_Mysize++] = ch;
		text[e->_Mysize] = 0;
	}

	/// <summary>compare: the common part byte by byte as unsigned, then the shorter is less.</summary>
	internal static unsafe int CompareCharRanges(sbyte* left, uint left_size, sbyte* right, uint right_size)
	{
		int result = CompareChars(left, right, Math.Min(left_size, right_size));
		if (result != 0)
			return result;
		return left_size < right_size ? -1 : left_size > right_size ? 1 : 0;
	}

	/// <summary>find(needle, off, count) over size characters; npos (uint.MaxValue) when absent.</summary>
	internal static unsafe uint FindChars(sbyte* text, uint size, uint off, sbyte* needle, uint count, std.true_type tag)
	{
		if (count > size || off > size - count)
			return uint.MaxValue;
		for (uint at = off; at <= size - count; at++)
			if (CharsEqual(text + at, count, needle, count))
				return at;
		return uint.MaxValue;
	}

	/// <summary>The leading number of a string as stoi/stof read it: blanks, then the longest match.</summary>
	private static unsafe string StringNumber(std.basic_string* s, bool real, uint* idx)
	{
		string text = new string(StringData(s), 0, (int)s->_Mysize);
		int at = 0;
		while (at < text.Length && char.IsWhiteSpace(text[at]))
			at++;
		int start = at;
		if (at < text.Length && (text[at] == '+' || text[at] == '-'))
			at++;
		int digits = at;
		while (at < text.Length && char.IsDigit(text[at]))
			at++;
		if (real && at < text.Length && text[at] == '.')
			for (at++; at < text.Length && char.IsDigit(text[at]); )
				at++;
		if (at == digits || (at == digits + 1 && text[digits] == '.'))
			throw new ArgumentException("invalid " + (real ? "stof" : "stoi") + " argument");
		if (real && at < text.Length && (text[at] == 'e' || text[at] == 'E'))
		{
			int exp = at + 1;
			if (exp < text.Length && (text[exp] == '+' || text[exp] == '-'))
				exp++;
			if (exp < text.Length && char.IsDigit(text[exp]))
				for (at = exp; at < text.Length && char.IsDigit(text[at]); )
					at++;
		}
		if (idx != null)
			*idx = (uint)at;
		return text.Substring(start, at - start);
	}

	/// <summary>stoi(s, idx, base) for base 10.</summary>
	internal static unsafe int StringToInt(std.basic_string* s, uint* idx, int numberBase)
	{
		int value;
		if (!int.TryParse(StringNumber(s, false, idx), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out value))
			throw new OverflowException("stoi argument out of range");
		return value;
	}

	/// <summary>stof(s, idx).</summary>
	internal static unsafe float StringToFloat(std.basic_string* s, uint* idx)
	{
		float value = float.Parse(StringNumber(s, true, idx), NumberStyles.Float, CultureInfo.InvariantCulture);
		if (float.IsInfinity(value))
			throw new OverflowException("stof argument out of range");
		return value;
	}

	/// <summary>bad_array_new_length: a count too large to allocate.</summary>
	internal static void ThrowBadArrayNewLength()
	{
		throw new OutOfMemoryException("bad array new length");
	}

	/// <summary>length_error: a container would pass its maximum size.</summary>
	internal static void ThrowLengthError()
	{
		throw new InsufficientMemoryException("vector<T> too long");
	}

	/// <summary>out_of_range: a position past the end of a string.</summary>
	internal static void ThrowOutOfRange()
	{
		throw new ArgumentOutOfRangeException("_Off", "invalid string position");
	}
}
