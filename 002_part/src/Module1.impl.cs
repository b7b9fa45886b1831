internal unsafe partial class Module1
{
    /// <summary>
    /// Passes all four arguments straight to mto. Unlike the message-level setters further down,
    /// there is no nan check and no lookup of the field by number, so the caller must already hold
    /// the fit.Field pointer to write through.
    /// </summary>
    internal static void SetFloatField(fit.Field *h, float value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        Module1.mto(h, value, fieldArrayIndex, subFieldIndex);
    }
    internal static ulong GetStringLength(NativeBlocks.StringHandle *h)
    {
        // lpc maps the handle, viewed as StringStorage, to an address. The 64-bit value stored
        // there is read as signed and cast to ulong, so the length comes from that one stored word
        // and no characters are scanned.
        ulong result = (System.UInt64)(*(long*)Module1.lpc((NativeBlocks.StringStorage*)h));
        return result;
    }
    /// <summary>
    /// Appending one character is done as AppendCharRepeated with a count of 1. The same room
    /// check, lpx call and lpy, mvz, lpz sequence therefore apply, and h is returned for chaining.
    /// </summary>
    internal static NativeBlocks.StringHandle* AppendChar(NativeBlocks.StringHandle *h, sbyte _Ch)
    {
        NativeBlocks.StringHandle* result;
        result = Module1.AppendCharRepeated(h, 1UL, _Ch);
        return result;
    }
    internal static NativeBlocks.StringHandle* AppendCString(NativeBlocks.StringHandle *h, sbyte *_Ptr)
    {
        NativeBlocks.StringHandle* result;
        // Hands the whole append, including any length handling, to lpj and returns whatever lpj
        // returns.
        result = Module1.lpj(h, _Ptr);
        return result;
    }
    /// <summary>
    /// The two disposal chains meet at mfi: mo goes to mq and then to mfi, while mp goes to mr,
    /// then to ms, then to mfi. Each step only reinterprets the pointer, so all these iterator
    /// types have to begin with the _Iterator_base12 layout that mfi works on.
    /// </summary>
    internal static void DisposeIteratorMo(NativeBlocks.mo *h)
    {
        Module1.DisposeIteratorMq((NativeBlocks.mq *)h);
    }
    internal static void DisposeIteratorMp(NativeBlocks.mp *h)
    {
        Module1.DisposeIteratorMr((NativeBlocks.mr *)h);
    }
    internal static void DisposeIteratorMq(NativeBlocks.mq *h)
    {
        Module1.mfi((NativeBlocks._Iterator_base12 *)h);
    }
    internal static void DisposeIteratorMr(NativeBlocks.mr *h)
    {
        Module1.DisposeIteratorMs((NativeBlocks.ms*)h);
    }
    /// <summary>
    /// Assignment is done by the two-argument muk on the mr view of both iterators. h is returned,
    /// the same assign-and-return-self shape the other AssignIterator methods use.
    /// </summary>
    internal static NativeBlocks.mp* AssignIteratorMp(NativeBlocks.mp *h, NativeBlocks.mp *A_0)
    {
        Module1.muk((NativeBlocks.mr *)h, (NativeBlocks.mr *)A_0);
        return h;
    }
    internal static NativeBlocks.mq* AssignIteratorMq(NativeBlocks.mq *h, NativeBlocks.mq *A_0)
    {
        // Copies A_0 into h through the two-argument lod on the shared _Iterator_base12 layout.
        // ConstructIteratorBase and ConstructIteratorTail use the one-argument lod instead, for an
        // iterator that starts with no source.
        Module1.lod((NativeBlocks._Iterator_base12 *)h, (NativeBlocks._Iterator_base12 *)A_0);
        return h;
    }
    internal static void DisposeIteratorMs(NativeBlocks.ms *h)
    {
        Module1.mfi((NativeBlocks._Iterator_base12 *)h);
    }
    internal static NativeBlocks.ms* AssignIteratorMs(NativeBlocks.ms *h, NativeBlocks.ms *A_0)
    {
        Module1.lod((NativeBlocks._Iterator_base12 *)h, (NativeBlocks._Iterator_base12 *)A_0);
        return h;
    }
    /// <summary>
    /// Grows only when _Count is larger than the element count from GetVectorSize; a request at or
    /// below that count returns without any call. The total handed on is GetMapSize plus _Count.
    /// GrowVectorCapacity turns that total into the new capacity, and mvk applies it.
    /// </summary>
    internal static void ReserveVectorCapacity(NativeBlocks.SlotPhi *h, ulong _Count)
    {
        if (Module1.GetVectorSize(h) < _Count)
        {
            // Compares the free room (max minus current size) against _Count instead of adding
            // current size and _Count, so the test itself cannot wrap around in unsigned
            // arithmetic. Example: max 100, current 90, _Count 20 gives room 10, which is below
            // 20, so mim runs before mvk.
            if ((Module1.GetMapMaxSize(h) - Module1.GetMapSize(h)) < _Count)
            {
                Module1.mim(h);
            }
            Module1.mvk(h, Module1.GrowVectorCapacity(h, (Module1.GetMapSize(h) + _Count)));
        }
    }
    internal static NativeBlocks.ElementAllocatorCore* ReturnElementAllocatorCoreSelf(NativeBlocks.ElementAllocatorCore *h)
    {
        NativeBlocks.ElementAllocatorCore *result;
        result = h;
        return result;
    }
    /// <summary>
    /// Same flow as ReserveVectorCapacity, but for the SlotChi buffer. GetDequeSize gates the
    /// growth. mjo runs when GetElementBufferMaxSize minus GetElementBufferSize is below _Count.
    /// mvo receives the capacity that GrowDequeCapacity picks for the current size plus _Count.
    /// </summary>
    internal static void ReserveDequeCapacity(NativeBlocks.SlotChi *h, ulong _Count)
    {
        if (Module1.GetDequeSize(h) < _Count)
        {
            if ((Module1.GetElementBufferMaxSize(h) - Module1.GetElementBufferSize(h)) < _Count)
            {
                Module1.mjo(h);
            }
            Module1.mvo(h, Module1.GrowDequeCapacity(h, (Module1.GetElementBufferSize(h) + _Count)));
        }
    }
    internal static NativeBlocks.ByteAllocatorCore* ReturnByteAllocatorCoreSelf(NativeBlocks.ByteAllocatorCore *h)
    {
        NativeBlocks.ByteAllocatorCore *result;
        result = h;
        return result;
    }
    /// <summary>
    /// lpu runs before the assignment and lpv after it. AssignStrings does no work of its own,
    /// because AssignStringsTagged ends in ReturnStringBaseSelf.
    /// </summary>
    internal static void AssignStringFromStr(NativeBlocks.StringStorage *h, NativeBlocks.StringBase *_Al)
    {
        Module1.lpu(h);
        // txe gives the StringBase view of h, which becomes the left operand; _Al is the right
        // operand.
        Module1.AssignStrings(Module1.txe(h), _Al);
        Module1.lpv(h);
    }
    /// <summary>
    /// When _Built is false, only the final reset runs. When it is true and the value at mvs is 8
    /// or more, the characters reached through the pointer stored at mvt are copied back into the
    /// mvt location itself. The old block is then handed to AppendCharBuffer.
    /// </summary>
    internal static void ResizeStringBuffer(NativeBlocks.ByteBuffer *h, bool _Built, ulong _Newsize)
    {
        unsafe
        {
            if (!_Built)
            {
            }
            else
            {
                if ((*(long*)Module1.mvs((NativeBlocks.ef *)h)) >= 8)
                {
                    // The pointer has to be saved before the copy below. CopyWideChars writes into
                    // the very address this pointer is read from, so the copy would overwrite it.
                    char* _Ptr = *(char**)Module1.mvt((NativeBlocks.ef *)h);
                    // AssignCharBuffer ends in NoopCharPointer, whose body is empty, so this call
                    // changes neither the buffer nor the saved pointer.
                    Module1.AssignCharBuffer(Module1.GetStringBuffer((NativeBlocks.ef *)h), (char**)Module1.mvt((NativeBlocks.ef *)h));
                    // With a _Newsize of 0 nothing is copied, but the old block is still passed on
                    // in the next step.
                    if ((0UL < _Newsize))
                    {
                    Module1.CopyWideChars((char*)Module1.mvt((NativeBlocks.ef*)h), Module1.CopyCharPointer(_Ptr), _Newsize);
                    }
                    // The count handed on is the stored value plus one; for example, a stored 15
                    // passes 16. It is read before the value is reset to 7, so this line must stay
                    // ahead of that reset. AppendCharBuffer goes through FreeCharBuffer to mxj.
                    Module1.AppendCharBuffer(Module1.GetStringBuffer((NativeBlocks.ef *)h), _Ptr, (ulong)((*(long*)Module1.mvs((NativeBlocks.ef *)h)) + 1));
                }
            }
            (*(long*)Module1.mvs((NativeBlocks.ef *)h)) = 7;
            // Runs after the value at mvs has been set to 7, which is below the threshold of 8
            // tested above, so a repeated call on the same h does not take the copy branch again.
            // mvy then receives _Newsize whichever branch ran.
            Module1.mvy(h, _Newsize);
        }
    }
    /// <summary>
    /// Returns h in every case. When the room left, awn minus the current length read through txd,
    /// is not greater than _Count, lpx is called first. With a _Count of 0 nothing more happens.
    /// Otherwise the new length is the old length plus _Count, and the characters are written and
    /// the length stored only when lpy accepts that size.
    /// </summary>
    internal static NativeBlocks.StringHandle* AppendCharRepeated(NativeBlocks.StringHandle *h, ulong _Count, sbyte _Ch)
    {
        NativeBlocks.StringHandle *result;
        // The test is "less than or equal", so lpx also runs when the room exactly equals _Count;
        // for example, a room of 5 and a _Count of 5 triggers it.
        if ((ulong)((long)Module1.awn - (*(long*)Module1.txd((NativeBlocks.StringStorage *)h))) <= _Count)
        {
            Module1.lpx(h);
        }
        unsafe
        {
            if ((_Count > 0))
            {
                ulong _Newsize = (ulong)(*(long*)Module1.txd((NativeBlocks.StringStorage *)h)) + _Count;
                if (Module1.lpy(h, _Newsize, false))
                {
                    // mvz receives the length as it stands before lpz is given _Newsize. That old
                    // length is the offset where the run of _Count copies of _Ch begins, which is
                    // why mvz comes first.
                    Module1.mvz(h, (ulong)(*(long*)Module1.txd((NativeBlocks.StringStorage *)h)), _Count, _Ch);
                    Module1.lpz(h, _Newsize);
                }
            }
        }
        result = h;
        return result;
    }
    internal static NativeBlocks.eg* ReturnEgSelf(NativeBlocks.eg *h)
    {
        NativeBlocks.eg *result;
        result = h;
        return result;
    }
    /// <summary>
    /// ep is passed on to DisposeContainerEt, which hands the same address to loc as a
    /// _Container_base12.
    /// </summary>
    internal static void DisposeContainerEp(NativeBlocks.ep *h)
    {
        Module1.DisposeContainerEt((NativeBlocks.et *)h);
    }
    internal static void DisposeContainerEt(NativeBlocks.et *h)
    {
        Module1.loc((NativeBlocks._Container_base12 *)h);
    }
    /// <summary>
    /// Reads the head through lrx on the container base found at the address GetByteEndView returns
    /// for this ElementVectorCore. GetContainerHeadElementVectorImpl does the same starting from
    /// GetNodeEndView.
    /// </summary>
    internal static NativeBlocks._Iterator_base12** GetContainerHeadJw(NativeBlocks.ElementVectorCore *h)
    {
        NativeBlocks._Iterator_base12** result;
        result = Module1.lrx((NativeBlocks._Container_base12 *)Module1.GetByteEndView(h));
        return result;
    }
    /// <summary>
    /// AssignElementAllocatorCoreSpecial returns without touching either argument. The result is
    /// therefore h with its contents as before, and _Al has no effect.
    /// </summary>
    internal static NativeBlocks.ElementAllocatorCore* AssignElementAllocatorCore(NativeBlocks.ElementAllocatorCore *h, NativeBlocks.ElementAllocatorCore *_Al)
    {
        Module1.AssignElementAllocatorCoreSpecial(h, _Al);
        NativeBlocks.ElementAllocatorCore *result;
        result = h;
        return result;
    }
    internal static NativeBlocks.ElementBufferAllocator* AssignElementBufferAllocatorFromElementAllocatorCore(NativeBlocks.ElementBufferAllocator *h, NativeBlocks.ElementAllocatorCore *_Right)
    {
        Module1.AssignElementAllocatorCoreSpecial((NativeBlocks.ElementAllocatorCore *)h, _Right);
        return h;
    }
    internal static NativeBlocks._Iterator_base12** GetContainerHeadElementVectorImpl(NativeBlocks.ElementVectorImpl *h)
    {
        NativeBlocks._Iterator_base12** result;
        result = Module1.lrx((NativeBlocks._Container_base12 *)Module1.GetNodeEndView(h));
        return result;
    }
    /// <summary>
    /// Grows by half of the current capacity, or falls back to 0 when that step would pass
    /// GetMapMaxSize, then raises the result to at least _Count. Example: capacity 10 with a large
    /// max gives 15, and a _Count of 20 makes it 20. With max 20 and capacity 14, 20 minus 7 is 13,
    /// which is below 14, so the value is 0 and becomes _Count. A capacity of 0 yields 0, so the
    /// first growth is exactly _Count.
    /// </summary>
    internal static ulong GrowVectorCapacity(NativeBlocks.SlotPhi *h, ulong _Count)
    {
        ulong newcapacity = (ulong)Module1.GetMapCapacity(h);
        if ((Module1.GetMapMaxSize(h) - (newcapacity / 2)) < newcapacity)
        {
            newcapacity = 0;
        }
        else
        {
            newcapacity += newcapacity / 2;
        }
        if (newcapacity < _Count)
        {
            newcapacity = _Count;
        }
        ulong _Ok = newcapacity;
        return _Ok;
    }
    /// <summary>
    /// Returns an element count, not a byte count. The difference between the two stored positions
    /// is shifted right by 5, which divides it by the 32-byte element size that AllocateElementAllocatorCore
    /// constructs. For example, 96 bytes gives 3.
    /// </summary>
    internal static ulong GetVectorSize(NativeBlocks.SlotPhi *h)
    {
        ulong result = (System.UInt64)((*(long*)Module1.tyh((NativeBlocks.ElementVectorImpl*)h) - *(long*)Module1.tyi((NativeBlocks.ElementVectorImpl*)h)) >> 5);
        return result;
    }
    /// <summary>
    /// Same rule as GrowVectorCapacity, applied to GetElementBufferCapacity and
    /// GetElementBufferMaxSize: capacity plus half unless that passes the max, then at least
    /// _Count. Example: capacity 8 gives 12, and a _Count of 30 lifts it to 30.
    /// </summary>
    internal static ulong GrowDequeCapacity(NativeBlocks.SlotChi *h, ulong _Count)
    {
        ulong newcapacity = (ulong)Module1.GetElementBufferCapacity(h);
        if ((Module1.GetElementBufferMaxSize(h) - (newcapacity / 2)) < newcapacity)
        {
            newcapacity = 0;
        }
        else
        {
            newcapacity += newcapacity / 2;
        }
        if (newcapacity < _Count)
        {
            newcapacity = _Count;
        }
        ulong _Ok = newcapacity;
        return _Ok;
    }
    internal static ulong GetDequeSize(NativeBlocks.SlotChi *h)
    {
        // Unlike GetVectorSize there is no shift. The raw difference between the positions read
        // through typ and tyq is returned as the size, with no division by an element size.
        ulong result = (System.UInt64)(*(long*)Module1.typ((NativeBlocks.ElementVectorCore*)h) - *(long*)Module1.tyq((NativeBlocks.ElementVectorCore*)h));
        return result;
    }
    /// <summary>
    /// The allocator view h is not used; _Ptr and _Count go through FreeCharBuffer to mxj
    /// unchanged.
    /// </summary>
    internal static void AppendCharBuffer(NativeBlocks.fb *h, char *_Ptr, ulong _Count)
    {
        Module1.FreeCharBuffer((NativeBlocks.eg *)h, _Ptr, _Count);
    }
    internal static NativeBlocks.fb* GetStringBuffer(NativeBlocks.ef *h)
    {
        NativeBlocks.fb *result;
        // Pure reinterpretation: CastToFieldBuffer casts the same address, so the fb view and the
        // ef it came from share the same storage.
        result = Module1.CastToFieldBuffer((NativeBlocks.ep*)h);
        return result;
    }
    internal static char* GetStringPointer(NativeBlocks.ef *h)
    {
        char *result;
        // mwb receives the container view of h from GetStringContainer, which is again the same
        // address under another type.
        result = Module1.mwb(Module1.GetStringContainer(h));
        return result;
    }
    internal static NativeBlocks.mp* ConstructIteratorFromString(NativeBlocks.mp *h, sbyte *_Parg, NativeBlocks._Container_base12 *_Pstring)
    {
        // Uses the three-argument muk, which also receives _Parg and the owning container.
        // AssignIteratorMp uses the two-argument form to copy from another iterator.
        Module1.muk((NativeBlocks.mr *)h, _Parg, _Pstring);
        return h;
    }
    internal static NativeBlocks.mq* ConstructIteratorBase(NativeBlocks.mq *h)
    {
        Module1.lod((NativeBlocks._Iterator_base12 *)h);
        return h;
    }
    /// <summary>
    /// Does nothing with A_0 and only returns h, so AssignElementAllocatorCore and AssignElementBufferAllocatorFromElementAllocatorCore leave the target
    /// unchanged.
    /// </summary>
    internal static NativeBlocks.ElementAllocatorCore* AssignElementAllocatorCoreSpecial(NativeBlocks.ElementAllocatorCore *h, NativeBlocks.ElementAllocatorCore *A_0)
    {
        NativeBlocks.ElementAllocatorCore *result;
        result = h;
        return result;
    }
    internal static NativeBlocks.fb* CastToFieldBuffer(NativeBlocks.ep* h)
    {
        NativeBlocks.fb* result;
        result = (NativeBlocks.fb*)h;
        return result;
    }
    internal static NativeBlocks.et* GetStringContainer(NativeBlocks.ef *h)
    {
        NativeBlocks.et *result;
        result = Module1.CastToContainer((NativeBlocks.ep*)h);
        return result;
    }
    internal static void DisposeStringContainer(NativeBlocks.ef *h)
    {
        // Disposal runs loh on the container view, whereas DisposeContainerEt uses loc.
        Module1.loh((NativeBlocks._Container_base12 *)Module1.GetStringContainer(h));
    }
    /// <summary>
    /// The container address itself is read as a pointer to a proxy pointer, so the proxy pointer
    /// has to sit at the very start of the container.
    /// </summary>
    internal static NativeBlocks._Container_proxy** GetStringProxy(NativeBlocks.ef *h)
    {
        NativeBlocks._Container_proxy** result;
        result = (NativeBlocks._Container_proxy**)Module1.GetStringContainer(h);
        return result;
    }
    /// <summary>
    /// h is ignored; what happens depends only on _Ptr and _Count as passed to mxj.
    /// </summary>
    internal static void FreeCharBuffer(NativeBlocks.eg *h, char *_Ptr, ulong _Count)
    {
        Module1.mxj(_Ptr, _Count);
    }
    internal static NativeBlocks.ms* ConstructIteratorTail(NativeBlocks.ms *h)
    {
        Module1.lod((NativeBlocks._Iterator_base12 *)h);
        return h;
    }
    internal static NativeBlocks.et* CastToContainer(NativeBlocks.ep* h)
    {
        NativeBlocks.et *result;
        result = (NativeBlocks.et*)h;
        return result;
    }
    /// <summary>
    /// The default AllocTag only selects the overload. ReturnSlotChiValue hands back _Val, so the
    /// result is the same pointer, not a new object.
    /// </summary>
    internal static NativeBlocks.SlotChi* CopySlotChiValue(NativeBlocks.SlotChi *_Val)
    {
        NativeBlocks.SlotChi *__retval;
        NativeBlocks.AllocTag _Unused = default(NativeBlocks.AllocTag);
        __retval = Module1.ReturnSlotChiValue(_Val, _Unused);
        return __retval;
    }
    /// <summary>
    /// The source pointer passes through ReturnSlotChiArg unchanged, and myt does the construction
    /// at _Ptr.
    /// </summary>
    internal static void ConstructSlotChiFromRange(NativeBlocks.ElementBufferAllocator *h, NativeBlocks.SlotChi *_Ptr, NativeBlocks.SlotChi *__unnamed000)
    {
        Module1.ConstructElementAllocatorCoreAt((NativeBlocks.ElementAllocatorCore *)h, _Ptr, Module1.ReturnSlotChiArg(__unnamed000));
    }
    internal static NativeBlocks.SlotChi* ReturnSlotChiSelf(NativeBlocks.SlotChi *_Arg)
    {
        NativeBlocks.SlotChi *result;
        result = _Arg;
        return result;
    }
    /// <summary>
    /// Goes through ConstructElementAllocatorCoreMoved to AllocateElementAllocatorCore. That method
    /// places a 32-byte object at _Ptr and sets it up from __unnamed000 through tzk.
    /// </summary>
    internal static void ConstructSlotChiMoved(NativeBlocks.ElementBufferAllocator *h, NativeBlocks.SlotChi *_Ptr, NativeBlocks.SlotChi *__unnamed000)
    {
        Module1.ConstructElementAllocatorCoreMoved((NativeBlocks.ElementAllocatorCore *)h, _Ptr, Module1.ReturnSlotChiSelf(__unnamed000));
    }
    internal static byte* CopyByteValue(byte *_Val)
    {
        byte *__retval;
        NativeBlocks.AllocTag _Unused = default(NativeBlocks.AllocTag);
        __retval = Module1.ReturnByteValue(_Val, _Unused);
        return __retval;
    }
    /// <summary>
    /// ConstructByteRange, ConstructByteMoved and ConstructByteCopy differ only in which identity
    /// helper passes the source. Each ends in an Allocate method that places one byte at _Ptr and
    /// copies the source byte into it.
    /// </summary>
    internal static void ConstructByteRange(NativeBlocks.ByteBufferAllocator *h, byte *_Ptr, byte *__unnamed000)
    {
        Module1.ConstructByteAllocatorCoreFromByte((NativeBlocks.ByteAllocatorCore *)h, _Ptr, Module1.ReturnByteArg(__unnamed000));
    }
    internal static void ConstructByteMoved(NativeBlocks.ByteBufferAllocator *h, byte *_Ptr, byte *__unnamed000)
    {
        Module1.ConstructByteAllocatorCoreMoved((NativeBlocks.ByteAllocatorCore *)h, _Ptr, Module1.ReturnByteArgAlt(__unnamed000));
    }
    internal static byte* CopyByteValueAlt(byte *_Val)
    {
        byte *__retval;
        NativeBlocks.AllocTag _Unused = default(NativeBlocks.AllocTag);
        __retval = Module1.ReturnByteValueAlt(_Val, _Unused);
        return __retval;
    }
    internal static byte* ReturnByteSelf(byte *_Arg)
    {
        byte *result;
        result = _Arg;
        return result;
    }
    internal static void ConstructByteCopy(NativeBlocks.ByteBufferAllocator *h, byte *_Ptr, byte *__unnamed000)
    {
        Module1.ConstructByteAllocatorCoreCopy((NativeBlocks.ByteAllocatorCore *)h, _Ptr, Module1.ReturnByteSelf(__unnamed000));
    }
    /// <summary>
    /// EqualStrings relies on AlwaysEqual, which returns true for any pair, so this method returns
    /// false for any pair.
    /// </summary>
    internal static bool NotEqualStrings(NativeBlocks.StringBase *_Left, NativeBlocks.StringBase *_Right)
    {
        bool _Ok = !Module1.EqualStrings(_Left, _Right) ? true : false;
        return _Ok;
    }
    /// <summary>
    /// The allocator value is assigned first, then mlt runs on the holder view of the same address.
    /// The variadic tag argument is not used.
    /// </summary>
    internal static NativeBlocks.ElementVectorProxyCore* ConstructElementVectorProxyCoreFromValue(NativeBlocks.ElementVectorProxyCore *h, NativeBlocks._One_then_variadic_args_t __unnamed000, NativeBlocks.ByteAllocatorCore *_Val1)
    {
        Module1.AssignByteAllocatorValue((NativeBlocks.ByteBufferAllocator *)h, Module1.ReturnByteAllocatorCoreArg(_Val1));
        Module1.mlt((NativeBlocks.ElementVectorHolderCore *)h);
        return h;
    }
    internal static NativeBlocks.ElementAllocatorCore* ReturnElementAllocatorCoreArg(NativeBlocks.ElementAllocatorCore *_Arg)
    {
        NativeBlocks.ElementAllocatorCore *result;
        result = _Arg;
        return result;
    }
    /// <summary>
    /// Assigns the allocator through AssignElementBufferAllocatorFromElementAllocatorCore first, which leaves the target unchanged, then
    /// runs mxk on the holder.
    /// </summary>
    internal static NativeBlocks.ElementVectorProxy* ConstructElementVectorProxyFromElementAllocatorCore(NativeBlocks.ElementVectorProxy *h, NativeBlocks._One_then_variadic_args_t __unnamed000, NativeBlocks.ElementAllocatorCore *_Val1)
    {
        Module1.AssignElementBufferAllocatorFromElementAllocatorCore((NativeBlocks.ElementBufferAllocator *)h, Module1.ReturnElementAllocatorCoreArgAlt(_Val1));
        Module1.mxk((NativeBlocks.ElementVectorHolder *)h);
        return h;
    }
    /// <summary>
    /// Identical in effect to ConstructElementVectorProxyFromElementAllocatorCore. The only
    /// difference is that the argument passes through ReturnElementAllocatorCoreArgAltTwo, another
    /// identity helper.
    /// </summary>
    internal static NativeBlocks.ElementVectorProxy* ConstructElementVectorProxyFromElementAllocatorCoreAlt(NativeBlocks.ElementVectorProxy *h, NativeBlocks._One_then_variadic_args_t __unnamed000, NativeBlocks.ElementAllocatorCore *_Val1)
    {
        Module1.AssignElementBufferAllocatorFromElementAllocatorCore((NativeBlocks.ElementBufferAllocator *)h, Module1.ReturnElementAllocatorCoreArgAltTwo(_Val1));
        Module1.mxk((NativeBlocks.ElementVectorHolder *)h);
        return h;
    }
    /// <summary>
    /// AssignFbFromEg hands the fb view of h and _Val1 to lqi. Only after that does mxl run on the
    /// et view of the same address; the tag argument is unused.
    /// </summary>
    internal static NativeBlocks.ep* ConstructEpFromEg(NativeBlocks.ep *h, NativeBlocks._One_then_variadic_args_t __unnamed000, NativeBlocks.eg *_Val1)
    {
        Module1.AssignFbFromEg((NativeBlocks.fb *)h, Module1.ReturnEgArg(_Val1));
        Module1.mxl((NativeBlocks.et *)h);
        return h;
    }
    internal static void AssignStrings(NativeBlocks.StringBase *_Left, NativeBlocks.StringBase *_Right)
    {
        NativeBlocks.MoveTag _Unused = default(NativeBlocks.MoveTag);
        // The MoveTag value only selects the tagged overload; it carries no data.
        Module1.AssignStringsTagged(_Left, _Right, _Unused);
    }
    internal static void AssignCharBuffer(NativeBlocks.fb *h, char **_Ptr)
    {
        // AssignCharPointer forwards to NoopCharPointer, so this call has no effect on h or _Ptr.
        Module1.AssignCharPointer((NativeBlocks.eg *)h, _Ptr);
    }
    internal static char* CopyCharPointer(char *_Val)
    {
        char *result;
        result = Module1.ReturnCharValue(_Val, default(NativeBlocks.AllocTag));
        return result;
    }
    internal static bool EqualStrings(NativeBlocks.StringBase *_Left, NativeBlocks.StringBase *_Right)
    {
        // Casting to StringArg only fits AlwaysEqual's signature; the string contents are never
        // compared.
        bool _Ok = Module1.AlwaysEqual((NativeBlocks.StringArg *)_Left, (NativeBlocks.StringArg *)_Right);
        return _Ok;
    }
    internal static NativeBlocks.SlotChi* UninitCopyVector(NativeBlocks.SlotPhi *h, NativeBlocks.SlotChi *_First, NativeBlocks.SlotChi *_Last, NativeBlocks.SlotChi *_Ptr)
    {
        // myo receives the two range ends, the destination and the allocator from
        // GetVectorAllocator on the ElementVectorImpl view of h, and its return value is passed
        // back.
        NativeBlocks.SlotChi *_Result = Module1.myo(_First, _Last, _Ptr, Module1.GetVectorAllocator((NativeBlocks.ElementVectorImpl*)h));
        return _Result;
    }
    /// <summary>
    /// Only the byte at _Pval matters. FillBytesTagged ignores the allocator, the null pointer and
    /// the scalar tag, and calls mru with _First, _Count and *_Pval. _Pval is dereferenced even
    /// when _Count is 0, so it must point at a readable byte.
    /// </summary>
    internal static void FillBytes(byte *_First, ulong _Count, byte *_Pval, NativeBlocks.ByteBufferAllocator *_Al)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Scal = Module1.ScalarIteratorTag(_First, _First);
        Module1.FillBytesTagged(_First, _Count, _Pval, _Al, Module1.NullBytePointer(_First), _Scal);
    }
    internal static byte* UninitCopyBytes(NativeBlocks.SlotChi *h, byte *_First, byte *_Last, byte *_Ptr)
    {
        // Same shape as UninitCopyVector, with the allocator taken from GetElementAllocator on the
        // ElementVectorCore view and the copy done by myr.
        byte *_Result = Module1.myr(_First, _Last, _Ptr, Module1.GetElementAllocator((NativeBlocks.ElementVectorCore *)h));
        return _Result;
    }
    /// <summary>
    /// ReturnAllocatorHandleBaseSelf ignores _Right, so this assignment leaves h as it was and
    /// returns it.
    /// </summary>
    internal static NativeBlocks.AllocatorHandle* AssignAllocatorHandleFromFb(NativeBlocks.AllocatorHandle *h, NativeBlocks.fb *_Right)
    {
        Module1.ReturnAllocatorHandleBaseSelf((NativeBlocks.AllocatorHandleBase *)h, (NativeBlocks.eg *)_Right);
        NativeBlocks.AllocatorHandle *result;
        result = h;
        return result;
    }
    /// <summary>
    /// Same body as AssignIteratorMs: the two-argument lod on the _Iterator_base12 view.
    /// </summary>
    internal static NativeBlocks.ms* AssignIteratorMsCopy(NativeBlocks.ms *h, NativeBlocks.ms *A_0)
    {
        Module1.lod((NativeBlocks._Iterator_base12 *)h, (NativeBlocks._Iterator_base12 *)A_0);
        return h;
    }
    internal static NativeBlocks.fb* AssignFbFromEg(NativeBlocks.fb *h, NativeBlocks.eg *_Right)
    {
        Module1.lqi((NativeBlocks.eg *)h, _Right);
        NativeBlocks.fb *result;
        result = h;
        return result;
    }
    /// <summary>
    /// The mp is viewed as an mr so both sides match mxp's parameters; the signed result is passed
    /// back unchanged.
    /// </summary>
    internal static long CompareIterators(NativeBlocks.mp *h, NativeBlocks.mr *_Right)
    {
        long _Ok = Module1.mxp((NativeBlocks.mr *)h, _Right);
        return _Ok;
    }
    internal static sbyte* GetIteratorPointer(NativeBlocks.mp *h)
    {
        sbyte *_Ok = Module1.mxt((NativeBlocks.mr *)h);
        return _Ok;
    }
    /// <summary>
    /// Both arguments are ignored and true is returned, which is what makes EqualStrings true and
    /// NotEqualStrings false.
    /// </summary>
    internal static bool AlwaysEqual(NativeBlocks.StringArg *__unnamed000, NativeBlocks.StringArg *__unnamed001)
    {
        bool result = true;
        return result;
    }
    /// <summary>
    /// The eg argument is ignored; h is returned untouched.
    /// </summary>
    internal static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleBaseSelf(NativeBlocks.AllocatorHandleBase *h, NativeBlocks.eg *__unnamed000)
    {
        return h;
    }
    internal static NativeBlocks.SlotChi* ReturnSlotChiValue(NativeBlocks.SlotChi *_Val, NativeBlocks.AllocTag __unnamed000)
    {
        NativeBlocks.SlotChi *result;
        result = _Val;
        return result;
    }
    internal static NativeBlocks.SlotChi* ReturnSlotChiArg(NativeBlocks.SlotChi *_Arg)
    {
        NativeBlocks.SlotChi *result;
        result = _Arg;
        return result;
    }
    internal static void ConstructElementAllocatorCoreAt(NativeBlocks.ElementAllocatorCore *_Al, NativeBlocks.SlotChi *_Ptr, NativeBlocks.SlotChi *h)
    {
        Module1.myt(_Al, _Ptr, Module1.ReturnSlotChiArg(h));
    }
    internal static void ConstructElementAllocatorCoreMoved(NativeBlocks.ElementAllocatorCore *_Al, NativeBlocks.SlotChi *_Ptr, NativeBlocks.SlotChi *h)
    {
        Module1.AllocateElementAllocatorCore(_Al, _Ptr, Module1.ReturnSlotChiSelf(h));
    }
    internal static byte* ReturnByteValue(byte *_Val, NativeBlocks.AllocTag __unnamed000)
    {
        byte *result;
        result = _Val;
        return result;
    }
    internal static byte* ReturnByteArg(byte *_Arg)
    {
        byte *result;
        result = _Arg;
        return result;
    }
    internal static void ConstructByteAllocatorCoreFromByte(NativeBlocks.ByteAllocatorCore *_Al, byte *_Ptr, byte *h)
    {
        Module1.AllocateByteCopy(_Al, _Ptr, Module1.ReturnByteArg(h));
    }
    internal static byte* ReturnByteArgAlt(byte *_Arg)
    {
        byte *result;
        result = _Arg;
        return result;
    }
    internal static void ConstructByteAllocatorCoreMoved(NativeBlocks.ByteAllocatorCore *_Al, byte *_Ptr, byte *h)
    {
        Module1.AllocateByteMoved(_Al, _Ptr, Module1.ReturnByteArgAlt(h));
    }
    internal static byte* ReturnByteValueAlt(byte *_Val, NativeBlocks.AllocTag __unnamed000)
    {
        byte *result;
        result = _Val;
        return result;
    }
    internal static void ConstructByteAllocatorCoreCopy(NativeBlocks.ByteAllocatorCore *_Al, byte *_Ptr, byte *h)
    {
        Module1.AllocateByteAlt(_Al, _Ptr, Module1.ReturnByteSelf(h));
    }
    internal static NativeBlocks.ByteAllocatorCore* ReturnByteAllocatorCoreArg(NativeBlocks.ByteAllocatorCore *_Arg)
    {
        NativeBlocks.ByteAllocatorCore *result;
        result = _Arg;
        return result;
    }
    internal static NativeBlocks.ElementAllocatorCore* ReturnElementAllocatorCoreArgAlt(NativeBlocks.ElementAllocatorCore *_Arg)
    {
        NativeBlocks.ElementAllocatorCore *result;
        result = _Arg;
        return result;
    }
    internal static NativeBlocks.ElementAllocatorCore* ReturnElementAllocatorCoreArgAltTwo(NativeBlocks.ElementAllocatorCore *_Arg)
    {
        NativeBlocks.ElementAllocatorCore *result;
        result = _Arg;
        return result;
    }
    internal static NativeBlocks.eg* ReturnEgArg(NativeBlocks.eg *_Arg)
    {
        NativeBlocks.eg *result;
        result = _Arg;
        return result;
    }
    internal static void AssignStringsTagged(NativeBlocks.StringBase *_Left, NativeBlocks.StringBase *_Right, NativeBlocks.MoveTag __unnamed001)
    {
        Module1.ReturnStringBaseSelf(_Left, Module1.IdentityStringBase(_Right));
    }
    internal static void AssignCharPointer(NativeBlocks.eg *_Al, char **_Ptr)
    {
        Module1.NoopCharPointer(_Al, _Ptr);
    }
    internal static char* ReturnCharValue(char *_Val, NativeBlocks.AllocTag __unnamed000)
    {
        char *result;
        result = _Val;
        return result;
    }
    internal static byte* NullBytePointer(byte *__unnamed000)
    {
        byte *result = null;
        return result;
    }
    internal static void FillBytesTagged(byte *_First, ulong _Count, byte *_Pval, NativeBlocks.ByteBufferAllocator *__unnamed001, byte *__unnamed002, NativeBlocks._Scalar_ptr_iterator_tag __unnamed003)
    {
        Module1.mru(_First, (System.UInt64)_Count, *_Pval);
    }
    internal static NativeBlocks.StringBase* ReturnStringBaseSelf(NativeBlocks.StringBase *h, NativeBlocks.StringBase *_Right)
    {
        NativeBlocks.StringBase *result;
        result = h;
        return result;
    }
    internal static void AllocateElementAllocatorCore(NativeBlocks.ElementAllocatorCore *h, NativeBlocks.SlotChi *_Ptr, NativeBlocks.SlotChi *__unnamed000)
    {
        NativeBlocks.SlotChi *__retval;
        NativeBlocks.SlotChi *block = (NativeBlocks.SlotChi*)Module1.@new((System.UInt64)32, (void*)_Ptr);
        if (block != null)
        {
            __retval = Module1.tzk(block, Module1.ReturnSlotChiSelf(__unnamed000));
        }
    }
    /// <summary>
    /// The tag from SelectNonscalarTag is a default value that only selects mzg's overload. mzg
    /// does the work and its result is returned.
    /// </summary>
    internal static NativeBlocks.SlotChi* CopySlotChiRange(NativeBlocks.SlotChi *_First, NativeBlocks.SlotChi *_Last, NativeBlocks.SlotChi *_Dest, NativeBlocks.ElementBufferAllocator *_Al)
    {
        NativeBlocks.SlotChi *_Result;
        NativeBlocks._Nonscalar_ptr_iterator_tag _Tag = Module1.SelectNonscalarTag(_First, _Dest);
        _Result = Module1.mzg(_First, _Last, _Dest, _Al, _Tag);
        return _Result;
    }
    /// <summary>
    /// Places a single byte at _Ptr and copies the source byte into it. The allocator argument is
    /// not used, and a null block skips the copy. AllocateByteMoved and AllocateByteAlt do the same
    /// through other identity helpers.
    /// </summary>
    internal static void AllocateByteCopy(NativeBlocks.ByteAllocatorCore *__unnamed000, byte *_Ptr, byte *__unnamed001)
    {
        byte *block = (byte*)Module1.@new((System.UInt64)1, (void*)_Ptr);
        if (block != null)
        {
            *block = *Module1.ReturnByteArg(__unnamed001);
        }
    }
    internal static void AllocateByteMoved(NativeBlocks.ByteAllocatorCore *__unnamed000, byte *_Ptr, byte *__unnamed001)
    {
        byte *block = (byte*)Module1.@new((System.UInt64)1, (void*)_Ptr);
        if (block != null)
        {
            *block = *Module1.ReturnByteArgAlt(__unnamed001);
        }
    }
    internal static void AllocateByteAlt(NativeBlocks.ByteAllocatorCore *__unnamed000, byte *_Ptr, byte *__unnamed001)
    {
        byte *block = (byte*)Module1.@new((System.UInt64)1, (void*)_Ptr);
        if (block != null)
        {
            *block = *Module1.ReturnByteSelf(__unnamed001);
        }
    }
    internal static void NoopCharPointer(NativeBlocks.eg *_Al, char **_Ptr)
    {
    }
    /// <summary>
    /// Differs from CopySlotChiRange in two ways: it calls mzi, which also receives a null SlotChi
    /// pointer from NullSlotChiPointer, and it takes its tag from NonscalarIteratorTag.
    /// </summary>
    internal static NativeBlocks.SlotChi* CopySlotChiRangeAlt(NativeBlocks.SlotChi *_First, NativeBlocks.SlotChi *_Last, NativeBlocks.SlotChi *_Dest, NativeBlocks.ElementBufferAllocator *_Al)
    {
        NativeBlocks.SlotChi * _Result;
        NativeBlocks._Nonscalar_ptr_iterator_tag _Tag = Module1.NonscalarIteratorTag(_First, _Dest);
        _Result = Module1.mzi(_First, _Last, _Dest, _Al, Module1.NullSlotChiPointer(_First), _Tag);
        return _Result;
    }
    /// <summary>
    /// Byte version of the range copy: the scalar tag from ScalarIteratorTag and a null byte
    /// pointer go to mzj along with the range, destination and allocator.
    /// </summary>
    internal static byte* CopyBytesRange(byte *_First, byte *_Last, byte *_Dest, NativeBlocks.ByteBufferAllocator *_Al)
    {
        byte *_Result;
        NativeBlocks._Scalar_ptr_iterator_tag _Tag = Module1.ScalarIteratorTag(_First, _Dest);
        _Result = Module1.mzj(_First, _Last, _Dest, _Al, Module1.NullBytePointer(_First), _Tag);
        return _Result;
    }
    /// <summary>
    /// After the proxy bases are swapped, the three positions read through lzt, lzs and lzr are
    /// copied from _Right into h and then set to 0 in _Right, which leaves _Right with all three
    /// positions at zero. The copies must come before the zeroing, or h would receive zeros.
    /// </summary>
    internal static void MoveAssignJw(NativeBlocks.SlotChi *h, NativeBlocks.SlotChi *_Right, NativeBlocks.MoveTag __unnamed001)
    {
        Module1.SwapContainerBase((NativeBlocks.ElementVectorCore*)h, (NativeBlocks.ElementVectorCore*)_Right);
        *(long*)Module1.lzt((NativeBlocks.ElementVectorCore *)h) = *(long*)Module1.lzt((NativeBlocks.ElementVectorCore *)_Right);
        *(long*)Module1.lzs((NativeBlocks.ElementVectorCore *)h) = *(long*)Module1.lzs((NativeBlocks.ElementVectorCore *)_Right);
        *(long*)Module1.lzr((NativeBlocks.ElementVectorCore *)h) = *(long*)Module1.lzr((NativeBlocks.ElementVectorCore *)_Right);
        *(long*)Module1.lzt((NativeBlocks.ElementVectorCore *)_Right) = 0;
        *(long*)Module1.lzs((NativeBlocks.ElementVectorCore *)_Right) = 0;
        *(long*)Module1.lzr((NativeBlocks.ElementVectorCore *)_Right) = 0;
    }
    /// <summary>
    /// mfj receives the container base of each side, as returned by GetElementProxyBase.
    /// </summary>
    internal static void SwapContainerBase(NativeBlocks.ElementVectorCore *h, NativeBlocks.ElementVectorCore *_Right)
    {
        Module1.mfj((NativeBlocks._Container_base12 *)Module1.GetElementProxyBase(h), (NativeBlocks._Container_base12 *)Module1.GetElementProxyBase(_Right));
    }
    internal static NativeBlocks._Nonscalar_ptr_iterator_tag SelectNonscalarTag(NativeBlocks.SlotChi *__unnamed000, NativeBlocks.SlotChi *__unnamed001)
    {
        NativeBlocks._Nonscalar_ptr_iterator_tag _Ok = default(NativeBlocks._Nonscalar_ptr_iterator_tag);
        return _Ok;
    }
    internal static NativeBlocks.SlotChi* NullSlotChiPointer(NativeBlocks.SlotChi *__unnamed000)
    {
        NativeBlocks.SlotChi *result = null;
        return result;
    }
    internal static NativeBlocks.ByteBufferAllocator* ReturnByteBufferAllocatorSelf(NativeBlocks.ByteBufferAllocator *_Arg)
    {
        NativeBlocks.ByteBufferAllocator *result;
        result = _Arg;
        return result;
    }
    /// <summary>
    /// Reads the first byte of the FieldDefinition in place; SetFieldDefinitionByte below writes
    /// that same byte.
    /// </summary>
    internal static byte GetFieldDefinitionByte(fit.FieldDefinition* h) { return (System.Byte)(*(byte*)h); }
    internal static void SetFieldDefinitionByte(fit.FieldDefinition* h, byte newNum) { (*(byte*)h) = newNum;}
    /// <summary>
    /// Returns 1 when mzw reports 0 for the two definitions and 0 otherwise, as a byte rather than
    /// a bool.
    /// </summary>
    internal static byte FieldDefinitionEquals (fit.FieldDefinition* h, fit.FieldDefinition* field) { return (Module1.mzw(h, field) == 0)? (System.Byte)1: (System.Byte)0; }
    /// <summary>
    /// Looks only at the first 64-bit word of the message: nonzero gives 1, zero gives 0.
    /// </summary>
    internal static byte HasMessageFields(fit.Mesg* h) 
    { 
        return ((System.Int64)(*(long*)h) != 0)? (System.Byte)1: (System.Byte)0;
    }
    /// <summary>
    /// Yields 0 when uad finds no field numbered fieldNum, or when nan returns 0 for fieldNum and
    /// subFieldIndex; otherwise msl reads the field. subFieldIndex is used only in the nan check,
    /// and a missing field gives the same 0 as a stored false.
    /// </summary>
    internal static byte GetBoolField (fit.Mesg* h, byte fieldNum, ushort subFieldIndex) {
        byte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan (h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Byte)0;
        }
        else
        {
            result = Module1.msl(field);
        }
        return result;
    }
    /// <summary>
    /// Pattern shared by the typed getters. uad finds the field and nan must accept fieldNum with
    /// subFieldIndex; if either fails, a fixed fallback is returned. When subFieldIndex equals
    /// MainFieldIndex, the index from nap(h, fieldNum) is passed to the reader instead. Here the
    /// fallback is 255, so a stored 255 looks the same as a missing field.
    /// </summary>
    internal static byte
    GetUint8Field (fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        byte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Byte)255;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.mso(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.mso (field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// Same as GetUint8Field, with msp doing the read and the same fallback of 255.
    /// </summary>
    internal static byte GetUint8ArrayField(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        byte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Byte)255;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msp(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msp (field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 127, the largest sbyte, and msq does the read.
    /// </summary>
    internal static sbyte GetInt8Field (fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        sbyte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.SByte)127;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msq(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msq(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 255, and msr does the read.
    /// </summary>
    internal static byte GetEnumField (fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        byte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Byte)255;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msr(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msr(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback here is 0, unlike GetUint8Field, so a missing field and a stored 0 cannot be
    /// told apart.
    /// </summary>
    internal static byte
    GetByteField (fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        byte result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan (h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Byte)0;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.mss(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.mss (field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 32767, the largest short, and mst does the read.
    /// </summary>
    internal static short GetInt16Field(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        short result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Int16)32767;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.mst(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.mst(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 65535, the largest ushort, and msu does the read.
    /// </summary>
    internal static ushort GetUint16Field (fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        ushort result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.UInt16)65535;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msu(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msu(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 0, unlike GetUint16Field's 65535, and msv does the read.
    /// </summary>
    internal static ushort GetUint16ArrayField(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        ushort result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.UInt16)0;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msv(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msv(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 2147483647, the largest int, and msw does the read.
    /// </summary>
    internal static System.Int32
    GetInt32Field(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        int result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Int32)2147483647;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msw(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msw(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 4294967295, the largest uint, and msx does the read.
    /// </summary>
    internal static System.UInt32
    GetUint32Field(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        uint result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.UInt32)4294967295;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msx(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msx(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is 0, unlike GetUint32Field, and msy does the read.
    /// </summary>
    internal static System.UInt32
    GetUint32ArrayField(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        uint result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.UInt32)0;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msy(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msy(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is the literal 4.2949673E+09, and msz does the read; a stored value equal to it
    /// looks like a missing field.
    /// </summary>
    internal static float
    GetFloat32Field(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        float result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Single)4.2949673E+09;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.msz(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.msz(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// The fallback is the literal 1.844674407370955E+19, and mta does the read.
    /// </summary>
    internal static double
    GetFloat64Field(fit.Mesg* h, byte fieldNum, byte fieldArrayIndex, ushort subFieldIndex) {
        double result;
        fit.Field* field = Module1.uad(h, fieldNum);
        if ((field == null) || (Module1.nan(h, fieldNum, subFieldIndex) == 0))
        {
            result = (System.Double)1.844674407370955E+19;
        }
        else if (((System.Int32)subFieldIndex) == MainFieldIndex)
        {
            result = Module1.mta(field, fieldArrayIndex, Module1.nap(h, fieldNum));
        }
        else
        {
            result = Module1.mta(field, fieldArrayIndex, subFieldIndex);
        }
        return result;
    }
    /// <summary>
    /// Setter pattern: nan is checked first, then nah fetches the field, whereas the getters use
    /// uad. If either fails, the method returns silently and the caller gets no sign of it. The
    /// MainFieldIndex mapping through nap is the same as in the getters, and SetByte does the write
    /// here.
    /// </summary>
    internal static void SetUint8Field (fit.Mesg* h, byte fieldNum, byte value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetByte(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetByte(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping as SetUint8Field, but the write goes through SetUInt8.
    /// </summary>
    internal static void
    SetUint8FieldAlt (fit.Mesg* h, byte fieldNum, byte value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetUInt8(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetUInt8(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping; the sbyte value is written through SetSInt8.
    /// </summary>
    internal static void SetInt8Field(fit.Mesg* h, byte fieldNum, sbyte value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetSInt8(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetSInt8(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping; the write goes through mtf.
    /// </summary>
    internal static void
    SetEnumField (fit.Mesg* h, byte fieldNum, byte value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.mtf(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.mtf(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping; the write goes through SetEnumValue.
    /// </summary>
    internal static void
    SetByteField (fit.Mesg* h, byte fieldNum, byte value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetEnumValue(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetEnumValue(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping; the short value is written through SetSInt16.
    /// </summary>
    internal static void
    SetInt16Field (fit.Mesg* h, byte fieldNum, short value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetSInt16(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetSInt16(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping; the write goes through mti.
    /// </summary>
    internal static void
    SetUint16Field (fit.Mesg* h, byte fieldNum, ushort value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.mti(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.mti(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
    /// <summary>
    /// Same checks and index mapping as SetUint16Field, but the write goes through SetUInt16.
    /// </summary>
    internal static void
    SetUint16ArrayField (fit.Mesg* h, byte fieldNum, ushort value, byte fieldArrayIndex, ushort subFieldIndex) {
        if (Module1.nan(h, fieldNum, subFieldIndex) == 0)
        {
            return;
        }
        fit.Field* field = Module1.nah(h, fieldNum);
        if ((field) == null) { return; }
        {
            if (((System.Int32)subFieldIndex) == MainFieldIndex)
            {
                Module1.SetUInt16(field, value, fieldArrayIndex, Module1.nap(h, fieldNum));
            }
            else
            {
                Module1.SetUInt16(field, value, fieldArrayIndex, subFieldIndex);
            }
        }
    }
}
