/*
 * Low-level helpers read and write native structures by byte offset, with pointers stored as
 * 32-bit ints. The first group covers one-shot flags and values in a results structure, and three
 * doubly linked lists whose nodes are 176, 364 and 204 bytes. Each list keeps its head pointer at
 * offset 0 and its count at offset 4, and Init must run before PushBack or Size because it
 * allocates the self-linked sentinel that Tidy later frees. A tag/value parser reads a file one
 * character at a time. A sound level accumulator bins samples into a 2800-bin histogram that
 * SlmGetPercentiles rewrites in place. The rest are zone list, iterator and string assignment
 * helpers and a WAV header reader.
 */
using System;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// The byte at 3568 is cleared only when it was set, so a raised flag is reported as true to
    /// one caller and false to every later caller until something sets it again.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TakeNewWarningsFlag(results_marshall* e)
    {
        bool result = *(sbyte*)((IntPtr)e + 3568) != 0;
        if (result) *(sbyte*)((IntPtr)e + 3568) = 0;
        return result;
    }

    /// <summary>
    /// Only the first 32-bit int of the message is copied to offset 3572, and GetLoggerWarnings
    /// returns that stored int unchanged.
    /// </summary>
    internal static unsafe void SetLoggerWarnings(results_marshall* e, msgs.current_logger_warnings* logger_warnings)
    {
        *(int*)((IntPtr)e + 3572) = *(int*)logger_warnings;
    }

    internal static unsafe int GetLoggerWarnings(results_marshall* e)
    {
        return *(int*)((IntPtr)e + 3572);
    }

    /// <summary>
    /// This stores the requested weighting and raises the change flag at 3616. TakeTimeWeightingChanged consumes that
    /// flag.
    /// </summary>
    internal static unsafe void SetRequestedTimeWeighting(results_marshall* e, msgs.req_slm_t_weight_message* new_tweight)
    {
        *(int*)((IntPtr)e + 3608) = *(int*)new_tweight;
        *(sbyte*)((IntPtr)e + 3616) = 1;
    }

    /// <summary>
    /// Reading the requested weighting leaves the change flag at 3616 alone, so it can be called
    /// any number of times before or after TakeTimeWeightingChanged.
    /// </summary>
    internal static unsafe int GetRequestedTimeWeighting(results_marshall* e)
    {
        return *(int*)((IntPtr)e + 3608);
    }

    /// <summary>
    /// Unlike TakeNewWarningsFlag, the flag is written to zero whether or not it was set, and the
    /// result is the same either way.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool TakeTimeWeightingChanged(results_marshall* e)
    {
        bool result = *(sbyte*)((IntPtr)e + 3616) != 0;
        *(sbyte*)((IntPtr)e + 3616) = 0;
        return result;
    }

    /// <summary>
    /// Both the requested weighting at 3608 and the neighbouring int at 3612 are set to 3, and any
    /// pending change is dropped. A TakeTimeWeightingChanged that follows returns false until
    /// SetRequestedTimeWeighting runs again.
    /// </summary>
    internal static unsafe void ResetTimeWeighting(results_marshall* e)
    {
        *(int*)((IntPtr)e + 3608) = 3;
        *(int*)((IntPtr)e + 3612) = 3;
        *(sbyte*)((IntPtr)e + 3616) = 0;
    }

    /// <summary>
    /// A plain read of the float at 3624 with no conversion.
    /// </summary>
    internal static unsafe float GetFloatAt3624(results_marshall* e)
    {
        return *(float*)((IntPtr)e + 3624);
    }

    /// <summary>
    /// The size comes from the count kept at offset 4, so it costs nothing and never walks the
    /// nodes.
    /// </summary>
    internal static unsafe uint BpResultsListSize(std.bp_results_list* e)
    {
        return (uint)(*(int*)((IntPtr)e + 4));
    }

    /// <summary>
    /// All teardown happens in BpResultsListTidy, which frees the element nodes and then the
    /// sentinel.
    /// </summary>
    internal static unsafe void BpResultsListDestroy(std.bp_results_list* e)
    {
        BpResultsListTidy(e);
    }

    /// <summary>
    /// Head and count are zeroed before the sentinel is allocated. Afterwards the list is empty,
    /// with a count of 0 and a non-null head that links to itself.
    /// </summary>
    internal static unsafe std.bp_results_list* BpResultsListInit(std.bp_results_list* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        BpResultsListAllocSentinel(e);
        return e;
    }

    /// <summary>
    /// The element is inserted before the sentinel head. Because the sentinel's prev link names the
    /// last element, this places it at the end of the circular list.
    /// </summary>
    internal static unsafe void ResultsListPushBack(std.results_list* e, msgs.results_response* _Val)
    {
        ResultsListInsert(e, (std.results_list_node*)*(int*)((IntPtr)e + 0), _Val);
    }

    internal static unsafe uint ResultsListSize(std.results_list* e)
    {
        return (uint)(*(int*)((IntPtr)e + 4));
    }

    internal static unsafe void ResultsListDestroy(std.results_list* e)
    {
        ResultsListTidy(e);
    }

    /// <summary>
    /// Same steps as BpResultsListInit, with 364-byte nodes.
    /// </summary>
    internal static unsafe std.results_list* ResultsListInit(std.results_list* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        ResultsListAllocSentinel(e);
        return e;
    }

    /// <summary>
    /// One node is allocated, and both its next link at offset 0 and its prev link at offset 4 are
    /// set to its own address, so an empty list is a self-loop. The node's payload is not written.
    /// </summary>
    internal static unsafe void BpResultsListAllocSentinel(std.bp_results_list* e)
    {
        std.bp_results_list_node* ptr = BpResultsListAllocatorAllocate((std.bp_results_list_allocator*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)ptr + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    /// <summary>
    /// The element nodes reachable from the head are freed first, and then the sentinel is deleted
    /// with the same 176-byte size used to allocate it. After this the list needs Init before it
    /// can be used again.
    /// </summary>
    internal static unsafe void BpResultsListTidy(std.bp_results_list* e)
    {
        BpResultsListFreeNonHead((std.bp_results_list_allocator*)e, (std.bp_results_list_node*)*(int*)((IntPtr)e + 0));
        delete((void*)*(int*)((IntPtr)e + 0), 176U);
    }

    internal static unsafe void ResultsListValOrphanNonEnd(std.results_list_val* e)
    {
    }

    /// <summary>
    /// The allocator is treated as living at the start of the list, so the list's address is
    /// reused. The allocate functions here never read it.
    /// </summary>
    internal static unsafe std.results_list_allocator* ResultsListGetAllocator(std.results_list* e)
    {
        return (std.results_list_allocator*)e;
    }

    internal static unsafe void ResultsListAllocSentinel(std.results_list* e)
    {
        std.results_list_node* ptr = ResultsListAllocatorAllocate((std.results_list_allocator*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)ptr + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    internal static unsafe void ResultsListTidy(std.results_list* e)
    {
        ResultsListFreeNonHead((std.results_list_allocator*)e, (std.results_list_node*)*(int*)((IntPtr)e + 0));
        delete((void*)*(int*)((IntPtr)e + 0), 364U);
    }

    /// <summary>
    /// Has no body, so calling it has no effect, like the other orphan hooks here.
    /// </summary>
    internal static unsafe void BpResultsListValOrphanPtr(std.bp_results_list_val* e, std.bp_results_list_node* _Ptr)
    {
    }

    internal static unsafe std.bp_results_list_allocator* BpResultsListGetAllocator(std.bp_results_list* e)
    {
        return (std.bp_results_list_allocator*)e;
    }

    internal static unsafe std.bp_results_list_node* BpResultsListAllocatorAllocate(std.bp_results_list_allocator* e, uint _Count)
    {
        // The count limit keeps _Count * 176 within 32 bits, and anything larger goes to ThrowBadArrayNewLength
        // before multiplying. Requests of 4096 bytes or more go through allocate_aligned, smaller ones through
        // new, and a zero count yields null.
        if (_Count > 24403223U) ThrowBadArrayNewLength();
        uint num = _Count * 176U;
        void* result;
        // For example, one node is 176 bytes and goes through new, while 24 nodes are 4224 bytes
        // and reach allocate_aligned.
        if (num >= 4096U)
        {
            result = allocate_aligned(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.bp_results_list_node*)result;
    }

    internal static unsafe std.results_list_allocator* ResultsListPairGetAllocator(std.results_list_pair* e)
    {
        return (std.results_list_allocator*)e;
    }

    internal static unsafe void ResultsListValOrphanPtr(std.results_list_val* e, std.results_list_node* _Ptr)
    {
    }

    /// <summary>
    /// Same scheme with 364-byte nodes: 11799360 * 364 = 4294967040 still fits in 32 bits. For
    /// example, 11 nodes are 4004 bytes and use new, while 12 nodes are 4368 bytes and use
    /// allocate_aligned.
    /// </summary>
    internal static unsafe std.results_list_node* ResultsListAllocatorAllocate(std.results_list_allocator* e, uint _Count)
    {
        if (_Count > 11799360U) ThrowBadArrayNewLength();
        uint num = _Count * 364U;
        void* result;
        if (num >= 4096U)
        {
            result = allocate_aligned(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.results_list_node*)result;
    }

    internal static unsafe std.bp_results_list_allocator* BpResultsListPairGetAllocator(std.bp_results_list_pair* e)
    {
        return (std.bp_results_list_allocator*)e;
    }

    /// <summary>
    /// Only the head and count are zeroed, and no sentinel is allocated here, unlike
    /// BpResultsListInit. The tag argument is not read.
    /// </summary>
    internal static unsafe std.bp_results_list_pair* BpResultsListPairInit(std.bp_results_list_pair* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe std.results_list_pair* ResultsListPairInit(std.results_list_pair* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    /// <summary>
    /// Copies the 32-bit pointer value held at _Val into _Obj, with no other bookkeeping.
    /// </summary>
    internal static unsafe void BpResultsListNodePtrConstruct(std.bp_results_list_node** _Obj, std.bp_results_list_node** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    /// <summary>
    /// Both free helpers ignore the allocator and delete with 176 bytes, the size
    /// BpResultsListAllocatorAllocate gives one node.
    /// </summary>
    internal static unsafe void BpResultsListFreeNode0(std.bp_results_list_allocator* _Al, std.bp_results_list_node* _Ptr)
    {
        delete((void*)_Ptr, 176U);
    }

    internal static unsafe void BpResultsListFreeNode(std.bp_results_list_allocator* _Al, std.bp_results_list_node* _Ptr)
    {
        delete((void*)_Ptr, 176U);
    }

    internal static unsafe void ResultsListNodePtrConstruct(std.results_list_node** _Obj, std.results_list_node** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    internal static unsafe void ResultsListFreeNode0(std.results_list_allocator* _Al, std.results_list_node* _Ptr)
    {
        delete((void*)_Ptr, 364U);
    }

    internal static unsafe void ResultsListFreeNode(std.results_list_allocator* _Al, std.results_list_node* _Ptr)
    {
        delete((void*)_Ptr, 364U);
    }

    /// <summary>
    /// Uses the same bound as the allocator, so a count it accepts always gives an exact 32-bit
    /// byte size. For example, 2 gives 352.
    /// </summary>
    internal static uint BpResultsListGetSizeOfN(uint _Count)
    {
        if (_Count > 24403223U) ThrowBadArrayNewLength();
        return _Count * 176U;
    }

    /// <summary>
    /// Same check for 364-byte nodes. For example, 3 gives 1092.
    /// </summary>
    internal static uint ResultsListGetSizeOfN(uint _Count)
    {
        if (_Count > 11799360U) ThrowBadArrayNewLength();
        return _Count * 364U;
    }

    /// <summary>
    /// The emplace operation is cast to a node holder, so destroying it frees any node the holder
    /// still owns at offset 4.
    /// </summary>
    internal static unsafe void ResultsListEmplaceOpDestroy(std.results_list_emplace_op* e)
    {
        ResultsListNodeHolderDestroy((std.results_list_node_holder*)e);
    }

    /// <summary>
    /// Zeroes the head and count fields. As with PairInit, no sentinel is allocated.
    /// </summary>
    internal static unsafe std.bp_results_list_val* BpResultsListValInit(std.bp_results_list_val* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe std.bp_results_list_allocator* BpResultsListAllocatorInit(std.bp_results_list_allocator* e)
    {
        return e;
    }

    internal static unsafe std.results_list_val* ResultsListValInit(std.results_list_val* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    /// <summary>
    /// The maximum equals the allocator's count limit, the largest node count whose byte size fits
    /// in 32 bits.
    /// </summary>
    internal static unsafe uint ResultsListMaxSize(std.results_list* e)
    {
        return 11799360U;
    }

    internal static unsafe std.results_list_allocator* ResultsListAllocatorInit(std.results_list_allocator* e)
    {
        return e;
    }

    /// <summary>
    /// The holder keeps its allocator at offset 0 and the node it owns at offset 4. A zero node
    /// means nothing is owned, so destroying a holder that never allocated frees nothing.
    /// </summary>
    internal static unsafe void ResultsListNodeHolderDestroy(std.results_list_node_holder* e)
    {
        uint num = (uint)(*(int*)((IntPtr)e + 4));
        if (num != 0U)
        {
            delete((void*)num, 364U);
        }
    }

    internal static unsafe std.results_list_allocator* ResultsListGetAllocatorConst(std.results_list* e)
    {
        return (std.results_list_allocator*)e;
    }

    internal static unsafe uint ResultsListAllocatorMaxSize(std.results_list_allocator* allocator)
    {
        return 11799360U;
    }

    internal static unsafe std.results_list_allocator* ResultsListPairGetAllocatorConst(std.results_list_pair* e)
    {
        return (std.results_list_allocator*)e;
    }

    /// <summary>
    /// This and the AddressOf, Voidify and Forward helpers below return their argument unchanged.
    /// </summary>
    internal static unsafe msgs.results_response* ResultsListForwardValue(msgs.results_response* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.bp_results_list_node** BpResultsListNodePtrAddressOf(std.bp_results_list_node** _Val)
    {
        return _Val;
    }

    internal static unsafe void* BpResultsListNodePtrVoidify(std.bp_results_list_node** _It)
    {
        return _It;
    }

    internal static unsafe std.bp_results_list_node** BpResultsListNodePtrForward(std.bp_results_list_node** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void BpResultsListNodePtrDestroy(std.bp_results_list_node** _Obj)
    {
    }

    internal static unsafe msgs.bp_results_response* BpResultsListValueAddressOf(msgs.bp_results_response* _Val)
    {
        return _Val;
    }

    /// <summary>
    /// The element destroy hooks are empty, so freeing a node only releases its memory and runs no
    /// per-element cleanup.
    /// </summary>
    internal static unsafe void BpResultsListDestroyValue(std.bp_results_list_allocator* allocator, msgs.bp_results_response* _Ptr)
    {
    }

    internal static unsafe std.results_list_node** ResultsListNodePtrAddressOf(std.results_list_node** _Val)
    {
        return _Val;
    }

    internal static unsafe void* ResultsListNodePtrVoidify(std.results_list_node** _It)
    {
        return _It;
    }

    internal static unsafe std.results_list_node** ResultsListNodePtrForward(std.results_list_node** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ResultsListNodePtrDestroy(std.results_list_node** _Obj)
    {
    }

    internal static unsafe msgs.results_response* ResultsListValueAddressOf(msgs.results_response* _Val)
    {
        return _Val;
    }

    internal static unsafe void ResultsListDestroyValue(std.results_list_allocator* allocator, msgs.results_response* _Ptr)
    {
    }

    internal static unsafe void ResultsListNodePtrConstructConst(std.results_list_node** _Obj, std.results_list_node** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    /// <summary>
    /// The holder's pointer is cleared before allocating. If allocation fails, ResultsListNodeHolderDestroy then sees zero
    /// and frees nothing.
    /// </summary>
    internal static unsafe void ResultsListNodeHolderAllocate(std.results_list_node_holder* e)
    {
        *(int*)((IntPtr)e + 4) = 0;
        *(int*)((IntPtr)e + 4) = (int)ResultsListAllocatorAllocate((std.results_list_allocator*)*(int*)((IntPtr)e + 0), 1u);
    }

    /// <summary>
    /// Records the allocator and leaves the node slot zero. Until ResultsListNodeHolderAllocate
    /// runs, ResultsListNodeHolderDestroy does nothing.
    /// </summary>
    internal static unsafe std.results_list_node_holder* ResultsListNodeHolderInit(std.results_list_node_holder* e, std.results_list_allocator* _Al_)
    {
        *(int*)((IntPtr)e + 0) = (int)_Al_;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe std.results_list_node** ResultsListNodePtrForwardConst(std.results_list_node** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void* ResultsListValueVoidify(msgs.results_response* _It)
    {
        return _It;
    }

    /// <summary>
    /// This and the other placement new overloads allocate nothing and return _Where. The size and
    /// tag only select the overload.
    /// </summary>
    internal static unsafe void* @new(uint size, void* _Where, y.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Neither SessionInfoInit nor SessionInfoDestroy touches the object.
    /// </summary>
    internal static unsafe CSessionInfo* SessionInfoInit(CSessionInfo* e)
    {
        return e;
    }

    internal static unsafe void SessionInfoDestroy(CSessionInfo* e)
    {
    }

    /// <summary>
    /// The output pointer's type selects the conversion: floats go through StringToFloat, and ints
    /// go through StringToInt with radix 10. Both pass null as the second argument.
    /// </summary>
    internal static unsafe void SessionInfoParseNumber(CSessionInfo* e, std.basic_string* value, float* _out)
    {
        *_out = StringToFloat(value, null);
    }

    internal static unsafe void SessionInfoParseNumber(CSessionInfo* e, std.basic_string* value, int* _out)
    {
        *_out = StringToInt(value, null, 10);
    }

    internal static unsafe void* @new(uint size, void* _Where, aj.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// CSessParse is cast straight to CFile, so the parser begins with its file object. The
    /// end-of-file result is discarded here.
    /// </summary>
    internal static unsafe void SessParseAtEnd(CSessParse* e)
    {
        CFileAtEnd((CFile*)e);
    }

    /// <summary>
    /// This reads one tag up to ':', CR or '#' and counts the call at offset 64. Leading blanks are
    /// skipped by SessParseSkipBlanks first. It returns false as soon as any read comes up short.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseReadTag(CSessParse* e, std.basic_string* Tag, sbyte* pcLastChar)
    {
        *(int*)((IntPtr)e + 64) = *(int*)((IntPtr)e + 64) + 1;
        // The first character read comes before any blank skipping, so a failed first read leaves
        // Tag unchanged.
        bool result = CFileRead((CFile*)e, pcLastChar, 1u) == 1;
        if (result)
        {
            result = SessParseSkipBlanks(e, pcLastChar);
            while (true)
            {
                sbyte b2 = *pcLastChar;
                // The character that ends the tag stays in pcLastChar and is not appended. This
                // lets the caller see whether a colon, a line end or a comment stopped it.
                if (b2 == 58 || b2 == 13 || b2 == 35 || !result)
                {
                    break;
                }
                StringPushBack(Tag, b2);
                // Because of the &&, result stays false once any read has failed, and the loop
                // then exits at its next check.
                result = CFileRead((CFile*)e, pcLastChar, 1u) == 1 && result;
            }
        }
        return result;
    }

    /// <summary>
    /// This reads a value up to CR, then skips blanks and consumes the line ending with ConsumeLineFeed. A
    /// short read at any point makes the result false.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseReadValue(CSessParse* e, std.basic_string* Value, sbyte* pcLastChar)
    {
        // Example: for the input "  42" followed by CR LF, the first read gets a blank, SkipBlanks
        // advances to '4', '4' and '2' are appended, and the loop stops at CR.
        bool flag2 = CFileRead((CFile*)e, pcLastChar, 1u) == 1;
        if (flag2)
        {
            flag2 = SessParseSkipBlanks(e, pcLastChar);
            for (;;)
            {
                sbyte b2 = *pcLastChar;
                if (b2 == 13)
                {
                    break;
                }
                // After a failed read the function returns false at once, with the line ending
                // left unconsumed.
                if (!flag2)
                {
                    return flag2;
                }
                StringPushBack(Value, b2);
                flag2 = CFileRead((CFile*)e, pcLastChar, 1u) == 1 && flag2;
            }
            // Reached only when the loop stopped on CR. ConsumeLineFeed then finishes the line
            // ending, so the next read starts on the next line.
            if (flag2)
            {
                flag2 = SessParseSkipBlanks(e, pcLastChar);
                flag2 = ConsumeLineFeed(e, pcLastChar) & flag2;
            }
        }
        return flag2;
    }

    /// <summary>
    /// At end of file it returns true without reading. If the current character is already CR, only
    /// the line feed is consumed. Otherwise it reads up to the next CR and then consumes the line
    /// feed.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseSkipLine(CSessParse* e, sbyte* cNextChar)
    {
        bool result = true;
        if (CFileAtEnd((CFile*)e) == 0)
        {
            if (*cNextChar == 13)
            {
                result = ConsumeLineFeed(e, cNextChar);
            }
            else
            {
                do
                {
                    result = CFileRead((CFile*)e, cNextChar, 1u) == 1;
                }
                while (result && *cNextChar != 13);
                if (result)
                {
                    result = ConsumeLineFeed(e, cNextChar);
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
    internal static unsafe bool SessParseSkipBlanks(CSessParse* e, sbyte* cNextChar)
    {
        bool flag = true;
        do
        {
            // When the current character is not a blank, nothing is read and true is returned.
            if (*cNextChar != 9 && *cNextChar != 32)
            {
                break;
            }
            flag = CFileRead((CFile*)e, cNextChar, 1u) == 1;
        } while (flag);
        return flag;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseReadChar(CSessParse* e, sbyte* cChar)
    {
        return CFileRead((CFile*)e, cChar, 1u) == 1;
    }

    /// <summary>
    /// These predicates test only the character passed in. They read nothing from the file and
    /// ignore the parser argument.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseIsBlank(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 9 || *cChar == 32;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseIsColon(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 58;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseIsCarriageReturn(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 13;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SessParseIsComment(CSessParse* e, sbyte* cChar)
    {
        return *cChar == 35;
    }

    internal static unsafe void* @new(uint size, void* _Where, o.__clr_placement_new_t tag)
    {
        return _Where;
    }

    /// <summary>
    /// Each call updates the energy sum, the sticky overload flag, the min and max, one histogram
    /// bin, and the sample count at offset 0. SlmCumulateHistogram and SlmGetPercentiles later
    /// divide by that count.
    /// </summary>
    internal static unsafe void SlmAddSample(slm* e, float* spl, float* leq, [MarshalAs(UnmanagedType.U1)] bool over_load)
    {
        // Each Leq is converted to linear energy, 10^(Leq/10), and summed so that the result of
        // SlmGetPercentiles can average energies rather than decibels. For example, 60 dB adds 1e6.
        float value = *leq * 0.1f;
        *(float*)((IntPtr)e + 11216) = (float)(Math.Pow(10.0, (double)value) + *(float*)((IntPtr)e + 11216));
        *(sbyte*)((IntPtr)e + 11224) = (sbyte)(*(sbyte*)((IntPtr)e + 11224) | (over_load ? 1 : 0));
        float value2 = *spl;
        // A zero SPL never replaces the minimum. Otherwise a value lowers it only when it is below
        // the current minimum at 11208.
        if (*(float*)((IntPtr)e + 11208) > value2 && value2 != 0f)
        {
            *(float*)((IntPtr)e + 11208) = value2;
        }
        float value3 = *spl;
        if (*(float*)((IntPtr)e + 11212) < value3)
        {
            *(float*)((IntPtr)e + 11212) = value3;
        }
        // This maps SPL to the nearest 0.1 dB histogram bin with a base of -140 dB. For example,
        // 60.0 dB gives (60.05*10)+1400 = 2000.5, which truncates to bin 2000.
        uint num = (uint)((*spl + 0.05f) * 10f + 1400f);
        uint num2;
        // From about 139.95 dB upward the index reaches 2800 or more, so those readings are
        // clamped into the top bin, 2799.
        if (num >= 2800U)
        {
            num2 = 2799U;
        }
        else
        {
            num2 = num;
        }
        // Bins are 4-byte floats starting at offset 8, so bin 2799 starts at 8 + 2799*4 = 11204.
        // That offset is the one SlmCumulateHistogram reads first.
        num = num2;
        *(float*)((IntPtr)e + 8 + (int)(num * 4U)) = *(float*)((IntPtr)e + 8 + (int)(num * 4U)) + 1f;
        *(int*)((IntPtr)e + 0) = *(int*)((IntPtr)e + 0) + 1;
    }

    internal static unsafe void SlmAddShortLeqSample(slm* e, float* leq, [MarshalAs(UnmanagedType.U1)] bool over_load)
    {
        // This is a separate energy accumulator with its own counter at offset 4 and overload flag
        // at 11225. It can be cleared by SlmResetShortLeq without touching the histogram.
        float value = *leq * 0.1f;
        *(float*)((IntPtr)e + 11220) = (float)(Math.Pow(10.0, (double)value) + *(float*)((IntPtr)e + 11220));
        *(int*)((IntPtr)e + 4) = *(int*)((IntPtr)e + 4) + 1;
        *(sbyte*)((IntPtr)e + 11225) = (sbyte)(*(sbyte*)((IntPtr)e + 11225) | (over_load ? 1 : 0));
    }

    /// <summary>
    /// The mean energy is the sum divided by the short count, converted back with 10*log10. For
    /// example, two 60 dB samples give 2e6 / 2 = 1e6, which is 60 dB.
    /// </summary>
    internal static unsafe float SlmGetShortLeq(slm* e)
    {
        float value = *(float*)((IntPtr)e + 11220) / (float)(uint)(*(int*)((IntPtr)e + 4));
        return (float)(Math.Log10((double)value) * 10.0);
    }

    /// <summary>
    /// Min and max are returned as stored, with no check on the sample count.
    /// </summary>
    internal static unsafe float SlmGetMin(slm* e)
    {
        return *(float*)((IntPtr)e + 11208);
    }

    internal static unsafe float SlmGetMax(slm* e)
    {
        return *(float*)((IntPtr)e + 11212);
    }

    /// <summary>
    /// This turns raw bin counts into cumulative fractions. Afterwards each bin holds the share of
    /// samples at or above its level, and bin 0 ends at 1.0.
    /// </summary>
    internal static unsafe void SlmCumulateHistogram(slm* e)
    {
        // The top bin at 11204 is handled before the loop, which seeds the running count with its
        // raw value.
        float count = *(float*)((IntPtr)e + 11204);
        *(float*)((IntPtr)e + 11204) = count / (float)(uint)(*(int*)((IntPtr)e + 0));
        // This starts at bin 2798, since 8 + 2798*4 = 11200.
        slm* ptr = (slm*)((IntPtr)e + 11200);
        // The walk runs downward from 2798 to 0, keeping the count of samples at or above each
        // bin and dividing it once for that bin's share.
        int num = 2798;
        // Example with a total of 4: bin 2000 holds 3 and bin 1990 holds 1. Bins 2000 down to 1991
        // become 0.75, and bin 1990 and every bin below it become 1.0.
        do
        {
            count += *(float*)ptr;
            *(float*)ptr = count / (float)(uint)(*(int*)((IntPtr)e + 0));
            num--;
            ptr = (slm*)((IntPtr)ptr - 4);
        }
        while (num >= 0);
    }

    internal static unsafe std.float_vector_iterator* FloatVectorIteratorInit(std.float_vector_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        return e;
    }

    /// <summary>
    /// Requested values are shares between 0 and 1, compared with the cumulative fractions. Each
    /// search starts where the previous one stopped, so results never rise in level, and requests
    /// should be listed by ascending share. The Leq output is 10*log10 of the mean of the long-term
    /// energy sum.
    /// </summary>
    internal static unsafe void SlmGetPercentiles(slm* e, uint num_percentiles, float* req_percentiles, float* returned_percentiles, float* leq)
    {
        uint num2 = 2799U;
        SlmCumulateHistogram(e);
        for (uint i = 0U; i < num_percentiles; i++)
        {
            // Example using the histogram in SlmCumulateHistogram: a share of 0.5 walks down from
            // 2799 to 2000 (0.75 > 0.5), giving 60 dB. A following share of 0.9 continues from
            // 2000 to 1990 (1.0 > 0.9), giving 59 dB.
            uint num4 = num2;
            float num5 = req_percentiles[i];
            float* ptr2 = (float*)((IntPtr)e + 8 + (int)(num2 * 4U));
            // The cumulative fraction grows as the index falls, so the search stops at the highest
            // level exceeded by more than the requested share, and at bin 0 at the latest.
            while (!(*ptr2 > num5) && num4 != 0U)
            {
                num4 = num4 - 1U;
                ptr2--;
            }
            // The bin index is stored here for now and turned into decibels by the second loop.
            returned_percentiles[i] = num4;
            num2 = num4;
        }
        for (uint num6 = 0U; num6 < num_percentiles; num6++)
        {
            // index * 0.1 - 140 undoes the binning. For example, bin 1990 gives 59 dB.
            returned_percentiles[num6] = returned_percentiles[num6] * 0.1f - 140f;
        }
        *leq = (float)(Math.Log10((double)(*(float*)((IntPtr)e + 11216) / (float)(uint)(*(int*)((IntPtr)e + 0)))) * 10.0);
    }

    /// <summary>
    /// Only the short-term sum, its counter and its overload flag are cleared. The histogram, min,
    /// max, long-term energy and main count are kept.
    /// </summary>
    internal static unsafe void SlmResetShortLeq(slm* e)
    {
        *(float*)((IntPtr)e + 11220) = 0f;
        *(int*)((IntPtr)e + 4) = 0;
        *(sbyte*)((IntPtr)e + 11225) = 0;
    }

    /// <summary>
    /// The flags are ORed in by each sample, so once any sample reports overload the flag stays set
    /// until that flag's own reset.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SlmGetOverload(slm* e)
    {
        return *(sbyte*)((IntPtr)e + 11224) != 0;
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool SlmGetShortLeqOverload(slm* e)
    {
        return *(sbyte*)((IntPtr)e + 11225) != 0;
    }

    internal static unsafe std.float_vector_const_iterator* FloatVectorConstIteratorInit(std.float_vector_const_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        return e;
    }

    /// <summary>
    /// The byte distance from begin to end is divided by 4, the size of a float. For example, begin
    /// 4096 and end 4112 give 4 elements.
    /// </summary>
    internal static unsafe uint FloatVectorSize(std.float_vector* e)
    {
        return (uint)((*(int*)((IntPtr)e + 4) - *(int*)((IntPtr)e + 0)) >> 2);
    }

    /// <summary>
    /// Adds 4 bytes, which moves the iterator forward by one float.
    /// </summary>
    internal static unsafe std.float_vector_const_iterator* FloatVectorConstIteratorIncrement(std.float_vector_const_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = *(int*)((IntPtr)e + 0) + 4;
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

    /// <summary>
    /// Returns true only when the first zone's int at offset 24 is strictly below the second's.
    /// Equal values compare false both ways, which makes this a strict ordering.
    /// </summary>
    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool compare_gmt(regTimeZones* first, regTimeZones* second)
    {
        bool flag = false;
        bool flag2;
        if (*(int*)((IntPtr)first + 24) >= *(int*)((IntPtr)second + 24))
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

    /// <summary>
    /// Each iterator holds only a node pointer at offset 0, and these Init overloads start it at
    /// zero.
    /// </summary>
    internal static unsafe std.zone_list_iterator* ZoneIteratorInit(std.zone_list_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        return e;
    }

    internal static unsafe std.zone_list_const_iterator* ZoneConstIteratorInit(std.zone_list_const_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        return e;
    }

    internal static unsafe regTimeZones* RegTimeZonesInit(regTimeZones* e)
    {
        StringInit((std.basic_string*)e);
        return e;
    }

    /// <summary>
    /// The element lies 8 bytes into the node, after the next and prev links.
    /// </summary>
    internal unsafe static regTimeZones* ZoneIteratorDereference(std.zone_list_iterator* e)
    {
        return (regTimeZones*)(*(int*)((IntPtr)e + 0) + 8);
    }

    internal static unsafe regTimeZones* ZoneIteratorArrow(std.zone_list_iterator* e)
    {
        return (regTimeZones*)(*(int*)((IntPtr)e + 0) + 8);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ZoneConstIteratorsDiffer(std.zone_list_const_iterator* e, std.zone_list_const_iterator* _Right)
    {
        return *(int*)((IntPtr)e + 0) != *(int*)((IntPtr)_Right + 0);
    }

    [return: MarshalAs(UnmanagedType.U1)]
    internal static unsafe bool ZoneConstIteratorsEqual(std.zone_list_const_iterator* e, std.zone_list_const_iterator* _Right)
    {
        return *(int*)((IntPtr)e + 0) == *(int*)((IntPtr)_Right + 0);
    }

    internal static unsafe std.zone_list_unchecked_iterator* ZoneUncheckedIteratorInit(std.zone_list_unchecked_iterator* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        return e;
    }

    /// <summary>
    /// Inserting before the sentinel head appends at the back, as in ResultsListPushBack.
    /// </summary>
    internal static unsafe void ZoneListPushBack(std.zone_list* e, regTimeZones* _Val)
    {
        ZoneListInsert(e, (std.zone_list_node*)*(int*)((IntPtr)e + 0), _Val);
    }

    internal static unsafe uint ZoneListSize(std.zone_list* e)
    {
        return (uint)(*(int*)((IntPtr)e + 4));
    }

    /// <summary>
    /// The end iterator points at the sentinel head itself, which is one past the last element in
    /// the circular list.
    /// </summary>
    internal static unsafe std.zone_list_iterator* ZoneListEnd(std.zone_list* e, std.zone_list_iterator* m)
    {
        *(int*)((IntPtr)m + 0) = *(int*)((IntPtr)e + 0);
        return m;
    }

    internal static unsafe void ZoneListDestroy(std.zone_list* e)
    {
        ZoneListTidy(e);
    }

    internal static unsafe std.zone_list* ZoneListInit(std.zone_list* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        ZoneListAllocSentinel(e);
        return e;
    }

    /// <summary>
    /// Self-assignment is skipped. The size is at offset 16 and the capacity at 20. A capacity
    /// below 16 means the characters sit inline at the start of the object, while a larger capacity
    /// means offset 0 holds a pointer to them. For example, 15 means inline and 31 means pointer.
    /// </summary>
    internal static unsafe std.basic_string* StringOperatorAssign(std.basic_string* e, std.basic_string* _Right)
    {
        if (e != _Right)
        {
            sbyte* text = (sbyte*)_Right;
            int num;
            if (16U > (uint)(*(int*)((IntPtr)_Right + 20)))
            {
                num = 0;
            }
            else
            {
                num = 1;
            }
            if (num != 0)
            {
                text = (sbyte*)*(int*)((IntPtr)_Right + 0);
            }
            StringAssign(e, text, (uint)(*(int*)((IntPtr)_Right + 16)));
        }
        return e;
    }

    /// <summary>
    /// Only the node is stored. The list argument is not read.
    /// </summary>
    internal static unsafe std.zone_list_iterator* ZoneIteratorInit(std.zone_list_iterator* e, std.zone_list_node* node, std.zone_list_val* list)
    {
        *(int*)((IntPtr)e + 0) = (int)node;
        return e;
    }

    internal static unsafe std.zone_list_const_iterator* ZoneConstIteratorInit(std.zone_list_const_iterator* e, std.zone_list_node* node, std.zone_list_val* list)
    {
        *(int*)((IntPtr)e + 0) = (int)node;
        return e;
    }

    internal static unsafe regTimeZones* ZoneListValueAddressOf(regTimeZones* _Val)
    {
        return _Val;
    }

    internal unsafe static regTimeZones* ZoneConstIteratorDereference(std.zone_list_const_iterator* e)
    {
        return (regTimeZones*)(*(int*)((IntPtr)e + 0) + 8);
    }

    internal static unsafe std.zone_list_unchecked_iterator* ZoneUncheckedIteratorInit(std.zone_list_unchecked_iterator* e, std.zone_list_node* _Pnode, std.zone_list_val* _Plist)
    {
        *(int*)((IntPtr)e + 0) = (int)_Pnode;
        return e;
    }

    internal static unsafe void ZoneListValOrphanNonEnd(std.zone_list_val* e)
    {
    }

    internal static unsafe std.zone_list_allocator* ZoneListGetAllocator(std.zone_list* e)
    {
        return (std.zone_list_allocator*)e;
    }

    internal static unsafe void ZoneListAllocSentinel(std.zone_list* e)
    {
        std.zone_list_node* ptr = ZoneListAllocatorAllocate((std.zone_list_allocator*)e, 1u);
        *(int*)ptr = *(int*)((IntPtr)ptr + 4) = (int)ptr;
        *(int*)e = (int)ptr;
    }

    /// <summary>
    /// Chooses the source buffer the same way as StringOperatorAssign but always runs the
    /// assignment.
    /// </summary>
    internal static unsafe void StringCopyAssign(std.basic_string* e, std.basic_string* _Right, std.false_type tag)
    {
        sbyte* text = (sbyte*)_Right;
        int num;
        if (16U > (uint)(*(int*)((IntPtr)_Right + 20)))
        {
            num = 0;
        }
        else
        {
            num = 1;
        }
        if (num != 0)
        {
            text = (sbyte*)*(int*)((IntPtr)_Right + 0);
        }
        StringAssign(e, text, (uint)(*(int*)((IntPtr)_Right + 16)));
    }

    internal static unsafe std.zone_list_allocator* ZoneListPairGetAllocator(std.zone_list_pair* e)
    {
        return (std.zone_list_allocator*)e;
    }

    /// <summary>
    /// Same scheme with 204-byte nodes: 21053761 * 204 = 4294967244 fits in 32 bits. For example,
    /// 20 nodes are 4080 bytes and use new, while 21 nodes are 4284 bytes and use allocate_aligned.
    /// </summary>
    internal static unsafe std.zone_list_node* ZoneListAllocatorAllocate(std.zone_list_allocator* e, uint _Count)
    {
        if (_Count > 21053761U) ThrowBadArrayNewLength();
        uint num = _Count * 204U;
        void* result;
        if (num >= 4096U)
        {
            result = allocate_aligned(num);
        }
        else if (num != 0U)
        {
            result = @new(num);
        }
        else
        {
            result = null;
        }
        return (std.zone_list_node*)result;
    }

    internal static unsafe std.zone_list_val* ZoneListValAddressOf(std.zone_list_val* _Val)
    {
        return _Val;
    }

    internal static unsafe std.zone_list_pair* ZoneListPairInit(std.zone_list_pair* e, std._Zero_then_variadic_args_t tag)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe std.basic_string* StringAddressOf(std.basic_string* _Val)
    {
        return _Val;
    }

    internal static unsafe regTimeZones* ZoneListValueAddressOfConst(regTimeZones* _Val)
    {
        return _Val;
    }

    internal static unsafe void ZoneListNodePtrConstruct(std.zone_list_node** _Obj, std.zone_list_node** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    /// <summary>
    /// Deletes with 204 bytes, the size of one node from ZoneListAllocatorAllocate, and ignores the
    /// allocator.
    /// </summary>
    internal static unsafe void ZoneListFreeNode0(std.zone_list_allocator* _Al, std.zone_list_node* _Ptr)
    {
        delete((void*)_Ptr, 204u);
    }

    internal static unsafe void StringAllocatorPropagateOnCopy(std.char_allocator* _Left, std.char_allocator* _Right)
    {
    }

    internal static uint ZoneListGetSizeOfN(uint _Count)
    {
        if (_Count > 21053761U) ThrowBadArrayNewLength();
        return _Count * 204U;
    }

    internal static unsafe std.zone_list_val* ZoneListValInit(std.zone_list_val* e)
    {
        *(int*)((IntPtr)e + 0) = 0;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe uint ZoneListMaxSize(std.zone_list* e)
    {
        return 21053761U;
    }

    internal static unsafe std.zone_list_allocator* ZoneListAllocatorInit(std.zone_list_allocator* e)
    {
        return e;
    }

    /// <summary>
    /// A nonzero node at offset 4 is freed with 204 bytes, and zero means nothing is owned.
    /// </summary>
    internal static unsafe void ZoneListNodeHolderDestroy(std.zone_list_node_holder* e)
    {
        uint num = (uint)(*(int*)((IntPtr)e + 4));
        if (num != 0U)
        {
            delete((void*)num, 204U);
        }
    }

    internal static unsafe std.zone_list_allocator* ZoneListGetAllocatorConst(std.zone_list* e)
    {
        return (std.zone_list_allocator*)e;
    }

    internal static unsafe uint ZoneListAllocatorMaxSize(std.zone_list_allocator* allocator)
    {
        return 21053761U;
    }

    internal static unsafe std.zone_list_allocator* ZoneListPairGetAllocatorConst(std.zone_list_pair* e)
    {
        return (std.zone_list_allocator*)e;
    }

    internal static unsafe regTimeZones* ZoneListForwardValue(regTimeZones* _Arg)
    {
        return _Arg;
    }

    internal static unsafe std.zone_list_node** ZoneListNodePtrAddressOf(std.zone_list_node** _Val)
    {
        return _Val;
    }

    internal static unsafe void* ZoneListNodePtrVoidify(std.zone_list_node** _It)
    {
        return _It;
    }

    internal static unsafe std.zone_list_node** ZoneListNodePtrForward(std.zone_list_node** _Arg)
    {
        return _Arg;
    }

    internal static unsafe void ZoneListNodePtrDestroy(std.zone_list_node** _Obj)
    {
    }

    internal static unsafe void ZoneListNodePtrConstructConst(std.zone_list_node** _Obj, std.zone_list_node** _Val)
    {
        *(int*)_Obj = *(int*)_Val;
    }

    /// <summary>
    /// The node slot is cleared before the allocation, so a failed allocation leaves the holder
    /// with nothing to free. The allocator comes from offset 0, as set by ZoneListNodeHolderInit.
    /// </summary>
    internal static unsafe void ZoneListNodeHolderAllocate(std.zone_list_node_holder* e)
    {
        *(int*)((IntPtr)e + 4) = 0;
        *(int*)((IntPtr)e + 4) = (int)ZoneListAllocatorAllocate((std.zone_list_allocator*)*(int*)((IntPtr)e + 0), 1u);
    }

    internal static unsafe std.zone_list_node_holder* ZoneListNodeHolderInit(std.zone_list_node_holder* e, std.zone_list_allocator* _Al_)
    {
        *(int*)((IntPtr)e + 0) = (int)_Al_;
        *(int*)((IntPtr)e + 4) = 0;
        return e;
    }

    internal static unsafe std.zone_list_node** ZoneListNodePtrForwardConst(std.zone_list_node** _Arg)
    {
        return _Arg;
    }

    /// <summary>
    /// Moves the range from _First up to but not including _Last so it sits before _Before. All
    /// three prev links are read before any prev link is written. Example: in S,A,B,C with sentinel
    /// S, splice(S, A, B) makes S.next=B, A.next=S and C.next=A, giving S,B,C,A, so A moves to the
    /// back.
    /// </summary>
    internal static unsafe std.zone_list_node* ZoneListSplice(std.zone_list_node* _Before, std.zone_list_node* _First, std.zone_list_node* _Last)
    {
        std.zone_list_node* firstPrev = (std.zone_list_node*)*(int*)((IntPtr)_First + 4);
        *(int*)firstPrev = (int)_Last;
        std.zone_list_node* lastPrev = (std.zone_list_node*)*(int*)((IntPtr)_Last + 4);
        *(int*)lastPrev = (int)_Before;
        std.zone_list_node* beforePrev = (std.zone_list_node*)*(int*)((IntPtr)_Before + 4);
        *(int*)beforePrev = (int)_First;
        *(int*)((IntPtr)_Before + 4) = (int)lastPrev;
        *(int*)((IntPtr)_Last + 4) = (int)firstPrev;
        *(int*)((IntPtr)_First + 4) = (int)beforePrev;
        return _Last;
    }

    internal static unsafe void* ZoneListValueVoidify(regTimeZones* _It)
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
    /// Returns 0 if the file is closed, a read comes up short, or a fixed constant does not match.
    /// The first 12 bytes go to offset 64, and their first int is checked. The next 8 bytes go to
    /// 84; if their first int matches a second constant, 20 more bytes are read into 92, otherwise
    /// the file seeks by -8 so those bytes are read again. On success hdrHeader points into the
    /// object at 120, and 8 more bytes are read into 144.
    /// </summary>
    internal static unsafe int WavReadHeader(CWavFile* e, CWavFile.structWaveHdr** hdrHeader)
    {
        int num = CFileIsOpen((CFile*)e);
        if (num != 0)
        {
            num = 0;
            if (CFileRead((CFile*)e, (sbyte*)((IntPtr)e + 64), 12u) == 12)
            {
                if (*(int*)((IntPtr)e + 64) != 1179011410)
                {
                    num = 0;
                }
                else if (CFileRead((CFile*)e, (sbyte*)((IntPtr)e + 84), 8u) == 8)
                {
                    if (*(int*)((IntPtr)e + 84) == 1414744396)
                    {
                        CFileRead((CFile*)e, (sbyte*)((IntPtr)e + 92), 20u);
                    }
                    else
                    {
                        CFileSeek((CFile*)e, -8);
                    }
                    if (CFileRead((CFile*)e, (sbyte*)((IntPtr)e + 120), 24u) == 24)
                    {
                        if (*(int*)((IntPtr)e + 120) == 544501094)
                        {
                            num = 1;
                            *hdrHeader = (CWavFile.structWaveHdr*)((IntPtr)e + 120);
                            CFileRead((CFile*)e, (sbyte*)((IntPtr)e + 144), 8u);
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

    /// <summary>
    /// Forwards to CFileIsOpen through the CFile at the start of the object.
    /// </summary>
    internal static unsafe int WavIsOpen(CWavFile* e)
    {
        return CFileIsOpen((CFile*)e);
    }
}
