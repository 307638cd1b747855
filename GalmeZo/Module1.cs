/*
 * Declares the native entry points that managed code in this module calls into, and keeps the
 * managed side of the module's load, unload and exit-list bookkeeping. Most members are extern
 * methods implemented in unmanaged code: MFC windows, dialogs and ribbon controls, ATL strings,
 * the BcDb drawing-database objects, and Windows and C runtime functions. Three of them are
 * DllImport calls for pointer encoding. Managed helpers keep GCHandle values as 64-bit integers
 * inside native structures, so a StringHandle or AssemblyArrayHandle must be constructed before it
 * is assigned or read, and destructed once. LanguageSupportInitialize raises loadedDomainCount and
 * Cleanup undoes the increment on failure, while OnDomainUnload runs the exit callbacks once per
 * initialization and calls aua when the count reaches zero. A reference-counted lock object is
 * checked by _initatexit_m and _initatexit_app_domain, which store their 256-byte exit-list blocks
 * only as encoded pointers.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using CrtImplementationDetails;

internal unsafe partial class Module1
{
	/// <summary>
	/// FixedAddressValueType pins this static at one address for the life of the application
	/// domain, so unmanaged code can keep a pointer to it. ResetVtablesState puts it back to
	/// Progress.State.Ineligible.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State vtablesState;

	/// <summary>
	/// ResetDefaultDomain sets this back to false.
	/// </summary>
	[FixedAddressValueType]
	internal static bool isDefaultDomain;

	/// <summary>
	/// ResetNativeState returns this to Ineligible. Because of the fixed address, native and
	/// managed code read and write the same storage.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State nativeState;

	/// <summary>
	/// Reset to Ineligible by ResetPerProcessState.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State perProcessState;

	/// <summary>
	/// This is the once-only guard for OnDomainUnload. Interlocked.Exchange sets it to 1, and only
	/// the caller that read 0 runs the shutdown steps. ResetUninitializeStarted writes 0 again,
	/// which lets those steps run once more.
	/// </summary>
	[FixedAddressValueType]
	internal static int uninitializeStarted;

	/// <summary>
	/// OnDomainUnload does nothing while this is 0. ResetInitialized writes 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int isInitialized;

	/// <summary>
	/// ResetPerAppDomainState returns this to Ineligible.
	/// </summary>
	[FixedAddressValueType]
	internal static Progress.State perAppDomainState;

	/// <summary>
	/// Number of slots in the app-domain exit list. _initatexit_app_domain sets it to 32 for a
	/// 256-byte block, which gives 8 bytes per function pointer in a 64-bit process.
	/// </summary>
	[FixedAddressValueType]
	internal static ulong __exit_list_size_app_domain;

	/// <summary>
	/// Encoded start of the app-domain exit list. The stored value is an EncodePointer result, so
	/// it must pass through DecodePointer before any slot is read.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitbegin_app_domain;

	/// <summary>
	/// Encoded end of the app-domain exit list. It is set equal to the begin pointer when the block
	/// is created, so the span between the two starts with zero entries.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static delegate*<void>* __onexitend_app_domain;

	/// <summary>
	/// Set to 0 only when the lock object is created. DestroyLock runs when releases bring it back
	/// to 0.
	/// </summary>
	[FixedAddressValueType]
	internal static int lockRefCount;

	/// <summary>
	/// Raw value of a GCHandle for the lock object. GetLockHandle turns a non-null value back into
	/// a GCHandle, and SetLockObject nulls it before storing a new object.
	/// </summary>
	[FixedAddressValueType]
	internal unsafe static void* lockObjectHandle;

	/// <summary>
	/// Windows API that reverses EncodePointer within the same process. The encoded list pointers
	/// set below must be decoded here before they are dereferenced.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "DecodePointer")]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public unsafe static extern void* DecodePointer(void* Ptr);

	/// <summary>
	/// C runtime call that returns the encoded form of a null pointer. That value can then be
	/// compared with other encoded values without decoding them.
	/// </summary>
	[DllImport("MSVCR100.dll", EntryPoint = "_encoded_null", CallingConvention = CallingConvention.Cdecl)]
	[SuppressUnmanagedCodeSecurity]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SecurityCritical]
	public unsafe static extern void* _encoded_null();

	/// <summary>
	/// Windows API that returns an encoded form of a pointer. _initatexit_m and
	/// _initatexit_app_domain store their blocks only in this form.
	/// </summary>
	[DllImport("KERNEL32.dll", EntryPoint = "EncodePointer")]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[SuppressUnmanagedCodeSecurity]
	[SecurityCritical]
	public unsafe static extern void* EncodePointer(void* Ptr);

	/// <summary>
	/// Native process entry that starts the C runtime and then the program's wWinMain. STAThread
	/// makes the starting thread join a single-threaded COM apartment.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	[STAThread]
	internal static extern uint wWinMainCRTStartup();

	/// <summary>
	/// MethodImplOptions.Unmanaged marks the body as native code in this image. This extern and the
	/// ones like it are called directly, and their pointer arguments are handed through unchanged.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void OrphanAll(std._Container_base0* container);

	/// <summary>
	/// There are two overloads that build an ATL string in the caller's storage: one builds an
	/// empty string and one copies a wide C string. Each construct needs a matching StringDestruct
	/// on the same storage.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.CStringT* StringConstruct(ATL.CStringT* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.CStringT* StringConstruct(ATL.CStringT* text, char* value);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void StringDestruct(ATL.CStringT* text);

	/// <summary>
	/// The @ prefix lets the C# keyword new serve as the name of the native allocation operator.
	/// Memory from it is released with delete, and memory from NewArray with DeleteArray.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* @new(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* LocalFree(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ObjectDestruct(BcDbObject* obj);

	/// <summary>
	/// ObjectCopy takes the destination first and the source second, the same order that EdgeCopy
	/// and BoundaryCopy use further down.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ObjectCopy(BcDbObject* obj, BcDbObject* source);

	/// <summary>
	/// These are C++ runtime exception hooks. __CxxRegisterExceptionObject and
	/// __CxxUnregisterExceptionObject are used as a pair around the handling of one exception
	/// object.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern int __CxxQueryExceptionSize();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxDetectRethrow(void* exceptionPointers);

	/// <summary>
	/// Raises the MFC invalid-argument exception as a native C++ exception, so the call does not
	/// return normally.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxThrowInvalidArgException();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ArcDestruct(BcDbArc* arc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint WindowGetStyle(CWnd* window);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CWnd* WindowConstruct(CWnd* window);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CWnd* WindowFromHandle(HWND__* hWnd);

	/// <summary>
	/// Creates a hosted control from the creation info at the given position and size under parent,
	/// using id as its control identifier. A nonzero int result means success, as with other MFC
	/// BOOL returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WindowCreateControl(CWnd* window, CControlCreationInfo* creationInfo, uint style, tagPOINT* position, tagSIZE* size, CWnd* parent, uint id);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CWnd* WindowGetDlgItem(CWnd* window, int id);

	/// <summary>
	/// repaint is a Win32 BOOL: a nonzero value asks for the moved window to be redrawn.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WindowMove(CWnd* window, int x, int y, int width, int height, int repaint);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WindowGetRect(CWnd* window, tagRECT* rect);

	/// <summary>
	/// command is a Win32 show command, and the result tells whether the window was visible before
	/// the call.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int WindowShow(CWnd* window, int command);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern long WindowDefault(CWnd* window);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WindowDestruct(CWnd* window);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern COleControlContainer* WindowGetControlContainer(CWnd* window);

	/// <summary>
	/// Fills rect with screen coordinates and returns zero on failure.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetWindowRect(HWND__* hWnd, tagRECT* rect);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AfxmEnsureManagedInitialization();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void PtrListRemoveAt(CPtrList* list, __POSITION* position);

	/// <summary>
	/// Searches from the element after startAfter, or from the head when startAfter is null. It
	/// returns null when value is not found, and a non-null result can be handed to
	/// PtrListRemoveAt.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern __POSITION* PtrListFind(CPtrList* list, void* value, __POSITION* startAfter);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteCriticalSection(_RTL_CRITICAL_SECTION* criticalSection);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void EllipseDestruct(BcDbEllipse* ellipse);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ExportAllBlocksToBitmap(HBITMAP__** bitmaps, std.az* names, int width, int height, float scale);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SplineDestruct(BcDbSpline* spline);

	/// <summary>
	/// Raises a native C++ exception described by throwInfo; control does not come back to the
	/// caller.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void _CxxThrowException(void* exceptionObject, _s__ThrowInfo* throwInfo);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ViewportDestruct(BcDbViewport* viewport);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern COleControlSiteOrWnd* _AfxFindSiteOrWnd(CWnd* parent, CWnd* child);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CControlCreationInfo* ControlCreationInfoConstruct(CControlCreationInfo* creationInfo);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern AFX_MODULE_STATE* AfxGetModuleState();

	/// <summary>
	/// Raises a COM error exception for the given HRESULT and does not return.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _com_issue_error(int result);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void __CxxUnregisterExceptionObject(void* storage, int rethrow);

	/// <summary>
	/// Native single-object delete. The two-argument managed overload further down has an empty
	/// body and frees nothing.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void delete(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CRuntimeClass* DialogRuntimeClass();

	/// <summary>
	/// Builds a CDialog in caller storage for a resource template. DialogCreate then creates the
	/// modeless window, and DialogDestruct tears the object down.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CDialog* DialogConstruct(CDialog* dialog, uint templateId, CWnd* parent);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int DialogCreate(CDialog* dialog, char* templateName, CWnd* parent);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int DialogInit(CDialog* dialog);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DialogDestruct(CDialog* dialog);

	/// <summary>
	/// Returns nonzero when the dialog consumed the message, in which case the caller's message
	/// loop must not dispatch it again.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int DialogPreTranslateMessage(CDialog* dialog, tagMSG* message);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void LineDestruct(BcDbLine* line);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxExceptionFilter(void* exceptionPointers, void* type, int adjectives, void* buildObject);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void PolylineDestruct(BcDbPolyline* polyline);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DeleteArray(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void CircleDestruct(BcDbCircle* circle);

	/// <summary>
	/// U1 marshals the bool as one byte to match a native C++ bool.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void MainFrameUpdate(CMainFrame* frame, [MarshalAs(UnmanagedType.U1)] bool value);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void PointDestruct(BcDbPoint* point);

	/// <summary>
	/// type holds MB_ flags. The result is the ID of the button that was pressed, or zero when the
	/// box could not be shown.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int AfxMessageBox(char* text, uint type, uint helpId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void MTextDestruct(BcDbMText* mtext);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BlockRefDestruct(BcDbBlockRef* blockRef);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HWND__* GetDesktopWindow();

	/// <summary>
	/// flags takes SWP_ values. With SWP_NOSIZE or SWP_NOMOVE set, the matching size or position
	/// arguments are ignored.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetWindowPos(HWND__* hWnd, HWND__* insertAfter, int x, int y, int width, int height, uint flags);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __CxxRegisterExceptionObject(void* exceptionPointers, void* storage);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RasterImageDestruct(BcDbRasterImage* image);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IsWindow(HWND__* hWnd);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IsWindowVisible(HWND__* hWnd);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Vector3DDestruct(Vector3D* vector);

	/// <summary>
	/// count is in bytes, and overlapping source and destination ranges are copied correctly.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* memmove(void* destination, void* source, ulong count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BlockDestruct(BcDbBlock* block);

	/// <summary>
	/// ThrowLengthError and ThrowOutOfRange take narrow sbyte message strings and raise the
	/// standard library errors. Neither of them returns.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowLengthError(sbyte* message);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ThrowOutOfRange(sbyte* message);

	/// <summary>
	/// The two overloads copy from another exception or build from a pointer to a narrow message
	/// pointer. ExceptionDestruct releases either one.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.exception* ExceptionConstruct(std.exception* exception, std.exception* source);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern std.exception* ExceptionConstruct(std.exception* exception, sbyte** message);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ExceptionDestruct(std.exception* exception);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SiteOrWndDestruct(COleControlSiteOrWnd* siteOrWnd);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void HatchDestruct(BcDbHatch* hatch);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void TextDestruct(BcDbText* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int CopyRect(tagRECT* destination, tagRECT* source);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void Polyline2DDestruct(BcDb2DPolyline* polyline);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DimensionDestruct(BcDbDimension* dimension);

	/// <summary>
	/// Runs C runtime termination and ends the process with code; it does not return.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void exit(int code);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern _iobuf* __iob_func();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* malloc(ulong size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void free(void* memory);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* NewArray(ulong size);

	/// <summary>
	/// Returns the previous resource instance, so a caller can restore it afterwards.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* SetResourceInstance(ATL.CAtlBaseModule* module, HINSTANCE__* instance);

	/// <summary>
	/// Returns a writable pointer into the string's own buffer. The pointer stays valid only until
	/// the string changes.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* StringGetBuffer(ATL.CSimpleStringT* text);

	/// <summary>
	/// lstrcpyW and lstrcatW do not check lengths, so destination must already have room for the
	/// result and its terminator.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* lstrcpyW(char* destination, char* source);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegCloseKey(HKEY__* key);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern uint GetVersion();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CByteArray* ByteArrayConstruct(CByteArray* array);

	/// <summary>
	/// size is the new element count, and a growBy of -1 keeps the array's current growth step.
	/// WordArraySetSize takes the same arguments.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ByteArraySetSize(CByteArray* array, long size, long growBy);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ByteArrayDestruct(CByteArray* array);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ushort towupper(ushort character);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* lstrcatW(char* destination, char* source);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int MenuDestroy(CMenu* menu);

	/// <summary>
	/// On success the call returns 0 (ERROR_SUCCESS) and writes the opened key to result. That key
	/// must later be closed with RegCloseKey.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegOpenKeyExW(HKEY__* key, char* subKey, uint options, uint access, HKEY__** result);

	/// <summary>
	/// GetFileVersionInfoSizeW, GetFileVersionInfoW and VerQueryValueW are used in that order: size
	/// the buffer, fill it, then query a sub-block inside it. A size of 0 means the file has no
	/// version resource or could not be read.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetFileVersionInfoSizeW(char* fileName, uint* handle);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CWordArray* WordArrayConstruct(CWordArray* array);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WordArraySetSize(CWordArray* array, long size, long growBy);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WordArraySetAtGrow(CWordArray* array, long index, ushort value);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void WordArrayDestruct(CWordArray* array);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint GetModuleFileNameW(HINSTANCE__* module, char* fileName, uint size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ComboBoxSelectItem(CMFCRibbonComboBox* comboBox, int index);

	/// <summary>
	/// buffer receives a pointer into the block passed in, not a copy, so the block must outlive
	/// any use of that pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int VerQueryValueW(void* block, char* subBlock, void** buffer, uint* length);

	/// <summary>
	/// size counts wide characters including the terminator. Passing 0 returns the size needed
	/// instead of writing data.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetLocaleInfoW(uint locale, uint type, char* data, int size);

	/// <summary>
	/// The handle is null on failure, and each successful LoadLibraryW needs one FreeLibrary.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* LoadLibraryW(char* fileName);

	/// <summary>
	/// size is both in and out: on entry it is the capacity of data in bytes, and on return it is
	/// the number of bytes written or needed.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RegQueryValueExW(HKEY__* key, char* valueName, uint* reserved, uint* type, byte* data, uint* size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ushort GetUserDefaultLangID();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern HINSTANCE__* GetModuleHandleW(char* moduleName);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void EditEnableSpinButtons(CMFCRibbonEdit* edit, int minimum, int maximum);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CFileFind* FileFindConstruct(CFileFind* finder);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void FileFindDestruct(CFileFind* finder);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.CStringT* FileFindGetFilePath(CFileFind* finder, ATL.CStringT* result);

	/// <summary>
	/// FileFindFindFile starts a search and FileFindFindNextFile steps through it. When
	/// FindNextFile returns 0, the current match is the last one, and FileFindGetFilePath can still
	/// read it.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FileFindFindFile(CFileFind* finder, char* pattern, uint flags);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FileFindFindNextFile(CFileFind* finder);

	/// <summary>
	/// Returns a pointer to the extension's dot inside path. When there is no extension it returns
	/// a pointer to the terminating null, never a null pointer.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern char* PathFindExtensionW(char* path);

	/// <summary>
	/// Gives 0 for text that does not start with a number, so a result of 0 cannot tell a bad value
	/// from a real zero.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int _wtoi(char* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int FreeLibrary(HINSTANCE__* module);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int GetFileVersionInfoW(char* fileName, uint handle, uint length, void* data);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern ushort GetSystemDefaultLangID();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ContainerSwapAll(std._Container_base0* container, std._Container_base0* other);

	/// <summary>
	/// setWorkingLayerAndLineType and AddNewLayer report their outcome through the int pointer
	/// rather than through a return value.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void setWorkingLayerAndLineType(char* layerName, char* lineTypeName, int* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ObjectSetPoint(BcDbObject* obj, mmPoint point);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbArc* ArcConstruct(BcDbArc* arc);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void deleteObject(int objectId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddNewLinetype(bcLinetype* lineType);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbEllipse* EllipseConstruct(BcDbEllipse* ellipse);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ShowStatusBarFromThread();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void addSelectedToSelectionSet(int selectionSet);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddCommandToCommandsList(char* command);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddNewLayer(char* name, char* lineType, int color, int lineWeight, char* description, [MarshalAs(UnmanagedType.U1)] bool visible, int* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void RegenEntities();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetUserInputMode(int mode, [MarshalAs(UnmanagedType.U1)] bool enabled, double x, double y, double z);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbSpline* SplineConstruct(BcDbSpline* spline);

	/// <summary>
	/// count is the number of entries read from points.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void SplineSetPoints(BcDbSpline* spline, std.bc* points, int count);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbViewport* ViewportConstruct(BcDbViewport* viewport);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int wcsicmp(char* first, char* second);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addMText(BcDbMText* mtext, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void OnObjModified(int objectId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetViewport(double x, double y, double height, int width, int mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DisplayMsgNoCmd(char* message);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addEllipse(BcDbEllipse* ellipse, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ExplodeBlockRef(BcDbBlockRef* blockRef, std.ObjectList* result);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetDocDefaults();

	/// <summary>
	/// Writes its result through the BcDbBlock** argument instead of returning it. bcdbOpenObject
	/// and AddNewBlockDef hand back their results the same way.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void bcdbOpenBlock(int blockId, BcDbBlock** block, int mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ShowProgressBar(char* caption);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ClearAllLayers();

	/// <summary>
	/// addSelectionSet writes a new id through its pointer. getSelectionSetLength,
	/// getObjFromSelectionSet, addSelectedToSelectionSet and releaseSelectionSet then take that id.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addSelectionSet(int* selectionSet);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addSpline(BcDbSpline* spline, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetProgressBarPosFromThread(int position);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void add3DPolyline(BcDbPolyline* polyline, int blockId);

	/// <summary>
	/// Writes the static netCommandActive flag that GetNetCommandActive reads back. U1 matches a
	/// one-byte native bool.
	/// </summary>
	internal static void SetNetCommandActive([MarshalAs(UnmanagedType.U1)] bool active)
	{
		netCommandActive = active;
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SetProgressBarPos(int position);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbLine* LineConstruct(BcDbLine* line);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbPolyline* PolylineConstruct(BcDbPolyline* polyline);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbCircle* CircleConstruct(BcDbCircle* circle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void releaseSelectionSet(int selectionSet);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addPolyline(BcDb2DPolyline* polyline, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addPoint(BcDbPoint* point, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void getObjFromSelectionSet(int* objectId, int selectionSet, int index);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addText(BcDbText* text, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void UpdateLineTypes();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void UpdateLayerCombo();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addLine(BcDbLine* line, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addDimension(BcDbDimension* dimension, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DoCommandLine(char* command);

	/// <summary>
	/// Suspends the calling thread for at least the given milliseconds; a value of 0 gives up the
	/// rest of its time slice.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void Sleep(uint milliseconds);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void AddNewBlockDef(char* name, mmPoint basePoint, BcDbBlock** block);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbPoint* PointConstruct(BcDbPoint* point);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void ShowProgressBarFromThread(char* caption);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbMText* MTextConstruct(BcDbMText* mtext);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbBlockRef* BlockRefConstruct(BcDbBlockRef* blockRef);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BlockRefSetScale(BcDbBlockRef* blockRef, double x, double y, double z);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DisplayMsg(char* message);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addArc(BcDbArc* arc, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void SaveMainThreadWindow();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void RegenAllEntities();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void RegenEntitiesImmediate();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addViewport(BcDbViewport* viewport, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void OnObjDeleted(int objectId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void getSelectionSetLength(int* length, int selectionSet);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addBlockRef(BcDbBlockRef* blockRef, int blockId);

	/// <summary>
	/// Copies the flag into caller storage instead of returning it, so native callers receive it
	/// through a pointer.
	/// </summary>
	internal unsafe static void GetNetCommandActive(bool* active)
	{
		*active = netCommandActive;
	}

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void BlockRelease(BcDbBlock* block);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void AddNewDimStyle(bcDimStyleStruct dimStyle);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void DoCommandLineQuoted(char* command);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbHatch* HatchConstruct(BcDbHatch* hatch);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbText* TextConstruct(BcDbText* text);

	/// <summary>
	/// Writes the opened object through obj, and mode selects how it is opened.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void bcdbOpenObject(BcDbObject** obj, int objectId, int mode);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void ShowStatusBar();

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDb2DPolyline* Polyline2DConstruct(BcDb2DPolyline* polyline);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern BcDbDimension* DimensionConstruct(BcDbDimension* dimension);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addCircle(BcDbCircle* circle, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void addHatch(BcDbHatch* hatch, int blockId);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern ATL.CStringT* StringAssign(ATL.CStringT* text, char* value);

	/// <summary>
	/// Returns nonzero when resourceId was found in the string table.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int StringLoad(ATL.CStringT* text, uint resourceId);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int StringGetLength(ATL.CSimpleStringT* text);

	/// <summary>
	/// U1 reads the native one-byte bool result.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	[return: MarshalAs(UnmanagedType.U1)]
	internal unsafe static extern bool StringIsEmpty(ATL.CSimpleStringT* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern uint WindowGetExStyle(CWnd* window);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int SetRectEmpty(tagRECT* rect);

	/// <summary>
	/// InflateRect moves each side outward by dx and dy, so negative values shrink the rectangle.
	/// It returns nonzero on success, as SetRectEmpty and OffsetRect do.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int InflateRect(tagRECT* rect, int dx, int dy);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCVisualManager* VisualManagerGet(CMFCVisualManager* manager, int create);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int OffsetRect(tagRECT* rect, int dx, int dy);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void MenuImagesDraw(CDC* dc, CMenuImages.IMAGES_IDS image, CRect* rect, CMenuImages.IMAGE_STATE state, CSize* size);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* MenuImagesSize(CSize* result);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCRibbonBar* ElementGetTopLevelRibbonBar(CMFCRibbonBaseElement* element);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int ElementIsDisabled(CMFCRibbonBaseElement* element);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CRuntimeClass* RibbonButtonRuntimeClass();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCRibbonButton* RibbonButtonConstruct(CMFCRibbonButton* button);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonButtonDestruct(CMFCRibbonButton* button);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonButtonSetText(CMFCRibbonButton* button, char* text);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonButtonGetImageSize(CMFCRibbonButton* button, CSize* result, CDC* dc, int imageType);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonButtonUpdate(CMFCRibbonButton* button);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonButtonGetRegularSize(CMFCRibbonButton* button, CSize* result, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonButtonGetCompactSize(CMFCRibbonButton* button, CSize* result, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonButtonGetIntermediateSize(CMFCRibbonButton* button, CSize* result, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonButtonCopyFrom(CMFCRibbonButton* button, CMFCRibbonBaseElement* source);

	/// <summary>
	/// Builds a new object from a runtime class. The result is null when the class does not support
	/// dynamic creation.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CObject* CreateObject(CRuntimeClass* runtimeClass);

	/// <summary>
	/// Returns nonzero when the rectangle has no area, that is when right &lt;= left or bottom
	/// &lt;= top.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int IsRectEmpty(tagRECT* rect);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int RibbonButtonSetAccessibilityData(CMFCRibbonButton* button, CWnd* parent, CAccessibilityData* data);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CRuntimeClass* RibbonGalleryRuntimeClass();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCRibbonGallery* RibbonGalleryConstruct(CMFCRibbonGallery* gallery, uint id, char* text, int smallImageIndex, int largeImageIndex, CMFCToolBarImages* icons);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCRibbonGallery* RibbonGalleryConstruct(CMFCRibbonGallery* gallery);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGalleryDestruct(CMFCRibbonGallery* gallery);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGalleryOnCalcTextSize(CMFCRibbonGallery* gallery, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonGalleryGetRegularSize(CMFCRibbonGallery* gallery, CSize* result, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CSize* RibbonGalleryGetCompactSize(CMFCRibbonGallery* gallery, CSize* result, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGalleryOnDraw(CMFCRibbonGallery* gallery, CDC* dc);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern CMFCRibbonBaseElement* RibbonGalleryCreateCopy(CMFCRibbonGallery* gallery);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGalleryOnEnable(CMFCRibbonGallery* gallery, int enable);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGalleryOnRtlChanged(CMFCRibbonGallery* gallery, int isRightToLeft);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGallerySetFlag(CMFCRibbonGallery* gallery, int set);

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void RibbonGallerySetState(CMFCRibbonGallery* gallery, int state);

	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern void* _getFiberPtrId();

	/// <summary>
	/// Reports a runtime error for code and ends the process.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _amsg_exit(int code);

	/// <summary>
	/// Sets the stack-guard cookie. It has to run before any function that checks the cookie is
	/// entered.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged | MethodImplOptions.PreserveSig)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void __security_init_cookie();

	/// <summary>
	/// Runs the C runtime's exit handling without ending the process. DomainExitCallback calls it
	/// when afs is set.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void _cexit();

	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal unsafe static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

	/// <summary>
	/// Ends the process through the C++ terminate handler.
	/// </summary>
	[MethodImpl(MethodImplOptions.Unmanaged)]
	[SuppressUnmanagedCodeSecurity]
	internal static extern void terminate();

	/// <summary>
	/// Placement-delete counterpart that the Construct* helpers call when a copy fails. The body is
	/// empty, so it frees nothing and leaves the storage with its owner.
	/// </summary>
	internal unsafe static void delete(void* memory, void* place)
	{
	}

	/// <summary>
	/// Only the pointer type changes. The result aliases the same memory, so writes through it
	/// change rect.
	/// </summary>
	internal unsafe static tagRECT* RectToTagRect(CRect* rect)
	{
		return (tagRECT*)rect;
	}

	internal unsafe static void RegisterExitHandler()
	{
		_atexit_m(&agn);
	}

	/// <summary>
	/// Returns the MFC dialog runtime class unchanged, so runtime type queries on the custom dialog
	/// see the CDialog class information.
	/// </summary>
	internal unsafe static CRuntimeClass* CustomNetDlgGetRuntimeClass()
	{
		return DialogRuntimeClass();
	}

	/// <summary>
	/// Reinterprets the wrapper address as a CWnd and runs the window destructor on it. The
	/// wrapper's storage itself is not freed here.
	/// </summary>
	internal unsafe static void WindowWrapperDestruct(Microsoft.VisualC.MFC.ax* wrapper)
	{
		WindowDestruct((CWnd*)wrapper);
	}

	/// <summary>
	/// The body is empty, so data exchange moves no values between controls and members.
	/// </summary>
	internal unsafe static void CustomNetDlgDoDataExchange(CCustomNetDlg* dialog, CDataExchange* pDX)
	{
	}

	/// <summary>
	/// The holder's first 8 bytes hold a GCHandle value. FromIntPtr rebuilds the handle and its
	/// Target is cast back: a null target gives null, and an object of another type throws
	/// InvalidCastException.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Microsoft.VisualC.MFC.CWinFormsEventsHelper ProgressEventsHelper(EventsHelperHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		return (Microsoft.VisualC.MFC.CWinFormsEventsHelper)gcHandle.Target;
	}

	/// <summary>
	/// Takes the same steps and returns the same result as ProgressEventsHelper.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Microsoft.VisualC.MFC.CWinFormsEventsHelper ProgressEventsHelperTarget(EventsHelperHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		return (Microsoft.VisualC.MFC.CWinFormsEventsHelper)gcHandle.Target;
	}

	/// <summary>
	/// Forwards the same pointer to ObjectListRelease.
	/// </summary>
	internal unsafe static void ObjectListDestruct(std.ObjectList* list)
	{
		ObjectListRelease(list);
	}

	/// <summary>
	/// count is not used: the whole block goes to one single-object delete, whatever the element
	/// count. For example, a 10-float buffer and a 1-float buffer are freed by the same call.
	/// </summary>
	internal unsafe static void DeallocateFloats(std.FloatAllocator* allocator, float* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	internal unsafe static void DeallocatePoints(std.PointAllocator* allocator, mmPoint* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	internal unsafe static void DeallocateDoubles(std.DoubleAllocator* allocator, double* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Same pattern as DeallocateFloats: count is ignored and one delete frees the block.
	/// DeallocatePoints, DeallocateDoubles, DeallocateBoundaries and DeallocateEdges work the same
	/// way.
	/// </summary>
	internal unsafe static void DeallocatePatternLines(std.PatternLineAllocator* allocator, BcDbPatternDefLine* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	internal unsafe static void DeallocateBoundaries(std.BoundaryAllocator* allocator, BcDbBoundary* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// The holder is reinterpreted as the type SharedEdgeRelease takes, and its contents are not
	/// converted.
	/// </summary>
	internal unsafe static void ReleaseSharedEdge(std.tr1.bq* holder)
	{
		SharedEdgeRelease((std.tr1.bv*)holder);
	}

	internal unsafe static void DeallocateEdges(std.EdgeAllocator* allocator, BcDbEdge* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Like ReleaseSharedEdge, this changes only the pointer type before calling SharedDataRelease.
	/// </summary>
	internal unsafe static void ReleaseSharedData(std.tr1.bt* holder)
	{
		SharedDataRelease((std.tr1.bx*)holder);
	}

	/// <summary>
	/// Copies one double into _Pdest, and _Alval is not used. If reading *_Src throws, constructed
	/// stays false and the empty placement delete runs before the exception leaves.
	/// </summary>
	internal unsafe static void ConstructDouble(std.DoubleAllocator* _Alval, double* _Pdest, double* _Src)
	{
		bool constructed = false;
		try
		{
			// A null destination counts as done: nothing is written and no exception is raised.
			if (_Pdest == null)
			{
				constructed = true;
				return;
			}
			*_Pdest = *_Src;
			constructed = true;
			return;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	internal unsafe static void StorageDestruct(std.bs* storage)
	{
		StorageRelease(storage);
	}

	/// <summary>
	/// ReleaseSharedEdge, DestroyEdge and EdgeDestruct all make the same SharedEdgeRelease call on
	/// the reinterpreted pointer.
	/// </summary>
	internal unsafe static void DestroyEdge(std.EdgeAllocator* _Alval, BcDbEdge* _Pdest)
	{
		SharedEdgeRelease((std.tr1.bv*)_Pdest);
	}

	/// <summary>
	/// Copy-constructs an edge into caller storage at _Pdest from _Src; _Alval is not used.
	/// </summary>
	internal unsafe static void ConstructEdge(std.EdgeAllocator* _Alval, BcDbEdge* _Pdest, BcDbEdge* _Src)
	{
		bool constructed = false;
		try
		{
			// A null destination is treated as finished, with nothing written.
			if (_Pdest == null)
			{
				constructed = true;
				return;
			}
			// If EdgeCopy throws, constructed stays false and the finally block runs the
			// placement delete. The caller's storage stays allocated either way.
			EdgeCopy(_Pdest, _Src);
			constructed = true;
			return;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	internal unsafe static void EdgeDestruct(BcDbEdge* edge)
	{
		SharedEdgeRelease((std.tr1.bv*)edge);
	}

	/// <summary>
	/// Takes the same steps as ConstructEdge: it skips a null destination, calls EdgeCopy, and runs
	/// the empty placement delete on failure.
	/// </summary>
	internal unsafe static void ConstructEdgeCopy(std.EdgeAllocator* _Alval, BcDbEdge* _Pdest, BcDbEdge* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest == null)
			{
				constructed = true;
				return;
			}
			EdgeCopy(_Pdest, _Src);
			constructed = true;
			return;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	internal static void InitSegmentTotal()
	{
		// The cast to ulong happens before the multiply, so the product is computed in 64 bits.
		// For example, a SEGM_COUNT of 500 gives segmentTotal = 3000. A negative count would
		// convert to a very large unsigned value first.
		segmentTotal = (ulong)SEGM_COUNT * 6uL;
	}

	/// <summary>
	/// Starts ConvToPolygonThread on a new foreground thread and returns 0 at once, before that
	/// work finishes, so the 0 says nothing about the outcome. A foreground thread keeps the
	/// process running until it ends.
	/// </summary>
	internal static int ConvToPolygon()
	{
		new Thread(ConvToPolygonThread).Start();
		return 0;
	}

	/// <summary>
	/// Follows the same pattern with CleanLineDuplicatesThread. Two quick calls start two threads
	/// that run side by side.
	/// </summary>
	internal static int CleanLineDuplicates()
	{
		new Thread(CleanLineDuplicatesThread).Start();
		return 0;
	}

	/// <summary>
	/// Reads the vector's first pointer-sized field as the start of its float data and adds _Pos
	/// elements. Pointer arithmetic scales by 4 bytes, so a _Pos of 3 lands 12 bytes in. _Pos is
	/// not checked against the size, so the caller must keep it in range.
	/// </summary>
	internal unsafe static float* FloatAt(std.FloatVector* vector, ulong _Pos)
	{
		return *(float**)vector + _Pos;
	}

	/// <summary>
	/// Allocates a Normal GCHandle with no target and stores it as a 64-bit value in the holder.
	/// The handle stays allocated until AssemblyArrayHandleDestruct frees it.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	internal unsafe static AssemblyArrayHandle* AssemblyArrayHandleConstruct(AssemblyArrayHandle* holder)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)holder = (long)handle;
		return holder;
	}

	/// <summary>
	/// Frees the handle and zeroes the holder. A second call, or a later get, passes zero to
	/// FromIntPtr, which throws InvalidOperationException.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void AssemblyArrayHandleDestruct(AssemblyArrayHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		gcHandle.Free();
		*(long*)holder = 0L;
	}

	/// <summary>
	/// Replaces the target in place. The handle value in the holder does not change, so every copy
	/// of the holder sees the new array.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static AssemblyArrayHandle* AssemblyArrayHandleAssign(AssemblyArrayHandle* holder, Assembly[] t)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		gcHandle.Target = t;
		return holder;
	}

	/// <summary>
	/// Returns the array the handle currently targets, or null if nothing has been assigned.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Assembly[] AssemblyArrayHandleGet(AssemblyArrayHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		return (Assembly[])gcHandle.Target;
	}

	/// <summary>
	/// Takes the same steps as AssemblyArrayHandleGet.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static Assembly[] AssemblyArrayHandleGetConst(AssemblyArrayHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		return (Assembly[])gcHandle.Target;
	}

	/// <summary>
	/// This helper and the three after it each reinterpret the holder pointer as the type their
	/// release call takes.
	/// </summary>
	internal unsafe static void ReleaseSharedObject(std.tr1.fq* holder)
	{
		SharedObjectRelease((std.tr1.fu*)holder);
	}

	internal unsafe static void ReleaseSharedReference(std.tr1.fr* holder)
	{
		SharedReferenceRelease((std.tr1.fv*)holder);
	}

	internal unsafe static void ReleaseSharedHandle(std.tr1.fs* holder)
	{
		SharedHandleRelease((std.tr1.fw*)holder);
	}

	internal unsafe static void ReleaseSharedInstance(std.tr1.ft* holder)
	{
		SharedInstanceRelease((std.tr1.fx*)holder);
	}

	internal unsafe static void DeallocateEntries(std.fy* allocator, std.bc* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	internal unsafe static void DeallocateRecords(std.ga* allocator, std.bd* _Ptr, ulong count)
	{
		delete(_Ptr);
	}

	/// <summary>
	/// Unlike the edge and boundary helpers, this one forwards the allocator too and has no null
	/// check or try/finally of its own.
	/// </summary>
	internal unsafe static void ConstructPatternLine(std.PatternLineAllocator* _Alval, BcDbPatternDefLine* _Pdest, BcDbPatternDefLine* _Src)
	{
		PatternLineCopy(_Alval, _Pdest, _Src);
	}

	/// <summary>
	/// Repeats the ConstructEdge steps; only the name differs.
	/// </summary>
	internal unsafe static void ConstructEdgeFrom(std.EdgeAllocator* _Alval, BcDbEdge* _Pdest, BcDbEdge* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest == null)
			{
				constructed = true;
				return;
			}
			EdgeCopy(_Pdest, _Src);
			constructed = true;
			return;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	/// <summary>
	/// _Alval is not used, and construction rests on BoundaryCopy alone.
	/// </summary>
	internal unsafe static void ConstructBoundary(std.BoundaryAllocator* _Alval, BcDbBoundary* _Pdest, BcDbBoundary* _Src)
	{
		bool constructed = false;
		try
		{
			if (_Pdest == null)
			{
				constructed = true;
				return;
			}
			// A null destination is skipped. If BoundaryCopy throws, only the placement delete
			// runs, and the caller's storage is left as it was.
			BoundaryCopy(_Pdest, _Src);
			constructed = true;
			return;
		}
		finally
		{
			if (!constructed)
			{
				delete(_Pdest, _Pdest);
			}
		}
	}

	/// <summary>
	/// Casts to tagRECT and asks Windows. For example, a rectangle with left 5 and right 5 has zero
	/// width and counts as empty.
	/// </summary>
	internal unsafe static int RectIsEmpty(CRect* rect)
	{
		return IsRectEmpty((tagRECT*)rect);
	}

	/// <summary>
	/// Sets all four coordinates to 0.
	/// </summary>
	internal unsafe static void RectSetEmpty(CRect* rect)
	{
		SetRectEmpty((tagRECT*)rect);
	}

	/// <summary>
	/// Deflating is InflateRect with negated amounts. With x = 2, a rectangle from left 10 to right
	/// 50 becomes 12 to 48, and y works the same way on top and bottom.
	/// </summary>
	internal unsafe static void RectDeflate(CRect* rect, int x, int y)
	{
		InflateRect((tagRECT*)rect, -x, -y);
	}

	/// <summary>
	/// Single-object native delete; memory from NewArray goes to DeleteArray instead.
	/// </summary>
	internal unsafe static void DeletePointer(void* p)
	{
		delete(p);
	}

	/// <summary>
	/// Fills result through the base ribbon button and returns the same pointer, so the derived
	/// button reports exactly the base size. The compact and intermediate versions below follow the
	/// same pattern.
	/// </summary>
	internal unsafe static CSize* MyRibbonButtonGetRegularSize(CMyRibbonButton* button, CSize* result, CDC* pDC)
	{
		RibbonButtonGetRegularSize((CMFCRibbonButton*)button, result, pDC);
		return result;
	}

	internal unsafe static CSize* MyRibbonButtonGetCompactSize(CMyRibbonButton* button, CSize* result, CDC* pDC)
	{
		RibbonButtonGetCompactSize((CMFCRibbonButton*)button, result, pDC);
		return result;
	}

	internal unsafe static CSize* MyRibbonButtonGetIntermediateSize(CMyRibbonButton* button, CSize* result, CDC* pDC)
	{
		RibbonButtonGetIntermediateSize((CMFCRibbonButton*)button, result, pDC);
		return result;
	}

	internal unsafe static CRuntimeClass* MyRibbonButtonGetRuntimeClass()
	{
		return RibbonButtonRuntimeClass();
	}

	/// <summary>
	/// Returns 0 without using its arguments, so no menu-button handling takes place.
	/// </summary>
	internal unsafe static int GalleryOnMenuButton(CMFCRibbonGallery* gallery, CMFCRibbonButton* button, CMFCRibbonPanelMenuBar* menuBar)
	{
		return 0;
	}

	/// <summary>
	/// Returns 0 for every gallery, so the gallery reports that it has no menu.
	/// </summary>
	internal unsafe static int GalleryHasMenu(CMFCRibbonGallery* gallery)
	{
		return 0;
	}

	internal unsafe static CSize* MyRibbonGalleryGetRegularSize(CMyRibbonGallery* gallery, CSize* result, CDC* pDC)
	{
		RibbonGalleryGetRegularSize((CMFCRibbonGallery*)gallery, result, pDC);
		return result;
	}

	internal unsafe static void MyRibbonGalleryOnCalcTextSize(CMyRibbonGallery* gallery, CDC* pDC)
	{
		RibbonGalleryOnCalcTextSize((CMFCRibbonGallery*)gallery, pDC);
	}

	internal unsafe static CSize* MyRibbonGalleryGetCompactSize(CMyRibbonGallery* gallery, CSize* result, CDC* pDC)
	{
		RibbonGalleryGetCompactSize((CMFCRibbonGallery*)gallery, result, pDC);
		return result;
	}

	internal unsafe static void MyRibbonGalleryOnDraw(CMyRibbonGallery* gallery, CDC* pDC)
	{
		RibbonGalleryOnDraw((CMFCRibbonGallery*)gallery, pDC);
	}

	internal unsafe static CMFCRibbonBaseElement* MyRibbonGalleryCreateCopy(CMyRibbonGallery* gallery)
	{
		return RibbonGalleryCreateCopy((CMFCRibbonGallery*)gallery);
	}

	internal unsafe static void MyRibbonGalleryOnEnable(CMyRibbonGallery* gallery, int bEnable)
	{
		RibbonGalleryOnEnable((CMFCRibbonGallery*)gallery, bEnable);
	}

	internal unsafe static void MyRibbonGalleryOnRtlChanged(CMyRibbonGallery* gallery, int bIsRTL)
	{
		RibbonGalleryOnRtlChanged((CMFCRibbonGallery*)gallery, bIsRTL);
	}

	/// <summary>
	/// Returns 0 for every gallery, the same as GalleryHasMenu.
	/// </summary>
	internal unsafe static int MyRibbonGalleryHasMenu(CMyRibbonGallery* gallery)
	{
		return 0;
	}

	internal unsafe static void MyRibbonGallerySetFlag(CMyRibbonGallery* gallery, int bSet)
	{
		RibbonGallerySetFlag((CMFCRibbonGallery*)gallery, bSet);
	}

	internal unsafe static CRuntimeClass* MyRibbonGalleryGetRuntimeClass()
	{
		return RibbonGalleryRuntimeClass();
	}

	/// <summary>
	/// Returns false only while the native DLL entry reason is 0 or 1 (Windows' codes for process
	/// detach and attach) and __native_vcclrit_reason is still uint.MaxValue. For example, reason 1
	/// with vcclrit at MaxValue gives false, reason 2 gives true, and a dllmain reason of MaxValue
	/// gives true at once.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsSafeToInitialize()
	{
		if (__native_dllmain_reason == uint.MaxValue)
		{
			return true;
		}
		if (__native_vcclrit_reason != uint.MaxValue)
		{
			return true;
		}
		return __native_dllmain_reason != 1 && __native_dllmain_reason != 0;
	}

	/// <summary>
	/// Wraps both the primary and the later exception. nestedException is null when the later
	/// failure was not an Exception, as in Cleanup's second catch.
	/// </summary>
	internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
	{
		throw new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
	}

	internal static void ThrowModuleLoadException(string errorMessage)
	{
		throw new ModuleLoadException(errorMessage);
	}

	/// <summary>
	/// The message passed in is the StringHandle text that was current when the failure happened.
	/// </summary>
	internal static void ThrowModuleLoadException(string errorMessage, Exception innerException)
	{
		throw new ModuleLoadException(errorMessage, innerException);
	}

	/// <summary>
	/// Adds handler to ModuleUninitializer's list; InitializeUninitializer registers OnDomainUnload
	/// through this method.
	/// </summary>
	internal static void RegisterModuleUninitializer(EventHandler handler)
	{
		ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
	}

	/// <summary>
	/// Ignores cookie and returns 0.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static int KeepAliveCallback(void* cookie)
	{
		GC.KeepAlive(int.MaxValue);
		return 0;
	}

	/// <summary>
	/// DomainExitCallback clears afl and afo and can set __native_startup_state back to
	/// __uninitialized. After that, either branch can report true again.
	/// </summary>
	[return: MarshalAs(UnmanagedType.U1)]
	[SecuritySafeCritical]
	internal static bool NeedsInitialization()
	{
		return (atf() && !afl) || (atg() && !afo && __native_startup_state == __enative_startup_state.__uninitialized);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsNativeInitialized()
	{
		return nativeInitialized;
	}

	/// <summary>
	/// The Reset methods write starting values back into the fixed-address state: 0 for the two int
	/// flags, false for isDefaultDomain, and Ineligible for each Progress.State.
	/// </summary>
	internal static void ResetInitialized()
	{
		isInitialized = 0;
	}

	internal static void ResetUninitializeStarted()
	{
		uninitializeStarted = 0;
	}

	internal static void ResetDefaultDomain()
	{
		isDefaultDomain = false;
	}

	internal static void ResetVtablesState()
	{
		vtablesState = Progress.State.Ineligible;
	}

	internal static void ResetPerProcessState()
	{
		perProcessState = Progress.State.Ineligible;
	}

	internal static void ResetPerAppDomainState()
	{
		perAppDomainState = Progress.State.Ineligible;
	}

	internal static void ResetNativeState()
	{
		nativeState = Progress.State.Ineligible;
	}

	/// <summary>
	/// The message is stored before atj runs. If atj throws, a catch that reads this support's
	/// StringHandle, as LanguageSupportInitialize does, reports this text.
	/// </summary>
	[SecurityCritical]
	internal unsafe static void InitializeDefaultAppDomain(LanguageSupport* support)
	{
		StringHandleAssign((StringHandle*)support, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
		atj();
	}

	/// <summary>
	/// Same pattern: the text marks the failure point, and then OnDomainUnload is registered for
	/// the unload events.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void InitializeUninitializer(LanguageSupport* support)
	{
		StringHandleAssign((StringHandle*)support, "The C++ module failed to load during registration for the unload events.\n");
		RegisterModuleUninitializer(OnDomainUnload);
	}

	[SecurityCritical]
	internal static void RunAppExitCallbacks()
	{
		_app_exit_callback();
	}

	/// <summary>
	/// cookie is ignored and _exit_callback runs first. The C runtime is shut down with _cexit, and
	/// __native_startup_state is reset, only when afs is set. afs is cleared along with that step,
	/// so a second call skips it. afl and afo end up false in every case.
	/// </summary>
	[SecurityCritical]
	internal unsafe static int DomainExitCallback(void* cookie)
	{
		_exit_callback();
		afl = false;
		if (afs)
		{
			_cexit();
			__native_startup_state = __enative_startup_state.__uninitialized;
			afs = false;
		}
		afo = false;
		return 0;
	}

	[SecurityCritical]
	[PrePrepareMethod]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal static void OnDomainUnload(object source, EventArgs arguments)
	{
		// isInitialized is checked before the exchange, so an uninitialized module never sets
		// uninitializeStarted. Interlocked.Exchange returns the old value: the first caller reads
		// 0 and goes on, and later callers read 1 and do nothing.
		if (isInitialized != 0 && Interlocked.Exchange(ref uninitializeStarted, 1) == 0)
		{
			// Every domain runs its app exit callbacks, but only the caller that brings
			// loadedDomainCount to zero goes on to aua. For example, with loadedDomainCount at 2
			// the first unload leaves 1 and skips aua, and the second reaches 0 and calls it.
			bool lastDomain = Interlocked.Decrement(ref loadedDomainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				aua();
			}
		}
	}

	/// <summary>
	/// The first catch wraps an Exception thrown by the shutdown steps. The second catches anything
	/// else and passes null as the nested exception. Either way the caller's original failure stays
	/// as innerException.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	internal unsafe static void Cleanup(LanguageSupport* support, Exception innerException)
	{
		try
		{
			// These are the same shutdown steps as OnDomainUnload, without the once-only guard.
			// They undo the loadedDomainCount increment that LanguageSupportInitialize made before
			// the failure.
			bool lastDomain = Interlocked.Decrement(ref loadedDomainCount) == 0;
			RunAppExitCallbacks();
			if (lastDomain)
			{
				aua();
			}
		}
		catch (Exception nestedException)
		{
			ThrowNestedModuleLoadException(innerException, nestedException);
		}
		catch
		{
			ThrowNestedModuleLoadException(innerException, null);
		}
	}

	/// <summary>
	/// The support structure begins with a StringHandle, so constructing that handle is the whole
	/// construction; LanguageSupportDestruct frees it.
	/// </summary>
	[SecurityCritical]
	internal unsafe static LanguageSupport* LanguageSupportConstruct(LanguageSupport* support)
	{
		StringHandleConstruct((StringHandle*)support);
		return support;
	}

	[SecurityCritical]
	internal unsafe static void LanguageSupportDestruct(LanguageSupport* support)
	{
		StringHandleDestruct((StringHandle*)support);
	}

	[ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void LanguageSupportInitialize(LanguageSupport* support)
	{
		// The order is: set the message, raise the count, then run atx. Any throw reaches a catch
		// that undoes the count if it was raised, then rethrows as ModuleLoadException with
		// whatever text the StringHandle holds at that moment.
		bool counted = false;
		// Prepares the constrained region so that its catch and finally code is ready before the
		// try starts.
		RuntimeHelpers.PrepareConstrainedRegions();
		try
		{
			// Set before anything else can fail; later steps may overwrite it with a more specific
			// text.
			StringHandleAssign((StringHandle*)support, "The C++ module failed to load.\n");
			RuntimeHelpers.PrepareConstrainedRegions();
			// The increment sits in the finally of an empty try, inside a constrained region. A
			// thread abort cannot split that block, so counted is true exactly when
			// loadedDomainCount was raised. Cleanup therefore only ever undoes an increment that
			// really happened.
			try
			{
			}
			finally
			{
				Interlocked.Increment(ref loadedDomainCount);
				counted = true;
			}
			atx(support);
		}
		catch (Exception innerException)
		{
			// counted is false if StringHandleAssign threw, and in that case there is no increment
			// for Cleanup to undo.
			if (counted)
			{
				Cleanup(support, innerException);
			}
			// If Cleanup itself fails, it throws the nested exception and this line is not
			// reached.
			ThrowModuleLoadException(StringHandleGet((StringHandle*)support), innerException);
		}
		catch
		{
			if (counted)
			{
				Cleanup(support, null);
			}
			ThrowModuleLoadException(StringHandleGet((StringHandle*)support), null);
		}
	}

	/// <summary>
	/// GCHandle.Alloc(null) makes a Normal handle with no target, and its IntPtr is stored as the
	/// holder's first 8 bytes. StringHandleDestruct must free it.
	/// </summary>
	[SecuritySafeCritical]
	[DebuggerStepThrough]
	internal unsafe static StringHandle* StringHandleConstruct(StringHandle* holder)
	{
		IntPtr handle = GCHandle.ToIntPtr(GCHandle.Alloc(null));
		*(long*)holder = (long)handle;
		return holder;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static void StringHandleDestruct(StringHandle* holder)
	{
		// The holder is zeroed after the free. A second destruct or a later StringHandleGet then
		// passes IntPtr.Zero to FromIntPtr, which throws InvalidOperationException.
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		gcHandle.Free();
		*(long*)holder = 0L;
	}

	/// <summary>
	/// Replaces the target in place. The handle keeps the string alive until it is replaced or the
	/// handle is freed.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static StringHandle* StringHandleAssign(StringHandle* holder, string t)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		gcHandle.Target = t;
		return holder;
	}

	/// <summary>
	/// Returns null if nothing has been assigned since construction.
	/// </summary>
	[SecuritySafeCritical]
	internal unsafe static string StringHandleGet(StringHandle* holder)
	{
		IntPtr handle = new IntPtr(*(long*)holder);
		GCHandle gcHandle = GCHandle.FromIntPtr(handle);
		return (string)gcHandle.Target;
	}

	/// <summary>
	/// Returns the GCHandle boxed as a ValueType, or null while lockObjectHandle is null, so
	/// callers must test for null before unboxing.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static ValueType GetLockHandle()
	{
		if (lockObjectHandle != null)
		{
			IntPtr handle = new IntPtr(lockObjectHandle);
			return GCHandle.FromIntPtr(handle);
		}
		return null;
	}

	/// <summary>
	/// lockObjectHandle is cleared before StoreLockObject runs, so GetLockHandle returns null from
	/// then on until the field is written again.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal unsafe static void SetLockObject(object value)
	{
		lockObjectHandle = null;
		StoreLockObject(value);
	}

	/// <summary>
	/// True when GetLockObject returns an object. AddLockRef and the Try methods test this before
	/// they use the lock.
	/// </summary>
	[DebuggerStepThrough]
	[SecuritySafeCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool IsLockCreated()
	{
		return GetLockObject() != null;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void AddLockRef()
	{
		// The first reference creates the lock object and zeroes the count, so the count starts
		// from a known value only when the lock is new. For example, two AddLockRef calls give 2,
		// and the second ReleaseLockRef brings it to 0 and calls DestroyLock.
		if (!IsLockCreated())
		{
			SetLockObject(new object());
			lockRefCount = 0;
		}
		lockRefCount++;
	}

	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ReleaseLockRef()
	{
		// Each call should pair with an earlier AddLockRef. DestroyLock runs only on the call that
		// takes the count to exactly zero.
		lockRefCount--;
		// Starting from 1, the decrement gives 0 and DestroyLock runs. Starting from 0, it gives
		// -1 and DestroyLock does not run.
		if (lockRefCount == 0)
		{
			DestroyLock();
		}
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void EnterLock()
	{
		// GetLockObject() is read again on every call. EnterLock and ExitLock must therefore
		// receive the same object, or Monitor.Exit is asked to release a monitor this thread never
		// entered.
		Monitor.Enter(GetLockObject());
	}

	/// <summary>
	/// Must run on the thread that called EnterLock, because Monitor.Exit throws
	/// SynchronizationLockException for a monitor the thread does not hold.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	internal static void ExitLock()
	{
		Monitor.Exit(GetLockObject());
	}

	/// <summary>
	/// Returns false without blocking when no lock exists. When the lock exists, EnterLock blocks
	/// until the monitor is free, and a true result should be paired with TryExitLock or ExitLock.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryEnterLock()
	{
		bool entered = false;
		if (IsLockCreated())
		{
			EnterLock();
			entered = true;
		}
		return entered;
	}

	/// <summary>
	/// Returns false when no lock exists, and in that case nothing is released.
	/// </summary>
	[DebuggerStepThrough]
	[SecurityCritical]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool TryExitLock()
	{
		bool exited = false;
		if (IsLockCreated())
		{
			ExitLock();
			exited = true;
		}
		return exited;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	[return: MarshalAs(UnmanagedType.U1)]
	internal static bool AcquireLockRef()
	{
		// Returns whether the lock exists after the reference is added. _initatexit_m and
		// _initatexit_app_domain test it before allocating.
		AddLockRef();
		return IsLockCreated();
	}

	/// <summary>
	/// Undoes one AcquireLockRef.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal static void ReleaseLock()
	{
		ReleaseLockRef();
	}

	/// <summary>
	/// Returns 1 after setting up the list. When no lock could be obtained it returns 0 and leaves
	/// the list fields unchanged.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_m()
	{
		int result = 0;
		if (AcquireLockRef())
		{
			// AllocHGlobal memory is not zeroed. Its 256 bytes hold 32 slots of 8 bytes, which
			// matches __exit_list_size.
			IntPtr memory = Marshal.AllocHGlobal(256);
			// The block address is kept only in encoded form and must pass through DecodePointer
			// before it is used. __onexitbegin_m and __onexitend_m start at the same encoded value.
			__onexitbegin_m = (delegate*<void>*)Module1.EncodePointer(memory.ToPointer());
			__onexitend_m = __onexitbegin_m;
			__exit_list_size = 32uL;
			result = 1;
		}
		return result;
	}

	/// <summary>
	/// Unlike _initatexit_m, this returns 1 even when AcquireLockRef reports no lock. In that case
	/// the app-domain list fields keep their previous values.
	/// </summary>
	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static int _initatexit_app_domain()
	{
		if (AcquireLockRef())
		{
			// Uses the same 256-byte, 32-slot layout as _initatexit_m, stored in encoded form in
			// the app-domain fields.
			IntPtr memory = Marshal.AllocHGlobal(256);
			__onexitbegin_app_domain = (delegate*<void>*)Module1.EncodePointer(memory.ToPointer());
			__onexitend_app_domain = __onexitbegin_app_domain;
			__exit_list_size_app_domain = 32uL;
		}
		return 1;
	}

	/// <summary>
	/// Returns the handle of the module that contains the ThisModule type; ResolveMethodPointer
	/// resolves tokens against this module.
	/// </summary>
	[DebuggerStepThrough]
	internal static ModuleHandle GetThisModuleHandle()
	{
		return typeof(ThisModule).Module.ModuleHandle;
	}

	[SecurityCritical]
	[DebuggerStepThrough]
	internal unsafe static delegate*<void*> ResolveMethodPointer(delegate*<void*> methodToken)
	{
		ModuleHandle moduleHandle = GetThisModuleHandle();
		// The pointer argument carries a metadata token rather than an address, and only its low
		// 32 bits are kept. For example, 0x0600002A names MethodDef row 42, which is looked up in
		// this module.
		RuntimeMethodHandle methodHandle = moduleHandle.ResolveMethodHandle((int)(nint)methodToken);
		// Turns the resolved method into a callable native address, which is then returned as a
		// function pointer type.
		IntPtr functionPointer = methodHandle.GetFunctionPointer();
		return (delegate*<void*>)functionPointer.ToPointer();
	}
}
