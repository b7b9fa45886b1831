/*
 * Writes typed values into subfields of a fit.Mesg and provides low-level helpers for native
 * vector-like storage: growing a buffer of 48-byte field records, counting elements in pointer
 * vectors, and releasing or reserving room in many listener vectors. Each Set_SubField_* method
 * asks smf_CheckCompileBeforeAccessWriteField whether the write may go ahead, finds or creates the
 * field by number, resolves the subfield index and hands the value to a type-specific setter.
 * Field growth runs ReserveFieldRoom, then CalculateFieldGrowth, then ReallocateFields, with a
 * length check before any reallocation. Many small methods return their pointer argument
 * unchanged, so chains such as InitFieldPointer, InitFieldPointerWith and InitFieldPointerCore
 * deliver the caller's pointers straight to the core routine. Listener vectors are tracked by
 * first, last and end slots, which the TidyListeners overloads zero after release.
 */
using NativeBlocks;

internal partial class Module1
{
    /// <summary>
    /// Sentinel subfield index. When a Set_SubField_* method receives it, the method uses the index
    /// from smf_GetMainSubFieldIndex for that field number instead of a literal subfield. 65534 is
    /// one below ushort.MaxValue.
    /// </summary>
    private const ushort MainFieldIndex = 65534;

    /// <summary>
    /// Writes a signed 32-bit value. Both early returns are silent, so a caller cannot tell a
    /// refused or dropped write from a successful one.
    /// </summary>
    internal unsafe static void Set_SubField_SInt32(fit.Mesg* h, byte fieldNum, int value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        // A zero result means the write is not allowed for this field and subfield. The method
        // returns before any field is created, so the message is left as it was.
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        // Looks the field up by number and creates it if it is absent. Creation happens only after
        // the check above has passed.
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        // A null here means no field could be found or created, and the value is dropped.
        if (field == null) return;
        // Example: subFieldIndex 65534 is replaced by smf_GetMainSubFieldIndex(h, fieldNum), while
        // any other value, such as 2, reaches SetSInt32 unchanged. fieldArrayIndex selects the
        // element when the field holds an array.
        if (subFieldIndex == MainFieldIndex) SetSInt32(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetSInt32(field, value, fieldArrayIndex, subFieldIndex);
    }
    /// <summary>
    /// Follows the same sequence as Set_SubField_SInt32 but routes through SetUIntField. The check
    /// still receives the raw subFieldIndex, sentinel included, before the index is resolved.
    /// </summary>
    internal unsafe static void Set_SubField_UInt(fit.Mesg* h, byte fieldNum, uint value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        if (field == null) return;
        if (subFieldIndex == MainFieldIndex) SetUIntField(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetUIntField(field, value, fieldArrayIndex, subFieldIndex);
    }

    /// <summary>
    /// Unsigned 32-bit variant that calls SetUInt32 rather than SetUIntField. The two setters are
    /// separate, and callers choose one by method name.
    /// </summary>
    internal unsafe static void Set_SubField_UInt32(fit.Mesg* h, byte fieldNum, uint value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        if (field == null) return;
        if (subFieldIndex == MainFieldIndex) SetUInt32(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetUInt32(field, value, fieldArrayIndex, subFieldIndex);
    }

    /// <summary>
    /// Single-precision variant. The float goes to SetFloatField with no conversion in this method.
    /// </summary>
    internal unsafe static void Set_SubField_Float(fit.Mesg* h, byte fieldNum, float value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        if (field == null) return;
        if (subFieldIndex == MainFieldIndex) SetFloatField(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetFloatField(field, value, fieldArrayIndex, subFieldIndex);
    }
    /// <summary>
    /// Double-precision variant of the same check, find-or-create, resolve and set sequence.
    /// </summary>
    internal unsafe static void Set_SubField_Double(fit.Mesg* h, byte fieldNum, double value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        if (field == null) return;
        if (subFieldIndex == MainFieldIndex) SetDoubleField(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetDoubleField(field, value, fieldArrayIndex, subFieldIndex);
    }

    /// <summary>
    /// String variant. value is a ByteBuffer pointer handed to SetBufferField, so the buffer it
    /// points to must stay valid for that call.
    /// </summary>
    internal unsafe static void Set_SubField_Str(fit.Mesg* h, byte fieldNum, ByteBuffer* value, byte fieldArrayIndex, ushort subFieldIndex)
    {
        if (smf_CheckCompileBeforeAccessWriteField(h, fieldNum, subFieldIndex) == 0) return;
        fit.Field* field = ecs_SearchOrCreate_Object_Field(h, fieldNum);
        if (field == null) return;
        if (subFieldIndex == MainFieldIndex) SetBufferField(field, value, fieldArrayIndex, smf_GetMainSubFieldIndex(h, fieldNum));
        else SetBufferField(field, value, fieldArrayIndex, subFieldIndex);
    }

    /// <summary>
    /// Compares all of h against all of _Right. The left range starts at offset 0 and its length is
    /// read from h's size slot, while _Right supplies its data pointer and length. The result is
    /// whatever the five-argument Compare returns.
    /// </summary>
    internal unsafe static int Compare(StringHandle* h, StringHandle* _Right)
    {
        int result = Compare(h, 0ul, (ulong)(*(long*)StringSizeSlot((StringStorage*)h)), StringData((StringStorage*)_Right), StringLength(_Right));
        return result;
    }
    /// <summary>
    /// A cursor advances by being treated as a list iterator. Both this wrapper and AdvanceIterator
    /// end in StepIterator on the shared iterator base.
    /// </summary>
    internal unsafe static void AdvanceCursor(ListCursor* h)
    {
        AdvanceIterator((ListIterator*)h);
    }
    internal unsafe static void AdvanceIterator(ListIterator* h)
    {
        StepIterator((_Iterator_base12*)h);
    }

    /// <summary>
    /// Copies the iterator base state of A_0 into h and returns h, so the call can be chained like
    /// an assignment.
    /// </summary>
    internal unsafe static ListIterator* AssignIterator(ListIterator* h, ListIterator* A_0)
    {
        CopyIteratorBase((_Iterator_base12*)h, (_Iterator_base12*)A_0);
        return h;
    }

    /// <summary>
    /// Ensures room for _Count more 48-byte field records. Nothing happens when the unused capacity
    /// already covers _Count.
    /// </summary>
    internal unsafe static void ReserveFieldRoom(RecordEta* h, ulong _Count)
    {
        if (UnusedFieldCapacity(h) < _Count)
        {
            // The test is written as maximum minus current count, not current count plus _Count,
            // so it cannot overflow. If it fails, ThrowFieldTooLong is called before any
            // reallocation.
            if (FieldMaxCount(h) - FieldCount(h) < _Count)
            {
                ThrowFieldTooLong(h);
            }

            // Example: 10 fields in a capacity of 12 with _Count 5 leaves 2 unused slots, so
            // growth is requested for 15. CalculateFieldGrowth then returns 18, because 12 + 12 /
            // 2 already exceeds 15.
            ReallocateFields(h, CalculateFieldGrowth(h, FieldCount(h) + _Count));
        }
    }
    /// <summary>
    /// Returns its argument untouched and reads or writes no allocator state.
    /// </summary>
    internal unsafe static FieldAllocatorCore* Copy_Alloc(FieldAllocatorCore* h)
    {
        return h;
    }
    /// <summary>
    /// Calls the two-argument Copy_Alloc, which returns h without reading _Al, then returns h. No
    /// state passes between the two allocators here.
    /// </summary>
    internal unsafe static FieldAllocatorCore* Move_Alloc(FieldAllocatorCore* h, FieldAllocatorCore* _Al)
    {
        Copy_Alloc(h, _Al);
        FieldAllocatorCore* result = h;
        return result;
    }
    /// <summary>
    /// Views h as its core allocator, runs Copy_Alloc on it and returns h for chaining.
    /// </summary>
    internal unsafe static FieldAllocator* AssignAllocator(FieldAllocator* h, FieldAllocatorCore* _Right)
    {
        Copy_Alloc((FieldAllocatorCore*)h, _Right);
        return h;
    }
    /// <summary>
    /// Takes the container holder of the field vector and returns the address of its first-iterator
    /// slot, which is the head of the iterator chain registered on that container.
    /// </summary>
    internal unsafe static _Iterator_base12** FieldIteratorChain(FieldVectorCore* h)
    {
        _Iterator_base12** chain = GetFirstIterator((_Container_base12*)GetFieldHolder(h));
        return chain;
    }

    /// <summary>
    /// Computes a new capacity for at least _Count field records by growing the current capacity by
    /// half. Example: capacity 10 grows to 15, and if _Count is 20 the result becomes 20.
    /// </summary>
    internal unsafe static ulong CalculateFieldGrowth(RecordEta* h, ulong _Count)
    {
        ulong _Newcapacity = FieldCapacity(h);
        // Tests whether capacity + capacity / 2 would exceed FieldMaxCount without computing the
        // sum. Example: with a maximum of 100 and a capacity of 70, 100 - 35 = 65 is less than 70,
        // so this branch is taken.
        if (FieldMaxCount(h) - _Newcapacity / 2 < _Newcapacity)
        {
            // Setting zero here makes the check below choose _Count, so on this path the result
            // equals the requested count exactly.
            _Newcapacity = 0;
        }
        else
        {
            _Newcapacity = _Newcapacity + _Newcapacity / 2;
        }

        // The result is never less than _Count. An empty buffer with capacity 0 computes 0 + 0 and
        // then goes straight to _Count.
        if (_Newcapacity < _Count)
        {
            _Newcapacity = _Count;
        }

        return _Newcapacity;
    }
    /// <summary>
    /// Takes the byte distance between the end of storage and the last used element and divides it
    /// by 48, the byte size of one field record here. Example: 480 bytes of slack gives 10.
    /// </summary>
    internal unsafe static ulong UnusedFieldCapacity(RecordEta* h)
    {
        ulong unused = (ulong)((*(long*)FieldStorageEnd((FieldVectorCore*)h) - *(long*)FieldStorageLast((FieldVectorCore*)h)) / 48L);
        return unused;
    }
    /// <summary>
    /// Single-argument form that calls CopyIteratorBase on h alone and returns h.
    /// </summary>
    internal unsafe static ListIterator* AssignIterator(ListIterator* h)
    {
        CopyIteratorBase((_Iterator_base12*)h);
        return h;
    }
    /// <summary>
    /// Does nothing with A_0 and returns h. Move_Alloc and AssignAllocator use only this return
    /// value.
    /// </summary>
    internal unsafe static FieldAllocatorCore* Copy_Alloc(FieldAllocatorCore* h, FieldAllocatorCore* A_0)
    {
        return h;
    }
    /// <summary>
    /// Adds a default AllocTag and forwards to the two-argument overload, which returns _Val
    /// unchanged.
    /// </summary>
    internal unsafe static fit.Field* ForwardField(fit.Field* _Val)
    {
        fit.Field* result = ForwardField(_Val, default(AllocTag));
        return result;
    }
    /// <summary>
    /// Passes _Count through RelayField, which returns its argument, so ConstructFieldPointerCore
    /// receives the same pointers that were given here.
    /// </summary>
    internal unsafe static void ConstructFieldPointer(FieldAllocator* h, fit.Field* _Ptr, fit.Field* _Count)
    {
        ConstructFieldPointerWith((FieldAllocatorCore*)h, _Ptr, RelayField(_Count));
    }
    /// <summary>
    /// Returns _Arg without dereferencing it.
    /// </summary>
    internal unsafe static fit.Field* PassField(fit.Field* _Arg)
    {
        fit.Field* result = _Arg;
        return result;
    }
    /// <summary>
    /// Same shape as ConstructFieldPointer, but ends in InitFieldPointerCore by way of PassField.
    /// </summary>
    internal unsafe static void InitFieldPointer(FieldAllocator* h, fit.Field* _Ptr, fit.Field* _Count)
    {
        InitFieldPointerWith((FieldAllocatorCore*)h, _Ptr, PassField(_Count));
    }
    /// <summary>
    /// Pass-through for an allocator pointer: returns _Arg as given.
    /// </summary>
    internal unsafe static FieldAllocatorCore* ForwardAllocator(FieldAllocatorCore* _Arg)
    {
        FieldAllocatorCore* result = _Arg;
        return result;
    }
    /// <summary>
    /// Stores the given allocator in h's allocator part, resets the field holder and returns h. The
    /// holder is reset after the allocator is in place. The unnamed tag argument only selects this
    /// overload.
    /// </summary>
    internal unsafe static FieldVectorAllocRef* InitAllocRef(FieldVectorAllocRef* h, _One_then_variadic_args_t __unnamed000, FieldAllocatorCore* _Val1)
    {
        AssignAllocator((FieldAllocator*)h, PassAllocator(_Val1));
        ResetFieldHolder((FieldVectorHolder2*)h);
        return h;
    }
    /// <summary>
    /// Matches InitAllocRef except that the allocator goes through RelayAllocator instead of
    /// PassAllocator. Both return their argument, so the two methods leave h in the same state.
    /// </summary>
    internal unsafe static FieldVectorAllocRef* InitAllocRefCopy(FieldVectorAllocRef* h, _One_then_variadic_args_t __unnamed000, FieldAllocatorCore* _Val1)
    {
        AssignAllocator((FieldAllocator*)h, RelayAllocator(_Val1));
        ResetFieldHolder((FieldVectorHolder2*)h);
        return h;
    }
    /// <summary>
    /// Moves [_First, _Last) into storage starting at _Ptr using h's own field allocator, and
    /// returns what UninitializedMoveFields returns.
    /// </summary>
    internal unsafe static fit.Field* MoveFieldRange(RecordEta* h, fit.Field* _First, fit.Field* _Last, fit.Field* _Ptr)
    {
        fit.Field* result = UninitializedMoveFields(_First, _Last, _Ptr, GetFieldAllocator((FieldVectorCore*)h));
        return result;
    }
    /// <summary>
    /// The AllocTag argument is ignored, and _Val is returned as given.
    /// </summary>
    internal unsafe static fit.Field* ForwardField(fit.Field* _Val, AllocTag __unnamed001)
    {
        fit.Field* result = _Val;
        return result;
    }
    internal unsafe static fit.Field* RelayField(fit.Field* _Arg)
    {
        fit.Field* result = _Arg;
        return result;
    }
    /// <summary>
    /// Relays _Count unchanged to ConstructFieldPointerCore with the same allocator and target.
    /// </summary>
    internal unsafe static void ConstructFieldPointerWith(FieldAllocatorCore* _Al, fit.Field* _Ptr, fit.Field* _Count)
    {
        ConstructFieldPointerCore(_Al, _Ptr, RelayField(_Count));
    }
    /// <summary>
    /// Relays _Count unchanged to InitFieldPointerCore, mirroring ConstructFieldPointerWith.
    /// </summary>
    internal unsafe static void InitFieldPointerWith(FieldAllocatorCore* _Al, fit.Field* _Ptr, fit.Field* _Count)
    {
        InitFieldPointerCore(_Al, _Ptr, PassField(_Count));
    }
    internal unsafe static FieldAllocatorCore* PassAllocator(FieldAllocatorCore* _Arg)
    {
        FieldAllocatorCore* result = _Arg;
        return result;
    }
    internal unsafe static FieldAllocatorCore* RelayAllocator(FieldAllocatorCore* _Arg)
    {
        FieldAllocatorCore* result = _Arg;
        return result;
    }

    /// <summary>
    /// PointerCategory returns a default tag whatever its inputs, so MoveFieldsTagged gets the same
    /// category on every call.
    /// </summary>
    internal unsafe static fit.Field* MoveFields(fit.Field* _First, fit.Field* _Last, fit.Field* _Dest, FieldAllocator* _Al)
    {
        _Nonscalar_ptr_iterator_tag category = PointerCategory(_First, _Dest);
        fit.Field* result = MoveFieldsTagged(_First, _Last, _Dest, _Al, category);
        return result;
    }
    /// <summary>
    /// Passes the null from NullFieldTag as an extra argument to CopyFieldsTagged, together with
    /// the category computed for copying.
    /// </summary>
    internal unsafe static fit.Field* CopyFields(fit.Field* _First, fit.Field* _Last, fit.Field* _Dest, FieldAllocator* _Al)
    {
        _Nonscalar_ptr_iterator_tag category = PointerCategoryForCopy(_First, _Dest);
        fit.Field* result = CopyFieldsTagged(_First, _Last, _Dest, _Al, NullFieldTag(_First), category);
        return result;
    }

    /// <summary>
    /// Ignores both pointers and returns a default-constructed tag. Its value serves only as a type
    /// argument for the tagged call.
    /// </summary>
    internal unsafe static _Nonscalar_ptr_iterator_tag PointerCategory(fit.Field* __unnamed000, fit.Field* __unnamed001)
    {
        _Nonscalar_ptr_iterator_tag category = default(_Nonscalar_ptr_iterator_tag);
        return category;
    }

    /// <summary>
    /// Ignores its argument and returns null, typed as a field pointer.
    /// </summary>
    internal unsafe static fit.Field* NullFieldTag(fit.Field* __unnamed000)
    {
        fit.Field* result = null;
        return result;
    }

    /// <summary>
    /// Counts the 8-byte slots between the first and last pointers, since the shift by 3 divides by
    /// 8. Example: a 40-byte difference gives 5 elements, and an empty vector whose two pointers
    /// are equal gives 0. Each ElementCount overload below repeats this on its own vector base
    /// type.
    /// </summary>
    internal unsafe static ulong ElementCount(SlotDelta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase01*)h) - *(long*)FirstSlot((VectorBase01*)h) >> 3);
        return count;
    }
    /// <summary>
    /// In C#, subtraction binds tighter than the shift, so the expression is (last - first)
    /// &gt;&gt; 3, not last - (first &gt;&gt; 3).
    /// </summary>
    internal unsafe static ulong ElementCount(RecordTau* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase02*)h) - *(long*)FirstSlot((VectorBase02*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotGamma* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase03*)h) - *(long*)FirstSlot((VectorBase03*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotBeta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase04*)h) - *(long*)FirstSlot((VectorBase04*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(PointerVector05* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase05*)h) - *(long*)FirstSlot((VectorBase05*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotPi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase06*)h) - *(long*)FirstSlot((VectorBase06*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotXi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase07*)h) - *(long*)FirstSlot((VectorBase07*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotEta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase08*)h) - *(long*)FirstSlot((VectorBase08*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotSigma* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase09*)h) - *(long*)FirstSlot((VectorBase09*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotRho* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase10*)h) - *(long*)FirstSlot((VectorBase10*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordGamma* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase11*)h) - *(long*)FirstSlot((VectorBase11*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordBeta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase12*)h) - *(long*)FirstSlot((VectorBase12*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordPi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase13*)h) - *(long*)FirstSlot((VectorBase13*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordDelta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase14*)h) - *(long*)FirstSlot((VectorBase14*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordZeta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase15*)h) - *(long*)FirstSlot((VectorBase15*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotZeta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase16*)h) - *(long*)FirstSlot((VectorBase16*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordSigma* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase17*)h) - *(long*)FirstSlot((VectorBase17*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordRho* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase18*)h) - *(long*)FirstSlot((VectorBase18*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotIota* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase19*)h) - *(long*)FirstSlot((VectorBase19*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(PointerVector20* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase20*)h) - *(long*)FirstSlot((VectorBase20*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordNu* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase21*)h) - *(long*)FirstSlot((VectorBase21*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotAlpha* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase22*)h) - *(long*)FirstSlot((VectorBase22*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotEpsilon* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase23*)h) - *(long*)FirstSlot((VectorBase23*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(PointerVector24* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase24*)h) - *(long*)FirstSlot((VectorBase24*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotMu* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase25*)h) - *(long*)FirstSlot((VectorBase25*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordXi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase26*)h) - *(long*)FirstSlot((VectorBase26*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotNu* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase27*)h) - *(long*)FirstSlot((VectorBase27*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotTau* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase28*)h) - *(long*)FirstSlot((VectorBase28*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(PointerVector29* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase29*)h) - *(long*)FirstSlot((VectorBase29*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotTheta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase30*)h) - *(long*)FirstSlot((VectorBase30*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordOmicron* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase31*)h) - *(long*)FirstSlot((VectorBase31*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotOmicron* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase32*)h) - *(long*)FirstSlot((VectorBase32*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordEpsilon* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase33*)h) - *(long*)FirstSlot((VectorBase33*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordTheta* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase34*)h) - *(long*)FirstSlot((VectorBase34*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordPhi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase35*)h) - *(long*)FirstSlot((VectorBase35*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordKappa* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase36*)h) - *(long*)FirstSlot((VectorBase36*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordAlpha* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase37*)h) - *(long*)FirstSlot((VectorBase37*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotKappa* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase38*)h) - *(long*)FirstSlot((VectorBase38*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(SlotLambda* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase39*)h) - *(long*)FirstSlot((VectorBase39*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordLambda* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase40*)h) - *(long*)FirstSlot((VectorBase40*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordMu* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase41*)h) - *(long*)FirstSlot((VectorBase41*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordPsi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase42*)h) - *(long*)FirstSlot((VectorBase42*)h) >> 3);
        return count;
    }
    internal unsafe static ulong ElementCount(RecordChi* h)
    {
        ulong count = (ulong)(*(long*)LastSlot((VectorBase43*)h) - *(long*)FirstSlot((VectorBase43*)h) >> 3);
        return count;
    }

    /// <summary>
    /// Views the vector base through its helper type and returns the pad allocator obtained from
    /// that view.
    /// </summary>
    internal unsafe static PadAllocator* GetListenerAllocator(VectorBase01* h)
    {
        PadAllocator* allocator = AsPadStorage((VectorHelper28*)h);
        return allocator;
    }
    /// <summary>
    /// Releases a pad listener vector and returns it to the empty state. A vector whose first
    /// pointer is already zero is left untouched, so a second call does nothing.
    /// </summary>
    internal unsafe static void TidyListeners(SlotDelta* h)
    {
        VectorBase01* vector = (VectorBase01*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            // The container is released first. AssignPadRange then handles the used range [first,
            // last), and afterwards the storage goes to FillPadListeners.
            ReleasePadContainer(vector);
            AssignPadRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            // The count passed here is the full capacity, (end - first) >> 3, not the number of
            // used elements. Example: 64 bytes between first and end gives 8 even if only 3 slots
            // are in use. After this call the three pointers are zeroed, so the vector reads as
            // empty.
            FillPadListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Ensures room for _Count more listener pointers. Reallocation happens only when PadCount is
    /// below _Count.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotDelta* h, ulong _Count)
    {
        if (PadCount(h) < _Count)
        {
            // Uses the same overflow-free form as ReserveFieldRoom: the maximum minus the current
            // size, compared with _Count.
            if (PadMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowPadTooLong(h);
            }
            // Asks for the current size plus _Count, and GrowPadCapacity decides the capacity
            // actually allocated.
            ReallocatePad(h, GrowPadCapacity(h, ElementCount(h) + _Count));
        }
    }
    /// <summary>
    /// Returns the allocator it was given.
    /// </summary>
    internal unsafe static PadPointerAllocator* AllocatorSelf(PadPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static MemoGlobAllocator* GetListenerAllocator(VectorBase02* h)
    {
        MemoGlobAllocator* allocator = AsMemoGlobStorage((VectorHelper29*)h);
        return allocator;
    }
    /// <summary>
    /// Same release-and-reset sequence as the pad overload, here for memo glob listeners. The zero
    /// test on the first pointer guards everything.
    /// </summary>
    internal unsafe static void TidyListeners(RecordTau* h)
    {
        VectorBase02* vector = (VectorBase02*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseMemoGlobContainer(vector);
            AssignMemoGlobRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillMemoGlobListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Example: maximum 100, 98 stored and _Count 5 gives 100 - 98 = 2, which is less than 5, so
    /// ThrowMemoGlobTooLong is reached before ReallocateMemoGlob.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(RecordTau* h, ulong _Count)
    {
        if (MemoGlobCount(h) < _Count)
        {
            if (MemoGlobMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowMemoGlobTooLong(h);
            }
            ReallocateMemoGlob(h, GrowMemoGlobCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static MemoGlobPointerAllocator* AllocatorSelf(MemoGlobPointerAllocator* h)
    {
        return h;
    }

    /// <summary>
    /// Returns the monitoring allocator reached through helper view 30 of the same vector base.
    /// </summary>
    internal unsafe static MonitoringAllocator* GetListenerAllocator(VectorBase03* h)
    {
        MonitoringAllocator* allocator = AsMonitoringStorage((VectorHelper30*)h);
        return allocator;
    }
    /// <summary>
    /// Monitoring listeners follow the same order: release the container, handle the range, pass
    /// the whole capacity on, then zero first, last and end.
    /// </summary>
    internal unsafe static void TidyListeners(SlotGamma* h)
    {
        VectorBase03* vector = (VectorBase03*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseMonitoringContainer(vector);
            AssignMonitoringRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillMonitoringListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Example: 4 stored and _Count 3, when MonitoringCount is below 3 and the maximum allows it,
    /// requests capacity for 7 from GrowMonitoringCapacity.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotGamma* h, ulong _Count)
    {
        if (MonitoringCount(h) < _Count)
        {
            if (MonitoringMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowMonitoringTooLong(h);
            }
            ReallocateMonitoring(h, GrowMonitoringCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static MonitoringPointerAllocator* AllocatorSelf(MonitoringPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static MonitoringInfoAllocator* GetListenerAllocator(VectorBase04* h)
    {
        MonitoringInfoAllocator* allocator = AsMonitoringInfoStorage((VectorHelper31*)h);
        return allocator;
    }
    /// <summary>
    /// Monitoring-info variant of the release-and-reset sequence. The capacity count is taken from
    /// the end slot before the pointers are cleared.
    /// </summary>
    internal unsafe static void TidyListeners(SlotBeta* h)
    {
        VectorBase04* vector = (VectorBase04*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseMonitoringInfoContainer(vector);
            AssignMonitoringInfoRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillMonitoringInfoListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// The size passed to growth comes from the SlotBeta overload of ElementCount, so it counts
    /// 8-byte slots.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotBeta* h, ulong _Count)
    {
        if (MonitoringInfoCount(h) < _Count)
        {
            if (MonitoringInfoMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowMonitoringInfoTooLong(h);
            }
            ReallocateMonitoringInfo(h, GrowMonitoringInfoCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static MonitoringInfoPointerAllocator* AllocatorSelf(MonitoringInfoPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static BloodPressureAllocator* GetListenerAllocator(VectorBase05* h)
    {
        BloodPressureAllocator* allocator = AsBloodPressureStorage((VectorHelper32*)h);
        return allocator;
    }
    /// <summary>
    /// Blood pressure listener vector: released only when its first pointer is non-zero, then left
    /// with all three pointers at zero.
    /// </summary>
    internal unsafe static void TidyListeners(PointerVector05* h)
    {
        VectorBase05* vector = (VectorBase05*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseBloodPressureContainer(vector);
            AssignBloodPressureRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillBloodPressureListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Example: 6 stored and _Count 2 requests capacity for 8 from GrowBloodPressureCapacity,
    /// provided the maximum minus 6 is at least 2.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(PointerVector05* h, ulong _Count)
    {
        if (BloodPressureCount(h) < _Count)
        {
            if (BloodPressureMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowBloodPressureTooLong(h);
            }
            ReallocateBloodPressure(h, GrowBloodPressureCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static BloodPressurePointerAllocator* AllocatorSelf(BloodPressurePointerAllocator* h)
    {
        return h;
    }

    internal unsafe static WeightScaleAllocator* GetListenerAllocator(VectorBase06* h)
    {
        WeightScaleAllocator* allocator = AsWeightScaleStorage((VectorHelper33*)h);
        return allocator;
    }
    /// <summary>
    /// Weight scale variant. The order matters because FillWeightScaleListeners reads first and end
    /// before they are cleared.
    /// </summary>
    internal unsafe static void TidyListeners(SlotPi* h)
    {
        VectorBase06* vector = (VectorBase06*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseWeightScaleContainer(vector);
            AssignWeightScaleRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillWeightScaleListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// ThrowWeightScaleTooLong is reached only when fewer than _Count slots remain below the
    /// maximum.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotPi* h, ulong _Count)
    {
        if (WeightScaleCount(h) < _Count)
        {
            if (WeightScaleMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowWeightScaleTooLong(h);
            }
            ReallocateWeightScale(h, GrowWeightScaleCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static WeightScalePointerAllocator* AllocatorSelf(WeightScalePointerAllocator* h)
    {
        return h;
    }

    internal unsafe static TotalsAllocator* GetListenerAllocator(VectorBase07* h)
    {
        TotalsAllocator* allocator = AsTotalsStorage((VectorHelper34*)h);
        return allocator;
    }
    /// <summary>
    /// Totals listener vector teardown, following the same sequence as the other overloads.
    /// </summary>
    internal unsafe static void TidyListeners(SlotXi* h)
    {
        VectorBase07* vector = (VectorBase07*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseTotalsContainer(vector);
            AssignTotalsRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillTotalsListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Growth for totals listeners is sized from ElementCount(SlotXi*), the current used count,
    /// plus _Count.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotXi* h, ulong _Count)
    {
        if (TotalsCount(h) < _Count)
        {
            if (TotalsMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowTotalsTooLong(h);
            }
            ReallocateTotals(h, GrowTotalsCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static TotalsPointerAllocator* AllocatorSelf(TotalsPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static ScheduleAllocator* GetListenerAllocator(VectorBase08* h)
    {
        ScheduleAllocator* allocator = AsScheduleStorage((VectorHelper35*)h);
        return allocator;
    }
    /// <summary>
    /// Schedule listener vector: nothing happens unless the first pointer is non-zero.
    /// </summary>
    internal unsafe static void TidyListeners(SlotEta* h)
    {
        VectorBase08* vector = (VectorBase08*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseScheduleContainer(vector);
            AssignScheduleRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillScheduleListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Schedule variant of the reserve check, with the same overflow-free comparison against
    /// ScheduleMaxCount.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotEta* h, ulong _Count)
    {
        if (ScheduleCount(h) < _Count)
        {
            if (ScheduleMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowScheduleTooLong(h);
            }
            ReallocateSchedule(h, GrowScheduleCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static SchedulePointerAllocator* AllocatorSelf(SchedulePointerAllocator* h)
    {
        return h;
    }

    internal unsafe static WorkoutStepAllocator* GetListenerAllocator(VectorBase09* h)
    {
        WorkoutStepAllocator* allocator = AsWorkoutStepStorage((VectorHelper36*)h);
        return allocator;
    }
    /// <summary>
    /// Workout step listener vector teardown. The capacity count passed on is (end - first)
    /// &gt;&gt; 3.
    /// </summary>
    internal unsafe static void TidyListeners(SlotSigma* h)
    {
        VectorBase09* vector = (VectorBase09*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseWorkoutStepContainer(vector);
            AssignWorkoutStepRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillWorkoutStepListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Workout step reserve: reallocation is skipped when WorkoutStepCount already covers _Count.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotSigma* h, ulong _Count)
    {
        if (WorkoutStepCount(h) < _Count)
        {
            if (WorkoutStepMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowWorkoutStepTooLong(h);
            }
            ReallocateWorkoutStep(h, GrowWorkoutStepCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static WorkoutStepPointerAllocator* AllocatorSelf(WorkoutStepPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static WorkoutAllocator* GetListenerAllocator(VectorBase10* h)
    {
        WorkoutAllocator* allocator = AsWorkoutStorage((VectorHelper37*)h);
        return allocator;
    }
    /// <summary>
    /// Workout listener vector teardown, ending with first, last and end all at zero.
    /// </summary>
    internal unsafe static void TidyListeners(SlotRho* h)
    {
        VectorBase10* vector = (VectorBase10*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseWorkoutContainer(vector);
            AssignWorkoutRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillWorkoutListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Example: 0 stored and _Count 1 requests capacity for 1 from GrowWorkoutCapacity, if
    /// WorkoutCount is below 1.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(SlotRho* h, ulong _Count)
    {
        if (WorkoutCount(h) < _Count)
        {
            if (WorkoutMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowWorkoutTooLong(h);
            }
            ReallocateWorkout(h, GrowWorkoutCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static WorkoutPointerAllocator* AllocatorSelf(WorkoutPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static CoursePointAllocator* GetListenerAllocator(VectorBase11* h)
    {
        CoursePointAllocator* allocator = AsCoursePointStorage((VectorHelper38*)h);
        return allocator;
    }
    /// <summary>
    /// Course point listener vector teardown. An empty vector is skipped by the zero test.
    /// </summary>
    internal unsafe static void TidyListeners(RecordGamma* h)
    {
        VectorBase11* vector = (VectorBase11*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseCoursePointContainer(vector);
            AssignCoursePointRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillCoursePointListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Course point reserve: the throw check runs before ReallocateCoursePoint, so no reallocation
    /// follows a failed length check unless ThrowCoursePointTooLong returns.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(RecordGamma* h, ulong _Count)
    {
        if (CoursePointCount(h) < _Count)
        {
            if (CoursePointMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowCoursePointTooLong(h);
            }
            ReallocateCoursePoint(h, GrowCoursePointCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static CoursePointPointerAllocator* AllocatorSelf(CoursePointPointerAllocator* h)
    {
        return h;
    }

    internal unsafe static CourseAllocator* GetListenerAllocator(VectorBase12* h)
    {
        CourseAllocator* allocator = AsCourseStorage((VectorHelper39*)h);
        return allocator;
    }
    /// <summary>
    /// Course listener vector teardown, following the shared release, range and capacity order.
    /// </summary>
    internal unsafe static void TidyListeners(RecordBeta* h)
    {
        VectorBase12* vector = (VectorBase12*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseCourseContainer(vector);
            AssignCourseRange(h, *(long*)FirstRef(vector), *(long*)LastRef(vector));
            FillCourseListeners(GetListenerAllocator(vector), *(long*)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// Course reserve: growth is asked for ElementCount(RecordBeta*) + _Count.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(RecordBeta* h, ulong _Count)
    {
        if (CourseCount(h) < _Count)
        {
            if (CourseMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowCourseTooLong(h);
            }
            ReallocateCourse(h, GrowCourseCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static CoursePointerAllocator* AllocatorSelf(CoursePointerAllocator* h)
    {
        return h;
    }

    internal unsafe static HrvAllocator* GetListenerAllocator(VectorBase13* h)
    {
        HrvAllocator* allocator = AsHrvStorage((VectorHelper40*)h);
        return allocator;
    }
    /// <summary>
    /// Unlike the other overloads in this file, the first and last slots here are read as
    /// fit.HrvMesgListener pointers rather than raw longs. The capacity count is still computed
    /// from the raw values.
    /// </summary>
    internal unsafe static void TidyListeners(RecordPi* h)
    {
        VectorBase13* vector = (VectorBase13*)h;
        if (*(long*)FirstRef(vector) != 0L)
        {
            ReleaseHrvContainer(vector);
            AssignHrvRange(h, *(fit.HrvMesgListener***)FirstRef(vector), *(fit.HrvMesgListener***)LastRef(vector));
            FillHrvListeners(GetListenerAllocator(vector), *(fit.HrvMesgListener***)FirstRef(vector), (ulong)(*(long*)EndSlot(vector) - *(long*)FirstRef(vector) >> 3));
            *(long*)FirstRef(vector) = 0L;
            *(long*)LastRef(vector) = 0L;
            *(long*)EndSlot(vector) = 0L;
        }
    }
    /// <summary>
    /// HRV reserve: checks against HrvMaxCount, then grows through GrowHrvCapacity.
    /// </summary>
    internal unsafe static void ReserveListenerRoom(RecordPi* h, ulong _Count)
    {
        if (HrvCount(h) < _Count)
        {
            if (HrvMaxCount(h) - ElementCount(h) < _Count)
            {
                ThrowHrvTooLong(h);
            }
            ReallocateHrv(h, GrowHrvCapacity(h, ElementCount(h) + _Count));
        }
    }
    internal unsafe static HrvPointerAllocator* AllocatorSelf(HrvPointerAllocator* h)
    {
        return h;
    }

    /// <summary>
    /// Returns the device info allocator obtained from helper view 41 of the vector base.
    /// </summary>
    internal unsafe static DeviceInfoAllocator* GetListenerAllocator(VectorBase14* h)
    {
        DeviceInfoAllocator* allocator = AsDeviceInfoStorage((VectorHelper41*)h);
        return allocator;
    }
}
