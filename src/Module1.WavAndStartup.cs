/*
 * Reads and writes WAV sample data through a CWavFile whose fields are addressed by byte offsets.
 * It scales 16-bit samples to floats with IPP calls, and supplies small routines for an int
 * vector, a string and a character table laid out as raw 32-bit words. The second half drives
 * module load and unload: LanguageSupportInitialize counts the domain and reports failures through
 * a message held in a GC handle, OnDomainUnload and CleanupAfterFailure undo that count, and
 * NativeExitCallback resets native state. A reference-counted Monitor lock guards the encoded
 * exit-callback lists, which _initatexit_m and _initatexit_app_domain set up and _atexit_helper
 * appends to and grows.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Security.Permissions;
using System.Threading;
using b;
using CrtImplementationDetails;

internal partial class Module1
{
	/// <summary>
	/// Reads one buffer only when the word at offset 116 is 0 and the file is open. The byte count
	/// is the ushort at offset 140 times the buffer size at offset 112, e.g. 4 × 1024 = 4096 bytes,
	/// and the destination is the 32-bit address stored at *psBuff. The count CFileRead returns is
	/// passed back unchanged, so it is in bytes, while WavWriteSamples returns samples; 0 means not
	/// readable or nothing read.
	/// </summary>
	internal static unsafe int WavReadSamples(CWavFile* e, void** psBuff)
	{
		int result = 0;
		if (*(int*)((IntPtr)e + 116) == 0 && CFileIsOpen((CFile*)e) != 0)
		{
			result = CFileRead((CFile*)e, *(int*)psBuff, (uint)(*(ushort*)((IntPtr)e + 140) * *(int*)((IntPtr)e + 112)));
		}
		return result;
	}

	/// <summary>
	/// Writes samples × the ushort at offset 140 bytes only when the word at 116 is 1 and the file
	/// is open. It adds the bytes written to the running total at offset 148 and rewrites the
	/// header, so the file on disk stays consistent after every call. The return is bytes divided
	/// by that size: writing 100 samples of 4 bytes returns 100, and a refused write returns 0.
	/// </summary>
	internal static unsafe int WavWriteSamples(CWavFile* e, sbyte* pBuff, int samples)
	{
		int result = 0;
		if (*(int*)((IntPtr)e + 116) == 1 && CFileIsOpen((CFile*)e) != 0)
		{
			result = CFileWrite((CFile*)e, pBuff, (uint)(*(ushort*)((IntPtr)e + 140) * samples));
			*(int*)((IntPtr)e + 148) = *(int*)((IntPtr)e + 148) + result;
			WavWriteHeader(e);
		}
		return result / (int)(*(ushort*)((IntPtr)e + 140));
	}

	/// <summary>
	/// In write mode the header is rewritten once more before closing, so it holds the final byte
	/// total from offset 148; in any other mode the file is closed untouched.
	/// </summary>
	internal static unsafe int WavClose(CWavFile* e)
	{
		if (*(int*)((IntPtr)e + 116) == 1)
		{
			WavWriteHeader(e);
		}
		return CFileClose((CFile*)e);
	}

	/// <summary>
	/// Seeks to the start and writes three blocks from the object: 12 bytes from offset 64, 24 from
	/// offset 120 and 8 from offset 144, the last holding the byte total at 148. That is 44 bytes,
	/// so the position ends just past the header; the closing seek with origin 2 moves it away
	/// before more samples are written. If the first seek fails nothing is written.
	/// </summary>
	internal static unsafe void WavWriteHeader(CWavFile* e)
	{
		if (CFileSeekToOrigin((CFile*)e, 0U) != 0)
		{
			CFileWrite((CFile*)e, (sbyte*)((IntPtr)e + 64), 12U);
			CFileWrite((CFile*)e, (sbyte*)((IntPtr)e + 120), 24U);
			CFileWrite((CFile*)e, (sbyte*)((IntPtr)e + 144), 8U);
			CFileSeekToOrigin((CFile*)e, 2U);
		}
	}

	/// <summary>
	/// The mode at offset 116 is read after CFileOpen, so that call must leave it set. Only in mode
	/// 1 is the header filled from WavHdr and written, reserving its space before any samples; the
	/// CFileOpen result is returned either way.
	/// </summary>
	internal static unsafe int WavOpen(CWavFile* e, sbyte* szPath, CWavFile.structWaveHdr* WavHdr)
	{
		int result = CFileOpen((CFile*)e, szPath);
		if (*(int*)((IntPtr)e + 116) == 1)
		{
			WavFillHeader(e, WavHdr);
			WavWriteHeader(e);
		}
		return result;
	}

	/// <summary>
	/// Returns the byte total that WavWriteSamples accumulates; reads do not change it.
	/// </summary>
	internal static unsafe uint WavGetDataSize(CWavFile* e)
	{
		return (uint)(*(int*)((IntPtr)e + 148));
	}

	/// <summary>
	/// Stores the count that WavReadSamples multiplies by the offset-140 size to get its read
	/// length; nothing checks it here.
	/// </summary>
	internal static unsafe void WavSetBufferSize(CWavFile* e, uint uiSize)
	{
		*(int*)((IntPtr)e + 112) = (int)uiSize;
	}

	internal static unsafe uint WavGetBufferSize(CWavFile* e)
	{
		return (uint)(*(int*)((IntPtr)e + 112));
	}

	/// <summary>
	/// Placement form: no memory is allocated and the caller's address is returned as is.
	/// </summary>
	internal static unsafe void* @new(uint __unnamed000, void* _Where, __clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	/// <summary>
	/// Parses ASCII digits at fixed positions of the name into a SYSTEMTIME: characters 0–3 give
	/// the year at offset 0, 4–5 the month at 2, 6–7 the day at 6 and 9–10 the hour at 8; character
	/// 8 is skipped and other fields are left as they were. Each constant removes the '0' code from
	/// every digit at once: for "2012", ((50·10+48)·10+49)·10+50 = 55340, minus 53328 gives 2012.
	/// Non-digit characters are not rejected and give wrong values.
	/// </summary>
	internal static unsafe void fill_time_struct(_SYSTEMTIME* timeStruct, sbyte* pcFileName)
	{
		*(short*)timeStruct = (short)((int)(*(sbyte*)(pcFileName + 3)) + (((int)(*pcFileName) * 10 + (int)(*(sbyte*)(pcFileName + 1))) * 10 + (int)(*(sbyte*)(pcFileName + 2))) * 10 - 53328);
		*(short*)((IntPtr)timeStruct + 2) = (short)((int)(*(sbyte*)(pcFileName + 5)) + ((int)(*(sbyte*)(pcFileName + 4)) * 10 - 528));
		*(short*)((IntPtr)timeStruct + 6) = (short)((int)(*(sbyte*)(pcFileName + 7)) + ((int)(*(sbyte*)(pcFileName + 6)) * 10 - 528));
		*(short*)((IntPtr)timeStruct + 8) = (short)((int)(*(sbyte*)(pcFileName + 10)) + ((int)(*(sbyte*)(pcFileName + 9)) * 10 - 528));
	}

	/// <summary>
	/// Converts iNRanges × iBlkSize 16-bit samples to floats, scales all of them by *pfCalibration,
	/// then also multiplies each block of iBlkSize values whose pbRange flag is nonzero by
	/// *pfMultiplier. With 3 blocks of 4 and flags {0,1,0}, all 12 values get the calibration and
	/// values 4 to 7 also get the multiplier.
	/// </summary>
	internal static unsafe void ConvFloat(short* psInput, float* pfOutput, int* pbRange, int iNRanges, int iBlkSize, float* pfMultiplier, float* pfCalibration)
	{
		int num = 0;
		ippsConvert_16s32f(psInput, pfOutput, iNRanges * iBlkSize);
		ippsMulC_32f_I(*pfCalibration, pfOutput, iNRanges * iBlkSize);
		int num2 = 0;
		// With iNRanges of 0 or less, no pbRange flag is read.
		if (0 < iNRanges)
		{
			float* ptr = pfOutput;
			while (num2 < iNRanges * iBlkSize)
			{
				if (pbRange[num] != 0)
				{
					ippsMulC_32f_I(*pfMultiplier, ptr, iBlkSize);
				}
				num++;
				num2 = iBlkSize + num2;
				ptr += iBlkSize;
				// Stops after the last block's flag, so pbRange needs at least iNRanges entries.
				if (num >= iNRanges)
				{
					break;
				}
			}
		}
	}

	/// <summary>
	/// Clearing each field after ippsFree makes a second call, or a call before allocation, do
	/// nothing for that buffer.
	/// </summary>
	internal static unsafe void cleanIpp()
	{
		if (Module1.ippBuffer1 != null)
		{
			ippsFree((void*)Module1.ippBuffer1);
			Module1.ippBuffer1 = null;
		}
		if (Module1.ippBuffer2 != null)
		{
			ippsFree((void*)Module1.ippBuffer2);
			Module1.ippBuffer2 = null;
		}
	}

	/// <summary>
	/// The vector is three 32-bit addresses: first element at offset 0, end of used elements at 4,
	/// end of storage at 8. There is no bounds check; _Pos is simply added to the first address.
	/// </summary>
	internal static unsafe int* IntVectorAt(std.int_vector* e, uint _Pos)
	{
		return (int*)(*(int*)(void*)e) + _Pos;
	}

	/// <summary>
	/// Element count is the byte distance from first to used end divided by 4, e.g. 40 bytes gives
	/// 10.
	/// </summary>
	internal static unsafe uint IntVectorSize(std.int_vector* e)
	{
		return (uint)(*(int*)((IntPtr)e + 4) - *(int*)(void*)e >> 2);
	}

	/// <summary>
	/// Grows only when the request exceeds capacity, which is storage end minus first in ints.
	/// Requests above 1073741823 throw, the largest count whose byte size, count × 4, fits in 32
	/// bits; a request at or below capacity leaves the vector unchanged.
	/// </summary>
	internal static unsafe void IntVectorReserve(std.int_vector* e, uint _Newcapacity)
	{
		if (_Newcapacity > (uint)(*(int*)((IntPtr)e + 8) - *(int*)(void*)e >> 2))
		{
			if (_Newcapacity > 1073741823U)
			{
				ThrowLengthError();
			}
			IntVectorReallocate(e, _Newcapacity);
		}
	}

	internal static unsafe void IntVectorPushBack(std.int_vector* e, int* _Val)
	{
		IntVectorEmplaceBack(e, _Val);
	}

	internal static unsafe void IntVectorDestroy(std.int_vector* e)
	{
		IntVectorTidy(e);
	}

	/// <summary>
	/// Zeroing all three addresses gives an empty vector with no storage, so size and capacity both
	/// come out 0.
	/// </summary>
	internal static unsafe std.int_vector* IntVectorConstruct(std.int_vector* e)
	{
		*(int*)(void*)e = 0;
		*(int*)((IntPtr)e + 4) = 0;
		*(int*)((IntPtr)e + 8) = 0;
		return e;
	}

	/// <summary>
	/// Measures _Ptr up to its terminating zero, then picks the characters to search. When the
	/// capacity word at offset 20 is below 16 they sit in the object itself; otherwise offset 0
	/// holds the address of a separate buffer. FindChars gets that text, the length at offset 16,
	/// the offset and the needle length, and produces the result.
	/// </summary>
	internal static unsafe uint StringFind(std.basic_string* e, sbyte* _Ptr, uint _Off)
	{
		sbyte* ptr = _Ptr;
		if (*_Ptr != 0)
		{
			do
			{
				ptr++;
			}
			while (*ptr != 0);
		}
		int num = (int)((long)ptr - (long)_Ptr);
		sbyte* ptr2 = (sbyte*)e;
		bool flag;
		if (16U > (uint)(*(int*)((IntPtr)e + 20)))
		{
			flag = false;
		}
		else
		{
			flag = true;
		}
		if (flag)
		{
			ptr2 = (sbyte*)(*(int*)(void*)e);
		}
		return FindChars(ptr2, (uint)(*(int*)((IntPtr)e + 16)), _Off, _Ptr, (uint)num, default(std.true_type));
	}

	internal static unsafe std.int_allocator* IntVectorGetAllocator(std.int_vector* e)
	{
		return (std.int_allocator*)(void*)e;
	}

	internal static unsafe void IntVectorOrphanRange(std.int_vector* e, int* A_0, int* A_1)
	{
	}

	internal static unsafe uint IntVectorCapacity(std.int_vector* e)
	{
		return (uint)(*(int*)((IntPtr)e + 8) - *(int*)(void*)e >> 2);
	}

	/// <summary>
	/// Same limit that IntVectorReserve and IntAllocatorAllocate enforce.
	/// </summary>
	internal static unsafe uint IntVectorMaxSize(std.int_vector* e)
	{
		return 1073741823U;
	}

	internal static unsafe std.char_allocator* StringPassResult(std.basic_string* e, std.char_allocator* m)
	{
		return m;
	}

	internal static unsafe std.int_allocator* CompressedPairGetAllocator(std.int_vector_pair* e)
	{
		return (std.int_allocator*)(void*)e;
	}

	internal static unsafe std.int_allocator* IntVectorGetAllocatorRef(std.int_vector* e)
	{
		return (std.int_allocator*)(void*)e;
	}

	internal static unsafe uint IntAllocatorMaxSize(std.int_allocator* A_0)
	{
		return 1073741823U;
	}

	/// <summary>
	/// Counts above 1073741823 throw because count × 4 would overflow 32 bits. Requests of 4096
	/// bytes or more, e.g. 1024 ints, go to allocate_aligned; smaller nonzero ones use operator
	/// new; a count of 0 returns null without allocating.
	/// </summary>
	internal static unsafe int* IntAllocatorAllocate(std.int_allocator* e, uint _Count)
	{
		if (_Count > 1073741823U)
		{
			ThrowBadArrayNewLength();
		}
		uint num = _Count * 4U;
		void* ptr;
		if (num >= 4096U)
		{
			ptr = allocate_aligned(num);
		}
		else if (num != 0U)
		{
			ptr = @new(num);
		}
		else
		{
			ptr = null;
		}
		return (int*)ptr;
	}

	internal static unsafe std.int_allocator* CompressedPairGetAllocatorRef(std.int_vector_pair* e)
	{
		return (std.int_allocator*)(void*)e;
	}

	/// <summary>
	/// Throws only when _Off exceeds the length at offset 16; an offset equal to the length is
	/// allowed because it names the end.
	/// </summary>
	internal static unsafe void StringCheckOffset(std.string_val* e, uint _Off)
	{
		if ((uint)(*(int*)((IntPtr)e + 16)) < _Off)
		{
			ThrowOutOfRange();
		}
	}

	internal static unsafe int* ForwardIntPointer(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* UnfancyIntPointer(int* _Ptr)
	{
		return _Ptr;
	}

	/// <summary>
	/// Copies one int into the target slot; the allocator argument is unused.
	/// </summary>
	internal static unsafe void IntAllocatorConstruct(std.int_allocator* __unnamed000, int* _Ptr, int* e)
	{
		*_Ptr = *e;
	}

	/// <summary>
	/// Same empty state as IntVectorConstruct: three zero addresses.
	/// </summary>
	internal static unsafe std.int_vector_pair* IntVectorPairConstruct(std.int_vector_pair* e, std._Zero_then_variadic_args_t A_0)
	{
		*(int*)(void*)e = 0;
		*(int*)((IntPtr)e + 4) = 0;
		*(int*)((IntPtr)e + 8) = 0;
		return e;
	}

	internal static unsafe void DestroyIntRange(int* _First, int* _Last, std.int_allocator* _Al)
	{
	}

	/// <summary>
	/// memmove keeps overlapping ranges correct, and the result is the end of the destination, e.g.
	/// moving 5 ints (20 bytes) returns _Dest + 5.
	/// </summary>
	internal static unsafe int* UninitializedMoveInts(int* _First, int* _Last, int* _Dest, std.int_allocator* _Al)
	{
		int num = (int)((byte*)_Last - (byte*)_First);
		memmove((void*)_Dest, (void*)_First, (uint)num);
		return _Dest + (num >> 2);
	}

	internal static unsafe int* DereferenceIntIterator(int** _It)
	{
		return *_It;
	}

	/// <summary>
	/// Copies the word at offset 4 into offset 0 and returns it as an address;
	/// UninitializedBackoutConstruct sets both words to _Dest.
	/// </summary>
	internal static unsafe int* UninitializedBackoutRelease(std.int_uninitialized_backout* e)
	{
		int num = *(int*)((IntPtr)e + 4);
		*(int*)(void*)e = num;
		return (int*)num;
	}

	internal static unsafe void UninitializedBackoutDestroy(std.int_uninitialized_backout* e)
	{
	}

	/// <summary>
	/// Starts with offsets 0 and 4 both at _Dest and keeps the allocator at offset 8.
	/// </summary>
	internal static unsafe std.int_uninitialized_backout* UninitializedBackoutConstruct(std.int_uninitialized_backout* e, int* _Dest, std.int_allocator* _Al_)
	{
		*(int*)(void*)e = (int)_Dest;
		*(int*)((IntPtr)e + 4) = (int)_Dest;
		*(int*)((IntPtr)e + 8) = (int)_Al_;
		return e;
	}

	/// <summary>
	/// The table holds one byte per character value; the byte cast maps negative sbyte characters
	/// to entries 128–255 instead of indexing before the table.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CharBitmapMatch(std.char_bitmap* e, sbyte _Ch)
	{
		return *(byte*)((IntPtr)e + (byte)_Ch) != 0;
	}

	/// <summary>
	/// Sets the entry of each character in [_First, _Last); an empty range changes nothing, and the
	/// result is true in every case.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool CharBitmapMark(std.char_bitmap* e, sbyte* _First, sbyte* _Last)
	{
		if (_First != _Last)
		{
			do
			{
				*(sbyte*)((IntPtr)e + (byte)(*_First)) = 1;
				_First++;
			}
			while (_First != _Last);
		}
		return true;
	}

	internal static unsafe std.int_vector_val* IntVectorValConstruct(std.int_vector_val* e)
	{
		*(int*)(void*)e = 0;
		*(int*)((IntPtr)e + 4) = 0;
		*(int*)((IntPtr)e + 8) = 0;
		return e;
	}

	/// <summary>
	/// New capacity is the current one plus half, unless that is below _Newsize or would pass
	/// 1073741823. Capacity 10 gives 15, so a request for 12 gets 15 and one for 20 gets 20; a
	/// capacity above about two thirds of the limit returns the limit.
	/// </summary>
	internal static unsafe uint IntVectorCalculateGrowth(std.int_vector* e, uint _Newsize)
	{
		uint num = (uint)(*(int*)((IntPtr)e + 8) - *(int*)(void*)e >> 2);
		uint num2 = num >> 1;
		if (num > 1073741823U - num2)
		{
			return 1073741823U;
		}
		uint num3 = num2 + num;
		uint result;
		if (num3 >= _Newsize)
		{
			result = num3;
		}
		else
		{
			result = _Newsize;
		}
		return result;
	}

	internal static unsafe std.int_allocator* IntAllocatorIdentity(std.int_allocator* e)
	{
		return e;
	}

	internal static unsafe int* ToIntAddress(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void* ToVoidPointer(int* _It)
	{
		return (void*)_It;
	}

	/// <summary>
	/// Same memmove copy as UninitializedMoveInts, with the destination end computed from the byte
	/// count.
	/// </summary>
	internal static unsafe int* CopyInts(int* _First, int* _Last, int* _Dest)
	{
		uint num = (uint)((byte*)_Last - (byte*)_First);
		memmove((void*)_Dest, (void*)_First, num);
		return (int*)((byte*)_Dest + (int)num);
	}

	internal static unsafe int* DereferenceIntPointer(int** _Val)
	{
		return *_Val;
	}

	internal static unsafe std.char_allocator* ForwardStringRef(std.char_allocator* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* ForwardIntPointerRef(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void IntAllocatorConstructMoved(std.int_allocator* __unnamed000, int* _Ptr, int* e)
	{
		*_Ptr = *e;
	}

	/// <summary>
	/// Carries both the exception that stopped the load and the one thrown while cleaning up after
	/// it.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Handlers added here run at module uninitialization; RegisterUnloadEvents uses it for
	/// OnDomainUnload.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Reads the native GUID as a 32-bit field, two 16-bit fields and eight single bytes, so the
	/// first eight bytes are taken in native byte order rather than one by one.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe Guid ToManagedGuid(_GUID* guid)
	{
		byte* bytes = (byte*)guid;
		return new Guid(*(uint*)bytes, *(ushort*)(bytes + 4), *(ushort*)(bytes + 6), bytes[8], bytes[9], bytes[10], bytes[11], bytes[12], bytes[13], bytes[14], bytes[15]);
	}

	/// <summary>
	/// Returns false only when the recorded native DLL entry reason is 0 or 1; any other value
	/// counts as usable for managed code.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool __scrt_is_safe_for_managed_code()
	{
		switch (__scrt_native_dllmain_reason)
		{
		case 0U:
		case 1U:
			return false;
		}
		return true;
	}

	/// <summary>
	/// Does no work and returns 0; the KeepAlive call does not affect the result.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe int DoNothingInDefaultDomain(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// True when native vtables exist but are not set up, or when native initializers exist, have
	/// not run and the startup state is still uninitialized. NativeExitCallback clears the flags
	/// this reads, so the test can be true again after a shutdown.
	/// </summary>
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool NeedsNativeInitialization()
	{
		return (HasNativeVtables() && !Module1.vtablesInitialized) || (HasNativeInitializers() && !Module1.nativeInitialized && Module1.__scrt_current_native_startup_state == __scrt_native_startup_state.uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsModuleInitialized()
	{
		return Module1.moduleInitialized;
	}

	/// <summary>
	/// Clears domainInitialized, the flag OnDomainUnload requires before it uninitializes anything.
	/// </summary>
	internal static void ResetModuleInitialized()
	{
		Module1.domainInitialized = 0;
	}

	/// <summary>
	/// Resetting the guard to 0 lets OnDomainUnload run its body again.
	/// </summary>
	internal static void ResetUninitializeGuard()
	{
		Module1.uninitializeGuard = 0;
	}

	internal static void ResetNativeStartupFlag()
	{
		Module1.nativeStartupEntered = false;
	}

	internal static void ResetFirstProgress()
	{
		Module1.defaultDomainProgress = Progress.NotStarted;
	}

	internal static void ResetSecondProgress()
	{
		Module1.atExitProgress = Progress.NotStarted;
	}

	internal static void ResetThirdProgress()
	{
		Module1.thirdProgress = Progress.NotStarted;
	}

	internal static void ResetFourthProgress()
	{
		Module1.fourthProgress = Progress.NotStarted;
	}

	/// <summary>
	/// The message is set before RunNativeStartup so that, if startup throws, the
	/// ModuleLoadException built in LanguageSupportInitialize names this stage.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe void InitializeDefaultAppDomain(LanguageSupport* e)
	{
		SetHandleMessage((gcroot*)e, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		RunNativeStartup();
	}

	/// <summary>
	/// Updates the handle message for this stage, then subscribes OnDomainUnload to
	/// uninitialization.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe void RegisterUnloadEvents(LanguageSupport* e)
	{
		SetHandleMessage((gcroot*)e, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(new EventHandler(Module1.OnDomainUnload));
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// Runs the exit callbacks and marks vtables uninitialized. _cexit runs only when
	/// nativeOwnsCrtExit is set; the startup state then returns to uninitialized and the flag is
	/// cleared, so a repeat call skips _cexit. Always returns 0.
	/// </summary>
	[SecurityCritical]
	internal static unsafe int NativeExitCallback(void* cookie)
	{
		_exit_callback();
		Module1.vtablesInitialized = false;
		if (Module1.nativeOwnsCrtExit)
		{
			_cexit();
			Module1.__scrt_current_native_startup_state = __scrt_native_startup_state.uninitialized;
			Module1.nativeOwnsCrtExit = false;
		}
		Module1.nativeInitialized = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object sender, EventArgs args)
	{
		// Runs once per domain: domainInitialized must be set and uninitializeGuard must change from 0 to 1. Only the last
		// decrement of domainCount runs UninitializeNative.
		if (Module1.domainInitialized != 0 && Interlocked.Exchange(ref Module1.uninitializeGuard, 1) == 0)
		{
			bool flag = Interlocked.Decrement(ref Module1.domainCount) == 0;
			// App-exit callbacks run for every domain that reaches this point, not only the last
			// one.
			RunAppExitCallbacks();
			if (flag)
			{
				UninitializeNative();
			}
		}
	}

	/// <summary>
	/// Undoes the domainCount increment from LanguageSupportInitialize and, if that was the last
	/// domain, uninitializes native code. A failure here is rethrown as a nested load exception
	/// carrying both the original and the new exception.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void CleanupAfterFailure(LanguageSupport* e, Exception innerException)
	{
		try
		{
			bool flag = 0 == Interlocked.Decrement(ref Module1.domainCount);
			RunAppExitCallbacks();
			if (flag)
			{
				UninitializeNative();
			}
		}
		catch (Exception ex)
		{
			ThrowNestedModuleLoadException(innerException, ex);
		}
	}

	/// <summary>
	/// Allocates the GC handle whose target holds the current failure message.
	/// </summary>
	[SecurityCritical]
	internal static unsafe LanguageSupport* LanguageSupportConstruct(LanguageSupport* e)
	{
		AllocHandle((gcroot*)e);
		return e;
	}

	[SecurityCritical]
	internal static unsafe void LanguageSupportDestroy(LanguageSupport* e)
	{
		FreeHandle((gcroot*)e);
	}

	/// <summary>
	/// The count is raised inside the finally of an empty try in a constrained region, so the
	/// increment and the flag are set together. The flag lets the catch undo the count only when it
	/// was raised. Any exception is rethrown as ModuleLoadException with the message of the last
	/// stage that set one.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void LanguageSupportInitialize(LanguageSupport* e)
	{
		bool flag = false;
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			SetHandleMessage((gcroot*)e, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref Module1.domainCount);
				flag = true;
			}
			InitializeModule(e);
		}
		catch (Exception ex)
		{
			if (flag)
			{
				CleanupAfterFailure(e, ex);
			}
			ThrowModuleLoadException(GetHandleMessage((gcroot*)e), ex);
		}
	}

	/// <summary>
	/// The handle is stored as a 32-bit value at e; its target is the string most recently set by
	/// SetHandleMessage.
	/// </summary>
	[SecuritySafeCritical]
	internal static unsafe string GetHandleMessage(gcroot* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		return (string)((GCHandle)intPtr).Target;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe gcroot* SetHandleMessage(gcroot* e, string t)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		GCHandle handle = (GCHandle)intPtr;
		handle.Target = t;
		return e;
	}

	/// <summary>
	/// Zeroes the slot after Free so it no longer holds the freed handle value.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void FreeHandle(gcroot* e)
	{
		IntPtr intPtr = new IntPtr(*(int*)e);
		((GCHandle)intPtr).Free();
		*(int*)e = 0;
	}

	/// <summary>
	/// The handle starts with a null target, so GetHandleMessage returns null until
	/// SetHandleMessage runs.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal static unsafe gcroot* AllocHandle(gcroot* e)
	{
		IntPtr intPtr = (IntPtr)GCHandle.Alloc(null);
		*(int*)e = (int)intPtr.ToPointer();
		return e;
	}

	/// <summary>
	/// Acts only when the exception record's first word equals one fixed code: it records that
	/// exception and its context as current and calls terminate. Any other code returns 0.
	/// </summary>
	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityPermission(SecurityAction.Assert, UnmanagedCode = true)]
	internal static unsafe int ModuleLoadExceptionFilter(_EXCEPTION_POINTERS* pExPtrs)
	{
		EHExceptionRecord* ptr = (EHExceptionRecord*)(*(int*)pExPtrs);
		if (*(int*)ptr != -529697949)
		{
			return 0;
		}
		*(int*)__current_exception() = (int)ptr;
		*(int*)__current_exception_context() = *(int*)((IntPtr)pExPtrs + 4);
		terminate();
		return 0;
	}

	[SecurityCritical]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static unsafe void __ehvec_dtor(void* ptr, uint size, int count, delegate*<void*, void> destructor)
	{
		__ehvec_dtor(ptr, size, (uint)count, destructor);
	}

	/// <summary>
	/// Returns the lock handle boxed, or null when none has been created.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe ValueType GetLockHandleValue()
	{
		if (Module1.lockHandle != null)
		{
			IntPtr intPtr = new IntPtr(Module1.lockHandle);
			return (ValueType)GCHandle.FromIntPtr(intPtr);
		}
		return null;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe void SetLockObject(object value)
	{
		Module1.lockHandle = null;
		Module1.CreateLockHandle(value);
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	/// <summary>
	/// The first reference creates the lock object and resets the count, then each call adds one;
	/// ReleaseLockReference frees the handle when the count returns to 0.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void AddLockReference()
	{
		if (!IsLockCreated())
		{
			SetLockObject(new object());
			Module1.lockRefCount = 0;
		}
		Module1.lockRefCount++;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLockReference()
	{
		Module1.lockRefCount--;
		if (Module1.lockRefCount == 0)
		{
			Module1.FreeLockHandle();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		Monitor.Enter(Module1.GetLockObject());
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(Module1.GetLockObject());
	}

	/// <summary>
	/// Enters the monitor only if the lock exists and reports whether it did, so callers can skip
	/// guarded work when no lock was created.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool result = false;
		if (Module1.IsLockCreated())
		{
			Module1.EnterLock();
			result = true;
		}
		return result;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool result = false;
		if (Module1.IsLockCreated())
		{
			Module1.ExitLock();
			result = true;
		}
		return result;
	}

	/// <summary>
	/// Adds a reference, creating the lock on first use, and reports whether a lock now exists.
	/// </summary>
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	[SecurityCritical]
	internal static bool InitializeLock()
	{
		Module1.AddLockReference();
		return Module1.IsLockCreated();
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void UninitializeLock()
	{
		Module1.ReleaseLockReference();
	}

	/// <summary>
	/// Appends func to an exit list whose begin and end addresses are stored encoded. It decodes
	/// them, grows the storage when full, writes func and stores the addresses re-encoded. Returns
	/// -1 for a null func, when no lock exists, or when memory runs out even for the smaller
	/// growth, and 0 after a successful append.
	/// </summary>
	[SecurityCritical]
	internal static unsafe int _atexit_helper(delegate*<void> func, uint* __pexit_list_size, delegate*<void>** __ponexitend_e, delegate*<void>** __ponexitbegin_e)
	{
		delegate*<void> registered = null;
		if (func == null)
		{
			return -1;
		}
		if (Module1.TryEnterLock())
		{
			try
			{
				try
				{
					delegate*<void>* ptr = (delegate*<void>*)DecodePointer(*__ponexitbegin_e);
					delegate*<void>* ptr2 = (delegate*<void>*)DecodePointer(*__ponexitend_e);
					int num = (int)((byte*)ptr2 - (byte*)ptr);
					// Grows the list when it is full, comparing capacity minus one to the entries
					// used. It first tries up to 2048 extra bytes, up to 512 entries. If memory
					// runs out, it retries with 4 more entries (16 bytes).
					if (*__pexit_list_size - 1U < (uint)num >> 2)
					{
						try
						{
							// Example: 32 entries occupy 128 bytes; adding min(128, 2048) gives a
							// 256-byte block, and the size becomes 32 + min(32, 512) = 64 entries.
							uint num2 = *__pexit_list_size * 4U;
							uint num3;
							if (num2 < 2048U)
							{
								num3 = num2;
							}
							else
							{
								num3 = 2048U;
							}
							IntPtr intPtr = Marshal.ReAllocHGlobal(new IntPtr(ptr), new IntPtr((int)(num2 + num3)));
							ptr2 = (delegate*<void>*)((byte*)intPtr.ToPointer() + num);
							ptr = (delegate*<void>*)intPtr.ToPointer();
							uint num4 = *__pexit_list_size;
							uint num5;
							if (512U < num4)
							{
								num5 = 512U;
							}
							else
							{
								num5 = num4;
							}
							*__pexit_list_size = num4 + num5;
						}
						catch (OutOfMemoryException)
						{
							// The used byte count comes from the old addresses, which the failed
							// call left unchanged, so the end pointer can be rebuilt inside the
							// new block.
							long used = (byte*)ptr2 - (byte*)ptr;
							IntPtr intPtr2 = Marshal.ReAllocHGlobal(new IntPtr(ptr), new IntPtr((int)(*__pexit_list_size * 4U + 16U)));
							ptr2 = (delegate*<void>*)((byte*)intPtr2.ToPointer() + used);
							ptr = (delegate*<void>*)intPtr2.ToPointer();
							*__pexit_list_size = *__pexit_list_size + 4U;
						}
					}
					*ptr2 = func;
					ptr2++;
					// Set only after the append, so the check below tells success apart from a
					// swallowed out-of-memory failure.
					registered = func;
					*__ponexitbegin_e = (delegate*<void>*)EncodePointer(ptr);
					*__ponexitend_e = (delegate*<void>*)EncodePointer(ptr2);
				}
				catch (OutOfMemoryException)
				{
				}
			}
			finally
			{
				// Releases the monitor on every path, including failed growth.
				Module1.TryExitLock();
			}
			if (registered != null)
			{
				return 0;
			}
		}
		return -1;
	}

	/// <summary>
	/// 128 bytes hold 32 four-byte entries, and begin equals end, so the list starts empty. Returns
	/// 1 only when the lock could be initialized; otherwise it returns 0 and allocates no list.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe int _initatexit_m()
	{
		int result = 0;
		if (Module1.InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_m = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			Module1.__onexitend_m = Module1.__onexitbegin_m;
			Module1.__exit_list_size = 32U;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Same setup for the app-domain list, but returns 1 even when the lock could not be
	/// initialized and no list was allocated.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static unsafe int _initatexit_app_domain()
	{
		if (Module1.InitializeLock())
		{
			IntPtr intPtr = Marshal.AllocHGlobal(128);
			Module1.__onexitbegin_app_domain = (delegate*<void>*)EncodePointer(intPtr.ToPointer());
			Module1.__onexitend_app_domain = Module1.__onexitbegin_app_domain;
			Module1.__exit_list_size_app_domain = 32U;
		}
		return 1;
	}

	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	/// <summary>
	/// Treats the pointer value as a metadata token of this module, resolves it to a method handle
	/// and returns that method's native entry address.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static unsafe delegate*<void*> ResolveFunctionPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = Module1.GetThisModuleHandle();
		RuntimeMethodHandle runtimeMethodHandle = moduleHandle.ResolveMethodHandle((int)methodToken);
		IntPtr functionPointer = runtimeMethodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
