/*
 * Declares the .NET interop view of a COM signature-capture component, so that calls on these
 * types go to native code. Every member is an extern or interface stub with no managed body. A
 * caller creates SignatureCaptureClass, asks it for a device list, picks a device, and passes it
 * to CreateCaptureWindow together with two strings and a hash object. Outcomes come back through
 * out parameters. Licensing can be read both on the capture object and on each device. The
 * underscore-prefixed interfaces carry window and device-list events, plus two IUnknown-only
 * calls.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IxnetecSignatureCaptureLibrary
{
	/// <summary>
	/// Dual interface: it can be called through its vtable or through IDispatch by DispId. For a
	/// ComImport interface, the vtable slots follow the order of declaration, so reordering,
	/// inserting or removing members breaks early-bound calls even if every DispId is kept.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	[ComImport]
	[Guid("2000A5C1-B93D-4E32-B068-B6BFBF3BFC0B")]
	public interface ILicense
	{
		[DispId(1793)]
		LicenseStatus Status
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(1793)]
			get;
		}

		/// <summary>
		/// UnmanagedType.Struct on an object marshals it as a VARIANT, so the license may be given
		/// as any VARIANT-compatible value. The status is returned directly rather than through an
		/// HRESULT-only signature.
		/// </summary>
		[DispId(1794)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		LicenseStatus Add([In][MarshalAs(UnmanagedType.Struct)] object License);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1795)]
		void Clear();

		/// <summary>
		/// FHidden only hides this from type-library browsers; it can still be called. The key
		/// travels as a BSTR and the value as a VARIANT.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(2033)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(2034)]
		void SetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key, [In][MarshalAs(UnmanagedType.Struct)] object Value);
	}
	/// <summary>
	/// Main entry interface behind SignatureCaptureClass. Its DispIds and member order must match
	/// the class below and the native type library.
	/// </summary>
	[Guid("2000331B-439D-449F-A235-F95F64047D08")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ISignatureCapture
	{
		/// <summary>
		/// The capture settings object; it is reached late-bound through IDispatch (its SetValue is
		/// DispId_Configuration_SetValue).
		/// </summary>
		[DispId(1025)]
		dynamic Configuration
		{
			// Because the getter is typed dynamic, member names used on Configuration are bound
			// only at run time. A misspelt name or a wrong argument shows up as a runtime
			// exception rather than a compile error.
			[DispId(1025)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(1026)]
		ILicense License
		{
			[DispId(1026)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1027)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		ISignatureDeviceList GetDeviceList();

		/// <summary>
		/// Besides the returned window, the callee writes an outcome code into Result and a BSTR
		/// into errorDescription. Both out values must be read after the call; the return value
		/// alone does not carry them.
		/// </summary>
		[DispId(1028)]
		[return: MarshalAs(UnmanagedType.Interface)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		CaptureWindow CreateCaptureWindow([In][MarshalAs(UnmanagedType.Interface)] ISignatureDevice Device, [In][MarshalAs(UnmanagedType.BStr)] string Who, [In][MarshalAs(UnmanagedType.BStr)] string Why, [In][MarshalAs(UnmanagedType.Interface)] Hash What, out CaptureResult Result, [MarshalAs(UnmanagedType.BStr)] out string errorDescription);

		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(1265)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Struct)]
		object GetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key);

		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(1266)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key, [In][MarshalAs(UnmanagedType.Struct)] object Value);
	}
	/// <summary>
	/// Read-only description of one device taken from an ISignatureDeviceList, suitable to pass to
	/// CreateCaptureWindow.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	[ComImport]
	[Guid("20004EBD-5619-4F11-AFCF-4E3232C47837")]
	public interface ISignatureDevice
	{
		[DispId(257)]
		ulong Handle
		{
			[DispId(257)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(258)]
		string Name
		{
			[DispId(258)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(259)]
		string Driver
		{
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[DispId(259)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		/// <summary>
		/// SerialNumber has DispId 263 but is declared between 259 and 260. Its vtable slot comes
		/// from this position, not from the DispId, so sorting members by DispId would shift
		/// early-bound calls.
		/// </summary>
		[DispId(263)]
		string SerialNumber
		{
			[DispId(263)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(260)]
		string Transport
		{
			[DispId(260)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.BStr)]
			get;
		}

		[DispId(261)]
		DeviceType Type
		{
			[DispId(261)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(262)]
		DeviceFlags Flags
		{
			[DispId(262)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		/// <summary>
		/// The property shares its name with the enum type. C# resolves this because the type
		/// appears in a type position and the property in a member position.
		/// </summary>
		[DispId(264)]
		LicenseStatus LicenseStatus
		{
			[DispId(264)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}

		[DispId(497)]
		ILicense License
		{
			[DispId(497)]
			[TypeLibFunc(TypeLibFuncFlags.FHidden)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(498)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		object GetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key);

		[DispId(499)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void SetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key, [In][MarshalAs(UnmanagedType.Struct)] object Value);
	}
	/// <summary>
	/// Deriving from IEnumerable lets a foreach over the list use the GetEnumerator below.
	/// </summary>
	[Guid("20005FD2-A509-4BB6-AD25-27F9ECD8B238")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
	[ComImport]
	public interface ISignatureDeviceList : IEnumerable
	{
		/// <summary>
		/// DispId -4 is the standard new-enum member. The custom marshaler wraps the native
		/// IEnumVARIANT as a .NET IEnumerator, and the enumerator yields the devices.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(-4)]
		[return: MarshalAs(UnmanagedType.CustomMarshaler, MarshalType = "System.Runtime.InteropServices.CustomMarshalers.EnumeratorToEnumVariantMarshaler, CustomMarshalers, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")]
		new IEnumerator GetEnumerator();

		/// <summary>
		/// DispId 0 makes this the default member, so late-bound callers can index the list
		/// directly. The valid index range is defined by the native list together with Count.
		/// </summary>
		[DispId(0)]
		ISignatureDevice this[[In] int index]
		{
			[DispId(0)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(769)]
		int Count
		{
			[DispId(769)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			get;
		}
	}
	/// <summary>
	/// The values are explicit because they cross COM as plain integers. Every negative value names
	/// a missing or unusable license, and zero and above name valid or licensed states. So a check
	/// of value &gt;= 0 separates the two groups.
	/// </summary>
	public enum LicenseStatus
	{
		LicenseStatus_DeviceNotLicensed = -4,
		LicenseStatus_LicenseExpired = -3,
		LicenseStatus_LicenseInvalid = -2,
		LicenseStatus_NoLicense = -1,
		LicenseStatus_Valid = 0,
		LicenseStatus_Licensed = 1,
		LicenseStatus_LicensedForEvaluation = 2,
		LicenseStatus_LicensedForDemo = 3
	}
	/// <summary>
	/// ComImport together with FCanCreate means that `new SignatureCaptureClass()` activates the
	/// native object by the CLSID in its Guid. ClassInterfaceType.None stops .NET from generating a
	/// class interface, so callers reach the object through ISignatureCapture. The extern virtual
	/// members repeat that interface with the same DispIds and order.
	/// </summary>
	[ClassInterface(ClassInterfaceType.None)]
	[TypeLibType(TypeLibTypeFlags.FCanCreate)]
	[ComImport]
	[Guid("20003F57-77EC-4602-9BB8-5851072D706E")]
	public class SignatureCaptureClass : SignatureCapture, ISignatureCapture
	{
		[DispId(1025)]
		public virtual extern dynamic Configuration
		{
			[DispId(1025)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.IDispatch)]
			get;
		}

		[DispId(1026)]
		public virtual extern ILicense License
		{
			[DispId(1026)]
			[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
			[return: MarshalAs(UnmanagedType.Interface)]
			get;
		}

		[DispId(1027)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public virtual extern ISignatureDeviceList GetDeviceList();

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1028)]
		[return: MarshalAs(UnmanagedType.Interface)]
		public extern virtual CaptureWindow CreateCaptureWindow([In][MarshalAs(UnmanagedType.Interface)] ISignatureDevice Device, [In][MarshalAs(UnmanagedType.BStr)] string Who, [In][MarshalAs(UnmanagedType.BStr)] string Why, [In][MarshalAs(UnmanagedType.Interface)] Hash What, out CaptureResult Result, [MarshalAs(UnmanagedType.BStr)] out string errorDescription);

		[DispId(1265)]
		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[return: MarshalAs(UnmanagedType.Struct)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern object GetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key);

		[TypeLibFunc(TypeLibFuncFlags.FHidden)]
		[DispId(1266)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern void SetProperty([In][MarshalAs(UnmanagedType.BStr)] string Key, [In][MarshalAs(UnmanagedType.Struct)] object Value);
	}
	/// <summary>
	/// No values are assigned, so they run from 0 to 6 in declaration order. Inserting or
	/// reordering an entry changes the integer sent to native code for every later entry.
	/// </summary>
	public enum SignatureStorageType
	{
		SignatureStorageType_ISigObj,
		SignatureStorageType_SigText,
		SignatureStorageType_SigData,
		SignatureStorageType_ISO_19785_3_2015_XML_FULL,
		SignatureStorageType_ISO_19794_7_2007,
		SignatureStorageType_ISO_19794_7_2014,
		SignatureStorageType_ISO_19794_7_2021
	}
	/// <summary>
	/// IDispatch-only source interface: the native side raises each event through Invoke with these
	/// DispIds. A managed sink must therefore keep the DispIds even if the method names change.
	/// </summary>
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
	[Guid("20007DF9-8A5F-4884-B39C-DC46E6831DD0")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _ICaptureWindowEvents
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1281)]
		void OnSignatureStarted([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender);

		[DispId(1282)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OnButtonClick([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] ButtonId ButtonId);

		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		[DispId(1283)]
		void OnError([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] CaptureResult errorType, [In][MarshalAs(UnmanagedType.BStr)] string description);

		[DispId(1284)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OnClose([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] CaptureResult Result, [In][MarshalAs(UnmanagedType.BStr)] string errorDescription);
	}
	/// <summary>
	/// ComVisible(false) keeps these handler delegates out of COM. Each one mirrors the parameter
	/// list and marshaling of the matching _ICaptureWindowEvents method, so the two must change
	/// together.
	/// </summary>
	[ComVisible(false)]
	public delegate void _ICaptureWindowEvents_OnButtonClickEventHandler([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] ButtonId ButtonId);
	[ComVisible(false)]
	public delegate void _ICaptureWindowEvents_OnCloseEventHandler([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] CaptureResult Result, [In][MarshalAs(UnmanagedType.BStr)] string errorDescription);
	[ComVisible(false)]
	public delegate void _ICaptureWindowEvents_OnErrorEventHandler([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender, [In] CaptureResult errorType, [In][MarshalAs(UnmanagedType.BStr)] string description);
	[ComVisible(false)]
	public delegate void _ICaptureWindowEvents_OnSignatureStartedEventHandler([In][MarshalAs(UnmanagedType.Interface)] CaptureWindow sender);
	/// <summary>
	/// IUnknown-only, so it is reachable solely through its vtable, by casting a window object to
	/// this interface. GetStatus returns the same pair of outcome code and BSTR description that
	/// CreateCaptureWindow writes.
	/// </summary>
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	[Guid("2000B802-72A3-4031-8CB4-547705FC3CB1")]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface _ICaptureWindowInternal
	{
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetStatus(out CaptureResult pResult, [MarshalAs(UnmanagedType.BStr)] out string errorDescription);
	}
	[Guid("2000B0BD-ECAA-4BD2-8294-92CE2AD96249")]
	[ComImport]
	[TypeLibType(TypeLibTypeFlags.FOleAutomation | TypeLibTypeFlags.FNonExtensible)]
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown)]
	public interface _ISignatureDeviceInternal
	{
		/// <summary>
		/// The descriptor comes back as a raw IntPtr. The runtime neither interprets nor frees it,
		/// so its layout and lifetime are settled entirely by the native side for the given process
		/// id.
		/// </summary>
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void GetDeviceDescriptor([In] uint processId, out IntPtr lpDevice);
	}
	/// <summary>
	/// Dispatch-only event sink for the device list. The changed list itself is passed as sender,
	/// so a handler can read the current devices and Count from it directly.
	/// </summary>
	[Guid("2000FC61-DB99-4558-B8EE-325984A909E5")]
	[TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible)]
	[ComImport]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface _ISignatureDeviceListEvents
	{
		[DispId(2305)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void OnSignatureDeviceListChanged([In][MarshalAs(UnmanagedType.Interface)] ISignatureDeviceList sender);
	}
}
