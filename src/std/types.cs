using System.Runtime.InteropServices;

// The standard library types that the decompiled code names, laid out at their 32-bit offsets.
// Pointers that the old code reads as ints are 4-byte int slots; a pointer-typed property sits
// over each slot that the code also reads as a typed field.
namespace std
{
	/// <summary>std::string's 16-byte union: inline text, or a pointer once the capacity is 16 or more.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 16)]
	public unsafe struct string_bxty
	{
		[FieldOffset(0)] public fixed sbyte _Buf[16];
		[FieldOffset(0)] public sbyte* _Ptr;
	}

	/// <summary>std::string: buffer or pointer at 0, size at 16, capacity at 20.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 24)]
	public unsafe struct basic_string
	{
		[FieldOffset(0)] public string_bxty _Bx;
		[FieldOffset(16)] public uint _Mysize;
		[FieldOffset(20)] public uint _Myres;
	}

	[StructLayout(LayoutKind.Sequential, Size = 24)] public struct string_val { }
	[StructLayout(LayoutKind.Sequential, Size = 24)] public struct char_allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct false_type { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct true_type { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct string_less { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct _Zero_then_variadic_args_t { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct _Container_base0 { }

	/// <summary>A node of a list of strings: next 0, prev 4, value 8.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 32)]
	public unsafe struct string_list_node
	{
		[FieldOffset(0)] int next;
		[FieldOffset(4)] int prev;
		[FieldOffset(8)] public basic_string _Myval;
		public string_list_node* _Next { get { return (string_list_node*)next; } set { next = (int)value; } }
		public string_list_node* _Prev { get { return (string_list_node*)prev; } set { prev = (int)value; } }
	}
	[StructLayout(LayoutKind.Sequential, Size = 32)] public struct string_node { }

	/// <summary>first 0, last 4, end 8 of a vector of floats.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public unsafe struct float_vector_val
	{
		[FieldOffset(0)] int first;
		[FieldOffset(4)] int last;
		[FieldOffset(8)] int end;
		public float* _Myfirst { get { return (float*)first; } set { first = (int)value; } }
		public float* _Mylast { get { return (float*)last; } set { last = (int)value; } }
		public float* _Myend { get { return (float*)end; } set { end = (int)value; } }
	}
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct float_vector_pair { public float_vector_val _Myval2; }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct float_vector { public float_vector_pair _Mypair; }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct float_vector_compressed_pair { public float_vector_pair _Mypair; }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct float_vector_data { public float_vector_pair _Mypair; }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct float_allocator { }

	/// <summary>An iterator over floats: the pointer at 0.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public unsafe struct float_vector_const_iterator
	{
		[FieldOffset(0)] int ptr;
		public float* _Ptr { get { return (float*)ptr; } set { ptr = (int)value; } }
	}
	[StructLayout(LayoutKind.Explicit, Size = 4)]
	public unsafe struct float_vector_iterator
	{
		[FieldOffset(0)] int ptr;
		public float* _Ptr { get { return (float*)ptr; } set { ptr = (int)value; } }
	}

	/// <summary>The backout of an uninitialized move: current 0, start 4, allocator 8.</summary>
	[StructLayout(LayoutKind.Explicit, Size = 12)]
	public unsafe struct float_uninitialized_backout
	{
		[FieldOffset(0)] int myptr;
		[FieldOffset(4)] int myoff;
		[FieldOffset(8)] int al;
		public float* _Myptr { get { return (float*)myptr; } set { myptr = (int)value; } }
		public float* _Myoff { get { return (float*)myoff; } set { myoff = (int)value; } }
		public float_allocator* _Mycapacity { get { return (float_allocator*)al; } set { al = (int)value; } }
	}

	// The lists: head node at 0, size at 4; nodes: next 0, prev 4, value 8.
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct bp_results_list { }	// list of bp_results_response
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct results_list { }	// list of results_response
	[StructLayout(LayoutKind.Sequential, Size = 176)] public struct bp_results_list_node { }	// its node
	[StructLayout(LayoutKind.Sequential, Size = 364)] public struct results_list_node { }	// its node
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct results_list_val { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct results_list_allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct bp_results_list_val { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct bp_results_list_allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct results_list_pair { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct bp_results_list_pair { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct results_list_emplace_op { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct results_list_node_holder { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct zone_list_iterator { }	// iterators of the time-zone list
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct zone_list_const_iterator { }
	[StructLayout(LayoutKind.Sequential, Size = 4)] public struct zone_list_unchecked_iterator { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct zone_list { }	// list of regTimeZones
	[StructLayout(LayoutKind.Sequential, Size = 204)] public struct zone_list_node { }	// its node
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct zone_list_val { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct zone_list_allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct zone_list_pair { }
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct zone_list_node_holder { }

	// The vector of ints: first 0, last 4, end 8.
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct int_vector { }
	[StructLayout(LayoutKind.Sequential, Size = 1)] public struct int_allocator { }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct int_vector_pair { }
	[StructLayout(LayoutKind.Sequential, Size = 256)] public struct char_bitmap { }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct int_uninitialized_backout { }
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct int_vector_val { }

	/// <summary>The session list: a vector of 32-byte records (name string 0, files done 24, files 26, MB 28).</summary>
	[StructLayout(LayoutKind.Sequential, Size = 12)] public struct session_vector { }

	/// <summary>The list of removable drives: head node 0, size 4.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)] public struct DriveList { }

	/// <summary>
	/// Size = 8 fixes the managed size; the methods hand the raw address to the native helpers.
	/// </summary>
	[global::System.Runtime.InteropServices.StructLayout(global::System.Runtime.InteropServices.LayoutKind.Sequential, Size = 8)]
	[global::System.Runtime.CompilerServices.NativeCppClass]
	internal struct exception_ptr
	{
		[global::System.Runtime.CompilerServices.SpecialName]
		public unsafe static void AssignFrom(std.exception_ptr* destination, std.exception_ptr* source)
		{
			// The copy is skipped when the destination is null.
			if (destination != (std.exception_ptr*)null)
			{
				Module1.__ExceptionPtrCopy((void*)destination, (void*)source);
			}
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public unsafe static void Release(std.exception_ptr* ptr)
		{
			Module1.__ExceptionPtrDestroy((void*)ptr);
		}
	}
}
