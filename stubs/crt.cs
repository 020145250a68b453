// Stand-in for the C runtime the native half of the program linked against: operator new and
// delete, malloc and free on one heap whose addresses fit in 31 bits (the code keeps pointers in
// ints), memmove, isalnum, and the few Win32 calls of the same kind (Sleep, Encode/DecodePointer,
// MessageBoxA).
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	[DllImport("libc", EntryPoint = "mmap")]
	private static extern IntPtr sys_mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

	private const uint HEAP_SIZE = 0x20000000u;
	private static readonly object heap_lock = new object();
	private static unsafe byte* heap_base;
	private static uint heap_top;
	// Free blocks, kept in address order: each starts with its size and the offset of the next.
	private static uint heap_free = uint.MaxValue;

	/// <summary>Reserves the region once, at a low hint so that every address fits in an int.</summary>
	private static unsafe void heap_init()
	{
		IntPtr p = sys_mmap(new IntPtr(0x10000000), new UIntPtr(HEAP_SIZE), 3, 0x22, -1, IntPtr.Zero);
		if (p == new IntPtr(-1) || (ulong)p.ToInt64() + HEAP_SIZE > 0x7fffffffUL)
			throw new OutOfMemoryException("no native heap below 2 GB");
		heap_base = (byte*)p;
		heap_top = 8;
	}

	/// <summary>Allocates zero-filled memory; an 8-byte header before the block holds its size.</summary>
	internal static unsafe void* heap_alloc(uint size)
	{
		uint need = Math.Max((size + 15u) & ~7u, 16u);
		lock (heap_lock)
		{
			if (heap_base == null)
				heap_init();
			uint prev = uint.MaxValue;
			for (uint at = heap_free; at != uint.MaxValue; prev = at, at = *(uint*)(heap_base + at + 4))
			{
				uint have = *(uint*)(heap_base + at);
				if (have < need)
					continue;
				uint next = *(uint*)(heap_base + at + 4);
				if (have - need >= 16u)
				{
					// Split: the tail stays free in the same place of the list.
					*(uint*)(heap_base + at + need) = have - need;
					*(uint*)(heap_base + at + need + 4) = next;
					next = at + need;
					have = need;
				}
				if (prev == uint.MaxValue)
					heap_free = next;
				else
					*(uint*)(heap_base + prev + 4) = next;
				return heap_block(at, have);
			}
			if (HEAP_SIZE - heap_top < need)
				throw new OutOfMemoryException();
			uint top = heap_top;
			heap_top += need;
			return heap_block(top, need);
		}
	}

	private static unsafe void* heap_block(uint at, uint size)
	{
		byte* p = heap_base + at;
		for (uint i = 8; i < size; i += 8)
			*(ulong*)(p + i) = 0;
		*(uint*)p = size;
		return p + 8;
	}

	/// <summary>Returns a block to the free list, joining it to free neighbours.</summary>
	internal static unsafe void heap_free_block(void* ptr)
	{
		if (ptr == null)
			return;
		lock (heap_lock)
		{
			uint at = (uint)((byte*)ptr - 8 - heap_base);
			uint size = *(uint*)(heap_base + at);
			uint prev = uint.MaxValue, next = heap_free;
			while (next != uint.MaxValue && next < at)
			{
				prev = next;
				next = *(uint*)(heap_base + next + 4);
			}
			if (next != uint.MaxValue && at + size == next)
			{
				size += *(uint*)(heap_base + next);
				next = *(uint*)(heap_base + next + 4);
			}
			*(uint*)(heap_base + at) = size;
			*(uint*)(heap_base + at + 4) = next;
			if (prev == uint.MaxValue)
				heap_free = at;
			else if (prev + *(uint*)(heap_base + prev) == at)
			{
				*(uint*)(heap_base + prev) += size;
				*(uint*)(heap_base + prev + 4) = next;
			}
			else
				*(uint*)(heap_base + prev + 4) = at;
		}
	}

	internal static unsafe void* @new(uint size) { return heap_alloc(size); }
	internal static unsafe void delete(void* ptr) { heap_free_block(ptr); }
	internal static unsafe void delete(void* ptr, uint size) { heap_free_block(ptr); }
	internal static unsafe void delete_array(void* ptr) { heap_free_block(ptr); }
	internal static unsafe void* malloc(uint size) { return heap_alloc(size); }
	internal static unsafe void free(void* ptr) { heap_free_block(ptr); }

	/// <summary>The aligned allocation the library takes for blocks of 4096 bytes or more.</summary>
	internal static unsafe void* allocate_aligned(uint size) { return heap_alloc(size); }

	/// <summary>new[] and delete[] of a byte buffer.</summary>
	internal static unsafe void* new_byte_array(uint size) { return heap_alloc(size); }
	internal static unsafe void delete_byte_array(sbyte* ptr) { heap_free_block(ptr); }

	internal static unsafe void* memmove(void* dest, void* src, uint count)
	{
		Buffer.MemoryCopy(src, dest, count, count);
		return dest;
	}

	internal static int isalnum(sbyte c)
	{
		return (c >= '0' && c <= '9') || (c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') ? 1 : 0;
	}

	internal static void Sleep(uint milliseconds) { System.Threading.Thread.Sleep((int)milliseconds); }

	internal static unsafe void* EncodePointer(void* ptr) { return ptr; }
	internal static unsafe void* DecodePointer(void* ptr) { return ptr; }

	/// <summary>Shows the text under its caption with an OK button; returns IDOK (1).</summary>
	internal static unsafe int MessageBoxA(HWND__* hWnd, sbyte* lpText, sbyte* lpCaption, uint uType)
	{
		System.Windows.Forms.MessageBox.Show(new string(lpText), new string(lpCaption));
		return 1;
	}
}
