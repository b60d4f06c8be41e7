using System.Runtime.InteropServices;

internal partial class Module1 {
	internal static unsafe std.nz* erw(std.nz* a, float* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)a = (long)_Parg;
		return a;
	}

	internal static unsafe std.oo* erx(std.om* a)
	{
		return (std.oo*)a;
	}

	internal static unsafe void ery(std.oo* a, CytaDex.sd.InkEngine.ControlPointGenerator.Impl* _Ptr)
	{
		if (_Ptr != null)
		{
			esj(_Ptr, 1u);
		}
	}

	internal static unsafe std.op* erz(std.oc* a)
	{
		return (std.op*)a;
	}

	internal static unsafe std.op* hxm(std.oc* a)
	{
		return (std.op*)a;
	}

	internal static unsafe void esa(std.oc* a, float* A_0, float* A_1)
	{
	}

	internal static unsafe ulong esf(std.oc* a)
	{
		return 4611686018427387903uL;
	}

	internal static unsafe std.op* esi(std.op* a, std.op* _Al)
	{
		return a;
	}

	internal static unsafe std.ot* esn(std.of* a)
	{
		return (std.ot*)a;
	}

	internal static unsafe std.op* eso(std.of* a)
	{
		return (std.op*)a;
	}

	internal static unsafe void esp(std.of* a)
	{
	}

	internal static unsafe std.ok* est(std.ov* a)
	{
		return (std.ok*)a;
	}

	internal static unsafe std.ok* hxl(std.og* a)
	{
		return (std.ok*)a;
	}

	internal static unsafe std.of* esv(std.ok* a, ulong _Count)
	{
		if (_Count > 461168601842738790uL)
		{
			eaa();
		}
		ulong num = _Count * 40;
		void* result;
		if (num >= 4096)
		{
			result = emu(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (std.of*)result;
	}

	internal static unsafe std.nz* esx(std.nz* a, long _Off)
	{
		*(long*)a = *(long*)a + _Off * -4L;
		return a;
	}

	internal static unsafe std.op* esy(std.ow* a)
	{
		return (std.op*)a;
	}

	internal static unsafe std.op* hxq(std.ow* a)
	{
		return (std.op*)a;
	}

	internal static unsafe void etb(std.oc* a, float* _First, float* _Last)
	{
	}

	internal static unsafe void etc(std.oc* a, float* _First, float* _Last, float* _Dest)
	{
		euu(_First, _Last, _Dest, (std.op*)a);
	}

	internal static unsafe ulong etd(std.op* A_0)
	{
		return 4611686018427387903uL;
	}

	internal static unsafe float* ete(std.op* a, ulong _Count)
	{
		if (_Count > 4611686018427387903uL)
		{
			eaa();
		}
		ulong num = _Count * 4;
		void* result;
		if (num >= 4096)
		{
			result = emu(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (float*)result;
	}

	internal static unsafe std.op* etg(std.oy* a)
	{
		return (std.op*)a;
	}

	internal static unsafe std.ot* hxn(std.of* a)
	{
		return (std.ot*)a;
	}

	internal static unsafe std.ok* hxp(std.ov* a)
	{
		return (std.ok*)a;
	}

	internal static unsafe std.nz* etj(std.nz* a, long _Off)
	{
		*(long*)a = *(long*)a + _Off * 4L;
		return a;
	}

	internal static unsafe void etk(std.oc* a, float* _First, float* _Last, float* _Dest, std.em __unnamed003)
	{
		euu(_First, _Last, _Dest, (std.op*)a);
	}

	internal static unsafe void etm(std.nz* a, long _Off)
	{
	}

	internal static unsafe CytaDex.sd.InkEngine.ControlPointList* etn(CytaDex.sd.InkEngine.ControlPointList* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.oh* eto(std.oh* a, CytaDex.sd.InkEngine.ControlPointGenerator.Impl* _Ptr)
	{
		*(long*)a = (long)_Ptr;
		return a;
	}

	internal static unsafe std.of* ett(std.og* a, std.of* _First, std.of* _Last, std.of* _Dest)
	{
		return evo(_First, _Last, _Dest, (std.ok*)a);
	}

	internal static unsafe std.ox* etu(std.ox* _Val)
	{
		return _Val;
	}

	internal static unsafe std.ox* etv(std.ox* _Val)
	{
		return _Val;
	}

	internal static unsafe float* etw(float* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void etx(std.op* __unnamed000, float* _Ptr)
	{
	}

	internal static unsafe float* etz(float* _Arg)
	{
		return _Arg;
	}

	internal static unsafe float* eua(float* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void eub(std.op* __unnamed000, float* _Ptr, float* a)
	{
		*_Ptr = *a;
	}

	internal static unsafe float* eud(float* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void eue(std.op* _This, float* _Ptr, float* a)
	{
		*_Ptr = *a;
	}

	internal static unsafe std.oc* eug(std.oc* _Val)
	{
		return _Val;
	}

	internal static unsafe std.op* euh(std.op* _Arg)
	{
		return _Arg;
	}

	internal static unsafe float* eui(float** _Val, void** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (float*)result;
	}

	internal static unsafe float* eul(std.oc* a, float* _First, float* _Last, float* _Dest)
	{
		return evu(_First, _Last, _Dest, (std.op*)a);
	}

	internal static unsafe std.ou* eun(std.ou* a, std.op* A_0)
	{
		return a;
	}

	internal static unsafe void euo(float** _Obj)
	{
	}

	internal static unsafe void eup(std.op* _Left, std.op* _Right)
	{
	}

	internal static ulong eur(ulong _Count)
	{
		if (_Count > 461168601842738790uL)
		{
			eaa();
		}
		return _Count * 40;
	}

	internal static unsafe void eus(float* _First, float* _Last, std.op* _Al)
	{
	}

	internal static ulong eut(ulong _Count)
	{
		if (_Count > 4611686018427387903uL)
		{
			eaa();
		}
		return _Count * 4;
	}

	internal static unsafe float* euv(float** _It)
	{
		return (float*)*(long*)_It;
	}

	internal static unsafe void eux(std.pa* a)
	{
	}

	internal static unsafe long evb(std.nz* a, std.nz* _Right)
	{
		return *(long*)a - *(long*)_Right >> 2;
	}

	internal static unsafe float* eve(std.oc* a, float* _First, float* _Last, float* _Dest)
	{
		return euu(_First, _Last, _Dest, (std.op*)a);
	}

	internal static unsafe float* evf(std.oc* a, float* _Dest, ulong _Count, std._Value_init_tag __unnamed002)
	{
		return ewa(_Dest, _Count, (std.op*)a);
	}

	internal static unsafe std.op* evg(std.op* a)
	{
		return a;
	}

	internal static unsafe std.ny* evh(std.ny* a, long _Off)
	{
		*(long*)a = *(long*)a + _Off * 4L;
		return a;
	}

	internal static unsafe std.om* evi(std.om* a, std._Zero_then_variadic_args_t __unnamed000, CytaDex.sd.InkEngine.ControlPointGenerator.Impl** b)
	{
		*(long*)a = *(long*)b;
		return a;
	}

	internal static unsafe float* evk(std.ny* _It)
	{
		return (float*)*(long*)_It;
	}

	internal static unsafe int* evl(int* _Left, int* _Right)
	{
		int* result;
		if (*_Right >= *_Left)
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static unsafe std.ok* evn(std.ok* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.of* evp(std.of** _It)
	{
		return (std.of*)*(long*)_It;
	}

	internal static unsafe void* evr(float* _It)
	{
		return (void*)_It;
	}

	internal static unsafe std.op* evs(std.op* _Arg)
	{
		return _Arg;
	}

	internal static unsafe float** evt(float** _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.of* evv(std.of* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe void evw(std.ok* _This, std.of* _Ptr)
	{
		ewf(_Ptr);
	}

	internal static unsafe float* evy(float** _Val)
	{
		return (float*)*(long*)_Val;
	}

	internal static unsafe void* ewb(std.of* a, uint _Flags)
	{
		ewf(a);
		if ((_Flags & 1u) != 0u)
		{
			delete((void*)a, 40uL);
		}
		return (void*)a;
	}

	internal static unsafe void ewf(std.of* a)
	{
		ero(a);
		std._Container_proxy* ptr = (std._Container_proxy*)*(long*)a;
		*(long*)a = 0;
		delete((void*)ptr, 16uL);
	}

	internal static unsafe float* ewg(std.ny* a)
	{
		return (float*)*(long*)a;
	}

	internal static unsafe std.ny* ewh(std.oc* a, std.ny* b, ulong _Offset)
	{
		*(long*)b = (long)_Offset * 4L + *(long*)a;
		return b;
	}

	internal static unsafe CytaDex.sd.InkEngine.ControlPointGenerator.Impl** ewi(CytaDex.sd.InkEngine.ControlPointGenerator.Impl** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ewj(std.ny* _First, std.ny* _Last)
	{
	}

	internal static unsafe std.oc* ewl(std.oc* _Arg)
	{
		return _Arg;
	}

	internal static unsafe int* ewm(int* _Arg)
	{
		return _Arg;
	}

	internal static unsafe std.pd* ews(std.pd* a, std.op* A_0)
	{
		return a;
	}

	internal static unsafe std._Container_proxy* ewt(std._Container_proxy** _Val, void** _New_val)
	{
		long result = *(long*)_Val;
		*(long*)_Val = *(long*)_New_val;
		return (std._Container_proxy*)result;
	}

	internal static unsafe void ewu(std.pd* _Al, std._Container_proxy* _Ptr)
	{
		delete((void*)_Ptr, 16uL);
	}

	internal static ulong eww(ulong _Len)
	{
		return _Len;
	}

	internal static unsafe std.pe* ewz(std.pe* a, std._Exact_args_t __unnamed000, int* _This_arg)
	{
		*(int*)a = *_This_arg;
		return a;
	}

	internal static unsafe std.pf* exa(std.pf* a, std.oc* _Arg)
	{
		*(long*)a = (long)_Arg;
		return a;
	}

	internal static unsafe std.of* exb(std.of* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void exc(std.ok* __unnamed000, std.of* _Ptr, std.of* a)
	{
		exi(_Ptr, a);
	}

	internal static unsafe float* exd(float* _Arg)
	{
		return _Arg;
	}

	internal static unsafe void exe(std.op* _This, float* _Ptr, float* a)
	{
		*_Ptr = *a;
	}

	internal static unsafe void exg(std.pd* _Al, std._Container_proxy* _Ptr)
	{
		delete((void*)_Ptr, 16uL);
	}

	internal static unsafe void exj(std.ph* a)
	{
		ulong num = (ulong)(*(long*)a);
		if (num != 0)
		{
			delete((void*)num, 16uL);
		}
	}

	internal static unsafe std._Basic_container_proxy_ptr12* exl(std._Basic_container_proxy_ptr12* a)
	{
		*(long*)a = 0;
		return a;
	}

	internal static unsafe std.op* hxo(std.of* a)
	{
		return (std.op*)a;
	}

	internal static unsafe std._Container_proxy* exp(std.pd* a, ulong _Count)
	{
		if (_Count > 1152921504606846975uL)
		{
			eaa();
		}
		ulong num = _Count * 16;
		void* result;
		if (num >= 4096)
		{
			result = emu(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (std._Container_proxy*)result;
	}

	internal static unsafe std.op* hxr(std.oy* a)
	{
		return (std.op*)a;
	}

	internal static unsafe std.fn* exr(std.fn* a, std._Exact_args_t A_0)
	{
		return a;
	}

	internal static unsafe std.pj* exs(std.pj* a, int* _Arg)
	{
		*(int*)a = *_Arg;
		return a;
	}

	internal static unsafe void* ext(std.of* _It)
	{
		return (void*)_It;
	}

	internal static unsafe void exw(std.of* a, float* b)
	{
		eyi(a, b);
	}

	internal static unsafe std._Container_proxy* exx(std._Container_proxy* _Ptr)
	{
		return _Ptr;
	}

	internal static unsafe std._Container_base12* exy(std._Container_base12* _Val)
	{
		return _Val;
	}

	internal static unsafe std.ot* eya(std.ot* _Val)
	{
		return _Val;
	}

	internal static unsafe void eyb(std.pk* a)
	{
		ulong num = (ulong)(*(long*)a);
		if (num != 0)
		{
			ero(num);
		}
	}

	internal static unsafe std._Container_base12* eyg(std._Container_base12* a)
	{
		*(long*)a = 0;
		return a;
	}

	internal static unsafe std._Container_proxy* eyj(std._Container_proxy* _Val)
	{
		return _Val;
	}

	internal static unsafe void* eyk(std._Container_proxy* _It)
	{
		return (void*)_It;
	}

	internal static unsafe std._Container_base12** eyl(std._Container_base12** _Arg)
	{
		return _Arg;
	}

	internal static unsafe ulong eyo(std.of* a)
	{
		return 4611686018427387903uL;
	}

	internal static unsafe float** eyp(std.ou* a, ulong _Count)
	{
		if (_Count > 2305843009213693951uL)
		{
			eaa();
		}
		ulong num = _Count * 8;
		void* result;
		if (num >= 4096)
		{
			result = emu(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (float**)result;
	}

	internal static unsafe float** eyq(float** _First, float** _Last, float** _Dest)
	{
		return eyy(_First, _Last, _Dest);
	}

	internal static unsafe float** eyr(float*** _It)
	{
		return (float**)*(long*)_It;
	}

	internal static unsafe long eys(float*** _First, float*** _Last)
	{
		return *(long*)_Last - *(long*)_First >> 3;
	}

	internal static unsafe float** eyt(float*** _It, long _Off)
	{
		return (float**)*(long*)_It;
	}

	internal static unsafe void eyv(float** _First, float** _Last)
	{
	}

	internal static ulong eyw(ulong _Count)
	{
		if (_Count > 2305843009213693951uL)
		{
			eaa();
		}
		return _Count * 8;
	}

	internal static unsafe void eyx(float*** _First, float*** _Last)
	{
	}

	internal static unsafe void eyz(float*** _It, float*** _UIt)
	{
		*(long*)_It = *(long*)_UIt;
	}

	internal static unsafe float** ezb(float*** _Val)
	{
		return (float**)*(long*)_Val;
	}

	internal static unsafe void ezd(std.pl* _Al)
	{
	}

	internal static unsafe float*** ezh(float*** _Arg)
	{
		return _Arg;
	}

	internal static unsafe float** ezi(float** _Arg)
	{
		return _Arg;
	}

	internal static unsafe void ezj(float** _Obj, float** a)
	{
		*(long*)_Obj = *(long*)a;
	}

	internal static unsafe float** ezk(float** _Val)
	{
		return _Val;
	}

	internal static unsafe void* ezl(float** _It)
	{
		return (void*)_It;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, aq.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static float ceil(float _Xx)
	{
		return ceilf(_Xx);
	}

	internal static float sqrt(float _Xx)
	{
		return sqrtf(_Xx);
	}

	internal static unsafe void ezs(CytaDex.sd.InkEngine.InkEngineBase* a)
	{
	}

	internal static unsafe void ezt(CytaDex.sd.InkEngine.InkEngineBase* a)
	{
	}

	internal static unsafe void ezu(CytaDex.sd.InkEngine.InkEngineBase* b, float x, float y, float r, float a)
	{
	}

	internal static unsafe void ezv(CytaDex.sd.InkEngine.InkEngineBase* b, float x1, float y1, float x2, float y2, float a)
	{
	}

	internal static unsafe void ezw(CytaDex.sd.InkEngine.InkEngineBase* b, float x, float y, float r, float a)
	{
	}

	internal static unsafe void ezx(CytaDex.sd.InkEngine.InkEngineBase* b, float x, float y, float r, float a)
	{
	}

	internal static unsafe float* hxh(std.oc* a, ulong _Pos)
	{
		return (float*)((long)(_Pos * 4) + *(long*)a);
	}

	internal static float fam(float v, float mn, float mx)
	{
		if (v > mx)
		{
			return mx;
		}
		if (mn > v)
		{
			return mn;
		}
		return v;
	}

	internal static unsafe float* fan(float* _Left, float* _Right)
	{
		float* result;
		if (*_Left < *_Right)
		{
			result = _Right;
		}
		else
		{
			result = _Left;
		}
		return result;
	}

	internal static float fao(float v)
	{
		float result;
		if (v < 0f)
		{
			result = -1f;
		}
		else
		{
			result = 1f;
		}
		return result;
	}

	internal static unsafe void* @new(ulong __unnamed000, void* _Where, av.__clr_placement_new_t __unnamed002)
	{
		return _Where;
	}

	internal static float fabsf(float _X)
	{
		return (float)System.Math.Abs((double)_X);
	}

	internal static unsafe void faq(std._Ref_count_base* a)
	{
	}

	internal static float atan2(float _Yx, float _Xx)
	{
		return atan2f(_Yx, _Xx);
	}

	internal static float cos(float _Xx)
	{
		return cosf(_Xx);
	}

	internal static float fabs(float _Xx)
	{
		return (float)System.Math.Abs((double)_Xx);
	}

	internal static float fmod(float _Xx, float _Yx)
	{
		return fmodf(_Xx, _Yx);
	}

	internal static float sin(float _Xx)
	{
		return sinf(_Xx);
	}

	internal static float tan(float _Xx)
	{
		return tanf(_Xx);
	}

	internal static unsafe std.ios_base* faw(std.ios_base* _Iosbase)
	{
		hal(_Iosbase, 8192, 12288);
		return _Iosbase;
	}

	internal static unsafe float fbf(av.aw.__l2.qi* a, float _clr, float alpha)
	{
		return (float)((1.0 - (double)_clr) * (1.0 - (double)alpha) + (double)_clr);
	}

	internal static float fbg(float x1, float y1, float x2, float y2)
	{
		float result;
		float num = (float)((double)x2 - (double)x1);
		float num2 = (float)((double)y2 - (double)y1);
		if (num == 0f && num2 == 0f)
		{
			result = 0f;
		}
		else
		{
			result = atan2f(num2, num);
		}
		return result;
	}

	internal static unsafe std.ge* fbh(CytaDex.sd.InkEngine.InkEnginePDF.ShadingObj* a)
	{
		return (std.ge*)a;
	}

	internal static unsafe int fbj(CytaDex.sd.InkEngine.InkEnginePDF.ShadingObj* a, float value)
	{
		return (int)(((double)value - -16384.0) * 511.9999694824219);
	}

	internal static unsafe uint fbk(CytaDex.sd.InkEngine.InkEnginePDF.ShadingObj* a, float value)
	{
		return (uint)((double)value * 65535.0);
	}

	internal static unsafe void fbp(CytaDex.sd.InkEngine.InkEnginePDF* a)
	{
	}

	internal static unsafe void fbq(CytaDex.sd.InkEngine.InkEnginePDF* a)
	{
	}

	internal static unsafe void fbs(CytaDex.sd.InkEngine.InkEnginePDF* a, CytaDex.sd.InkEngine.ControlPointList* pointList)
	{
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fcb(CytaDex.sd.InkEngine.bd.__l5.ql* a, float f1, float f2)
	{
		return fabs(f1 - f2) <= 0.001f;
	}

	internal static unsafe void fcg(CytaDex.sd.InkEngine.InkEnginePDF.PatternObj* a)
	{
		eft((std.gd*)a);
	}

	internal static unsafe std.qn* fcl(std.qn* a)
	{
		*(long*)a = *(long*)a + -20L;
		return a;
	}

	internal static unsafe std.io* fdb(std.gc* a, std.io* b)
	{
		*(long*)b = *(long*)a;
		return b;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fdc(std.qb* a, std.qb* _Right)
	{
		return (long)((*(long*)a != *(long*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe std.qb* fde(std.qb* a)
	{
		*(long*)a = *(long*)a + 20L;
		return a;
	}

	internal static unsafe CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* fdf(std.qb* a)
	{
		return (CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair*)*(long*)a;
	}

	internal static unsafe CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* fdg(std.qb* a)
	{
		return (CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair*)*(long*)a;
	}

	internal static unsafe av.Bezier.Points* fdh(std.qh* a, ulong _Pos)
	{
		return (av.Bezier.Points*)((long)(_Pos * 32) + *(long*)a);
	}

	internal static unsafe void fdj(std.qh* a, av.Bezier.Points* _Val)
	{
		fdk(a, _Val);
	}

	internal static unsafe void fdm(std.qh* a)
	{
		ffo(a);
	}

	internal static unsafe CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* fdo(std.gl* a, ulong _Pos)
	{
		return (CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair*)((long)(_Pos * 20ul) + *(long*)a);
	}

	internal static unsafe std.qb* fdu(std.gl* a, std.qb* b)
	{
		*(long*)b = *(long*)a;
		return b;
	}

	internal static unsafe void fdx(std.gl* a, CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* _Val)
	{
		fdy(a, _Val);
	}

	internal static unsafe CytaDex.ut.Stream* fea(std.hh* a)
	{
		return (CytaDex.ut.Stream*)*(long*)a;
	}

	internal static unsafe std.hi* fec(std.dm* a)
	{
		return (std.hi*)(*(long*)a + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fed(std.hj* a, std.hj* _Right)
	{
		return (long)((*(long*)a != *(long*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe std.dm* fee(std.hm* a, std.dm* b, CytaDex.ut.StreamId* _Keyval)
	{
		*(long*)b = fiy(a, _Keyval);
		return b;
	}

	internal static unsafe std.dm* fef(std.hm* a, std.dm* b)
	{
		*(long*)b = *(long*)a;
		return b;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool feg(std.fo* a)
	{
		return (long)((*(long*)a != 0) ? 1 : 0) != 0;
	}

	internal static unsafe void feh(std.gd* a, byte* _Val)
	{
		fei(a, _Val);
	}

	internal static unsafe std.dm* fep(std.dm* a, std.hx* _Pnode, std.hy* _Plist)
	{
		*(long*)a = (long)_Pnode;
		return a;
	}

	internal static unsafe void feq(std.ib* a)
	{
	}

	internal static unsafe std.hj* fer(std.hj* a, std.hx* A_0, std.hy* A_1)
	{
		*(long*)a = (long)A_0;
		return a;
	}

	internal static unsafe void fes(std.ih* a)
	{
	}

	internal static unsafe std.hi* fet(std.hi* _Val)
	{
		return _Val;
	}

	internal static unsafe sbyte* fex(sbyte* _Val)
	{
		return _Val;
	}

	internal static unsafe std.py* ffb(std.py* a)
	{
		*(long*)a = *(long*)a + -20L;
		return a;
	}

	internal static unsafe CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* ffc(std.py* a)
	{
		return (CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair*)*(long*)a;
	}

	internal static unsafe std.io* ffh(std.io* a)
	{
		*(long*)a = *(long*)a + -16L;
		return a;
	}

	internal static unsafe std.io* edl(std.gc* a, std.io* b)
	{
		*(long*)b = *(long*)a;
		return b;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ffj(std.qb* a, std.qb* _Right)
	{
		return (long)((*(long*)a == *(long*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe std.qb* ffk(std.qb* a, long _Off)
	{
		*(long*)a = *(long*)a + _Off * 20L;
		return a;
	}

	internal static unsafe std.qb* ffl(std.qb* a)
	{
		*(long*)a = *(long*)a + -20L;
		return a;
	}

	internal static unsafe std.rh* ffm(std.qh* a)
	{
		return (std.rh*)a;
	}

	internal static unsafe void ffn(std.qh* a, av.Bezier.Points* A_0, av.Bezier.Points* A_1)
	{
	}

	internal static unsafe void ffp(std.gl* a, CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* A_0, CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* A_1)
	{
	}

	internal static unsafe std.qb* ffs(std.gl* a, std.qb* b)
	{
		*(long*)b = *(long*)a;
		return b;
	}

	internal static unsafe std.er* fft(std.iq* a)
	{
		return (std.er*)a;
	}

	internal static unsafe std.hi* ffv(std.dm* a)
	{
		return (std.hi*)(*(long*)a + 32L);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool ffw(std.hj* a, std.hj* _Right)
	{
		return (long)((*(long*)a == *(long*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe std.hi* ffx(std.hj* a)
	{
		return (std.hi*)(*(long*)a + 32L);
	}

	internal static unsafe std.ep* ffy(std.ep* a, std.hx* _Pnode, std.hy* _Plist)
	{
		*(long*)a = (long)_Pnode;
		return a;
	}

	internal static unsafe std.hy* hww(std.hm* a)
	{
		return (std.hy*)a;
	}

	internal static unsafe CytaDex.ut.Stream* fga(std.fp* a)
	{
		return (CytaDex.ut.Stream*)*(long*)a;
	}

	internal static unsafe std.gd* fgb(std.hq* a)
	{
		return (std.gd*)*(long*)a;
	}

	internal static unsafe void fgc(std.gd* a, byte* A_0, byte* A_1)
	{
	}

	internal static unsafe std.iw* fgd(std.fm* a)
	{
		return (std.iw*)a;
	}

	internal static unsafe void fgh(std.ih._Bxty* a)
	{
	}

	internal static int fgl()
	{
		return -1;
	}

	internal static unsafe int fgm(int* _Meta)
	{
		int num = *_Meta;
		int result;
		if (num == -1)
		{
			result = 0;
		}
		else
		{
			result = num;
		}
		return result;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fgn(int* _Left, int* _Right)
	{
		return (long)((*_Left == *_Right) ? 1 : 0) != 0;
	}

	internal static unsafe int fgo(sbyte* _Ch)
	{
		return (byte)(*_Ch);
	}

	internal static unsafe sbyte fgp(int* _Meta)
	{
		return (sbyte)(*_Meta);
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fgq(sbyte* _Left, sbyte* _Right)
	{
		return (long)((*_Left == *_Right) ? 1 : 0) != 0;
	}

	internal static unsafe std.py* fgt(std.py* a, CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* A_0, std._Container_base0* A_1)
	{
		*(long*)a = (long)A_0;
		return a;
	}

	internal static int fgx(int _Mode)
	{
		int num = 0;
		int result;
		if ((_Mode & 1) != 0)
		{
			result = num;
		}
		else
		{
			result = 4;
		}
		num = result;
		if ((_Mode & 2) == 0)
		{
			num |= 2;
		}
		if ((_Mode & 8) != 0)
		{
			num |= 8;
		}
		if ((_Mode & 4) != 0)
		{
			num |= 16;
		}
		return num;
	}

	internal static unsafe void fha(std.qb* a, std.qb* _Right)
	{
	}

	internal static unsafe void fhb(std.qb* a, long _Off)
	{
	}

	internal static unsafe std.qb* fhc(std.qb* a, CytaDex.sd.InkEngine.InkEnginePDF.CtlPtPair* _Parg, std._Container_base0* _Pvector)
	{
		*(long*)a = (long)_Parg;
		return a;
	}

	internal static unsafe std.rh* fhd(std.rm* a)
	{
		return (std.rh*)a;
	}

	internal static unsafe void fhe(std.qh* a, av.Bezier.Points* _First, av.Bezier.Points* _Last)
	{
	}

	internal static unsafe std.iw* fhh(std.ib* a)
	{
		return (std.iw*)a;
	}

	internal static unsafe std.iw* hxx(std.fm* a)
	{
		return (std.iw*)a;
	}

	internal static unsafe void fhi(std.fm* a, std.fm* _Right)
	{
	}

	internal static unsafe std.iw* fhm(std.iw* a, std.iw* _Al)
	{
		return a;
	}

	internal static unsafe sbyte* fho(sbyte* _First1, sbyte* _First2, ulong _Count)
	{
		memmove((void*)_First1, (void*)_First2, _Count);
		return _First1;
	}

	internal static unsafe void fhp(char* _Left, char* _Right)
	{
		*(ushort*)_Left = *(ushort*)_Right;
	}

	internal static unsafe std.iw* hya(std.ib* a)
	{
		return (std.iw*)a;
	}

	internal static unsafe ulong fhq(std.fm* a)
	{
		return 9223372036854775806uL;
	}

	internal static unsafe char* fhr(std.iw* a, ulong _Count)
	{
		if (_Count > 9223372036854775807uL)
		{
			eaa();
		}
		ulong num = _Count * 2;
		void* result;
		if (num >= 4096)
		{
			result = emu(num);
		}
		else if (num != 0)
		{
			result = @new(num);
		}
		else
		{
			result = null;
		}
		return (char*)result;
	}

	internal static unsafe ulong fhs(std.iw* A_0)
	{
		return 9223372036854775807uL;
	}

	internal static unsafe std.gd* fht(std.hp* a)
	{
		return (std.gd*)*(long*)a;
	}

	internal static unsafe std.hh* fhu(std.hh* a, CytaDex.ut.Stream* _Ptr)
	{
		*(long*)a = (long)_Ptr;
		return a;
	}

	internal static unsafe std.hh* fhv(std.hh* _Arg)
	{
		return _Arg;
	}

	internal static unsafe CytaDex.ut.Stream_Metric* fie(std.qq* a)
	{
		return (CytaDex.ut.Stream_Metric*)*(long*)a;
	}

	[return: MarshalAs(UnmanagedType.U1)]
	internal static unsafe bool fih(std.qn* _Left, std.qn* _Right)
	{
		return (long)((*(long*)_Left != *(long*)_Right) ? 1 : 0) != 0;
	}

	internal static unsafe sbyte** fii(sbyte** _Left, sbyte** _Right)
	{
		sbyte** result;
		if ((ulong)(*(long*)_Left) >= (ulong)(*(long*)_Right))
		{
			result = _Left;
		}
		else
		{
			result = _Right;
		}
		return result;
	}

	internal static unsafe std.qo* fij(std.qo* _Val)
	{
		return _Val;
	}

	internal static unsafe av.Bezier.Points* fik(av.Bezier.Points* _Arg)
	{
		return _Arg;
	}

	internal static unsafe av.Bezier.Points* fil(av.Bezier.Points* _Arg)
	{
		return _Arg;
	}

	internal static unsafe av.Bezier.Points* fim(av.Bezier.Points* _Ptr)
	{
		return _Ptr;
	}
}
