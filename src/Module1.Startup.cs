using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

// The C++/CLI start-up state and helpers that Module1.WavAndStartup.cs calls, and the static fields the
// other native code keeps.
internal partial class Module1
{
	// IPP work buffers freed by cleanIpp.
	internal static unsafe float* asf;
	internal static unsafe float* asc;

	/// <summary>Calls left before the sweep's next level correction (CalibrationFrm.setLevel).</summary>
	internal static int afh;

	internal static bool aso;		// native vtables set up in this domain
	internal static bool asv;		// native initializers run in this domain
	internal static bool asm;		// module initialized
	internal static bool ast;		// native start-up begun
	internal static bool ass;		// native start-up owns the C runtime's exit
	internal static int asq;		// initialized, for the unload handler
	internal static int ask;		// unload already run
	internal static int asp;		// domains using the module
	internal static Progress asu, asr, asi, asl;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	// The lock of the atexit lists: a GC handle and its reference count.
	internal static unsafe void* ath;
	internal static int ati;

	// The process's and the domain's atexit lists, as begin, end and capacity.
	internal static unsafe delegate*<void>* atf;
	internal static unsafe delegate*<void>* atj;
	internal static uint atg;
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;
	internal static unsafe delegate*<void>* __onexitend_app_domain;
	internal static uint __exit_list_size_app_domain;

	private static unsafe int* current_exception_slots;

	/// <summary>True when this domain has native vtables to set up: the default domain.</summary>
	internal static bool caa()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	/// <summary>True when the module has native initializers.</summary>
	internal static bool cab()
	{
		return true;
	}

	/// <summary>Runs the native start-up in the default domain.</summary>
	internal static void cae()
	{
		if (NeedsNativeInitialization())
		{
			ast = true;
			__scrt_current_native_startup_state = __scrt_native_startup_state.initializing;
			aso = true;
			asv = true;
			__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
			ass = true;
		}
	}

	/// <summary>The module's initialization: the default domain, the atexit lists, the unload events.</summary>
	internal static unsafe void cas(LanguageSupport* e)
	{
		asu = Progress.Started;
		InitializeDefaultAppDomain(e);
		asu = Progress.Finished;
		asr = Progress.Started;
		_initatexit_m();
		_initatexit_app_domain();
		asr = Progress.Finished;
		RegisterUnloadEvents(e);
		asq = 1;
		asm = true;
	}

	/// <summary>Uninitializes the native part once the last domain goes.</summary>
	internal static unsafe void cav()
	{
		NativeExitCallback(null);
	}

	internal static unsafe void cbi(object value)
	{
		ath = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal static unsafe object cbj()
	{
		return ath == null ? null : GCHandle.FromIntPtr(new IntPtr(ath)).Target;
	}

	internal static unsafe void cbk()
	{
		if (ath != null)
			GCHandle.FromIntPtr(new IntPtr(ath)).Free();
		ath = null;
	}

	/// <summary>Calls the functions of an atexit list, last registered first, and frees it.</summary>
	private static unsafe void RunExitList(delegate*<void>** begin, delegate*<void>** end)
	{
		delegate*<void>* first = (delegate*<void>*)DecodePointer(*begin);
		delegate*<void>* last = (delegate*<void>*)DecodePointer(*end);
		if (first == null)
			return;
		while (--last >= first)
			if (*last != null)
				(*last)();
		Marshal.FreeHGlobal(new IntPtr(first));
		*begin = *end = null;
	}

	internal static unsafe void _app_exit_callback()
	{
		delegate*<void>* begin = atf, end = atj;
		RunExitList(&begin, &end);
		atf = atj = null;
	}

	internal static unsafe void _exit_callback()
	{
		delegate*<void>* begin = __onexitbegin_app_domain, end = __onexitend_app_domain;
		RunExitList(&begin, &end);
		__onexitbegin_app_domain = __onexitend_app_domain = null;
	}

	internal static void _cexit()
	{
		Console.Out.Flush();
	}

	internal static void terminate()
	{
		Environment.FailFast("terminate called");
	}

	internal static unsafe void* __current_exception()
	{
		if (current_exception_slots == null)
			current_exception_slots = (int*)@new(8u);
		return current_exception_slots;
	}

	internal static unsafe void* __current_exception_context()
	{
		return (int*)__current_exception() + 1;
	}

	internal static unsafe void __ExceptionPtrCopy(void* dest, void* src)
	{
		*(long*)dest = *(long*)src;
	}

	internal static unsafe void __ExceptionPtrDestroy(void* ptr)
	{
		*(long*)ptr = 0;
	}

	/// <summary>Destroys count elements of size bytes, last first.</summary>
	internal static unsafe void __ehvec_dtor(void* ptr, uint size, uint count, delegate*<void*, void> destructor)
	{
		byte* p = (byte*)ptr + size * count;
		while (count-- > 0)
		{
			p -= size;
			destructor(p);
		}
	}
}
