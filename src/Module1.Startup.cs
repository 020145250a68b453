using System;
using System.Runtime.InteropServices;
using CrtImplementationDetails;

// The C++/CLI start-up state and helpers that Module1.WavAndStartup.cs calls, and the static fields the
// other native code keeps.
internal partial class Module1
{
	// IPP work buffers freed by cleanIpp.
	internal static unsafe float* ippBuffer1;
	internal static unsafe float* ippBuffer2;

	/// <summary>Calls left before the sweep's next level correction (CalibrationFrm.setLevel).</summary>
	internal static int setLevelCountdown;

	internal static bool vtablesInitialized;		// native vtables set up in this domain
	internal static bool nativeInitialized;		// native initializers run in this domain
	internal static bool moduleInitialized;		// module initialized
	internal static bool nativeStartupEntered;		// native start-up begun
	internal static bool nativeOwnsCrtExit;		// native start-up owns the C runtime's exit
	internal static int domainInitialized;		// initialized, for the unload handler
	internal static int uninitializeGuard;		// unload already run
	internal static int domainCount;		// domains using the module
	internal static Progress defaultDomainProgress, atExitProgress, thirdProgress, fourthProgress;
	internal static __scrt_native_startup_state __scrt_current_native_startup_state;
	internal static uint __scrt_native_dllmain_reason = uint.MaxValue;

	// The lock of the atexit lists: a GC handle and its reference count.
	internal static unsafe void* lockHandle;
	internal static int lockRefCount;

	// The process's and the domain's atexit lists, as begin, end and capacity.
	internal static unsafe delegate*<void>* __onexitbegin_m;
	internal static unsafe delegate*<void>* __onexitend_m;
	internal static uint __exit_list_size;
	internal static unsafe delegate*<void>* __onexitbegin_app_domain;
	internal static unsafe delegate*<void>* __onexitend_app_domain;
	internal static uint __exit_list_size_app_domain;

	private static unsafe int* current_exception_slots;

	/// <summary>True when this domain has native vtables to set up: the default domain.</summary>
	internal static bool HasNativeVtables()
	{
		return AppDomain.CurrentDomain.IsDefaultAppDomain();
	}

	/// <summary>True when the module has native initializers.</summary>
	internal static bool HasNativeInitializers()
	{
		return true;
	}

	/// <summary>Runs the native start-up in the default domain.</summary>
	internal static void RunNativeStartup()
	{
		if (NeedsNativeInitialization())
		{
			nativeStartupEntered = true;
			__scrt_current_native_startup_state = __scrt_native_startup_state.initializing;
			vtablesInitialized = true;
			nativeInitialized = true;
			__scrt_current_native_startup_state = __scrt_native_startup_state.initialized;
			nativeOwnsCrtExit = true;
		}
	}

	/// <summary>The module's initialization: the default domain, the atexit lists, the unload events.</summary>
	internal static unsafe void InitializeModule(LanguageSupport* e)
	{
		defaultDomainProgress = Progress.Started;
		InitializeDefaultAppDomain(e);
		defaultDomainProgress = Progress.Finished;
		atExitProgress = Progress.Started;
		_initatexit_m();
		_initatexit_app_domain();
		atExitProgress = Progress.Finished;
		RegisterUnloadEvents(e);
		domainInitialized = 1;
		moduleInitialized = true;
	}

	/// <summary>Uninitializes the native part once the last domain goes.</summary>
	internal static unsafe void UninitializeNative()
	{
		NativeExitCallback(null);
	}

	internal static unsafe void CreateLockHandle(object value)
	{
		lockHandle = GCHandle.ToIntPtr(GCHandle.Alloc(value)).ToPointer();
	}

	internal static unsafe object GetLockObject()
	{
		return lockHandle == null ? null : GCHandle.FromIntPtr(new IntPtr(lockHandle)).Target;
	}

	internal static unsafe void FreeLockHandle()
	{
		if (lockHandle != null)
			GCHandle.FromIntPtr(new IntPtr(lockHandle)).Free();
		lockHandle = null;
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
		delegate*<void>* begin = __onexitbegin_m, end = __onexitend_m;
		RunExitList(&begin, &end);
		__onexitbegin_m = __onexitend_m = null;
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
