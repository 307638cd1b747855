// The native types that Module1 names: the C++ half of the module (the CAD program's own
// BcDb* objects, MFC, ATL, the C runtime and the C++ standard library). They cannot exist in
// managed code here, so each is declared as an empty struct, only so that Module1's native
// declarations compile; no job reaches them. The namespace CrtImplementationDetails holds the
// C++/CLI runtime's managed types that Module1's start-up code uses.

internal struct AFX_MODULE_STATE { }
internal struct BcDb2DPolyline { }
internal struct BcDbArc { }
internal struct BcDbBlock { }
internal struct BcDbBlockRef { }
internal struct BcDbBoundary { }
internal struct BcDbCircle { }
internal struct BcDbDimension { }
internal struct BcDbEdge { }
internal struct BcDbEllipse { }
internal struct BcDbHatch { }
internal struct BcDbLine { }
internal struct BcDbMText { }
internal struct BcDbObject { }
internal struct BcDbPatternDefLine { }
internal struct BcDbPoint { }
internal struct BcDbPolyline { }
internal struct BcDbRasterImage { }
internal struct BcDbSpline { }
internal struct BcDbText { }
internal struct BcDbViewport { }
internal struct CAccessibilityData { }
internal struct CByteArray { }
internal struct CControlCreationInfo { }
internal struct CCustomNetDlg { }
internal struct CDC { }
internal struct CDataExchange { }
internal struct CDialog { }
internal struct CFileFind { }
internal struct CMFCRibbonBar { }
internal struct CMFCRibbonBaseElement { }
internal struct CMFCRibbonButton { }
internal struct CMFCRibbonComboBox { }
internal struct CMFCRibbonEdit { }
internal struct CMFCRibbonGallery { }
internal struct CMFCRibbonPanelMenuBar { }
internal struct CMFCToolBarImages { }
internal struct CMFCVisualManager { }
internal struct CMainFrame { }
internal struct CMenu { }
internal struct CMyRibbonButton { }
internal struct CMyRibbonGallery { }
internal struct CObject { }
internal struct COleControlContainer { }
internal struct COleControlSiteOrWnd { }
internal struct CPtrList { }
internal struct CRect { }
internal struct CRuntimeClass { }
internal struct CSize { }
internal struct CWnd { }
internal struct CWordArray { }
internal struct HBITMAP__ { }
internal struct HINSTANCE__ { }
internal struct HKEY__ { }
internal struct HWND__ { }
internal struct LanguageSupport { }
internal struct Vector3D { }
internal struct _RTL_CRITICAL_SECTION { }
internal struct __POSITION { }
internal struct _iobuf { }
internal struct _s__ThrowInfo { }
internal struct bcDimStyleStruct { }
internal struct bcLinetype { }
internal struct EventsHelperHandle { }
internal struct AssemblyArrayHandle { }
internal struct StringHandle { }
internal struct mmPoint { }
internal struct tagMSG { }
internal struct tagPOINT { }
internal struct tagRECT { }
internal struct tagSIZE { }
internal struct _EXCEPTION_POINTERS { }

/// <summary>
/// Nests two empty structs, so signatures can name CMenuImages.IMAGES_IDS and
/// CMenuImages.IMAGE_STATE as nested types.
/// </summary>
internal struct CMenuImages
{
	internal struct IMAGES_IDS { }

	internal struct IMAGE_STATE { }
}

namespace std
{
	/// <summary>
	/// Placed in namespace std so that names such as std.ObjectList, std.bs and
	/// std.PatternLineAllocator in Module1's release and copy externs resolve.
	/// </summary>
	internal struct _Container_base0 { }
	internal struct az { }
	internal struct FloatVector { }
	internal struct bc { }
	internal struct bd { }
	internal struct ObjectList { }
	internal struct FloatAllocator { }
	internal struct PointAllocator { }
	internal struct DoubleAllocator { }
	internal struct PatternLineAllocator { }
	internal struct BoundaryAllocator { }
	internal struct bs { }
	internal struct EdgeAllocator { }
	internal struct exception { }
	internal struct fy { }
	internal struct ga { }

	namespace tr1
	{
		/// <summary>
		/// bv, bx, fu, fv, fw and fx are the holder types taken by Module1's Shared*Release
		/// externs.
		/// </summary>
		internal struct bq { }
		internal struct bt { }
		internal struct bv { }
		internal struct bx { }
		internal struct fq { }
		internal struct fr { }
		internal struct fs { }
		internal struct ft { }
		internal struct fu { }
		internal struct fv { }
		internal struct fw { }
		internal struct fx { }
	}
}

namespace ATL
{
	internal struct CAtlBaseModule { }
	internal struct CStringT { }
	internal struct CSimpleStringT { }
}

namespace Microsoft.VisualC.MFC
{
	internal struct ax { }

	internal struct CWinFormsEventsHelper { }
}

namespace CrtImplementationDetails
{
	/// <summary>
	/// Ineligible is the only member, so its value is 0.
	/// </summary>
	internal static class Progress
	{
		internal enum State
		{
			Ineligible
		}
	}

	internal enum __enative_startup_state
	{
		/// <summary>
		/// As the sole member, with value 0, it is the default of any field of this type, including
		/// Module1's __native_startup_state.
		/// </summary>
		__uninitialized
	}

	/// <summary>
	/// Adds only the two base constructors; message and inner exception go straight to
	/// System.Exception.
	/// </summary>
	internal class ModuleLoadException : System.Exception
	{
		internal ModuleLoadException(string message) : base(message) { }

		internal ModuleLoadException(string message, System.Exception innerException) : base(message, innerException) { }
	}

	/// <summary>
	/// Keeps two exceptions: one as InnerException through the base chain and a second in the
	/// NestedException field, so both stay reachable from one thrown object.
	/// </summary>
	internal class ModuleLoadExceptionHandlerException : ModuleLoadException
	{
		internal System.Exception NestedException;

		internal ModuleLoadExceptionHandlerException(string message, System.Exception innerException, System.Exception nestedException) : base(message, innerException)
		{
			NestedException = nestedException;
		}
	}

	internal class ModuleUninitializer
	{
		/// <summary>
		/// A single instance created when the class is first used; AddHandler is an instance
		/// method, so callers reach it through this field.
		/// </summary>
		internal static ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();

		/// <summary>
		/// Subscribes the handler to DomainUnload of the current AppDomain; nothing removes it, and
		/// adding the same handler twice makes it run twice.
		/// </summary>
		internal void AddHandler(System.EventHandler handler)
		{
			System.AppDomain.CurrentDomain.DomainUnload += handler;
		}
	}

	internal class ThisModule { }
}
