/*
 * Pointer-level helpers that treat each structure as raw memory. They read, store, advance or
 * compare its first 8-byte field as a pointer, return fixed capacities, and size allocations of
 * 16-byte PenData and 72-byte elements. Counts are range-checked before they are multiplied.
 * Strides are fixed in the code: PenData positions move by 16 bytes, and 72-byte buffers come from
 * enj and go back through enn. Many other members are identity casts or empty bodies, so calling
 * them has no effect beyond returning an argument.
 */
using CytaDex.sd.InkEngine;
using CytaDex.sd.InkEngine.InkEnginePDF;

internal unsafe partial class Module1
{
  internal static void ejz (std.jx* a)
  {
    // Hands the same address to enb under two views, std.hy* and std.ir*, so enb works on one
    // structure through both at once; elb and ejy do the same.
    enb((std.hy*) (a), (std.ir*) (a));
  }

  internal static void ekb (std.jy* a)
  {
  }

  internal static void ekd (std.jz* a)
  {
    // The first field is read as a std.gd pointer. A null field means nothing is held, and eft is
    // skipped.
    var p = *(std.gd**) (a);

    if (p != null)
      eft(p);
  }
  
  internal static PenData* ekf (std.dv* a)
  {
    // ekf and ekg are identical: each returns the PenData pointer stored in the first 8 bytes of
    // a.
    return *(PenData**) (a);
  }
  
