/*
 * Declares the static state and entry points the parts of Module1 share: flags and counters for
 * the runtime start-up code, the values that track a running .NET command, two thread bodies, and
 * extern methods whose bodies lie in native code. The pointer-typed extern signatures tie them to
 * the empty native structs declared alongside, so they can only be called from a context that
 * allows pointers.
 */
using System.Runtime.CompilerServices;
using System.Security;
using CrtImplementationDetails;
using GalmeZo.Runtime;

/// <summary>
/// Module1's members that its other file uses: the start-up fields of the C++ runtime, its
/// helpers (natives like the rest of the module, since no job reaches them), the status of the
/// running .NET command and the two thread bodies that the CAD program starts.
/// </summary>
internal unsafe partial class Module1
{
	internal static bool afl;

	internal static bool afo;

	internal static bool nativeInitialized;

	internal static bool afs;

	internal static int loadedDomainCount;

	internal static ulong __exit_list_size;

	/// <summary>
	/// Pointers to function pointers of type delegate*&lt;void&gt;; as static fields they start
	/// null until other Module1 code sets them.
	/// </summary>
	internal unsafe static delegate*<void>* __onexitbegin_m;

	internal unsafe static delegate*<void>* __onexitend_m;

	internal static ulong segmentTotal;

	internal static int SEGM_COUNT;

	/// <summary>
	/// Both reason fields start at uint.MaxValue rather than the default 0, so a value never set
	/// differs from 0.
	/// </summary>
	internal static uint __native_dllmain_reason = uint.MaxValue;

	internal static uint __native_vcclrit_reason = uint.MaxValue;

	/// <summary>
	/// With no initializer it starts at the enum default 0, which is __uninitialized, the only
	/// member declared.
	/// </summary>
	internal static __enative_startup_state __native_startup_state;

	/// <summary>
	/// 0 while a .NET command starts or runs; 98 holds a starting command back; 99 once the last
	/// .NET command has finished.
	/// </summary>
	internal static int g_NetCommandStatus;

	/// <summary>
	/// Set while a .NET command runs, through SetNetCommandActive.
	/// </summary>
	internal static bool netCommandActive;

	/// <summary>
	/// A void, parameterless body, so it matches ThreadStart; it only passes a fixed method name to
	/// CommandManager.RunPluginMethod, and nothing here catches what that call throws.
	/// </summary>
	internal static void ConvToPolygonThread()
	{
		CommandManager.RunPluginMethod("ConvToPolygon");
	}

	/// <summary>
	/// The name passed is CleanDuplicates, not the thread's own name, so renaming that plugin
	/// method means changing this string.
	/// </summary>
	internal static void CleanLineDuplicatesThread()
	{
		CommandManager.RunPluginMethod("CleanDuplicates");
	}

	/// <summary>
	/// Unmanaged with PreserveSig marks a body implemented in native code with the signature kept
	/// exactly as declared, and SuppressUnmanagedCodeSecurity skips the code-access stack walk on
	/// each call; every extern below carries the same attributes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ObjectListRelease(std.ObjectList* list);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedEdgeRelease(std.tr1.bv* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedDataRelease(std.tr1.bx* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void StorageRelease(std.bs* storage);

	/// <summary>
	/// The copy helpers take the target first and the source second; EdgeCopy and BoundaryCopy
	/// return a target-type pointer, while PatternLineCopy also takes an allocator and returns
	/// nothing.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbEdge* EdgeCopy(BcDbEdge* edge, BcDbEdge* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbBoundary* BoundaryCopy(BcDbBoundary* boundary, BcDbBoundary* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void PatternLineCopy(std.PatternLineAllocator* allocator, BcDbPatternDefLine* line, BcDbPatternDefLine* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedObjectRelease(std.tr1.fu* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedReferenceRelease(std.tr1.fv* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedHandleRelease(std.tr1.fw* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SharedInstanceRelease(std.tr1.fx* holder);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern bool atf();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern bool atg();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void atj();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void atx(LanguageSupport* support);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void aua();

	/// <summary>
	/// StoreLockObject and GetLockObject pass a managed object to and from native code, and
	/// DestroyLock takes no argument; no field here holds that object.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void StoreLockObject(object value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern object GetLockObject();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void DestroyLock();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void agn();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _atexit_m(delegate*<void> function);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _app_exit_callback();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _exit_callback();
}
