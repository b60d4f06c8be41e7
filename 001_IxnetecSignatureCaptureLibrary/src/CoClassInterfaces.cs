/*
 * Declares the COM interfaces through which managed code creates and drives the signature capture,
 * capture window and hash objects. Each coclass interface joins its default interface to the class
 * that is instantiated. The capture window's interface also carries its COM source events as .NET
 * events: the event interface names _ICaptureWindowEvents as the source and its provider as the
 * type that connects handlers. CaptureWindowClass declares the same four events with
 * runtime-supplied accessors.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace IxnetecSignatureCaptureLibrary
{
	/// <summary>
	/// Coclass interfaces, as a type-library import defines them: each names its default
	/// interface's IID and the class that "new" creates.
	/// </summary>
	[ComImport]
	[Guid("2000331B-439D-449F-A235-F95F64047D08")]
	[CoClass(typeof(SignatureCaptureClass))]
	public interface SignatureCapture : ISignatureCapture
	{
	}

	/// <summary>
	/// CaptureWindow also inherits the event interface, so code holding it can subscribe to OnClose
	/// and the others without casting to the class.
	/// </summary>
	[ComImport]
	[Guid("20006801-87B8-4885-A9B6-01530591C410")]
	[CoClass(typeof(CaptureWindowClass))]
	public interface CaptureWindow : ICaptureWindow, _ICaptureWindowEvents_Event
	{
	}

	[ComImport]
	[Guid("2000F264-65C0-45B0-84AA-D8BC4CFED464")]
	[CoClass(typeof(HashClass))]
	public interface Hash : IHash
	{
	}

	/// <summary>
	/// ComVisible(false) keeps this managed-only interface out of COM, and FHidden marks it hidden
	/// in the type library.
	/// </summary>
	[ComVisible(false)]
	[TypeLibType(TypeLibTypeFlags.FHidden)]
	[ComEventInterface(typeof(_ICaptureWindowEvents), typeof(_ICaptureWindowEvents_EventProvider))]
	public interface _ICaptureWindowEvents_Event
	{
		event _ICaptureWindowEvents_OnSignatureStartedEventHandler OnSignatureStarted;
		event _ICaptureWindowEvents_OnButtonClickEventHandler OnButtonClick;
		event _ICaptureWindowEvents_OnErrorEventHandler OnError;
		event _ICaptureWindowEvents_OnCloseEventHandler OnClose;
	}

	/// <summary>The capture window's events, routed by the runtime through the event provider.</summary>
	public partial class CaptureWindowClass
	{
		/// <summary>
		/// These events have no body here; InternalCall leaves the add and remove accessors to the
		/// runtime.
		/// </summary>
		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _ICaptureWindowEvents_OnSignatureStartedEventHandler OnSignatureStarted;
		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _ICaptureWindowEvents_OnButtonClickEventHandler OnButtonClick;
		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _ICaptureWindowEvents_OnErrorEventHandler OnError;
		[method: MethodImpl(MethodImplOptions.InternalCall)]
		public virtual extern event _ICaptureWindowEvents_OnCloseEventHandler OnClose;
	}
}
