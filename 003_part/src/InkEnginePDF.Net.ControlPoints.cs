/*
 * Helpers around control-point generation. A smoother is configured with fixed constants, and a
 * ControlPointGenerator owns a 416-byte Impl through its first pointer field. Float buffers and
 * 40-byte element arrays are indexed and walked by raw address. epp creates the Impl; epq and eqs
 * release it through esj and skip a null slot, so an empty generator can be torn down. Iterators
 * move in 4-byte steps, one float at a time, and are ordered as unsigned addresses.
 */
using CytaDex.sd.InkEngine;
using CytaDex.sd.InkEngine.InkEnginePDF;

internal unsafe partial class Module1
{
  internal static void eoz (IxnetecInk.SmootherIxnetecInk* a)
  {
	  // Every smoother set up through eoz gets the same four constants from this call, so changing
	  // them here changes all of them.
	  epj(a,
		  0.75F,
		  0.04844F,
		  4,
		  9
	  );  
  }

  internal static ControlPointGenerator* epp (ControlPointGenerator* a)
  {
    // Requests 416 bytes from @new. eov runs on the block only when it is non-null; otherwise null
    // is stored, so the slot may be empty afterwards.
    var p = (ControlPointGenerator.Impl*) (@new(416));
    var q = p != null? eov(p): null;
    *(ControlPointGenerator.Impl**) a = q;
    return a;
  }
  
  internal static void epq (ControlPointGenerator* a)
  {
    var p = *(ControlPointGenerator.Impl**) (a);

    // esj with 1 is the release path for the Impl, shared with eqs; both skip a null pointer.
    if (p != null)
      esj(p, 1);
  }
  
  internal static ulong eqb (std.oe* a)
  {
    // eqb and eqd both report a fixed count of 4; eqf returns std.ob's address viewed as the
    // smoother.
    return 4;
  }

  internal static ulong eqd (std.ob* a)
  {
    return 4;
  }

  internal static IxnetecInk.SmootherIxnetecInk* eqf (std.ob* a)
  {
    return (IxnetecInk.SmootherIxnetecInk*) (a);
  }

  internal static void eqg (std.of* a)
  {
    ero(a);
  }

  internal static std.of* eqh (std.og* a, ulong _Pos)
  {
    // Element address = stored base pointer + _Pos * 40, with no bounds check: _Pos 3 gives base +
    // 120.
    return (std.of*) (*(long*) a + (long) (_Pos * 40));
  }

  internal static void eqi (std.og* a)
  {
    erq(a);
  }

  internal static std.ny* eql (std.ny* a)
  {
    *(long*) a = *(long*) a + 4;
    return a;
  }
  
  internal static float* eqm (std.ny* a)
  {
    return *(float**) a;
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool eqn (std.nz* a, std.nz* _Right)
  {
    // Compares stored addresses as unsigned values, so the order follows memory layout.
    return (ulong) (*(long*) a) < (ulong) (*(long*) _Right);
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool eqo (std.nz* a, std.nz* _Right)
  {
    return *(long*) a != *(long*) _Right;
  }
  internal static float* eqq (std.nz* a)
  {
    return *(float**) a;
  }

  internal static ControlPointGenerator.Impl* eqr (std.oh* a)
  {
    return *(ControlPointGenerator.Impl**) a;
  }

  internal static void eqs (std.oh* a)
  {
    var p = *(ControlPointGenerator.Impl**) (a);

    if (p != null)
      esj(p, 1);
  }

  internal static float* equ (std.oc* a, ulong _Pos)
  {
    // Index to address by 4-byte steps: _Pos 5 gives base + 20, with no bounds check.
    return (float*) (*(long*) a + (long) (_Pos * 4));
  }

  /// <summary>
  /// Copies the first 8-byte field of a, the start pointer, into iterator b; the overload below
  /// does the same for std.ny.
  /// </summary>
  internal static std.nz* eqy (std.oc* a, std.nz* b)
  {
    *(long*) b = *(long*) a;
    return b;
  }
  
  internal static std.ny* eqy (std.oc* a, std.ny* b)
  {
    *(long*) b = *(long*) a;
    return b;
  }

  internal static void erc (std.oc* a, float* _Val)
  {
    erd(a, _Val);
  }

  internal static void hxi (std.oc* a, float* _Val)
  {
    erf(a, _Val);
  }

  internal static void erh (std.oc* a)
  {
    esc(a);
  }

  /// <summary>
  /// Sets the position to A_0; the container argument is ignored.
  /// </summary>
  internal static std.ny* erk (std.ny* a, float* A_0, std._Container_base0* A_1)
  {
    *(float**) a = A_0;
    return a;
  }

  internal static void erl (std.oi* a)
  {
    // The null check keeps esc from running on an absent buffer; erm follows the same pattern with
    // erq.
    var p = *(std.oc**) (a);

    if (p != null)
      esc(p);
  }
  
  internal static void erm (std.oj* a)
  {
    var p = *(std.og**) (a);

    if (p != null)
      erq(p);
  }

  internal static std.ok* erp (std.og* a)
  {
    return (std.ok*) (a);
  }

  internal static std.ok* ers (std.ok* a, std.ok* _Al)
  {
    return a;
  }

  internal static std.ny* ert (std.ny* a, long _Off)
  {
    *(long*) a = *(long*) a + _Off * -4;
    return a;
  }

  internal static void eru (std.nz* a, std.nz* _Right)
  {
  }

  [return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
  internal static bool erv (std.nz* a, std.nz* _Right)
  {
    return *(long*) a == *(long*) _Right;
  }
  
  internal static std.nz* eqp (std.nz* a)
  {
    *(long*) a = *(long*) a + 4;
    return a;
  }
}
