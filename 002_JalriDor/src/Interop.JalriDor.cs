/*
 * Declares COM interfaces that let .NET code talk to an unmanaged control. Two dispatch-only
 * interfaces carry events and errors out of the control. A dual interface renders the control into
 * a device context and registers a callback sink, which is declared next. The last interface feeds
 * events and errors back in. ComImport with a fixed Guid binds each declaration to an existing COM
 * interface instead of defining a new one.
 */
namespace JalriDor
{
    using System;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Calls arrive through IDispatch::Invoke, so DispId, not method order, selects the member.
    /// </summary>
    [ComImport, Guid("28086C7E-1500-48E1-A02C-4046EB99A9F9"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IWizCtlEvents
    {
        /// <summary>
        /// EventType is marshalled as a VARIANT, so the handler receives a boxed value and must
        /// check its type.
        /// </summary>
        [PreserveSig, DispId(1)]
        void PadEvent([In, MarshalAs(UnmanagedType.IDispatch)] object WizCtl, [In, MarshalAs(UnmanagedType.BStr)] string Id, [In, MarshalAs(UnmanagedType.Struct)] object EventType);
    }

    /// <summary>
    /// Adds PadError at DispId 2, while PadEvent keeps DispId 1 so both event sets match.
    /// </summary>
    [ComImport, Guid("E6B0EFD5-7977-4E42-B528-71F98711CE92"), TypeLibType(TypeLibTypeFlags.FDispatchable), InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _IWizCtlEvents2
    {
        [PreserveSig, DispId(1)]
        void PadEvent([In, MarshalAs(UnmanagedType.IDispatch)] object WizCtl, [In, MarshalAs(UnmanagedType.BStr)] string Id, [In, MarshalAs(UnmanagedType.Struct)] object EventType);
        [PreserveSig, DispId(2)]
        void PadError([In, MarshalAs(UnmanagedType.IDispatch)] object WizCtl, [In, MarshalAs(UnmanagedType.BStr)] string Message);
    }

    /// <summary>
    /// In a dual interface, the declaration order sets the vtable slots after IDispatch, so members
    /// must not be reordered.
    /// </summary>
    [ComImport, TypeLibType(TypeLibTypeFlags.FOleAutomation), InterfaceType(ComInterfaceType.InterfaceIsDual), Guid("3EF91684-997C-4E0F-9642-6A2D1B217533")]
    public interface _IWizCtlFirefox
    {
        void Render([In] int hDC, [In] int Left, [In] int Top, [In] int Right, [In] int Bottom);
        void SetNotify([In, MarshalAs(UnmanagedType.Interface)] _IWizCtlFirefoxNotify Notify);
        void OnBeforeNavigate();
        void SetWindow([In] int hWnd, [In] int hDC);
    }

    [ComImport, Guid("1C44A99A-0E97-4A8B-BFEF-F7563E9AD6BD"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    public interface _IWizCtlFirefoxNotify
    {
        /// <summary>
        /// Must stay in this order for the same vtable reason.
        /// </summary>
        void Notify([In] short what);
        void OnPosRectChange([In] int Left, [In] int Top, [In] int Right, [In] int Bottom);
        /// <summary>
        /// Returns the handle through an out parameter.
        /// </summary>
        void GetDC(out int phDC);
        void handleEvent([In, MarshalAs(UnmanagedType.BStr)] string Id, [In, MarshalAs(UnmanagedType.Struct)] object EvType);
    }

    [ComImport, Guid("96DDB125-42A8-4564-92DD-5C24C5944263"), InterfaceType(ComInterfaceType.InterfaceIsDual), TypeLibType(TypeLibTypeFlags.FOleAutomation)]
    public interface _IWizCtlInternal2
    {
        /// <summary>
        /// Id is an int here, unlike the BSTR Id in the sink's handleEvent.
        /// </summary>
        void handleEvent([In] int Id, [In, MarshalAs(UnmanagedType.Struct)] object EvType);
        void handleError([In, MarshalAs(UnmanagedType.BStr)] string what);
    }
}
