/*
 * Interop glue. It keeps a managed ICallback reachable behind a native pointer slot through a
 * GCHandle, measures strings for MultiByteToWideChar, and manages native string buffers with gzv
 * and gzx. It also supplies iterator, comparison, exchange and sizing helpers for byte, sbyte and
 * PenData storage. edj must fill a callback slot before edh reads it, and edi frees the handle and
 * zeroes the slot. ehj, ehs and eju share one sizing rule: 4096 bytes or more go to emu, smaller
 * nonzero sizes to @new, and zero gives null.
 */
using System;
using CytaDex.sd.InkEngine.InkEnginePDF;

internal unsafe partial class Module1
{
  /// <summary>
  /// The placement form returns _Where; nothing is allocated and the size and tag are ignored.
  /// </summary>
  internal static void* @new (ulong __unnamed000, void* _Where, z.__clr_placement_new_t __unnamed002)
  {
    return _Where;
  }

  internal static void* @new (ulong _Size, void* _Where)
  {
    return _Where;
  }

  internal static void dzy (std.exception_ptr* a)
  {
    // Releases the exception pointer; dzz copies one into a and returns a so assignments can be
    // chained.
    __ExceptionPtrDestroy((void*) a);
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal static std.exception_ptr* dzz (std.exception_ptr* a, std.exception_ptr* _Rhs)
  {
    __ExceptionPtrCopy((void*) a, (void*) _Rhs);
    return a;
  }

  internal static long eae ()
  {
    return long.MaxValue;
  }

  internal static void* eaf (ulong _Bytes)
  {
    // Goes straight to @new, without the 4096-byte split that eju applies.
    return @new(_Bytes);
  }
  
  internal static void eah (std._Container_base0* a)
  {
  }

  internal static void eai (std._Container_base0* a, std._Container_base0* A_0)
  {
  }

  internal static void eaj (std._Container_base0* a, std._Fake_allocator* A_0)
  {
  }

  internal static void eak (std._Iterator_base0* a, void* A_0)
  {
  }

  /// <summary>
  /// Assignment copies only the 8-byte field from _Right and returns a.
  /// </summary>
  internal static std._Iterator_base12* eam (std._Iterator_base12* a, std._Iterator_base12* _Right)
  {
    *(long*) a = (*(long*) _Right);
    return a;
  }

  internal static std._Fake_proxy_ptr_impl* ean (std._Fake_proxy_ptr_impl* a, std._Fake_allocator* A_0, std._Container_base0* A_1)
  {
    return a;
  }

  internal static void eao (std._Fake_proxy_ptr_impl* a)
  {
  }

  [System.Runtime.CompilerServices.SpecialName]
  internal static std.fn* ebu (std.fn* a, std.fn* A_0)
  {
    return a;
  }

  internal static void ebv (std.fq* a)
  {
    efg((std.hn*) a);
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool ecb (ICallback* a)
  {
    // Returns true whatever a points to.
    return 1 != 0;
  }

  internal static AxisScale.Units ecf (AxisScale* a)
  {
    // The first int of the AxisScale is read as its Units value; no range check is made, so any
    // int passes through.
    return (AxisScale.Units) (*(int*) a);
  }

  internal static ulong ecu (sbyte* _str, ulong _count)
  {
    // MultiByteToWideChar takes an int length, so counts above int.MaxValue are rejected before
    // the cast below.
    if (_count > 0x7fffffff)
      throw new System.ArgumentOutOfRangeException("Size of string exceeds INT_MAX.");

    // Code page 3 is CP_THREADACP, the thread's ANSI code page. A null output buffer with size 0
    // makes the call return only the number of wide chars needed.
    ulong bytecount = (ulong) MultiByteToWideChar(3u, 0u, _str, (int) (_count), null, 0);
    // Zero is treated as a failure only when there was input; an empty string gives 0 and passes.
    if (bytecount == 0 && _count != 0)
      throw new System.ArgumentException("Conversion from MultiByte to WideChar failed.  Please check the content of the string and/or locale settings.");

    // Adds one for the terminating null: 5 input bytes that become 5 chars give 6.
    return bytecount + 1U;
  }

  [System.Security.SecuritySafeCritical]
  internal static CytaDex.Interop.InkEnginePDF.ICallback edh (gg* a)
  { 
    // The slot holds a GCHandle as an IntPtr, and the explicit cast rebuilds the handle. The slot
    // must be filled by edj and not yet cleared by edi.
    var target = new System.IntPtr(*(long*) a);
    var gch = (System.Runtime.InteropServices.GCHandle) target;
    return (CytaDex.Interop.InkEnginePDF.ICallback) (gch.Target);
  }

  [System.Security.SecurityCritical]
  [System.Diagnostics.DebuggerStepThrough]
  internal static void edi (gg* a)
  {
    var target = new System.IntPtr(*(long*) a);
    var gch = (System.Runtime.InteropServices.GCHandle) target;

    // Freeing the handle lets the callback be collected; zeroing the slot afterwards marks it
    // empty.
    gch.Free();
    *(long*) a = 0L;
  }

  internal static gg* edj (gg* a, CytaDex.Interop.InkEnginePDF.ICallback t)
  {
    // Alloc with the default handle type keeps t reachable until edi frees it; the handle's value
    // goes into the first pointer slot.
    var target = (System.IntPtr) (System.Runtime.InteropServices.GCHandle.Alloc(t));
    *(void**) a = target.ToPointer();
    return a;
  }

  /// <summary>
  /// Copies the start pointer of a into iterator b.
  /// </summary>
  internal static std.dv* edl (std.gc* a, std.dv* b)
  {
    *(long*) b = *(long*) a;
    return b;
  }

  internal static void edm (std.gc* a, PenData* _Val)
  {
    edn(a, _Val);
  }

  internal static void edp (std.gc* a)
  {
    efb(a);
  }
  
  internal static sbyte* edr (msclr.interop.details.gh* a)
  {
    // Returns the buffer and nulls the field, so ownership moves to the caller and the field no
    // longer refers to it.
    var b = *(sbyte**) a;
    *(sbyte**) a = null;
    return b;
  }

  internal static sbyte* eds (msclr.interop.details.gh* a)
  {
    return *(sbyte**) a;
  }
  
  internal static void edt (msclr.interop.details.gh* a)
  {
    // Passes whatever pointer the field holds to gzx.
    gzx(*(void**) a);

  }

  /// <summary>
  /// Stores the block gzv returns for _size bytes in the first field.
  /// </summary>
  internal static msclr.interop.details.gh* edu (msclr.interop.details.gh* a, ulong _size)
  {
    *(void**) a = gzv(_size);
    
    return a;
  }

  internal static char* edv (msclr.interop.details.gi* a)
  {
    return *(char**) a;
  }

  internal static void edw (msclr.interop.details.gi* a)
  {
    gzx(*(void**) a);
  }

  internal static msclr.interop.details.gi* edx (msclr.interop.details.gi* a, ulong _size)
  {
    // Converts a char count to bytes at 2 per char: 10 chars give 20 bytes. Above
    // 0x7fffffffffffffff the product would wrap, so ulong.MaxValue is requested instead.
    var sizer = _size > 0x7fffffffffffffff? ulong.MaxValue: (_size * 2);
    *(void**) a = gzv(sizer);

    return a;
  }

  internal static void edy (std.gl* a)
  {
    efc(a);
  }

  internal static void eeg (std.hn* a)
  {
    efg(a);
  }

  internal static std.dk* eek (std.gd* a, std.dk* b)
  {
    *(long*) b = *(long*) a;
    return b;
  }

  internal static void eel (std.gd* a)
  {
    eft(a);
  }

  internal static std.hu* een (std.hu* a)
  {
    return a;
  }

  internal static std.dv* eeu (std.dv* a, PenData* A_0, std._Container_base0* A_1)
  {
    *(PenData**) a = A_0;
    return a;
  }

  internal static std.dk* eev (std.dk* a, byte* A_0, std._Container_base0* A_1)
  {
    *(byte**) a = A_0;
    return a;
  }

  internal static void eew (std.ic* a)
  {
  }

  internal static void eex (std.ii* a)
  {
  }

  internal static std.io* eey (std.io* a, PenData* _Parg, std._Container_base0* _Pvector)
  {
    *(PenData**) a = _Parg;
    return a;
  }

  internal static std.ip* eez (std.gc* a)
  {
    return (std.ip*) (a);
  }

  internal static void efa (std.gc* a, PenData* A_0, PenData* A_1)
  {
  }

  internal static std.hy* efd (std.hm* a)
  {
    return (std.hy*) (a);
  }

  internal static std.ir* efe (std.hm* a)
  {
    return (std.ir*) (a);
  }

  internal static std.dk* efl (std.dk* a, long _Off)
  {
    *(long*) a = *(long*) a + _Off;
    return a;
  }

  internal static byte* efn (std.dk* a)
  {
    return *(byte**) a;
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool efo (std.eo* a, std.eo* _Right)
  {
    // Not-less-than on unsigned addresses: true when a is at or after _Right.
    return !((ulong) (*(long*) a) < (ulong) (*(long*) _Right));
  }

  internal static std.eo* efp (std.eo* a, byte* _Parg, std._Container_base0* _Pvector)
  {
    *(byte**) a = _Parg;
    return a;
  }

  internal static std.hu* efs (std.gd* a)
  {
    return (std.hu*) (a);
  }

  internal static std.ix* efw (std.fl* a)
  {
    return (std.ix*) (a);
  }

  internal static std.ix* hwz (std.fl* a)
  {
    return (std.ix*) (a);
  }

  internal static void egf (std.ii._Bxty* a)
  {
  }

  internal static std.ix* egh (std.ix* a, std.ix* _Al)
  {
    return a;
  }

  internal static std.ip* egj (std.jd* a)
  {
    return (std.ip*) (a);
  }

  internal static void egk (std.gc* a, PenData* _First, PenData* _Last)
  {
  }

  internal static ulong* egm (ulong* _Left, ulong* _Right)
  {
    // Returns the larger value and _Left on a tie; eis below returns the smaller, also preferring
    // _Left on a tie.
    return (ulong) (*(ulong*) _Left) >= (ulong) (*(ulong*) _Right)? _Left: _Right;
  }

  internal static std.je* egn (std.gl* a)
  {
    return (std.je*) (a);
  }

  internal static void ego (std.gl* a, CtlPtPair* _First, CtlPtPair* _Last)
  {
  }

  internal static std.ir* egq (std.jf* a)
  {
    return (std.ir*) (a);
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool egt (std.eo* a, std.eo* _Right)
  {
    return (ulong) (*(long*) a) < (ulong) (*(long*) _Right);
  }

  internal static std.eo* egu (std.eo* a, long _Off)
  {
    *(long*) a = *(long*) a + _Off;
    return a;
  }

  internal static std.eo* egv (std.eo* a)
  {
    *(long*) a = *(long*) a + 1;
    return a;
  }

  internal static byte* egw (std.eo* a)
  {
    return *(byte**) a;
  }

  internal static std.hu* egx (std.jg* a)
  {
    return (std.hu*) (a);
  }

  internal static void egz (std.gd* a, byte* _First, byte* _Last)
  {
  }

  internal static ulong ehb (std.gd* a)
  {
    return 0x7fffffffffffffff;
  }

  internal static std.ix* ehe (std.ic* a)
  {
    return (std.ix*) (a);
  }

  internal static std.ix* hxf (std.ic* a)
  {
    return (std.ix*) (a);
  }

  internal static void ehf (std.fl* a, std.fl* _Right)
  {
  }

  internal static ulong ehg (std.fl* a)
  {
    return 0x7fffffffffffffff;
  }

  internal static sbyte* ehj (std.ix* a, ulong _Count)
  {
    // sbyte elements are one byte, so _Count is already the byte size for the 4096-byte rule.
    var p = _Count >= 4096? emu(_Count) : _Count != 0? @new(_Count): null;
    return (sbyte*) (p);
  }
  
  internal static void ehl (sbyte* _Left, sbyte* _Right)
  {
    (*_Left) = (*_Right);
  }

  internal static std.je* ehm (std.jm* a)
  {
    return (std.je*) (a);
  }

  internal static void ehn (std.eo* a, std.eo* _Right)
  {
  }

  internal static void eho (std.eo* a, long _Off)
  {
  }

  internal static std.hu* hwy (std.gd* a)
  {
    return (std.hu*) (a);
  }

  internal static void ehq (std.gd* a, byte* _First, byte* _Last, byte* _Dest)
  {
    // Copies through ejv with a's std.hu view; ehu below is the same with an ignored tag.
    ejv(_First, _Last, _Dest, (std.hu*) (a));
  }

  internal static ulong ehr (std.hu* A_0)
  {
    // ehr and eht report ulong.MaxValue as their maximum.
    return 0xFFffFFffFFffFFff;
  }

  internal static byte* ehs (std.hu* a, ulong _Count)
  {
    var p = _Count >= 4096? emu(_Count) : _Count != 0? @new(_Count): null;
    return (byte*) (p);
  }

  internal static ulong eht (std.ix* A_0)
  {
    return 0xFFffFFffFFffFFff;
  }

  internal static std.hu* hxe (std.jg* a)
  {
    return (std.hu*) (a);
  }

  internal static void ehu (std.gd* a, byte* _First, byte* _Last, byte* _Dest, std.em __unnamed003)
  {
    ejv(_First, _Last, _Dest, (std.hu*) (a));
  }

  internal static byte* ehz (byte** _It)
  {
    return (*(byte**) _It);
  }

  internal static long eia (byte** _First, byte** _Last)
  {
    // Distance in bytes between the pointers stored at _First and _Last.
    return (long) ((*(byte**) _Last) - (*(byte**) _First));
  }

  internal static byte* eib (std.dk* _It, long _Off)
  {
    return *(byte**) _It;
  }

  internal static std.jq* eih (std.jq* _Val)
  {
    return _Val;
  }

  internal static PenData* eii (PenData* _Arg)
  {
    return _Arg;
  }

  internal static PenData* eij (PenData* _Arg)
  {
    return _Arg;
  }

  internal static PenData* eik (PenData* _Ptr)
  {
    return _Ptr;
  }

  internal static std.ip* ein (std.ip* _Arg)
  {
    return _Arg;
  }

  internal static PenData* eio (PenData** _Val, void** _New_val)
  {
    // Exchange: returns the old *_Val after storing *_New_val cast to PenData*; eiz does the same
    // for bytes.
    var _Result = *_Val;
    (*_Val) = (PenData*) (*_New_val);
    return _Result;
  }

  internal static ulong* eis (ulong* _Left, ulong* _Right)
  {
    return (ulong) (*(ulong*) _Right) >= (ulong) (*(ulong*) _Left)? _Left: _Right;
  }

  internal static std.fq* eiv (std.fq* _Arg)
  {
    return _Arg;
  }

  internal static std.jt* eiw (std.jt* _Val)
  {
    return _Val;
  }

  internal static byte* eix (byte* _Ptr)
  {
    return _Ptr;
  }

  internal static std.hu* eiy (std.hu* _Arg)
  {
    return _Arg;
  }

  internal static byte* eiz (byte** _Val, void** _New_val)
  {
    var _Result = *_Val;
    (*_Val) = (byte*) (*_New_val);
    return _Result;
  }

  internal static std.ix* ejd (std.ix* _Arg)
  {
    return _Arg;
  }

  internal static std.hi* ejg (std.hi* _Val)
  {
    return _Val;
  }

  internal static std.hy* ejh (std.hy* _Val)
  {
    return _Val;
  }

  internal static void eji (sbyte** _Obj)
  {
  }

  /// <summary>
  /// Copies the pointer held in *a into *_Obj; ejm is identical.
  /// </summary>
  internal static void ejk (sbyte** _Obj, sbyte** a)
  {
    (*_Obj) = (*a);
  }

  internal static sbyte* ejl (sbyte* _Ptr)
  {
    return _Ptr;
  }

  internal static void ejm (sbyte** _Obj, sbyte** a)
  {
    (*_Obj) = (*a);
  }

  internal static void ejn (PenData* _First, PenData* _Last, std.ip* _Al)
  {
  }

  internal static void ejp (CtlPtPair* _First, CtlPtPair* _Last, std.je* _Al)
  {
  }

  internal static void ejq (byte* _First, byte* _Last, std.hu* _Al)
  {
  }
  internal static std.ii* ejr (std.ii* _Val)
  {
    return _Val;
  }
  
  internal static std.ii* ejs (std.ii* _Val)
  {
    return _Val;
  }
  
  /// <summary>
  /// Byte counts need no scaling, unlike the 16- and 72-byte sizes from ena and eny.
  /// </summary>
  internal static ulong ejt (ulong _Count)
  {
    return _Count;
  }
  
  internal static void* eju (ulong _Bytes)
  {
    return _Bytes >= 4096? emu(_Bytes) : _Bytes != 0? @new(_Bytes): null;
  }
  
  internal static byte* ejw (byte** _It)
  {
    return (*(byte**) _It);
  }

  internal static void ejy (CytaDex.ut.StreamStore* A_0)
  {
    // Hands the StreamStore address to enb under both views, as ejz does.
    enb((std.hy*) (A_0), (std.ir*) (A_0));
  }
}
