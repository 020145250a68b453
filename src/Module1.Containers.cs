using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bpq(results_marshall* e)
    {
        // This reads and clears the flag together, so each set flag is reported only once to the
        // caller.
        bool result = *(sbyte*)((IntPtr)((void*)e) + 3568) != 0;
        if (result) *(sbyte*)((IntPtr)((void*)e) + 3568) = 0;
        return result;
    }

    internal static unsafe void bps(results_marshall* e, msgs.current_logger_warnings* logger_warnings)
    {
        *(int*)((IntPtr)((void*)e) + 3572) = *(int*)logger_warnings;
    }

    internal static unsafe int bpt(results_marshall* e)
    {
        return *(int*)((IntPtr)((void*)e) + 3572);
    }

    /// <summary>
    /// This stores the requested weighting and raises the change flag at 3616. bqa consumes that
    /// flag.
    /// </summary>
    internal static unsafe void bpy(results_marshall* e, msgs.req_slm_t_weight_message* new_tweight)
    {
        *(int*)((IntPtr)((void*)e) + 3608) = *(int*)new_tweight;
        *(sbyte*)((IntPtr)((void*)e) + 3616) = 1;
    }

    internal static unsafe int bpz(results_marshall* e)
    {
        return *(int*)((IntPtr)((void*)e) + 3608);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bqa(results_marshall* e)
    {
        // The change flag is always cleared, whether or not it was set, so a change is seen
        // exactly once.
        bool result = *(sbyte*)((IntPtr)((void*)e) + 3616) != 0;
        *(sbyte*)((IntPtr)((void*)e) + 3616) = 0;
        return result;
    }

    /// <summary>
    /// This resets both weighting fields to 3 and drops any pending change notice.
    /// </summary>
    internal static unsafe void bqb(results_marshall* e)
    {
        *(int*)((IntPtr)((void*)e) + 3608) = 3;
        *(int*)((IntPtr)((void*)e) + 3612) = 3;
        *(sbyte*)((IntPtr)((void*)e) + 3616) = 0;
    }

    internal static unsafe float bqc(results_marshall* e)
    {
        return *(float*)((IntPtr)((void*)e) + 3624);
    }

    internal static unsafe uint bqf(std.up* e)
    {
        return (uint)(*(int*)((IntPtr)((void*)e) + 4));
    }

    internal static unsafe void bqg(std.up* e)
    {
        bqq(e);
    }

    internal static unsafe std.up* bqh(std.up* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        bqp(e);
        return e;
    }

    internal static unsafe void bqj(std.uq* e, msgs.results_response* _Val)
    {
        brg(e, (std.uu*)*(int*)((IntPtr)((void*)e) + 0), _Val);
    }

    internal static unsafe uint bqm(std.uq* e)
    {
        return (uint)(*(int*)((IntPtr)((void*)e) + 4));
    }

    internal static unsafe void bqn(std.uq* e)
    {
        bqv(e);
    }

    internal static unsafe std.uq* bqo(std.uq* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        bqu(e);
        return e;
    }

    /// <summary>
    /// This allocates one node as a sentinel whose next and prev both point to itself, which is how
    /// an empty list is represented. The list header stores it at offset 0.
    /// </summary>
    internal static unsafe void bqp(std.up* e)
    {
        std.ur* ptr = bqz((std.uw*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)((void*)ptr) + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    /// <summary>
    /// The nodes are released before the sentinel. The sentinel is freed last because the release
    /// walk needs it as its end marker.
    /// </summary>
    internal static unsafe void bqq(std.up* e)
    {
        brj((std.uw*)e, (std.ur*)*(int*)((IntPtr)((void*)e) + 0));
        delete((void*)*(int*)((IntPtr)((void*)e) + 0), 176U);
    }

    internal static unsafe void bqs(std.us* e)
    {
    }

    internal static unsafe std.ut* bqt(std.uq* e)
    {
        return (std.ut*)((void*)e);
    }

    internal static unsafe void bqu(std.uq* e)
    {
        std.uu* ptr = brc((std.ut*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)((void*)ptr) + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    internal static unsafe void bqv(std.uq* e)
    {
        brf((std.ut*)e, (std.uu*)*(int*)((IntPtr)((void*)e) + 0));
        delete((void*)*(int*)((IntPtr)((void*)e) + 0), 364U);
    }

    internal static unsafe void bqx(std.uv* e, std.ur* _Ptr)
    {
    }

    internal static unsafe std.uw* bqy(std.up* e)
    {
        return (std.uw*)((void*)e);
    }

    internal static unsafe std.ur* bqz(std.uw* e, uint _Count)
    {
        // The count limit keeps _Count * 176 within 32 bits, and anything larger goes to avd
        // before multiplying. Requests of 4096 bytes or more go through bae, smaller ones through
        // new, and a zero count yields null.
        if (_Count > 24403223U) avd();
        uint num = _Count * 176U;
        void* result;
        if (num >= 4096U)
        {
            result = bae(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.ur*)result;
    }

    internal static unsafe std.ut* bra(std.ux* e)
    {
        return (std.ut*)((void*)e);
    }

    internal static unsafe void brb(std.us* e, std.uu* _Ptr)
    {
    }

    internal static unsafe std.uu* brc(std.ut* e, uint _Count)
    {
        // This is the same scheme with 364-byte elements. 11799360 is the largest count whose byte
        // size fits in 32 bits.
        if (_Count > 11799360U) avd();
        uint num = _Count * 364U;
        void* result;
        if (num >= 4096U)
        {
            result = bae(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.uu*)result;
    }

    internal static unsafe std.uw* brd(std.uy* e)
    {
        return (std.uw*)((void*)e);
    }

    internal static unsafe std.uy* bre(std.uy* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe std.ux* brh(std.ux* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe void bri(std.ur** _Obj, std.ur** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    internal static unsafe void brk(std.uw* _Al, std.ur* _Ptr)
    {
        delete((void*)_Ptr, 176U);
    }

    internal static unsafe void brl(std.uw* _Al, std.ur* _Ptr)
    {
        delete((void*)_Ptr, 176U);
    }

    internal static unsafe void brm(std.uu** _Obj, std.uu** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    internal static unsafe void brn(std.ut* _Al, std.uu* _Ptr)
    {
        delete((void*)_Ptr, 364U);
    }

    internal static unsafe void bro(std.ut* _Al, std.uu* _Ptr)
    {
        delete((void*)_Ptr, 364U);
    }

    internal static uint brp(uint _Count)
    {
        if (_Count > 24403223U) avd();
        return _Count * 176U;
    }

    internal static uint brq(uint _Count)
    {
        if (_Count > 11799360U) avd();
        return _Count * 364U;
    }

    internal static unsafe void brs(std.uz* e)
    {
        bsa((std.vd*)e);
    }

    internal static unsafe std.uv* brt(std.uv* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe std.uw* brv(std.uw* e)
    {
        return e;
    }

    internal static unsafe std.us* brw(std.us* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe uint brx(std.uq* e)
    {
        return 11799360U;
    }

    internal static unsafe std.ut* brz(std.ut* e)
    {
        return e;
    }

    /// <summary>
    /// Only a nonzero held pointer is freed, so an empty holder can be destroyed safely more than
    /// once.
    /// </summary>
    internal static unsafe void bsa(std.vd* e)
    {
        uint num = (uint)(*(int*)((IntPtr)((void*)e) + 4));
        if (num != 0U)
        {
            delete((void*)num, 364U);
        }
    }

    internal static unsafe std.ut* ceb(std.uq* e)
    {
        return (std.ut*)((void*)e);
    }

    internal static unsafe uint bsb(std.ut* allocator)
    {
        return 11799360U;
    }

    internal static unsafe std.ut* cec(std.ux* e)
    {
        return (std.ut*)((void*)e);
    }

    internal static unsafe msgs.results_response* bsd(msgs.results_response* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.ur** bsf(std.ur** _Val)
    {
        return _Val;
    }

    internal static unsafe void* bsg(std.ur** _It)
    {
        return _It;
    }

    internal static unsafe std.ur** bsh(std.ur** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void bsi(std.ur** _Obj)
    {
    }

    internal static unsafe msgs.bp_results_response* bsj(msgs.bp_results_response* _Val)
    {
        return _Val;
    }

    internal static unsafe void bsk(std.uw* allocator, msgs.bp_results_response* _Ptr)
    {
    }

    internal static unsafe std.uu** bsl(std.uu** _Val)
    {
        return _Val;
    }

    internal static unsafe void* bsm(std.uu** _It)
    {
        return _It;
    }

    internal static unsafe std.uu** bsn(std.uu** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void bso(std.uu** _Obj)
    {
    }

    internal static unsafe msgs.results_response* bsp(msgs.results_response* _Val)
    {
        return _Val;
    }

    internal static unsafe void bsq(std.ut* allocator, msgs.results_response* _Ptr)
    {
    }

    internal static unsafe void bsr(std.uu** _Obj, std.uu** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    /// <summary>
    /// The holder's pointer is cleared before allocating. If allocation fails, bsa then sees zero
    /// and frees nothing.
    /// </summary>
    internal static unsafe void bss(std.vd* e)
    {
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = (int)brc((std.ut*)*(int*)((IntPtr)((void*)e) + 0), 1u);
    }

    internal static unsafe std.vd* bst(std.vd* e, std.ut* _Al_)
    {
        *(int*)((IntPtr)((void*)e) + 0) = (int)_Al_;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe std.uu** bsv(std.uu** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void* bsw(msgs.results_response* _It)
    {
        return _It;
    }

    internal static unsafe void* @new(uint size, void* _Where, y.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe CSessionInfo* bsz(CSessionInfo* e)
    {
        return e;
    }

    internal static unsafe void bta(CSessionInfo* e)
    {
    }

    internal static unsafe void btc(CSessionInfo* e, std.fe* value, float* _out)
    {
        *_out = bsy(value, null);
    }

    internal static unsafe void btc(CSessionInfo* e, std.fe* value, int* _out)
    {
        *_out = bsx(value, null, 10);
    }

    internal static unsafe void* @new(uint size, void* _Where, aj.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void bth(CSessParse* e)
    {
        biw((CFile*)e);
    }

    /// <summary>
    /// This reads one tag up to ':', CR or '#' and counts the call at offset 64. Leading blanks are
    /// skipped by btl first. It returns false as soon as any read comes up short.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bti(CSessParse* e, std.fe* Tag, sbyte* pcLastChar)
    {
        *(int*)((IntPtr)((void*)e) + 64) = *(int*)((IntPtr)((void*)e) + 64) + 1;
        bool flag = bit((CFile*)e, pcLastChar, 1u) == 1;
        bool result = flag;
        if (flag)
        {
            result = btl(e, pcLastChar);
            while (true)
            {
                sbyte b2 = *pcLastChar;
                if (b2 == 58 || b2 == 13 || b2 == 35 || !result)
                {
                    break;
                }
                bcy(Tag, b2);
                bool flag2 = bit((CFile*)e, pcLastChar, 1u) == 1;
                result = (flag2 && result);
            }
        }
        return result;
    }

    /// <summary>
    /// This reads a value up to CR, then skips blanks and consumes the line ending with btn. A
    /// short read at any point makes the result false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btj(CSessParse* e, std.fe* Value, sbyte* pcLastChar)
    {
        bool flag = bit((CFile*)e, pcLastChar, 1u) == 1;
        bool flag2 = flag;
        if (flag)
        {
            flag2 = btl(e, pcLastChar);
            for (;;)
            {
                sbyte b2 = *pcLastChar;
                if (b2 == 13)
                {
                    break;
                }
                if (!flag2)
                {
                    return flag2;
                }
                bcy(Value, b2);
                bool flag3 = bit((CFile*)e, pcLastChar, 1u) == 1;
                flag2 = (flag3 && flag2);
            }
            if (flag2)
            {
                flag2 = btl(e, pcLastChar);
                flag2 = btn(e, pcLastChar) & flag2;
            }
        }
        return flag2;
    }

    /// <summary>
    /// This discards the rest of the current line. At end of file it does nothing and reports
    /// success.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btk(CSessParse* e, sbyte* cNextChar)
    {
        bool result = true;
        if (biw((CFile*)e) == 0)
        {
            if (*cNextChar == 13)
            {
                result = btn(e, cNextChar);
            }
            else
            {
                do
                {
                    result = bit((CFile*)e, cNextChar, 1u) == 1;
                }
                while (result && *cNextChar != 13);
                if (result)
                {
                    result = btn(e, cNextChar);
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Characters 9 and 32 are skipped as blanks. The loop stops at the first other character
    /// or at a failed read, and the result reflects that read.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btl(CSessParse* e, sbyte* cNextChar)
    {
        bool flag = true;
        do
        {
            int num;
            switch (*cNextChar)
            {
                case 9:
                case 32:
                    num = 1;
                    break;
                default:
                    num = 0;
                    break;
            }
            if (num == 0)
            {
                break;
            }
            flag = bit((CFile*)e, cNextChar, 1u) == 1;
        } while (flag);
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btm(CSessParse* e, sbyte* cChar)
    {
        return bit((CFile*)e, cChar, 1u) == 1;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bto(CSessParse* e, sbyte* cChar)
    {
        int num;
        switch (*cChar)
        {
            case 9:
            case 32:
                num = 1;
                break;
            default:
                num = 0;
                break;
        }
        return num != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btp(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 58;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btq(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 13;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool btr(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 35;
    }

    internal static unsafe void* @new(uint size, void* _Where, o.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void btv(slm* e, float* spl, float* leq, [MarshalAs(UnmanagedType.U1)] bool over_load)
    {
        // Each Leq is converted to linear energy, 10^(Leq/10), and summed so that the result of
        // bub can average energies rather than decibels. For example, 60 dB adds 1e6.
        float value = *leq * 0.1f;
        *(float*)((IntPtr)((void*)e) + 11216) = (float)(Math.Pow(10.0, (double)value) + *(float*)((IntPtr)((void*)e) + 11216));
        *(sbyte*)((IntPtr)((void*)e) + 11224) = (sbyte)(*(sbyte*)((IntPtr)((void*)e) + 11224) | (over_load ? 1 : 0));
        float value2 = *spl;
        // A zero SPL is left out of the minimum, so an empty or zero reading never drags the
        // minimum down to 0.
        if (*(float*)((IntPtr)((void*)e) + 11208) > value2 && value2 != 0f)
        {
            *(float*)((IntPtr)((void*)e) + 11208) = value2;
        }
        float value3 = *spl;
        if (*(float*)((IntPtr)((void*)e) + 11212) < value3)
        {
            *(float*)((IntPtr)((void*)e) + 11212) = value3;
        }
        // This maps SPL to the nearest 0.1 dB histogram bin with a base of -140 dB. For example,
        // 60.0 dB gives (60.05*10)+1400 = 2000.5, which truncates to bin 2000.
        uint num = (uint)(double)((*spl + 0.05f) * 10f + 1400f);
        uint num2;
        // Values at or above the top bin are clamped into bin 2799, so loud samples still count
        // and never index past the 2800-entry table.
        if (num >= 2800U)
        {
            num2 = 2799U;
        }
        else
        {
            num2 = num;
        }
        num = num2;
        *(float*)((IntPtr)((void*)e) + 8 + (int)(num * 4U)) = *(float*)((IntPtr)((void*)e) + 8 + (int)(num * 4U)) + 1f;
        *(int*)((IntPtr)((void*)e) + 0) = *(int*)((IntPtr)((void*)e) + 0) + 1;
    }

    internal static unsafe void btw(slm* e, float* leq, [MarshalAs(UnmanagedType.U1)] bool over_load)
    {
        // This is a separate energy accumulator with its own counter at offset 4 and overload flag
        // at 11225. It can be cleared by bud without touching the histogram.
        float value = *leq * 0.1f;
        *(float*)((IntPtr)((void*)e) + 11220) = (float)(Math.Pow(10.0, (double)value) + *(float*)((IntPtr)((void*)e) + 11220));
        *(int*)((IntPtr)((void*)e) + 4) = *(int*)((IntPtr)((void*)e) + 4) + 1;
        *(sbyte*)((IntPtr)((void*)e) + 11225) = (sbyte)(*(sbyte*)((IntPtr)((void*)e) + 11225) | (over_load ? 1 : 0));
    }

    internal static unsafe float btx(slm* e)
    {
        // This returns the energy average back in decibels, 10*log10(sum/count). The counter at
        // offset 4 must be nonzero.
        float value = *(float*)((IntPtr)((void*)e) + 11220) / (float)(double)(uint)(*(int*)((IntPtr)((void*)e) + 4));
        return (float)(Math.Log10((double)value) * 10.0);
    }

    internal static unsafe float bty(slm* e)
    {
        return *(float*)((IntPtr)((void*)e) + 11208);
    }

    internal static unsafe float btz(slm* e)
    {
        return *(float*)((IntPtr)((void*)e) + 11212);
    }

    /// <summary>
    /// This turns raw bin counts into cumulative fractions. Afterwards each bin holds the share of
    /// samples at or above its level, and bin 0 ends at 1.0.
    /// </summary>
    internal static unsafe void bua(slm* e)
    {
        float count = *(float*)((IntPtr)((void*)e) + 11204);
        *(float*)((IntPtr)((void*)e) + 11204) = count / (float)(double)(uint)(*(int*)((IntPtr)((void*)e) + 0));
        slm* ptr = (slm*)((IntPtr)((void*)e) + 11200);
        // The walk runs downward from 2798 to 0, keeping the count of samples at or above each
        // bin and dividing it once for that bin's share.
        int num = 2798;
        do
        {
            count += *(float*)ptr;
            *(float*)ptr = count / (float)(double)(uint)(*(int*)((IntPtr)((void*)e) + 0));
            num--;
            ptr = (slm*)((IntPtr)((void*)ptr) - 4);
        }
        while (num >= 0);
    }

    internal static unsafe std.rr* bll(std.rr* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        return e;
    }

    /// <summary>
    /// This yields level percentiles such as L10 or L90, given as fractions exceeded. The requests
    /// must come in ascending order, because each search resumes from the index found for the
    /// previous one. This call normalises the histogram in place, so it must run only once per set
    /// of samples.
    /// </summary>
    internal static unsafe void bub(slm* e, uint num_percentiles, float* req_percentiles, float* returned_percentiles, float* leq)
    {
        uint num2 = 2799U;
        bua(e);
        for (uint i = 0U; i < num_percentiles; i++)
        {
            uint num4 = num2;
            float num5 = req_percentiles[i];
            float* ptr2 = (float*)((IntPtr)((void*)e) + 8 + (int)(num2 * 4U));
            // The cumulative fraction grows as the index falls, so the search stops at the highest
            // level exceeded by more than the requested share, and at bin 0 at the latest.
            while (!(*ptr2 > num5) && num4 != 0U)
            {
                num4 = num4 - 1U;
                ptr2--;
            }
            returned_percentiles[i] = num4;
            num2 = num4;
        }
        for (uint num6 = 0U; num6 < num_percentiles; num6++)
        {
            // The bin index is converted back to dB. For example, 1999 * 0.1 - 140 = 59.9 dB.
            returned_percentiles[num6] = returned_percentiles[num6] * 0.1f - 140f;
        }
        *leq = (float)(Math.Log10((double)(*(float*)((IntPtr)((void*)e) + 11216) / (float)(double)(uint)(*(int*)((IntPtr)((void*)e) + 0)))) * 10.0);
    }

    internal static unsafe void bud(slm* e)
    {
        *(float*)((IntPtr)((void*)e) + 11220) = 0f;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        *(sbyte*)((IntPtr)((void*)e) + 11225) = 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bue(slm* e)
    {
        return *(sbyte*)((IntPtr)((void*)e) + 11224) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bug(slm* e)
    {
        return *(sbyte*)((IntPtr)((void*)e) + 11225) != 0;
    }

    internal static unsafe std.rq* blo(std.rq* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        return e;
    }

    internal static unsafe uint bui(std.rs* e)
    {
        return (uint)((*(int*)((IntPtr)((void*)e) + 4) - *(int*)((IntPtr)((void*)e) + 0)) >> 2);
    }

    internal static unsafe std.rq* buj(std.rq* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = *(int*)((IntPtr)((void*)e) + 0) + 4;
        return e;
    }

    internal static unsafe void* @new(uint size, void* _Where, ba.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint size, void* _Where, c.__clr_placement_new_t tag)
    {
        return _Where;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool compare_gmt(regTimeZones* first, regTimeZones* second)
    {
        bool flag = false;
        bool flag2;
        if (*(int*)((IntPtr)((void*)first) + 24) >= *(int*)((IntPtr)((void*)second) + 24))
        {
            flag2 = flag;
        }
        else
        {
            flag2 = true;
        }
        flag = flag2;
        return flag;
    }

    internal static unsafe std.xg* bul(std.xg* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        return e;
    }

    internal static unsafe std.xh* bum(std.xh* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        return e;
    }

    internal static unsafe regTimeZones* bur(regTimeZones* e)
    {
        aws((std.fe*)e);
        return e;
    }

    internal unsafe static regTimeZones* buu(std.xg* e)
    {
        // The node payload starts eight bytes in, after the next and prev links.
        return (regTimeZones*)(*(int*)((IntPtr)((void*)e) + 0) + 8);
    }

    internal static unsafe regTimeZones* buv(std.xg* e)
    {
        return (regTimeZones*)(*(int*)((IntPtr)((void*)e) + 0) + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool buw(std.xh* e, std.xh* _Right)
    {
        return ((*(int*)((IntPtr)((void*)e) + 0) != *(int*)((IntPtr)((void*)_Right) + 0)) ? 1 : 0) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool bux(std.xh* e, std.xh* _Right)
    {
        return *(int*)((IntPtr)((void*)e) + 0) == *(int*)((IntPtr)((void*)_Right) + 0);
    }

    internal static unsafe std.xi* buy(std.xi* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        return e;
    }

    internal static unsafe void bva(std.xj* e, regTimeZones* _Val)
    {
        bvs(e, (std.xk*)*(int*)((IntPtr)((void*)e) + 0), _Val);
    }

    internal static unsafe uint bvb(std.xj* e)
    {
        return (uint)(*(int*)((IntPtr)((void*)e) + 4));
    }

    internal static unsafe std.xg* bvc(std.xj* e, std.xg* m)
    {
        *(int*)((IntPtr)((void*)m) + 0) = *(int*)((IntPtr)((void*)e) + 0);
        return m;
    }

    internal static unsafe void bve(std.xj* e)
    {
        bvm(e);
    }

    internal static unsafe std.xj* bvf(std.xj* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        bvl(e);
        return e;
    }

    internal static unsafe std.fe* cdi(std.fe* e, std.fe* _Right)
    {
        // Self-assignment is skipped, because copying from a buffer that is being overwritten
        // would corrupt it.
        if (e != _Right)
        {
            sbyte* text = (sbyte*)((void*)_Right);
            int num;
            // A capacity below 16 means the text lives inline in the string object. Otherwise
            // offset 0 holds a heap pointer. The length at offset 16 is copied either way.
            if (16U > (uint)(*(int*)((IntPtr)((void*)_Right) + 20)))
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if (num != 0)
            {
                text = (sbyte*)*(int*)((IntPtr)((void*)_Right) + 0);
            }
            bgh(e, text, (uint)(*(int*)((IntPtr)((void*)_Right) + 16)));
        }
        return e;
    }

    internal static unsafe std.xg* bul(std.xg* e, std.xk* node, std.xl* list)
    {
        *(int*)((IntPtr)((void*)e) + 0) = (int)node;
        return e;
    }

    internal static unsafe std.xh* bum(std.xh* e, std.xk* node, std.xl* list)
    {
        *(int*)((IntPtr)((void*)e) + 0) = (int)node;
        return e;
    }

    internal static unsafe regTimeZones* bvg(regTimeZones* _Val)
    {
        return _Val;
    }

    internal unsafe static regTimeZones* bvi(std.xh* e)
    {
        return (regTimeZones*)(*(int*)((IntPtr)((void*)e) + 0) + 8);
    }

    internal static unsafe std.xi* buy(std.xi* e, std.xk* _Pnode, std.xl* _Plist)
    {
        *(int*)((IntPtr)((void*)e) + 0) = (int)_Pnode;
        return e;
    }

    internal static unsafe void bvj(std.xl* e)
    {
    }

    internal static unsafe std.xn* bvk(std.xj* e)
    {
        return (std.xn*)((void*)e);
    }

    internal static unsafe void bvl(std.xj* e)
    {
        std.xk* ptr = bvp((std.xn*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)((void*)ptr) + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    internal static unsafe void bvn(std.fe* e, std.fe* _Right, std.lo tag)
    {
        sbyte* text = (sbyte*)((void*)_Right);
        int num;
        if (16U > (uint)(*(int*)((IntPtr)((void*)_Right) + 20)))
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        if (num != 0)
        {
            text = (sbyte*)*(int*)((IntPtr)((void*)_Right) + 0);
        }
        bgh(e, text, (uint)(*(int*)((IntPtr)((void*)_Right) + 16)));
    }

    internal static unsafe std.xn* bvo(std.xo* e)
    {
        return (std.xn*)((void*)e);
    }

    internal static unsafe std.xk* bvp(std.xn* e, uint _Count)
    {
        // This is the same scheme with 204-byte time-zone nodes.
        if (_Count > 21053761U) avd();
        uint num = _Count * 204U;
        void* result;
        if (num >= 4096U)
        {
            result = bae(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.xk*)result;
    }

    internal static unsafe std.xl* bvt(std.xl* _Val)
    {
        return _Val;
    }

    internal static unsafe std.xo* bvu(std.xo* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe std.fe* bvv(std.fe* _Val)
    {
        return _Val;
    }

    internal static unsafe regTimeZones* bvw(regTimeZones* _Val)
    {
        return _Val;
    }

    internal static unsafe void bvx(std.xk** _Obj, std.xk** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    internal static unsafe void bvy(std.xn* _Al, std.xk* _Ptr)
    {
        delete((void*)_Ptr, 204u);
    }

    internal static unsafe void bvz(std.fr* _Left, std.fr* _Right)
    {
    }

    internal static uint bwa(uint _Count)
    {
        if (_Count > 21053761U) avd();
        return _Count * 204U;
    }

    internal static unsafe std.xl* bwd(std.xl* e)
    {
        *(int*)((IntPtr)((void*)e) + 0) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe uint bwe(std.xj* e)
    {
        return 21053761U;
    }

    internal static unsafe std.xn* bwg(std.xn* e)
    {
        return e;
    }

    internal static unsafe void bwh(std.xr* e)
    {
        uint num = (uint)(*(int*)((IntPtr)((void*)e) + 4));
        if (num != 0U)
        {
            delete((void*)num, 204U);
        }
    }

    internal static unsafe std.xn* ced(std.xj* e)
    {
        return (std.xn*)((void*)e);
    }

    internal static unsafe uint bwi(std.xn* allocator)
    {
        return 21053761U;
    }

    internal static unsafe std.xn* cee(std.xo* e)
    {
        return (std.xn*)((void*)e);
    }

    internal static unsafe regTimeZones* bwn(regTimeZones* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.xk** bwp(std.xk** _Val)
    {
        return _Val;
    }

    internal static unsafe void* bwq(std.xk** _It)
    {
        return _It;
    }

    internal static unsafe std.xk** bwr(std.xk** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void bws(std.xk** _Obj)
    {
    }

    internal static unsafe void bwt(std.xk** _Obj, std.xk** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    internal static unsafe void bww(std.xr* e)
    {
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        *(int*)((IntPtr)((void*)e) + 4) = (int)bvp((std.xn*)*(int*)((IntPtr)((void*)e) + 0), 1u);
    }

    internal static unsafe std.xr* bwx(std.xr* e, std.xn* _Al_)
    {
        *(int*)((IntPtr)((void*)e) + 0) = (int)_Al_;
        *(int*)((IntPtr)((void*)e) + 4) = 0;
        return e;
    }

    internal static unsafe std.xk** bxa(std.xk** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// This splices the range [_First, _Last) in front of _Before by rotating the next and prev
    /// links of three nodes. All three prev pointers are read before any of them is rewritten, and
    /// reordering these steps would corrupt the ring.
    /// </summary>
    internal static unsafe std.xk* bxb(std.xk* _Before, std.xk* _First, std.xk* _Last)
    {
        std.xk* firstPrev = (std.xk*)*(int*)((IntPtr)((void*)_First) + 4);
        *(int*)firstPrev = (int)_Last;
        std.xk* lastPrev = (std.xk*)*(int*)((IntPtr)((void*)_Last) + 4);
        *(int*)lastPrev = (int)_Before;
        std.xk* beforePrev = (std.xk*)*(int*)((IntPtr)((void*)_Before) + 4);
        *(int*)beforePrev = (int)_First;
        *(int*)((IntPtr)((void*)_Before) + 4) = (int)lastPrev;
        *(int*)((IntPtr)((void*)_Last) + 4) = (int)firstPrev;
        *(int*)((IntPtr)((void*)_First) + 4) = (int)beforePrev;
        return _Last;
    }

    internal static unsafe void* bxc(regTimeZones* _It)
    {
        return _It;
    }

    internal static unsafe void* @new(uint size, void* _Where, ai.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint size, void* _Where, al.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint size, void* _Where, aa.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint size, void* _Where, v.__clr_placement_new_t tag)
    {
        return _Where;
    }

    internal static unsafe void* @new(uint size, void* _Where, av.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// The file must open first. It then needs a 12-byte header with a fixed tag, then an 8-byte
    /// chunk. An optional 20-byte chunk is skipped, or the reader rewinds 8 bytes when that chunk
    /// is absent. Last comes a 24-byte format block with its own tag. Any short read or mismatch
    /// returns 0. On success hdrHeader points into this object, so it is valid only while the
    /// object lives.
    /// </summary>
    internal static unsafe int bxg(CWavFile* e, CWavFile.structWaveHdr** hdrHeader)
    {
        int num = biv((CFile*)e);
        if (num != 0)
        {
            num = 0;
            if (bit((CFile*)e, (sbyte*)((IntPtr)((void*)e) + 64), 12u) == 12)
            {
                if (*(int*)((IntPtr)((void*)e) + 64) != 1179011410)
                {
                    num = 0;
                }
                else if (bit((CFile*)e, (sbyte*)((IntPtr)((void*)e) + 84), 8u) == 8)
                {
                    if (*(int*)((IntPtr)((void*)e) + 84) == 1414744396)
                    {
                        bit((CFile*)e, (sbyte*)((IntPtr)((void*)e) + 92), 20u);
                    }
                    else
                    {
                        // The rewind makes the 8 bytes just read be read again as the start of the
                        // format block.
                        bja((CFile*)e, -8);
                    }
                    if (bit((CFile*)e, (sbyte*)((IntPtr)((void*)e) + 120), 24u) == 24)
                    {
                        if (*(int*)((IntPtr)((void*)e) + 120) == 544501094)
                        {
                            num = 1;
                            *hdrHeader = (CWavFile.structWaveHdr*)((IntPtr)((void*)e) + 120);
                            // The following 8-byte chunk header is read so the file position sits
                            // at the start of the sample data.
                            bit((CFile*)e, (sbyte*)((IntPtr)((void*)e) + 144), 8u);
                        }
                        else
                        {
                            num = 0;
                        }
                    }
                    else
                    {
                        num = 0;
                    }
                }
                else
                {
                    num = 0;
                }
            }
        }
        return num;
    }

    internal static unsafe int bxh(CWavFile* e)
    {
        return biv((CFile*)e);
    }
}
