using System;
using System.Runtime.InteropServices;
using System.Reflection;

internal sealed partial class Impl
{
	#region constants
	internal const string NON_STATIC_FORMAT_ASSERT = "All trace format messages must be static literal strings.  " +
                                                     "See https://wiki.example/display/ION/using+I3Trace";
	#endregion

	#region externals

	/// <summary>
	/// Both entry points take no arguments and must come from the same native library so the later
	/// fini matches this init.
	/// </summary>
	[DllImport("i3core-w32r-19-3.dll")]
	internal static extern void i3core_managed_init();

	[DllImport("i3core-w32r-19-3.dll")]
	internal static extern void i3core_managed_fini();

	#endregion

	#region singleton pattern
	private static readonly Object _SyncRoot = new Object();
	private static Boolean _Initialized = false;
	#endregion

	#region initialization
	/// <summary>
	/// Reading the custom attributes with inherit set to true is how each assembly is prepared for
	/// tracing.
	/// </summary>
	private static void InitAssembly(Assembly assembly)
	{
		// Note: Any thread safe call to this method must lock on an object other than _SyncRoot, not doing so risks a deadlock
		// When we load the user's assemblies for trace initialization, _SyncRoot is locked to prevent any two threads from initializing more than once
		//  This is fine, as serialized calls to GetCustomAttribues will result in the second call being a no-op
		// However, inside GetCustomAttributes Microsoft's implementation may call AppDomain.AssemblyLoad because a custom attribute's assembly is being loaded for the first time
		//  This will call into our handler function, which will then try and grab _SyncRoot' lock in order to possibly call GetCustomAttributes a second time
		//  GetCustomAttributes is already being called on this thread, meaning we did not hold the lock up until this point, and _SyncRoot's thread ownership is now in a 
		//  deadlocked state.
		assembly.GetCustomAttributes(true);
	}

	internal static void init_module_registrations()
	{
		// Reading the flag before taking the lock keeps repeat calls cheap once initialization has
		// happened.
		if (_Initialized) return;

		lock (_SyncRoot)
		{
			// Check for double initialization
			if (_Initialized) return;

			// The flag is set before the native init runs, so a failed init is never retried.
			_Initialized = true;
		}

		// Any failure below is swallowed, so tracing can fail to start with no error reported.
		try
		{
			i3core_managed_init();

			// Monitor all assembly loads
			AppDomain.CurrentDomain.AssemblyLoad += 
				(Object s, AssemblyLoadEventArgs o) => { InitAssembly(o.LoadedAssembly); };

			// Finalize i3core when needed
			AppDomain.CurrentDomain.DomainUnload += 
				(Object s, EventArgs o) => { PerformI3CoreCleanup(); };

			// Cleanup is registered for both domain unload and process exit, so fini may be called
			// more than once.
			AppDomain.CurrentDomain.ProcessExit += 
				(Object s, EventArgs o) => { PerformI3CoreCleanup(); };

			// Init all currently loaded assemblies
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
				InitAssembly(a);

			// Note: A few notes to be aware of are:
			// 1. Although you can create dynamic assemblies by calling AppDomain.DefineDynamicAssembly, the .PersistType property
			//    must be set to NotPersistable. This has been done so that assembly is treated as just a patch that uses the assembly
			//    builder. This assembly will not fire the AssemblyLoad event.
			// 2. In order to use the dynamic method, it must be attached to a type and the type must be created. It not necessary
			//    that the type has to be of the dynamic assembly builder.
		}
		catch(Exception){}
	}
	#endregion

	#region helper methods

	private static void PerformI3CoreCleanup()
	{
		i3core_managed_fini();
	}

	#endregion

}
