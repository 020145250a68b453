using System;
using System.Runtime.InteropServices;

// The C++/CLI start-up types that Module1.WavAndStartup.cs names.
namespace CrtImplementationDetails
{
	/// <summary>Holds the GC handle of the message shown when the module fails to load.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct LanguageSupport { }

	/// <summary>A gcroot: a GC handle kept in a 32-bit slot.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 4)]
	internal struct gcroot { }

	internal enum Progress { NotStarted = 0, Started = 1, Finished = 2 }

	internal enum __scrt_native_startup_state { uninitialized = 0, initializing = 1, initialized = 2 }

	internal class ThisModule { }

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message) { }
		public ModuleLoadException(string message, Exception innerException) : base(message, innerException) { }
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException) { }
	}

	/// <summary>Runs the registered handlers once, when the process or domain goes away.</summary>
	internal class ModuleUninitializer
	{
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
		private EventHandler handlers;

		private ModuleUninitializer()
		{
			AppDomain.CurrentDomain.DomainUnload += Run;
			AppDomain.CurrentDomain.ProcessExit += Run;
		}

		internal void AddHandler(EventHandler handler)
		{
			lock (this) handlers = handler + handlers;
		}

		private void Run(object sender, EventArgs e)
		{
			EventHandler run;
			lock (this) { run = handlers; handlers = null; }
			if (run != null) run(sender, e);
		}
	}
}
