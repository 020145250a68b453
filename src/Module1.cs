/*
 * Supplies the helpers behind the native string, string-list and float-vector layouts. They
 * compare byte ranges and test string equality and order, with text inline when _Myres is below 16
 * and behind _Bx._Ptr otherwise. A routine merges two sorted runs of a doubly linked list in
 * place. The float-vector code handles growth, allocation and memmove copying, with 1073741823
 * elements as the size limit. The rest are getters for results_marshall and Counter, destroy
 * routines that run a destructor and may free the object, and pow wrappers that compute in double.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
	/// <summary>
	/// Compares as unsigned bytes, so 0x80 sorts after 0x7F. Returns -1 or +1 at the first
	/// differing byte, and 0 when all _Count bytes match or _Count is 0.
	/// </summary>
	internal static unsafe int CompareChars(sbyte* _First1, sbyte* _First2, uint _Count)
	{	
		byte* _UFirst1 = (byte*)_First1;
		byte* _UFirst2 = (byte*)_First2;
		for (uint _Pos = 0; _Pos < _Count; ++_UFirst1, ++_UFirst2, ++_Pos)
			if (*_UFirst1 != *_UFirst2)
				return (*_UFirst1 < *_UFirst2 ? -1 : +1);
		return (0);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool StringEquals(std.basic_string* _Left, std.basic_string* _Right)
	{	
		return (StringEqualsCore(_Left, _Right));
	}

	
	
	/// <summary>
	/// Returns the predicate unchanged.
	/// </summary>
	internal static std.string_less ForwardPredicate(std.string_less _Val)
	{	
		return (_Val);
	}

	
	
	internal static unsafe std.string_node* ForwardNode(std.string_node* _Arg)
	{	
		return (_Arg);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool StringEqualsCore(std.basic_string* self, std.basic_string* _Right)
	{	
		// A string with _Myres below 16 keeps its text in the inline _Buf, and a larger one uses
		// _Bx._Ptr; StringCompare makes the same choice.
		sbyte* _Ptr2 = _Right->_Myres < 16 ? _Right->_Bx._Buf : _Right->_Bx._Ptr;
		sbyte* _Ptr1 = self->_Myres < 16 ? self->_Bx._Buf : self->_Bx._Ptr;
		// Different lengths are unequal without reading any byte, and equal lengths are compared
		// byte by byte, so two empty strings are equal.
		if (self->_Mysize != _Right->_Mysize)
			return (false);
		for (uint _Count = self->_Mysize; 0 < _Count; --_Count, ++_Ptr1, ++_Ptr2)
			if (*_Ptr1 != *_Ptr2)
				return (false);
		return (true);
	}

	
	
	/// <summary>
	/// Merges the sorted runs [_First, _Mid) and [_Mid, _Last) of a doubly linked list in place and
	/// returns the new first node. A second-run node moves only when it is strictly less than the
	/// current first-run node, so equal values keep first-run order.
	/// </summary>
	internal static unsafe std.string_list_node* MergeSortedRuns(std.string_list_node* _First, std.string_list_node* _Mid, std.string_list_node* _Last, std.string_less _Pred)
	{	
		std.string_list_node* _Newfirst;
		// If the head of the second run is smaller, it becomes the new front. Otherwise first-run
		// nodes already in place are skipped, and reaching _Mid means the runs were already in
		// order.
		if (StringCompare(&_Mid->_Myval, &_First->_Myval) < 0)
			_Newfirst = _Mid;
		else
		{	
			_Newfirst = _First;
			do
			{	
				_First = _First->_Next;
				if (_First == _Mid)
					return (_Newfirst);
			}
			while (!(StringCompare(&_Mid->_Myval, &_First->_Myval) < 0));
		}

		for (;;)
		{	
			// Collects the longest stretch of second-run nodes smaller than _First, then splices
			// it before _First by relinking six pointers. E.g. with runs a,c and b,d, b is spliced
			// between a and c, then _First reaches _Mid at d and a is returned.
			std.string_list_node* _Run_start = _Mid;
			do
			{	
				_Mid = _Mid->_Next;
			}
			while (_Mid != _Last && StringCompare(&_Mid->_Myval, &_First->_Myval) < 0);

			std.string_list_node* _Before_run = _Run_start->_Prev;
			_Before_run->_Next = _Mid;
			std.string_list_node* _Run_end = _Mid->_Prev;
			_Run_end->_Next = _First;
			std.string_list_node* _Before_first = _First->_Prev;
			_Before_first->_Next = _Run_start;
			_First->_Prev = _Run_end;
			_Mid->_Prev = _Before_run;
			_Run_start->_Prev = _Before_first;

			// Once the second run is used up, the rest of the first run is already in place.
			if (_Mid == _Last)
				return (_Newfirst);

			// Steps past first-run nodes that are not greater than _Mid's value.
			do
			{	
				_First = _First->_Next;
				if (_First == _Mid)
					return (_Newfirst);
			}
			while (!(StringCompare(&_Mid->_Myval, &_First->_Myval) < 0));
		}
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CharsEqual(sbyte* _Left, uint _Left_size, sbyte* _Right, uint _Right_size)
	{	
		// Different lengths mean unequal, and two empty ranges are equal.
		if (_Left_size != _Right_size)
			return (false);
		sbyte* _UPtr1 = _Left;
		sbyte* _UPtr2 = _Right;
		for (uint _Count = _Left_size; 0 < _Count; --_Count, ++_UPtr1, ++_UPtr2)
			if (*_UPtr1 != *_UPtr2)
				return (false);
		return (true);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool PredicateLess(std.string_less* self, std.basic_string* _Left, std.basic_string* _Right)
	{	
		return (StringCompare(_Left, _Right) < 0);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool StringLess(std.basic_string* _Left, std.basic_string* _Right)
	{	
		return (StringCompare(_Left, _Right) < 0);
	}

	
	
	/// <summary>
	/// Passes each string's data and _Mysize to CompareCharRanges; callers use only the sign of the
	/// result.
	/// </summary>
	internal static unsafe int StringCompare(std.basic_string* self, std.basic_string* _Right)
	{	
		sbyte* _Ptr2 = _Right->_Myres < 16 ? _Right->_Bx._Buf : _Right->_Bx._Ptr;
		return (CompareCharRanges(self->_Myres < 16 ? self->_Bx._Buf : self->_Bx._Ptr,
			self->_Mysize, _Ptr2, _Right->_Mysize));
	}

	
	
	/// <summary>
	/// Returns _Where; nothing is allocated.
	/// </summary>
	internal static unsafe void* @new(uint size, void* _Where, q.__clr_placement_new_t placement)
	{	return (_Where);
	}

	
	
	internal static unsafe float* GetLatestResults(results_marshall* self)
	{	
		// Exposes the results block as a float array.
		return ((float*)&self->latest_results);
	}

	
	
	internal static unsafe bool* GetBpFlag(results_marshall* self)
	{	
		return (&self->bp_flag);
	}

	
	
	internal static unsafe int GetFails(Counter* self)
	{	
		return (self->m_nFails);
	}

	
	
	internal static unsafe int GetMax(Counter* self)
	{	
		return (self->m_nMax);
	}

	
	
	internal static unsafe int GetTimeout(Counter* self)
	{	
		return (self->m_nTimeout);
	}

	
	
	internal static unsafe void* DestroyMsgs(msgs* self, uint flags)
	{	
		// The destructor always runs. The low flag bit also frees the object with its fixed size,
		// and the pointer is returned either way.
		MsgsDestructor(self);
		if ((flags & 1u) != 0)
			delete(self, 4524u);
		
		return (self);
	}

	
	
	internal static unsafe void* DestroyResultsMarshall(results_marshall* self, uint flags)
	{	
		// Same pattern as DestroyMsgs, with this type's fixed size.
		ResultsMarshallDestructor(self);
		if ((flags & 1u) != 0)
			delete(self, 3640u);
		
		return (self);
	}

	
	
	internal static unsafe void* DestroyCounter(Counter* self, uint flags)
	{	
		// Same pattern, freeing 20 bytes when the low bit is set.
		CounterDestructor(self);
		if ((flags & 1u) != 0)
			delete(self, 20u);
		
		return (self);
	}

	
	
	internal static unsafe void* @new(uint size, void* _Where, ar.__clr_placement_new_t placement)
	{	
		return (_Where);
	}

	
	
	/// <summary>
	/// Computes in double and narrows the result to float.
	/// </summary>
	internal static float powf(float _X, float _Y)
	{	// compute pow(float, float)
		return ((float)Math.Pow((double)_X, (double)_Y));
	}

	
	
	internal static float pow(float _Xx, float _Yx)
	{
		return ((float)Math.Pow((double)_Xx, (double)_Yx));
	}

	
	
	internal static unsafe float* GetIteratorPtr(std.float_vector_iterator* self)
	{	
		return (self->_Ptr);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorsDiffer(std.float_vector_const_iterator* self, std.float_vector_const_iterator* _Right)
	{	
		// Iterators compare by pointer only.
		return (self->_Ptr != _Right->_Ptr);
	}

	
	
	internal static unsafe std.float_vector_iterator* VectorEnd(std.float_vector* self, std.float_vector_iterator* result)
	{	
		result->_Ptr = self->_Mypair._Myval2._Mylast;
		return (result);
	}

	
	
	internal static unsafe std.float_vector_iterator* VectorBegin(std.float_vector* self, std.float_vector_iterator* result)
	{	
		result->_Ptr = self->_Mypair._Myval2._Myfirst;
		return (result);
	}

	
	
	internal static unsafe void VectorClear(std.float_vector* self)
	{	
		// Empties the vector without freeing storage, so the capacity is kept.
		self->_Mypair._Myval2._Mylast = self->_Mypair._Myval2._Myfirst;
	}

	
	
	internal static unsafe void PushBack(std.float_vector* self, float* _Val)
	{	
		FloatVectorPushBack(self, _Val);
	}

	
	
	internal static unsafe void EmplaceBack(std.float_vector* self, float* _Val)
	{	
		FloatVectorEmplaceBack(self, _Val);
	}

	
	
	internal static unsafe void VectorDestroy(std.float_vector* self)
	{	
		FloatVectorTidy(self);
	}

	
	
	internal static unsafe std.float_vector* VectorInit(std.float_vector* self)
	{	
		self->_Mypair._Myval2._Myfirst = null;
		self->_Mypair._Myval2._Mylast = null;
		self->_Mypair._Myval2._Myend = null;
		return (self);
	}

	
	
	/// <summary>
	/// Only the pointer is stored; the container argument is not used.
	/// </summary>
	internal static unsafe std.float_vector_iterator* IteratorInit(std.float_vector_iterator* self, float* ptr, std._Container_base0* container)
	{	
		self->_Ptr = ptr;
		return (self);
	}

	
	
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool IteratorsEqual(std.float_vector_const_iterator* self, std.float_vector_const_iterator* _Right)
	{	
		return (self->_Ptr == _Right->_Ptr);
	}

	
	
	internal static unsafe float* GetIteratorPtr(std.float_vector_const_iterator* self)
	{	
		return (self->_Ptr);
	}

	
	
	internal static unsafe std.float_vector_const_iterator* IteratorInit(std.float_vector_const_iterator* self, float* _Parg, std._Container_base0* _Pvector)
	{	
		self->_Ptr = _Parg;
		return (self);
	}

	
	
	internal static unsafe std.float_allocator* GetAllocator(std.float_vector* self)
	{	return ((std.float_allocator*)self);
	}

	
	
	internal static unsafe void OrphanRange(std.float_vector* self, float* first, float* last)
	{	
	}

	
	
	internal static unsafe void AdoptIterator(std.float_vector_const_iterator* self, std.float_vector_const_iterator* _Right)
	{	
	}

	
	
	internal static unsafe std.float_allocator* GetAllocator(std.float_vector_compressed_pair* self)
	{	return ((std.float_allocator*)self);
	}

	
	
	/// <summary>
	/// The exponent is widened to double and the result stays double.
	/// </summary>
	internal static double PowInt(float _Left, int _Right)
	{	
		return (Math.Pow((double)_Left, (double)_Right));
	}

	
	
	internal static unsafe std.float_vector_data* MoveVector(std.float_vector_data* _Val)
	{	
		return (_Val);
	}

	
	
	internal static unsafe void DestroyRange(float* _First, float* _Last, std.float_allocator* _Al)
	{	
	}

	
	
	internal static unsafe float* CopyMemmove(float* _First, float* _Last, float* _Dest)
	{
		// The size is measured in bytes, and memmove allows overlapping ranges. The return points
		// past the last copied float, e.g. 3 floats copy 12 bytes and return _Dest + 3.
		uint _Size = (uint)((byte*)_Last - (byte*)_First);
		memmove(_Dest, _First, _Size);
		return ((float*)((byte*)_Dest + _Size));
	}

	
	
	internal static unsafe float* Unfancy(float* _Ptr)
	{	
		return (_Ptr);
	}

	
	
	internal static unsafe void DestroyElement(std.float_allocator* allocator, float* _Ptr)
	{	
	}

	
	
	internal static unsafe float* AddressOfValue(float* _Arg)
	{	
		return (_Arg);
	}

	
	
	internal static unsafe float* ForwardValue(float* _Arg)
	{	
		return (_Arg);
	}

	
	
	internal static unsafe void ConstructCopy(std.float_allocator* allocator, float* _Ptr, float* _Src)
	{	
		*_Ptr = *_Src;
	}

	
	
	internal static unsafe float* MoveValue(float* _Arg)
	{	
		return (_Arg);
	}

	
	
	internal static unsafe void ConstructMove(std.float_allocator* allocator, float* _Ptr, float* _Src)
	{	
		*_Ptr = *_Src;
	}

	
	
	internal static unsafe std.float_vector_compressed_pair* VectorInit(std.float_vector_compressed_pair* self, std._Zero_then_variadic_args_t tag)
	{	
		self->_Mypair._Myval2._Mylast = null;
		self->_Mypair._Myval2._Myend = null;
		self->_Mypair._Myval2._Myfirst = null;
		return (self);
	}

	
	
	internal static unsafe std.float_vector_data* VectorInit(std.float_vector_data* self)
	{	
		self->_Mypair._Myval2._Myfirst = null;
		self->_Mypair._Myval2._Mylast = null;
		self->_Mypair._Myval2._Myend = null;
		return (self);
	}

	

	/// <summary>
	/// Grows the capacity by half, never returns less than the requested size, and caps the result
	/// at the maximum. E.g. capacity 10 gives 15, a request of 20 gives 20, and if adding half
	/// would pass 1073741823 the cap is returned.
	/// </summary>
	internal static unsafe uint CalculateGrowth(std.float_vector* self, uint _Newsize)
	{	
		uint _Oldcapacity = (uint)(self->_Mypair._Myval2._Myend - self->_Mypair._Myval2._Myfirst);
		uint _Masked_growth = _Oldcapacity >> 1;
		uint _Max_size = 1073741823u;
		if (_Max_size - _Masked_growth < _Oldcapacity)
			return (_Max_size);
		else
		{	
			uint _Newcapacity = _Masked_growth + _Oldcapacity;
			return (_Newcapacity < _Newsize ? _Newsize : _Newcapacity);
		}
	}

	
	
	internal static unsafe uint VectorMaxSize(std.float_vector* self)
	{	// return maximum possible length of sequence
		return (1073741823u);
	}

	
	
	internal static unsafe float* AllocateFloats(std.float_allocator* self, uint _Count)
	{	
		// Counts above 1073741823 are refused, because count times 4 would no longer fit in 32
		// bits.
		if (_Count > 1073741823u)
			ThrowBadArrayNewLength();
		uint _Bytes = _Count * 4u;
		void* _Ptr;
		// Requests of 4096 bytes or more use allocate_aligned, smaller ones use @new, and zero
		// gives null. E.g. 1000 floats (4000 bytes) use @new and 1024 floats use allocate_aligned.
		if (_Bytes >= 4096u)
			_Ptr = allocate_aligned(_Bytes);
		else if (_Bytes != 0u)
			_Ptr = @new(_Bytes);
		else
			_Ptr = null;
		return ((float*)_Ptr);
	}

	
	
	internal static unsafe std.float_allocator* AllocatorIdentity(std.float_allocator* self)
	{	return (self);
	}

	
	
	internal static unsafe std.float_allocator* GetAllocatorRef(std.float_vector* self)
	{	return ((std.float_allocator*)self);
	}

	
	
	/// <summary>
	/// The pointer difference counts floats, not bytes.
	/// </summary>
	internal static unsafe uint VectorCapacity(std.float_vector* self)
	{	return ((uint)(self->_Mypair._Myval2._Myend - self->_Mypair._Myval2._Myfirst));
	}

	
	
	internal static unsafe uint AllocatorMaxSize(std.float_allocator* allocator)
	{	return (1073741823u);
	}

	
	
	internal static unsafe std.float_allocator* GetAllocatorRef(std.float_vector_compressed_pair* self)
	{	return ((std.float_allocator*)self);
	}

	

	internal static unsafe float* CopyUnchecked(float* _First, float* _Last, float* _Dest)
	{	
		// Same byte-sized memmove as CopyMemmove, returning the end of the destination.
		uint _Size = (uint)((byte*)_Last - (byte*)_First);
		memmove(_Dest, _First, _Size);
		return ((float*)((byte*)_Dest + _Size));
	}

	

	internal static unsafe float* Dereference(float** _Val)
	{	
		return (*_Val);
	}

	
	
	internal static unsafe void* Voidify(float* _It)
	{	
		return (_It);
	}

	

	internal static unsafe float* UninitializedMove(float* _First, float* _Last, float* _Dest, std.float_allocator* _Al)
	{	
		int _Diff = (int)((byte*)_Last - (byte*)_First);
		memmove(_Dest, _First, (uint)_Diff);
		// The byte distance is shifted right by 2 to step in floats, e.g. 12 bytes gives _Dest +
		// 3.
		return (_Dest + (_Diff >> 2));
	}

	
	
	internal static unsafe float* UnwrapIterator(float** _It)
	{	
		return (*_It);
	}

	
	
	/// <summary>
	/// Same limit as AllocateFloats; the shift turns a float count into bytes.
	/// </summary>
	internal static uint GetSizeOfN(uint _Count)
	{	if (_Count > 1073741823u)
			ThrowBadArrayNewLength();
		return (_Count << 2);
	}

	
	
	internal static unsafe float* BackoutRelease(std.float_uninitialized_backout* self)
	{	
		// Points _Myptr back at the starting offset and returns it.
		float* _Res = self->_Myoff;
		self->_Myptr = _Res;

		return (_Res);
	}

	
	
	internal static unsafe void BackoutDestroy(std.float_uninitialized_backout* self)
	{	
	}

	
	
	internal static unsafe std.float_uninitialized_backout* BackoutInit(std.float_uninitialized_backout* self, float* _Dest, std.float_allocator* _Al_)
	{	
		// Both ends start at _Dest, so the constructed range begins empty.
		self->_Myptr = _Dest;
		self->_Myoff = _Dest;
		self->_Mycapacity = _Al_;
		return (self);
	}

	
	
	/// <summary>
	/// Returns _Where; nothing is allocated.
	/// </summary>
	internal static unsafe void* @new(uint size, void* _Where, r.__clr_placement_new_t placement)
	{	return (_Where);
	}
}
