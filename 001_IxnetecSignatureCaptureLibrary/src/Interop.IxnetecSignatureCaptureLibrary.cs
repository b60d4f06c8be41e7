/*
 * Declares the managed side of a COM signature-capture library: a capture-window coclass, a hash
 * coclass, their dual interfaces, the enums they exchange, and the plumbing that turns the
 * window's COM connection-point events into .NET events. Calls on the coclasses are forwarded by
 * the runtime to the COM object and dispatched by the numbers in the DispId enum. Adding a handler
 * to one of the four events makes the event provider find the source's connection point on first
 * use, wrap the delegate in a new sink helper and Advise that sink, keeping its cookie. The COM
 * object then calls the sink's methods, which forward to the stored delegate. Removing a handler
 * Unadvises the matching sink, and removing the last one releases the connection point so the next
 * add starts over.
 */
namespace IxnetecSignatureCaptureLibrary {
    using System;
    using System.Collections;
    using System.Runtime.CompilerServices;
    using System.Runtime.InteropServices;

    /// <summary>
    /// Receives callbacks from the COM event source; ClassInterfaceType.None keeps the runtime from
    /// generating a class interface, so COM sees only the events interface this class implements.
    /// </summary>
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FHidden)]
    public sealed class _ICaptureWindowEvents_SinkHelper : _ICaptureWindowEvents {
        /// <summary>
        /// A sink carries exactly one handler: the provider fills one of these four fields and the
        /// rest stay null, so a sink advised for one event ignores the other three callbacks.
        /// </summary>
        public _ICaptureWindowEvents_OnSignatureStartedEventHandler m_OnSignatureStartedDelegate;
        public _ICaptureWindowEvents_OnButtonClickEventHandler m_OnButtonClickDelegate;
        public _ICaptureWindowEvents_OnErrorEventHandler m_OnErrorDelegate;
        public _ICaptureWindowEvents_OnCloseEventHandler m_OnCloseDelegate;
        /// <summary>
        /// Cookie returned by IConnectionPoint.Advise; it is 0 until the provider advises this sink
        /// and is the only key Unadvise accepts to disconnect it.
        /// </summary>
        public int m_dwCookie;
        /// <summary>
        /// Called by the COM source when a signature starts. Every advised sink receives every
        /// callback, so the null test makes sinks registered for other events do nothing here.
        /// </summary>
        public void OnSignatureStarted(CaptureWindow sender)
        {
            if (this.m_OnSignatureStartedDelegate != null)
            {
                this.m_OnSignatureStartedDelegate(sender);
                return;
            }
        } /* OnSignatureStarted */
        /// <summary>
        /// Forwards the button identifier reported by the window unchanged; the values are those of
        /// the ButtonId enum, such as 2 for Cancel.
        /// </summary>
        public void OnButtonClick(CaptureWindow sender, ButtonId ButtonId)
        {
            if (this.m_OnButtonClickDelegate != null)
            {
                this.m_OnButtonClickDelegate(sender, ButtonId);
                return;
            }
        } /* OnButtonClick */
        /// <summary>
        /// Forwards the error kind and its text; errorType holds a CaptureResult value such as
        /// CaptureResult_PadError, not a separate error enum.
        /// </summary>
        public void OnError(CaptureWindow sender, CaptureResult errorType, string description)
        {
            if (this.m_OnErrorDelegate != null)
            {
                this.m_OnErrorDelegate(sender, errorType, description);
                return;
            }
        } /* OnError */
        /// <summary>
        /// Forwards the final result of the capture together with an error description when the
        /// window closes.
        /// </summary>
        public void OnClose(CaptureWindow sender, CaptureResult Result, string errorDescription)
        {
            if (this.m_OnCloseDelegate != null)
            {
                this.m_OnCloseDelegate(sender, Result, errorDescription);
                return;
            }
        } /* OnClose */
        /// <summary>
        /// Internal so that only the provider creates sinks; the explicit resets leave a fresh sink
        /// with no handler and cookie 0 until the provider fills it in.
        /// </summary>
        internal _ICaptureWindowEvents_SinkHelper()
        {
            this.m_dwCookie = 0;
            this.m_OnSignatureStartedDelegate = null;
            this.m_OnButtonClickDelegate = null;
            this.m_OnErrorDelegate = null;
            this.m_OnCloseDelegate = null;
        } /* _ICaptureWindowEvents_SinkHelper */
    }

    internal sealed partial class _ICaptureWindowEvents_EventProvider : _ICaptureWindowEvents_Event, IDisposable {
        /// <summary>
        /// The event source cast to IConnectionPointContainer in the constructor; it is kept for
        /// the object's whole life so Init can find the connection point again after a full
        /// teardown.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;
        /// <summary>
        /// Sinks currently advised, one per added handler. It is null before the first add and
        /// again after the last remove, which is why remove checks it first.
        /// </summary>
        private ArrayList m_aEventSinkHelpers;
        /// <summary>
        /// The connection point for the window's events interface; null means not yet found or
        /// already released, and add uses that to decide whether to call Init.
        /// </summary>
        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;
        /// <summary>
        /// Finds the events connection point and starts an empty sink list. If FindConnectionPoint
        /// fails, its failing HRESULT surfaces as an exception before either field is set, so the
        /// provider stays uninitialized and the next add tries again.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint;
            // Interface identifier of the events interface, given as its 16 raw bytes in the
            // layout the Guid(byte[]) constructor expects.
            Guid eventsIid = new Guid(new byte[]{ 
                    0xF9,
                    0x7D,
                    0x00,
                    0x20,
                    0x5F,
                    0x8A,
                    0x84,
                    0x48,
                    0xB3,
                    0x9C,
                    0xDC,
                    0x46,
                    0xE6,
                    0x83,
                    0x1D,
                    0xD0});
            // The container matches by IID, so the Guid must name exactly the source interface the
            // COM object fires on.
            this.m_ConnectionPointContainer.FindConnectionPoint(ref eventsIid, out connectionPoint);
            this.m_ConnectionPoint = connectionPoint;
            // A new list here means any sinks from before a release are gone and start-over is
            // clean.
            this.m_aEventSinkHelpers = new ArrayList();
        }
        /// <summary>
        /// Each add creates and advises its own sink, so adding the same delegate twice produces
        /// two sinks and two calls per event.
        /// </summary>
        public event _ICaptureWindowEvents_OnSignatureStartedEventHandler OnSignatureStarted
        {
            add
            {
                _ICaptureWindowEvents_SinkHelper sink;
                int cookie;
                // Add and remove for all four events lock the same provider instance, so the lazy
                // Init, the Advise and the list update never interleave with another thread's add
                // or remove.
                lock (this)
                {
                    // The first handler of any of the four events triggers Init; later adds reuse
                    // the same connection point.
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    } /* if */
                    sink = new _ICaptureWindowEvents_SinkHelper();
                    // Advise comes before the delegate and the list entry, so if it throws,
                    // nothing is recorded and the sink is dropped.
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    sink.m_OnSignatureStartedDelegate = value;
                    // Listing the sink is what lets a later remove find it by delegate and
                    // Unadvise it by cookie.
                    this.m_aEventSinkHelpers.Add(sink);
                }
            }
            // Removes one registration of value: the first sink whose delegate for this event is
            // equal to it. An unknown delegate, or a call before any add, leaves everything
            // unchanged.
            remove
            {
                int count;
                int index;
                _ICaptureWindowEvents_SinkHelper sink;
                lock (this)
                {
                    {
                        // The list is null before the first add and after the last remove, so this
                        // test turns those removes into no-ops.
                        if ((null != this.m_aEventSinkHelpers))
                        {
                            count = this.m_aEventSinkHelpers.Count;
                            // count is taken once before the loop; this is sound only because the
                            // loop breaks right after the single RemoveAt.
                            for (index = 0; (index < count); index = (index + 1))
                            {
                                sink = ((_ICaptureWindowEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                // Delegate equality compares the target and method, so a new
                                // delegate built from the same instance method matches the one
                                // that was added.
                                if (((sink.m_OnSignatureStartedDelegate != null) 
                                            && sink.m_OnSignatureStartedDelegate.Equals(value)))
                                {
                                    // The entry leaves the list before Unadvise, so if Unadvise
                                    // throws, the list no longer refers to that sink.
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                    // count is the size before removal, so count <= 1 means the
                                    // list is now empty: with one handler, count is 1 and the
                                    // connection point is released; with two, count is 2 and it is
                                    // kept for the other sink.
                                    if ((count <= 1))
                                    {
                                        // Releasing the runtime wrapper and nulling both fields
                                        // returns the provider to its initial state, so the next
                                        // add of any event runs Init again.
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    } /* if */
                                    break;
                                } /* if */
                            } /* for */
                        } /* if */
                    }
                }
            }
        } /* OnSignatureStarted */
        /// <summary>
        /// Same add and remove scheme as OnSignatureStarted, using the button-click delegate field
        /// of each sink.
        /// </summary>
        public event _ICaptureWindowEvents_OnButtonClickEventHandler OnButtonClick
        {
            add
            {
                _ICaptureWindowEvents_SinkHelper sink;
                int cookie;
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    } /* if */
                    sink = new _ICaptureWindowEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    // Only the button-click slot is set, so this sink forwards OnButtonClick and
                    // ignores the other three callbacks.
                    sink.m_OnButtonClickDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                int count;
                int index;
                _ICaptureWindowEvents_SinkHelper sink;
                lock (this)
                {
                    {
                        if ((null != this.m_aEventSinkHelpers))
                        {
                            count = this.m_aEventSinkHelpers.Count;
                            for (index = 0; (index < count); index = (index + 1))
                            {
                                sink = ((_ICaptureWindowEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((sink.m_OnButtonClickDelegate != null) 
                                            && sink.m_OnButtonClickDelegate.Equals(value)))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                    // As above, count is the pre-removal size, so release happens
                                    // only when this was the last sink of any event.
                                    if ((count <= 1))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    } /* if */
                                    break;
                                } /* if */
                            } /* for */
                        } /* if */
                    }
                }
            }
        } /* OnButtonClick */
        /// <summary>
        /// Same scheme again for error notifications; the sink list is shared with the other
        /// events, so an error handler keeps the connection point alive on its own.
        /// </summary>
        public event _ICaptureWindowEvents_OnErrorEventHandler OnError
        {
            add
            {
                _ICaptureWindowEvents_SinkHelper sink;
                int cookie;
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    } /* if */
                    sink = new _ICaptureWindowEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    // Only the error slot is set on this sink.
                    sink.m_OnErrorDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                int count;
                int index;
                _ICaptureWindowEvents_SinkHelper sink;
                lock (this)
                {
                    {
                        if ((null != this.m_aEventSinkHelpers))
                        {
                            count = this.m_aEventSinkHelpers.Count;
                            for (index = 0; (index < count); index = (index + 1))
                            {
                                sink = ((_ICaptureWindowEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((sink.m_OnErrorDelegate != null) 
                                            && sink.m_OnErrorDelegate.Equals(value)))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                    // Release depends on the total number of sinks, not the number
                                    // of error handlers.
                                    if ((count <= 1))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    } /* if */
                                    break;
                                } /* if */
                            } /* for */
                        } /* if */
                    }
                }
            }
        } /* OnError */
        /// <summary>
        /// Same scheme for the close notification, which carries the final CaptureResult.
        /// </summary>
        public event _ICaptureWindowEvents_OnCloseEventHandler OnClose
        {
            add
            {
                _ICaptureWindowEvents_SinkHelper sink;
                int cookie;
                lock (this)
                {
                    if ((this.m_ConnectionPoint == null))
                    {
                        this.Init();
                    } /* if */
                    sink = new _ICaptureWindowEvents_SinkHelper();
                    this.m_ConnectionPoint.Advise(sink, out cookie);
                    sink.m_dwCookie = cookie;
                    // Only the close slot is set on this sink.
                    sink.m_OnCloseDelegate = value;
                    this.m_aEventSinkHelpers.Add(sink);
                }
            }
            remove
            {
                int count;
                int index;
                _ICaptureWindowEvents_SinkHelper sink;
                lock (this)
                {
                    {
                        if ((null != this.m_aEventSinkHelpers))
                        {
                            count = this.m_aEventSinkHelpers.Count;
                            for (index = 0; (index < count); index = (index + 1))
                            {
                                sink = ((_ICaptureWindowEvents_SinkHelper)(this.m_aEventSinkHelpers[index]));
                                if (((sink.m_OnCloseDelegate != null) 
                                            && sink.m_OnCloseDelegate.Equals(value)))
                                {
                                    this.m_aEventSinkHelpers.RemoveAt(index);
                                    this.m_ConnectionPoint.Unadvise(sink.m_dwCookie);
                                    // The connection point is released only when this was the last
                                    // remaining sink.
                                    if ((count <= 1))
                                    {
                                        System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                        this.m_ConnectionPoint = null;
                                        this.m_aEventSinkHelpers = null;
                                    } /* if */
                                    break;
                                } /* if */
                            } /* for */
                        } /* if */
                    }
                }
            }
        } /* OnClose */
        /// <summary>
        /// Casting a COM object to IConnectionPointContainer queries it for that interface; a
        /// source that does not implement it throws InvalidCastException here. No connection is
        /// made until the first handler is added.
        /// </summary>
        public _ICaptureWindowEvents_EventProvider(object eventSource) {
            this.m_ConnectionPointContainer = ((System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)(eventSource));
        } /* _ICaptureWindowEvents_EventProvider */
        /// <summary>
        /// Runs this instance's Finalize at once, then suppresses the collector's later finalizer
        /// call so that it does not run a second time.
        /// </summary>
        public void Dispose()
        {
            // Invoking object.Finalize through reflection uses virtual dispatch, so the most
            // derived override on this instance is the one that runs.
            typeof(object).GetMethod("Finalize", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(this, null);
            System.GC.SuppressFinalize(this);
        } /* Dispose */
    }
    /// <summary>
    /// Dual interface of the capture window. The FDual flag exposes it both by vtable and through
    /// IDispatch, and DispId gives each member's dispatch number.
    /// </summary>
    [ComImport()]
    [Guid("20006801-87B8-4885-A9B6-01530591C410")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface ICaptureWindow {
        /// <summary>
        /// Simulates a press of the given button on the capture window.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_FireClick)))]
        void FireClick([In()] ButtonId ButtonId);
        /// <summary>
        /// Returns the signature as a VARIANT in the requested storage form. When the two optional
        /// arguments are omitted, encryption defaults to EncryptionType_None and no key is passed.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetSignature)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetSignature(
                    [In()] SignatureStorageType storageType, 
                    [Optional()] [In()] [DefaultParameterValue(EncryptionType.EncryptionType_None)] EncryptionType EncryptionType, 
                    [Optional()] [In()] [MarshalAs(UnmanagedType.Struct)] object encryptionKey);
        /// <summary>
        /// Reports the current state through out parameters: a CaptureResult such as
        /// CaptureResult_Pending, and a BSTR description.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetStatus)))]
        void GetStatus(out CaptureResult CaptureResult, [MarshalAs(UnmanagedType.BStr)] out string errorDescription);
        /// <summary>
        /// Hidden from type-library browsers; reads a named setting as a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetProperty)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key);
        /// <summary>
        /// Hidden counterpart of GetProperty that writes a named setting from a VARIANT.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_CaptureWindow_SetProperty)))]
        void SetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
    }
    /// <summary>
    /// Dual interface of a hash object: data is fed with Add, the state is reset with Clear, and
    /// SetHash supplies a hash of a chosen HashType directly.
    /// </summary>
    [ComImport()]
    [Guid("2000F264-65C0-45B0-84AA-D8BC4CFED464")]
    [TypeLibType(TypeLibTypeFlags.FDispatchable | TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDual)]
    public interface IHash {
        /// <summary>
        /// Data arrives as a VARIANT, so the accepted shapes are decided by the COM object, not by
        /// this declaration.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_Add)))]
        void Add([In()] [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_Clear)))]
        void Clear();
        /// <summary>
        /// The HashType argument says which algorithm produced Data, for example HashType_SHA256
        /// (4).
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_SetHash)))]
        void SetHash([In()] HashType HashType, [In()] [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_Hash_GetProperty)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        object GetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_Hash_SetProperty)))]
        void SetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
    }
    [ComImport()]
    [Guid("20006EEA-AC03-486F-9C75-600F1BF157C7")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    [ComSourceInterfaces("IxnetecSignatureCaptureLibrary._ICaptureWindowEvents\0\0")]
    public partial class CaptureWindowClass : ICaptureWindow, CaptureWindow, _ICaptureWindowEvents_Event {
        /// <summary>
        /// Creatable coclass of the capture window. ComSourceInterfaces names the events interface,
        /// in a list ending with a double null, and implementing the event interface lets the
        /// runtime route event add and remove to the connection-point provider. Each extern method
        /// is implemented by the runtime, which forwards the call to the COM object.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_FireClick)))]
        public virtual extern void FireClick([In()] ButtonId ButtonId);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetSignature)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetSignature(
                    [In()] SignatureStorageType storageType, 
                    [Optional()] [In()] [DefaultParameterValue(EncryptionType.EncryptionType_None)] EncryptionType EncryptionType, 
                    [Optional()] [In()] [MarshalAs(UnmanagedType.Struct)] object encryptionKey);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetStatus)))]
        public virtual extern void GetStatus(out CaptureResult CaptureResult, [MarshalAs(UnmanagedType.BStr)] out string errorDescription);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_CaptureWindow_GetProperty)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_CaptureWindow_SetProperty)))]
        public virtual extern void SetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
    }
    /// <summary>
    /// Creatable coclass of the hash object; it declares no event source, so it needs no sink or
    /// provider.
    /// </summary>
    [ComImport()]
    [Guid("2000BD46-6470-46BF-8825-523FD8A8FD37")]
    [ClassInterface(ClassInterfaceType.None)]
    [TypeLibType(TypeLibTypeFlags.FCanCreate)]
    public class HashClass : IHash, Hash {
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_Add)))]
        public virtual extern void Add([In()] [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_Clear)))]
        public virtual extern void Clear();
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(((int)(DispId.DispId_Hash_SetHash)))]
        public virtual extern void SetHash([In()] HashType HashType, [In()] [MarshalAs(UnmanagedType.Struct)] object Data);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_Hash_GetProperty)))]
        [return: MarshalAs(UnmanagedType.Struct)]
        public virtual extern object GetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key);
        [MethodImpl(MethodImplOptions.InternalCall)]
        [TypeLibFunc(TypeLibFuncFlags.FHidden)]
        [DispId(((int)(DispId.DispId_Hash_SetProperty)))]
        public virtual extern void SetProperty([In()] [MarshalAs(UnmanagedType.BStr)] string Key, [In()] [MarshalAs(UnmanagedType.Struct)] object Value);
    }
    /// <summary>
    /// Buttons of the capture window, used by FireClick and by the OnButtonClick callback.
    /// </summary>
    public enum ButtonId {
        ButtonId_Ok = 0,
        ButtonId_Clear = 1,
        ButtonId_Cancel = 2,
        ButtonId_Previous = 3,
        ButtonId_Next = 4,
    }
    /// <summary>
    /// Capture states and outcomes from GetStatus, OnError and OnClose; 0 is Invalid, 1 means still
    /// in progress, and 6 and above are failure kinds.
    /// </summary>
    public enum CaptureResult {
        CaptureResult_Invalid = 0,
        CaptureResult_Pending = 1,
        CaptureResult_Cancelled = 2,
        CaptureResult_Success = 3,
        CaptureResult_Next = 4,
        CaptureResult_Prev = 5,
        CaptureResult_PadDisconnect = 6,
        CaptureResult_PadError = 7,
        CaptureResult_LicenseError = 8,
        CaptureResult_OtherError = 9,
    }
    /// <summary>
    /// Only the invalid value is defined.
    /// </summary>
    public enum DeviceFlags {
        DeviceFlag_Invalid = 0,
    }
    /// <summary>
    /// Device kinds; -1 marks an invalid value, kept apart from 0, which means no device.
    /// </summary>
    public enum DeviceType {
        DeviceType_Invalid = -1,
        DeviceType_None = 0,
        DeviceType_Opaque = 1,
        DeviceType_Integrated = 2,
        DeviceType_Discrete = 3,
    }
    /// <summary>
    /// Dispatch numbers in blocks of 256 per interface: members start at block + 1 and
    /// GetProperty/SetProperty sit at block + 0xF1/0xF2. For example, the capture window block is
    /// 0x600, so FireClick is 0x601 = 1537 and GetProperty is 0x6F1 = 1777.
    /// </summary>
    public enum DispId {
        DispId_SignatureDevice_Handle = 257,
        DispId_SignatureDevice_Name = 258,
        DispId_SignatureDevice_Driver = 259,
        DispId_SignatureDevice_Transport = 260,
        DispId_SignatureDevice_Type = 261,
        DispId_SignatureDevice_Flags = 262,
        DispId_SignatureDevice_SerialNumber = 263,
        DispId_SignatureDevice_LicenseStatus = 264,
        DispId_SignatureDevice_License = 497,
        DispId_SignatureDevice_GetProperty = 498,
        DispId_SignatureDevice_SetProperty = 499,
        DispId_Configuration_GetValue = 513,
        DispId_Configuration_SetValue = 514,
        DispId_Configuration_HasValue = 515,
        DispId_Configuration_RemoveValue = 516,
        DispId_Configuration_Parse = 517,
        DispId_Configuration_Read = 518,
        DispId_Configuration_Reset = 519,
        DispId_Configuration_GetProperty = 753,
        DispId_Configuration_SetProperty = 754,
        DispId_SignatureDeviceList_Count = 769,
        DispId_SignatureCapture_Configuration = 1025,
        DispId_SignatureCapture_License = 1026,
        DispId_SignatureCapture_GetDeviceList = 1027,
        DispId_SignatureCapture_CreateCaptureWindow = 1028,
        DispId_SignatureCapture_GetProperty = 1265,
        DispId_SignatureCapture_SetProperty = 1266,
        /// <summary>
        /// Numbers of the events-interface callbacks that the sink helper's methods receive, block
        /// 0x500.
        /// </summary>
        DispId_CaptureWindowEvents_OnSignatureStarted = 1281,
        DispId_CaptureWindowEvents_OnButtonClick = 1282,
        DispId_CaptureWindowEvents_OnError = 1283,
        DispId_CaptureWindowEvents_OnClose = 1284,
        /// <summary>
        /// The numbers used by the DispId attributes on ICaptureWindow and CaptureWindowClass.
        /// </summary>
        DispId_CaptureWindow_FireClick = 1537,
        DispId_CaptureWindow_GetSignature = 1538,
        DispId_CaptureWindow_GetStatus = 1539,
        DispId_CaptureWindow_GetProperty = 1777,
        DispId_CaptureWindow_SetProperty = 1778,
        DispId_License_Status = 1793,
        DispId_License_Add = 1794,
        DispId_License_Clear = 1795,
        DispId_License_GetProperty = 2033,
        DispId_License_SetProperty = 2034,
        DispId_Hash_Type = 2049,
        DispId_Hash_Hash = 2050,
        DispId_Hash_Add = 2051,
        DispId_Hash_Clear = 2052,
        DispId_Hash_SetHash = 2053,
        DispId_Hash_GetProperty = 2289,
        DispId_Hash_SetProperty = 2290,
        DispId_SignatureDeviceListEvents_OnSignatureDeviceListChanged = 2305,
    }
    /// <summary>
    /// Encryption choices for GetSignature; None is also the value used when the argument is
    /// omitted.
    /// </summary>
    public enum EncryptionType {
        EncryptionType_None = 0,
        EncryptionType_Symmetric = 1,
        EncryptionType_PublicKey = 2,
    }
    /// <summary>
    /// Hash algorithms, with 0 meaning none; the values are passed to SetHash.
    /// </summary>
    public enum HashType {
        HashType_None = 0,
        HashType_MD5 = 1,
        HashType_SHA1 = 2,
        HashType_SHA224 = 3,
        HashType_SHA256 = 4,
        HashType_SHA384 = 5,
        HashType_SHA512 = 6,
    }
}