  internal static PenData* ekg (std.dv* a)
  {
    return *(PenData**) (a);
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool ekh (std.io* a, std.io* _Right)
  {
    // Only the stored addresses are compared, so two positions differ exactly when they point at
    // different bytes; elp is the opposite test.
    return *(long*) a != *(long*) _Right;
  }
  
  internal static ulong eki (std.gf* a)
  {
    // A fixed count of 6, which pairs with ekk returning the same address viewed as a float
    // pointer.
    return 6;
  }

  internal static float* ekk (std.gf* a)
  {
    return (float*) (a);
  }

  internal static ulong ekl (std.ge* a)
  {
    // A fixed count of 10, which pairs with ekn returning the same address viewed as an int
    // pointer.
    return 10;
  }

  internal static int* ekn (std.ge* a)
  {
    return (int*) (a);
  }

  internal static void eks (std.gc* a, PenData* _First, PenData* _Last, PenData* _Dest)
  {
    // eks discards the pointer emy returns, while ekt passes it back. Both give emy the std.ip
    // view of a.
    emy(_First, _Last, _Dest, (std.ip*) (a));
  }

  internal static PenData* ekt (std.gc* a, PenData* _First, PenData* _Last, PenData* _Dest)
  {
    return emy(_First, _Last, _Dest, (std.ip*) (a));
  }

  internal static ulong eku (std.gc* a)
  {
    // The largest PenData count: 0x0FFFFFFFFFFFFFFF times 16 is 0xFFFFFFFFFFFFFFF0, the biggest
    // multiple of 16 that fits in a ulong. ekv, elu and ena use the same bound.
    return 0x0FFFFFFFFFFFFFFF;
  }

  internal static PenData* ekv (std.ip* a, ulong _Count)
  {
    // This check keeps _Count * 16 from wrapping; any larger count goes to eaa first.
    if (_Count > 0x0FFFFFFFFFFFFFFF)
      eaa();

    var p = _Count * 16;
    // The byte size picks the path. 4096 bytes or more (256 PenData and up) go to emu, 1 to 4095
    // bytes to @new, and zero gives null without a call. For example, 300 elements make 4800 bytes
    // and use emu.
    var q = p >= 4096? emu(p) : p != 0? @new(p): null;
    return (PenData*) (q);
  }

  internal static std.ip* ekw (std.ip* a)
  {
    return a;
  }

  internal static std.je* eky (std.je* a)
  {
    return a;
  }

  internal static void elb (std.hm* a)
  {
    enb((std.hy*) (a), (std.ir*) (a));
  }

  internal static byte* elc (std.dk* a)
  {
    return *(byte**) a;
  }

  /// <summary>
  /// Pre-increment for a byte position: adds 1 to the stored address and returns the same iterator
  /// so calls can be chained.
  /// </summary>
  internal static std.dk* efm (std.dk* a)
  {
    *(long*) a = *(long*) a + 1;
    return a;
  }

  internal static long eld (std.eo* a, std.eo* _Right)
  {
    // The difference in bytes between two positions, which for byte elements is also the element
    // count. It is negative when a lies before _Right.
    return *(long*) a - *(long*) _Right;
  }

  internal static void elf (std.gd* a, ulong _Newcapacity)
  {
    // Capacities above 0x7fffffffffffffff go to egy before elw receives them; ehb and ehg report
    // this same ceiling.
    if (_Newcapacity > 0x7fffffffffffffff)
      egy();

    elw(a, _Newcapacity);
  }
  
  internal static byte* elg (std.gd* a, byte* _Dest, ulong _Count, std._Value_init_tag __unnamed002)
  {
    // The value-init tag only selects this overload. enc receives the destination, the count and a
    // viewed as std.hu*.
    return enc(_Dest, _Count, (std.hu*) (a));
  }

  internal static byte* elj (std.gd* a)
  {
    return *(byte**) (a);
  }

  internal static std.ix* elm (std.ix* a)
  {
    return a;
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool elp (std.io* a, std.io* _Right)
  {
    return *(long*) a == *(long*) _Right;
  }
  
  internal static std.io* elq (std.io* a)
  {
    *(long*) a = *(long*) a + 16;
    return a;
  }

  internal static PenData* elr (std.io* a)
  {
    return *(PenData**) (a);
  }

  internal static std.ip* hwv (std.gc* a)
  {
    return (std.ip*) (a);
  }
  
  internal static void els (std.gc* a, PenData* _First, PenData* _Last, PenData* _Dest, std.em __unnamed003)
  {
    // The std.em tag is ignored, so this behaves like eks.
    emy(_First, _Last, _Dest, (std.ip*) (a));
  }

  internal static ulong elu (std.ip* A_0)
  {
    return 0x0FFFFFFFFFFFFFFF;
  }

  internal static std.ii._Bxty* elx (std.ii._Bxty* a)
  {
    *(long*) a = 0L;
    return a;
  }

  internal static void ely (std.io* a, std.io* _Right)
  {
  }

  internal static std.ip* hxb (std.jd* a)
  {
    return (std.ip*) (a);
  }
  
  /// <summary>
  /// Stores, in the first pointer slot, the value enf returns for the same address viewed as
  /// std.ir*.
  /// </summary>
  internal static void elz (std.hm* a)
  {
    *(void**) a = enf((std.ir*) (a));
  }

  internal static void ema (byte** _First, byte** _Last)
  {
  }

  /// <summary>
  /// Overwrites the iterator's position with the raw address held in *_UIt.
  /// </summary>
  internal static void emc (std.dk* _It, byte** _UIt)
  {
    *(long*) _It = *(long*) _UIt;
  }
  
  internal static float* eme (float* _Left, float* _Right)
  {
    // Returns the pointer to the smaller float. Only a strict _Right < _Left picks _Right, so ties
    // give _Left (2.0 vs 2.0 gives _Left), and so does any comparison with NaN.
    return (*((float*) _Right)) < (*((float*) _Left))? _Right: _Left;
  }

  internal static void* emf (PenData* _It)
  {
    return _It;
  }

  internal static std.ip* emg (std.ip* _Arg)
  {
    return _Arg;
  }

  internal static PenData** emh (PenData** _Arg)
  {
    return _Arg;
  }
  
  internal static byte* emi (byte** _Val)
  {
    return (*_Val);
  }
  
  internal static std.hx* emj (std.hx** _Val, std.hx** _New_val)
  {
    // Exchange: returns the old *_Val after storing *_New_val in its place; _New_val itself is not
    // changed.
    var _Result = (*_Val);
    (*_Val) = (*_New_val);
    return _Result;
  }

  internal static void* eml (byte* _It)
  {
    return _It;
  }

  internal static std.hu* emm (std.hu* _Arg)
  {
    return _Arg;
  }

  internal static byte** emn (byte** _Arg)
  {
    return _Arg;
  }

  internal static std.hu* emo (std.hu* _Arg)
  {
    return _Arg;
  }
  internal static std.ix* emp (std.ix* _Arg)
  {
    return _Arg;
  }

  internal static sbyte** emq (sbyte** _Val)
  {
    return _Val;
  }
  
  internal static void* emr (sbyte** _It)
  {
    return _It;
  }
  
  internal static sbyte** ems (sbyte** _Arg)
  {
    return _Arg;
  }

  internal static sbyte** emt (sbyte** _Arg)
  {
    return _Arg;
  }

  internal static byte* emv (byte* _Arg)
  {
    return _Arg;
  }

  internal static PenData* emz (PenData** _It)
  {
    return (*(PenData**) _It);
  }
  
  internal static ulong ena (ulong _Count)
  {
    // The same size calculation and bound as ekv, but nothing is allocated: 3 PenData give 48
    // bytes.
    if (_Count > 0x0FFFFFFFFFFFFFFF)
      eaa();

    return _Count * 16;
  }

  internal static void enh (std.kr* a)
  {
  }

  internal static std.dv* eke (std.dv* a)
  {
    *(long*) a = *(long*) a + 16;
    return a;
  }

  internal static std.hx* enj (std.ir* a, ulong _Count)
  {
    // 256204778801521550 is the floor of ulong.MaxValue / 72, the largest count whose product by
    // 72 still fits; eny repeats this check.
    if (_Count > 256204778801521550)
      eaa();

    var p = _Count * 72;
    // The same threshold as ekv: 56 elements make 4032 bytes and use @new, while 57 make 4104
    // bytes and use emu.
    var q = p >= 4096? emu(p) : p != 0? @new(p): null;
    return (std.hx*) (q);
  }
  
  internal static void enk (std.eo* a, byte* _It)
  {
    *(byte**) a = _It;
  }

  internal static void enn (std.ir* _Al, std.hx* _Ptr)
  {
    // delete receives the pointer with a fixed size of 72; _Al is not used.
    ulong __unnamed000 = 72;

    delete(_Ptr, __unnamed000);
  }

  internal static byte* eno (byte* _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// Copies a single byte from a into _Ptr; the first argument is not used.
  /// </summary>
  internal static void enp (std.hu* __unnamed000, byte* _Ptr, byte* a)
  {
    (*_Ptr) = (*a);
  }

  internal static PenData* enr (PenData** _Val)
  {
    return (*(PenData**) _Val);
  }

  internal static std.ki* env (std.ki* _Arg)
  {
    return _Arg;
  }

  internal static std._Zero_then_variadic_args_t* enw (std._Zero_then_variadic_args_t* _Arg)
  {
    return _Arg;
  }
  
  internal static void enx (std.hx** _Obj, std.hx** a)
  {
    (*_Obj) = (*a);
  }

  internal static ulong eny (ulong _Count)
  {
    if (_Count > 256204778801521550)
      eaa();

    return _Count * 72;
  }

  internal static byte* enz (byte* _Ptr)
  {
    return _Ptr;
  }

  internal static std.ir* eof (std.ir* a)
  {
    return a;
  }

  internal static void eog (std.hx** _Obj)
  {
  }

  internal static std.hx** eoi (std.hx** _Val)
  {
    return _Val;
  }

  internal static void* eoj (std.hx** _It)
  {
    return _It;
  }
  
  internal static std.hx** eok (std.hx** _Arg)
  {
    return _Arg;
  }

  /// <summary>
  /// The placement form returns _Where unchanged and allocates nothing; the size and tag arguments
  /// are ignored.
  /// </summary>
  internal static void* @new (ulong __unnamed000, void* _Where, ao.__clr_placement_new_t __unnamed002)
  {
    return _Where;
  }
  
  internal static void eom (std._Container_base12* a)
  {
  }

  /// <summary>
  /// Clears the first 8-byte field to zero.
  /// </summary>
  internal static void eon (std._Basic_container_proxy_ptr12* a)
  {
    *(long*) a = 0L;
  }
  
  internal static void eow (IxnetecInk.PressurePathBuilder* _0)
  {
	  // The PressurePathBuilder address is reused as a PathBuilder address, so the PathBuilder
	  // part has to sit at the start of the object for eoo to see it.
	  eoo((IxnetecInk.PathBuilder*) _0);
  }
}
