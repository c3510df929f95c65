// Stand-in for the C++/CLI runtime support (namespace CppRuntime) that a mixed assembly links in: the exceptions that
// report a failed module load, the start-up progress states, the handle slot, and the handlers run at process exit.
using System;
using System.Runtime.InteropServices;

namespace CppRuntime
{
	/// <summary>Holds the 8-byte GCHandle slot that Module1 treats as gcroot.</summary>
	[StructLayout(LayoutKind.Sequential, Size = 8)]
	internal struct LanguageSupport { }

	internal enum Progress
	{
		NotStarted,
	}

	internal class ModuleLoadException : Exception
	{
		public ModuleLoadException(string message) : base(message)
		{
		}

		public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
		{
		}
	}

	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}

		public Exception NestedException { get; }
	}

	internal class ModuleUninitializer
	{
		internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		/// <summary>The handler runs when the process exits.</summary>
		internal void AddHandler(EventHandler handler)
		{
			AppDomain.CurrentDomain.ProcessExit += handler;
		}
	}
}
