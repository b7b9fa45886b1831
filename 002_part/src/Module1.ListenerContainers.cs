/*
 * Provides, for each kind of fit message listener handled here (HRV through SDM profile, plus one
 * cast for HRM profile), the same set of static pointer helpers over a vector whose elements are
 * listener pointers. The helpers reinterpret storage as an allocator and pass freeing and range
 * destruction on to per-kind routines. They also reach the vector's container base, either to
 * orphan its iterators or to find its first iterator slot, and they compute the element count, the
 * maximum count and a grown capacity. No state is kept between calls; every result comes from the
 * pointers passed in. Each growth helper calls its matching maximum-count helper itself, so
 * callers need not fetch the limit first.
 */
using NativeBlocks;

internal static unsafe partial class Module1
{
    /// <summary>
    /// Reinterprets the storage pointer as an allocator pointer; nothing is moved or copied, and
    /// the result has the same address as the input, so it is only meaningful where the allocator
    /// occupies the start of that storage. The same cast pattern repeats for every kind below.
    /// </summary>
    internal static HrvAllocator* AsHrvStorage(HrvStorage* storage)
    {
        HrvAllocator* result = (HrvAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Only forwards: the allocator is viewed as HrvPointerAllocator, and the block pointer and
    /// slot count go unchanged to FreeHrvListeners. No element is written here, whatever the name
    /// suggests, so any per-slot work belongs to the callee.
    /// </summary>
    internal static void FillHrvListeners(HrvAllocator* allocator, fit.HrvMesgListener** ptr, ulong count)
    {
        FreeHrvListeners((HrvPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Casts the vector to HrvStorage and obtains its container base through ViewCourseStorage.
    /// BeginHrvIterator uses this view, while the release path goes through HrvContainerAlt
    /// instead, so a change to one view does not affect the other.
    /// </summary>
    internal static HrvContainerBase* HrvContainer(HrvVector* vector)
    {
        HrvContainerBase* result = ViewCourseStorage((HrvStorage*)vector);
        return result;
    }

    /// <summary>
    /// Same address cast as HrvContainer, but the base comes from WrapCourseStorage;
    /// ReleaseHrvContainer is the caller that relies on this variant.
    /// </summary>
    internal static HrvContainerBase* HrvContainerAlt(HrvVector* vector)
    {
        HrvContainerBase* result = WrapCourseStorage((HrvStorage*)vector);
        return result;
    }

    /// <summary>
    /// Hands the WrapCourseStorage view of the container base, typed as _Container_base12, to
    /// OrphanAllIterators. Do this before the vector's buffer is released or replaced, so that
    /// iterators registered on the container are detached first.
    /// </summary>
    internal static void ReleaseHrvContainer(HrvVector* vector)
    {
        OrphanAllIterators((_Container_base12*)HrvContainerAlt(vector));
    }

    /// <summary>
    /// Passes the HrvContainer view to FirstIteratorSlot and returns the slot it yields, which is
    /// where the first iterator registered on this vector is reached.
    /// </summary>
    internal static _Iterator_base12** BeginHrvIterator(HrvVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)HrvContainer(vector));
        return result;
    }

    /// <summary>
    /// Computes a new capacity that holds at least count elements. It starts from the value read by
    /// CountHrvEntries and grows it by half, unless that growth would pass HrvMaxCount. Example: 10
    /// with count 12 gives 15; 10 with count 20 gives 20; 0 gives count, because 0 plus half of 0
    /// stays 0.
    /// </summary>
    internal static ulong GrowHrvCapacity(RecordPi* data, ulong count)
    {
        ulong capacity = CountHrvEntries(data);
        long grown;
        // The test is written as max minus half the value below the value, rather than as a sum
        // above max, so that it cannot wrap in unsigned arithmetic as long as the value does not
        // exceed the maximum.
        if (HrvMaxCount(data) - capacity / 2ul < capacity)
        {
            // When growth by half would pass the maximum, the grown value is zero, so the clamp
            // below makes the result exactly count.
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        // The result is never less than count, so a single large request is met even when one and
        // a half times the current value is smaller.
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// The RecordPi pointer is treated as the vector itself. HrvAllocatorOf fetches the allocator
    /// from that address, and DestroyHrvListeners receives it together with the listener-pointer
    /// slots from first to last.
    /// </summary>
    internal static void AssignHrvRange(RecordPi* data, fit.HrvMesgListener** first, fit.HrvMesgListener** last)
    {
        DestroyHrvListeners(first, last, HrvAllocatorOf((HrvVector*)data));
    }

    /// <summary>
    /// Reads the maximum element count by passing the vector's list view and a default NilSentinel
    /// to ReadHrvListSize. GrowHrvCapacity compares against this value.
    /// </summary>
    internal static ulong HrvMaxCount(RecordPi* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadHrvListSize(GetHrvListView((HrvVector*)data), nil);
        return result;
    }

    internal static ulong HrvCount(RecordPi* data)
    {
        // Reads the stored last and first pointers as raw long values, subtracts them, and shifts
        // right by 3, which divides by the 8-byte size of one listener pointer: slots 40 bytes
        // apart give 5. In C# subtraction binds tighter than the shift, so the difference is taken
        // first.
        ulong result = (ulong)(*(long*)HrvLastSlot((HrvVector*)data) - *(long*)HrvFirstSlot((HrvVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Same-address cast from device-info storage to its allocator type; nothing is allocated or
    /// copied.
    /// </summary>
    internal static DeviceInfoAllocator* AsDeviceInfoStorage(DeviceInfoStorage* storage)
    {
        DeviceInfoAllocator* result = (DeviceInfoAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Views the allocator as DeviceInfoPointerAllocator and forwards ptr and count untouched to
    /// FreeDeviceInfoListeners.
    /// </summary>
    internal static void FillDeviceInfoListeners(DeviceInfoAllocator* allocator, fit.DeviceInfoMesgListener** ptr, ulong count)
    {
        FreeDeviceInfoListeners((DeviceInfoPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Container base used by BeginDeviceInfoIterator, obtained by casting the vector to
    /// DeviceInfoStorage and calling ViewHrvStorage.
    /// </summary>
    internal static DeviceInfoContainerBase* DeviceInfoContainer(DeviceInfoVector* vector)
    {
        DeviceInfoContainerBase* result = ViewHrvStorage((DeviceInfoStorage*)vector);
        return result;
    }

    /// <summary>
    /// Alternative base obtained through WrapHrvStorage; only the release helper below uses it.
    /// </summary>
    internal static DeviceInfoContainerBase* DeviceInfoContainerAlt(DeviceInfoVector* vector)
    {
        DeviceInfoContainerBase* result = WrapHrvStorage((DeviceInfoStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans iterators through the DeviceInfoContainerAlt view rather than the one used for
    /// iteration; call it before the vector's buffer goes away.
    /// </summary>
    internal static void ReleaseDeviceInfoContainer(DeviceInfoVector* vector)
    {
        OrphanAllIterators((_Container_base12*)DeviceInfoContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginDeviceInfoIterator(DeviceInfoVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)DeviceInfoContainer(vector));
        return result;
    }

    /// <summary>
    /// Applies the growth rule shared by every kind here: one and a half times the value from
    /// CountDeviceInfoEntries unless that passes DeviceInfoMaxCount, and never below count. With 7
    /// and count 8: 7 plus 3 is 10, which is returned as is.
    /// </summary>
    internal static ulong GrowDeviceInfoCapacity(RecordDelta* data, ulong count)
    {
        ulong capacity = CountDeviceInfoEntries(data);
        long grown;
        // Integer halving truncates, so a value of 1 grows only to 1, and the requested count then
        // decides the result.
        if (DeviceInfoMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyDeviceInfoListeners receives the slots from first to last, along with the allocator
    /// that DeviceInfoAllocatorOf finds at the address of data.
    /// </summary>
    internal static void AssignDeviceInfoRange(RecordDelta* data, fit.DeviceInfoMesgListener** first, fit.DeviceInfoMesgListener** last)
    {
        DestroyDeviceInfoListeners(first, last, DeviceInfoAllocatorOf((DeviceInfoVector*)data));
    }

    /// <summary>
    /// Passes the list view and a default NilSentinel to ReadDeviceInfoListSize; the result is the
    /// upper bound used by GrowDeviceInfoCapacity.
    /// </summary>
    internal static ulong DeviceInfoMaxCount(RecordDelta* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadDeviceInfoListSize(GetDeviceInfoListView((DeviceInfoVector*)data), nil);
        return result;
    }

    internal static ulong DeviceInfoCount(RecordDelta* data)
    {
        // Pointer difference divided by 8 through the shift. An empty vector, whose two stored
        // pointers are equal, gives 0.
        ulong result = (ulong)(*(long*)DeviceInfoLastSlot((DeviceInfoVector*)data) - *(long*)DeviceInfoFirstSlot((DeviceInfoVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Reinterpreting cast only; the allocator pointer and the storage pointer share one address.
    /// </summary>
    internal static EventAllocator* AsEventStorage(EventStorage* storage)
    {
        EventAllocator* result = (EventAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwarding wrapper: FreeEventListeners gets the pointer-allocator view of the allocator, and
    /// ptr and count exactly as received.
    /// </summary>
    internal static void FillEventListeners(EventAllocator* allocator, fit.EventMesgListener** ptr, ulong count)
    {
        FreeEventListeners((EventPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Base used for iteration, supplied by ViewDeviceInfoStorage for the vector viewed as
    /// EventStorage.
    /// </summary>
    internal static EventContainerBase* EventContainer(EventVector* vector)
    {
        EventContainerBase* result = ViewDeviceInfoStorage((EventStorage*)vector);
        return result;
    }

    /// <summary>
    /// Base used when orphaning, supplied by WrapDeviceInfoStorage for the same address.
    /// </summary>
    internal static EventContainerBase* EventContainerAlt(EventVector* vector)
    {
        EventContainerBase* result = WrapDeviceInfoStorage((EventStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans every iterator tied to the event vector's container base; it belongs before the
    /// buffer is discarded or reallocated.
    /// </summary>
    internal static void ReleaseEventContainer(EventVector* vector)
    {
        OrphanAllIterators((_Container_base12*)EventContainerAlt(vector));
    }

    /// <summary>
    /// Returns the first-iterator slot of the EventContainer view.
    /// </summary>
    internal static _Iterator_base12** BeginEventIterator(EventVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)EventContainer(vector));
        return result;
    }

    /// <summary>
    /// Worked case: a value of 100 with count 101 gives 150 when the maximum is large. If
    /// EventMaxCount were 120, then 120 minus 50 is 70, which is below 100, so the result falls
    /// back to count, 101.
    /// </summary>
    internal static ulong GrowEventCapacity(RecordZeta* data, ulong count)
    {
        ulong capacity = CountEventEntries(data);
        long grown;
        if (EventMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// Destroys the listener-pointer slots from first to last through DestroyEventListeners, using
    /// the allocator that EventAllocatorOf finds at the address of data.
    /// </summary>
    internal static void AssignEventRange(RecordZeta* data, fit.EventMesgListener** first, fit.EventMesgListener** last)
    {
        DestroyEventListeners(first, last, EventAllocatorOf((EventVector*)data));
    }

    /// <summary>
    /// Maximum count from ReadEventListSize over the vector's list view, with a default NilSentinel
    /// as the second argument.
    /// </summary>
    internal static ulong EventMaxCount(RecordZeta* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadEventListSize(GetEventListView((EventVector*)data), nil);
        return result;
    }

    internal static ulong EventCount(RecordZeta* data)
    {
        // The two stored pointers 24 bytes apart give a count of 3; each element is one 8-byte
        // listener pointer.
        ulong result = (ulong)(*(long*)EventLastSlot((EventVector*)data) - *(long*)EventFirstSlot((EventVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Cast of record storage to its allocator type at the same address.
    /// </summary>
    internal static RecordAllocator* AsRecordStorage(RecordStorage* storage)
    {
        RecordAllocator* result = (RecordAllocator*)storage;
        return result;
    }

    /// <summary>
    /// FreeRecordListeners does the work; this wrapper only retypes the allocator as
    /// RecordPointerAllocator.
    /// </summary>
    internal static void FillRecordListeners(RecordAllocator* allocator, fit.RecordMesgListener** ptr, ulong count)
    {
        FreeRecordListeners((RecordPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// ViewEventStorage provides the container base that BeginRecordIterator reads.
    /// </summary>
    internal static RecordContainerBase* RecordContainer(RecordVector* vector)
    {
        RecordContainerBase* result = ViewEventStorage((RecordStorage*)vector);
        return result;
    }

    /// <summary>
    /// WrapEventStorage provides the container base that ReleaseRecordContainer orphans.
    /// </summary>
    internal static RecordContainerBase* RecordContainerAlt(RecordVector* vector)
    {
        RecordContainerBase* result = WrapEventStorage((RecordStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches all iterators registered on the record vector before its storage changes.
    /// </summary>
    internal static void ReleaseRecordContainer(RecordVector* vector)
    {
        OrphanAllIterators((_Container_base12*)RecordContainerAlt(vector));
    }

    /// <summary>
    /// Returns the slot through which the first iterator registered on the RecordContainer view is
    /// reached.
    /// </summary>
    internal static _Iterator_base12** BeginRecordIterator(RecordVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)RecordContainer(vector));
        return result;
    }

    /// <summary>
    /// Example: a value of 2 with count 3 gives 2 plus 1, which is 3, so 3 is returned; with count
    /// 5 the clamp returns 5. The starting value comes from CountRecordEntries, not from
    /// RecordCount.
    /// </summary>
    internal static ulong GrowRecordCapacity(SlotZeta* data, ulong count)
    {
        ulong capacity = CountRecordEntries(data);
        long grown;
        // The limit comes from RecordMaxCount on the same data pointer, so each call reads it
        // again.
        if (RecordMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// The slots from first to last and the allocator from RecordAllocatorOf go to
    /// DestroyRecordListeners.
    /// </summary>
    internal static void AssignRecordRange(SlotZeta* data, fit.RecordMesgListener** first, fit.RecordMesgListener** last)
    {
        DestroyRecordListeners(first, last, RecordAllocatorOf((RecordVector*)data));
    }

    /// <summary>
    /// Returns ReadRecordListSize applied to the list view with a default NilSentinel.
    /// </summary>
    internal static ulong RecordMaxCount(SlotZeta* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadRecordListSize(GetRecordListView((RecordVector*)data), nil);
        return result;
    }

    internal static ulong RecordCount(SlotZeta* data)
    {
        // Count of 8-byte listener pointers between the stored first and last pointers.
        ulong result = (ulong)(*(long*)RecordLastSlot((RecordVector*)data) - *(long*)RecordFirstSlot((RecordVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Length storage cast to its allocator type at the same address.
    /// </summary>
    internal static LengthAllocator* AsLengthStorage(LengthStorage* storage)
    {
        LengthAllocator* result = (LengthAllocator*)storage;
        return result;
    }

    /// <summary>
    /// The block pointer and count pass unchanged to FreeLengthListeners.
    /// </summary>
    internal static void FillLengthListeners(LengthAllocator* allocator, fit.LengthMesgListener** ptr, ulong count)
    {
        FreeLengthListeners((LengthPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration-side container base through ViewRecordStorage.
    /// </summary>
    internal static LengthContainerBase* LengthContainer(LengthVector* vector)
    {
        LengthContainerBase* result = ViewRecordStorage((LengthStorage*)vector);
        return result;
    }

    /// <summary>
    /// Release-side container base through WrapRecordStorage.
    /// </summary>
    internal static LengthContainerBase* LengthContainerAlt(LengthVector* vector)
    {
        LengthContainerBase* result = WrapRecordStorage((LengthStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans all iterators of the length vector through the alternative view.
    /// </summary>
    internal static void ReleaseLengthContainer(LengthVector* vector)
    {
        OrphanAllIterators((_Container_base12*)LengthContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginLengthIterator(LengthVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)LengthContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 4 with count 4 gives 6, since 4 plus 2 is already above the request. Without
    /// growth by half, repeated single appends would need a new capacity each time.
    /// </summary>
    internal static ulong GrowLengthCapacity(RecordSigma* data, ulong count)
    {
        ulong capacity = CountLengthEntries(data);
        long grown;
        if (LengthMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyLengthListeners receives first, last and the allocator from LengthAllocatorOf.
    /// </summary>
    internal static void AssignLengthRange(RecordSigma* data, fit.LengthMesgListener** first, fit.LengthMesgListener** last)
    {
        DestroyLengthListeners(first, last, LengthAllocatorOf((LengthVector*)data));
    }

    /// <summary>
    /// Upper bound for GrowLengthCapacity, read through ReadLengthListSize.
    /// </summary>
    internal static ulong LengthMaxCount(RecordSigma* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadLengthListSize(GetLengthListView((LengthVector*)data), nil);
        return result;
    }

    internal static ulong LengthCount(RecordSigma* data)
    {
        // A stored last pointer 16 bytes past first gives 2 elements.
        ulong result = (ulong)(*(long*)LengthLastSlot((LengthVector*)data) - *(long*)LengthFirstSlot((LengthVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Lap storage cast to its allocator type; the address is unchanged.
    /// </summary>
    internal static LapAllocator* AsLapStorage(LapStorage* storage)
    {
        LapAllocator* result = (LapAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Retypes the allocator as LapPointerAllocator and forwards to FreeLapListeners.
    /// </summary>
    internal static void FillLapListeners(LapAllocator* allocator, fit.LapMesgListener** ptr, ulong count)
    {
        FreeLapListeners((LapPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Container base through ViewLengthStorage, used by BeginLapIterator.
    /// </summary>
    internal static LapContainerBase* LapContainer(LapVector* vector)
    {
        LapContainerBase* result = ViewLengthStorage((LapStorage*)vector);
        return result;
    }

    /// <summary>
    /// Container base through WrapLengthStorage, used by ReleaseLapContainer.
    /// </summary>
    internal static LapContainerBase* LapContainerAlt(LapVector* vector)
    {
        LapContainerBase* result = WrapLengthStorage((LapStorage*)vector);
        return result;
    }

    /// <summary>
    /// Call before the lap vector's buffer is freed, so that no registered iterator stays attached
    /// to it.
    /// </summary>
    internal static void ReleaseLapContainer(LapVector* vector)
    {
        OrphanAllIterators((_Container_base12*)LapContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginLapIterator(LapVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)LapContainer(vector));
        return result;
    }

    /// <summary>
    /// Capacity from the value read by CountLapEntries: grown by half when LapMaxCount allows it,
    /// otherwise zero, and then raised to count if smaller. A value of 9 with count 10 gives 13.
    /// </summary>
    internal static ulong GrowLapCapacity(RecordRho* data, ulong count)
    {
        ulong capacity = CountLapEntries(data);
        long grown;
        if (LapMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyLapListeners handles the slots from first to last with the allocator from
    /// LapAllocatorOf.
    /// </summary>
    internal static void AssignLapRange(RecordRho* data, fit.LapMesgListener** first, fit.LapMesgListener** last)
    {
        DestroyLapListeners(first, last, LapAllocatorOf((LapVector*)data));
    }

    /// <summary>
    /// Reads the lap maximum through ReadLapListSize and a default NilSentinel.
    /// </summary>
    internal static ulong LapMaxCount(RecordRho* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadLapListSize(GetLapListView((LapVector*)data), nil);
        return result;
    }

    internal static ulong LapCount(RecordRho* data)
    {
        // Element count is the byte gap between the stored pointers, shifted right by 3.
        ulong result = (ulong)(*(long*)LapLastSlot((LapVector*)data) - *(long*)LapFirstSlot((LapVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Session storage cast to its allocator type at the same address.
    /// </summary>
    internal static SessionAllocator* AsSessionStorage(SessionStorage* storage)
    {
        SessionAllocator* result = (SessionAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Retypes the allocator and passes ptr and count to FreeSessionListeners.
    /// </summary>
    internal static void FillSessionListeners(SessionAllocator* allocator, fit.SessionMesgListener** ptr, ulong count)
    {
        FreeSessionListeners((SessionPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base through ViewLapStorage; the alternative below uses WrapLapStorage.
    /// </summary>
    internal static SessionContainerBase* SessionContainer(SessionVector* vector)
    {
        SessionContainerBase* result = ViewLapStorage((SessionStorage*)vector);
        return result;
    }

    internal static SessionContainerBase* SessionContainerAlt(SessionVector* vector)
    {
        SessionContainerBase* result = WrapLapStorage((SessionStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans every iterator on the session vector's container base.
    /// </summary>
    internal static void ReleaseSessionContainer(SessionVector* vector)
    {
        OrphanAllIterators((_Container_base12*)SessionContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginSessionIterator(SessionVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)SessionContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 6 with count 7 gives 9. If SessionMaxCount were 8, then 8 minus 3 is 5, which is
    /// below 6, so the result is count, 7.
    /// </summary>
    internal static ulong GrowSessionCapacity(SlotIota* data, ulong count)
    {
        ulong capacity = CountSessionEntries(data);
        long grown;
        if (SessionMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// Slots from first to last go to DestroySessionListeners with the allocator from
    /// SessionAllocatorOf.
    /// </summary>
    internal static void AssignSessionRange(SlotIota* data, fit.SessionMesgListener** first, fit.SessionMesgListener** last)
    {
        DestroySessionListeners(first, last, SessionAllocatorOf((SessionVector*)data));
    }

    /// <summary>
    /// Upper bound used by GrowSessionCapacity.
    /// </summary>
    internal static ulong SessionMaxCount(SlotIota* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadSessionListSize(GetSessionListView((SessionVector*)data), nil);
        return result;
    }

    internal static ulong SessionCount(SlotIota* data)
    {
        // Stored pointers 80 bytes apart give 10 session listener pointers.
        ulong result = (ulong)(*(long*)SessionLastSlot((SessionVector*)data) - *(long*)SessionFirstSlot((SessionVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Activity storage viewed as its allocator; no copy is made.
    /// </summary>
    internal static ActivityAllocator* AsActivityStorage(ActivityStorage* storage)
    {
        ActivityAllocator* result = (ActivityAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Pure forwarding to FreeActivityListeners after retyping the allocator.
    /// </summary>
    internal static void FillActivityListeners(ActivityAllocator* allocator, fit.ActivityMesgListener** ptr, ulong count)
    {
        FreeActivityListeners((ActivityPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// ViewSessionStorage yields the base used by BeginActivityIterator.
    /// </summary>
    internal static ActivityContainerBase* ActivityContainer(ActivityVector* vector)
    {
        ActivityContainerBase* result = ViewSessionStorage((ActivityStorage*)vector);
        return result;
    }

    /// <summary>
    /// WrapSessionStorage yields the base used when orphaning.
    /// </summary>
    internal static ActivityContainerBase* ActivityContainerAlt(ActivityVector* vector)
    {
        ActivityContainerBase* result = WrapSessionStorage((ActivityStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches iterators of the activity vector before its memory is released or replaced.
    /// </summary>
    internal static void ReleaseActivityContainer(ActivityVector* vector)
    {
        OrphanAllIterators((_Container_base12*)ActivityContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginActivityIterator(ActivityVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)ActivityContainer(vector));
        return result;
    }

    /// <summary>
    /// The same half-again growth applies: a value of 1 with count 1 stays 1, because half of 1
    /// truncates to 0.
    /// </summary>
    internal static ulong GrowActivityCapacity(ActivityVectorData* data, ulong count)
    {
        ulong capacity = CountActivityEntries(data);
        long grown;
        if (ActivityMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyActivityListeners receives first, last and the allocator from ActivityAllocatorOf at
    /// the same address.
    /// </summary>
    internal static void AssignActivityRange(ActivityVectorData* data, fit.ActivityMesgListener** first, fit.ActivityMesgListener** last)
    {
        DestroyActivityListeners(first, last, ActivityAllocatorOf((ActivityVector*)data));
    }

    /// <summary>
    /// Maximum from ReadActivityListSize over the list view.
    /// </summary>
    internal static ulong ActivityMaxCount(ActivityVectorData* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadActivityListSize(GetActivityListView((ActivityVector*)data), nil);
        return result;
    }

    internal static ulong ActivityCount(ActivityVectorData* data)
    {
        // Byte difference over 8 gives the number of activity listener pointers.
        ulong result = (ulong)(*(long*)ActivityLastSlot((ActivityVector*)data) - *(long*)ActivityFirstSlot((ActivityVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Goal storage reinterpreted as the goal allocator.
    /// </summary>
    internal static GoalAllocator* AsGoalStorage(GoalStorage* storage)
    {
        GoalAllocator* result = (GoalAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards to FreeGoalListeners through the pointer-allocator view.
    /// </summary>
    internal static void FillGoalListeners(GoalAllocator* allocator, fit.GoalMesgListener** ptr, ulong count)
    {
        FreeGoalListeners((GoalPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Base for iteration through ViewActivityStorage.
    /// </summary>
    internal static GoalContainerBase* GoalContainer(GoalVector* vector)
    {
        GoalContainerBase* result = ViewActivityStorage((GoalStorage*)vector);
        return result;
    }

    /// <summary>
    /// Base for orphaning through WrapActivityStorage.
    /// </summary>
    internal static GoalContainerBase* GoalContainerAlt(GoalVector* vector)
    {
        GoalContainerBase* result = WrapActivityStorage((GoalStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans all iterators on the goal vector's container.
    /// </summary>
    internal static void ReleaseGoalContainer(GoalVector* vector)
    {
        OrphanAllIterators((_Container_base12*)GoalContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginGoalIterator(GoalVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)GoalContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 20 with count 21 gives 30 when GoalMaxCount allows it; a maximum of 25 gives 25
    /// minus 10, which is 15, below 20, so the result is 21.
    /// </summary>
    internal static ulong GrowGoalCapacity(RecordNu* data, ulong count)
    {
        ulong capacity = CountGoalEntries(data);
        long grown;
        if (GoalMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyGoalListeners does the work over the slots from first to last.
    /// </summary>
    internal static void AssignGoalRange(RecordNu* data, fit.GoalMesgListener** first, fit.GoalMesgListener** last)
    {
        DestroyGoalListeners(first, last, GoalAllocatorOf((GoalVector*)data));
    }

    /// <summary>
    /// Maximum goal element count through ReadGoalListSize.
    /// </summary>
    internal static ulong GoalMaxCount(RecordNu* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadGoalListSize(GetGoalListView((GoalVector*)data), nil);
        return result;
    }

    internal static ulong GoalCount(RecordNu* data)
    {
        // Count of 8-byte slots between the stored first and last pointers.
        ulong result = (ulong)(*(long*)GoalLastSlot((GoalVector*)data) - *(long*)GoalFirstSlot((GoalVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// MET zone storage cast to its allocator at the same address.
    /// </summary>
    internal static MetZoneAllocator* AsMetZoneStorage(MetZoneStorage* storage)
    {
        MetZoneAllocator* result = (MetZoneAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Passes ptr and count unchanged to FreeMetZoneListeners.
    /// </summary>
    internal static void FillMetZoneListeners(MetZoneAllocator* allocator, fit.MetZoneMesgListener** ptr, ulong count)
    {
        FreeMetZoneListeners((MetZonePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base comes from ViewGoalStorage.
    /// </summary>
    internal static MetZoneContainerBase* MetZoneContainer(MetZoneVector* vector)
    {
        MetZoneContainerBase* result = ViewGoalStorage((MetZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base comes from WrapGoalStorage.
    /// </summary>
    internal static MetZoneContainerBase* MetZoneContainerAlt(MetZoneVector* vector)
    {
        MetZoneContainerBase* result = WrapGoalStorage((MetZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Call before the MET zone vector's buffer changes.
    /// </summary>
    internal static void ReleaseMetZoneContainer(MetZoneVector* vector)
    {
        OrphanAllIterators((_Container_base12*)MetZoneContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginMetZoneIterator(MetZoneVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)MetZoneContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 3 with count 3 gives 4, since 3 plus 1 is 4 and 4 is not below 3.
    /// </summary>
    internal static ulong GrowMetZoneCapacity(SlotAlpha* data, ulong count)
    {
        ulong capacity = CountMetZoneEntries(data);
        long grown;
        if (MetZoneMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// Slots from first to last and the allocator from MetZoneAllocatorOf go to
    /// DestroyMetZoneListeners.
    /// </summary>
    internal static void AssignMetZoneRange(SlotAlpha* data, fit.MetZoneMesgListener** first, fit.MetZoneMesgListener** last)
    {
        DestroyMetZoneListeners(first, last, MetZoneAllocatorOf((MetZoneVector*)data));
    }

    /// <summary>
    /// Upper bound for the MET zone growth rule.
    /// </summary>
    internal static ulong MetZoneMaxCount(SlotAlpha* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadMetZoneListSize(GetMetZoneListView((MetZoneVector*)data), nil);
        return result;
    }

    internal static ulong MetZoneCount(SlotAlpha* data)
    {
        // Equal stored pointers give 0; each 8 bytes of gap adds one element.
        ulong result = (ulong)(*(long*)MetZoneLastSlot((MetZoneVector*)data) - *(long*)MetZoneFirstSlot((MetZoneVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Power zone storage reinterpreted as its allocator.
    /// </summary>
    internal static PowerZoneAllocator* AsPowerZoneStorage(PowerZoneStorage* storage)
    {
        PowerZoneAllocator* result = (PowerZoneAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards to FreePowerZoneListeners through the pointer-allocator view.
    /// </summary>
    internal static void FillPowerZoneListeners(PowerZoneAllocator* allocator, fit.PowerZoneMesgListener** ptr, ulong count)
    {
        FreePowerZoneListeners((PowerZonePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewMetZoneStorage.
    /// </summary>
    internal static PowerZoneContainerBase* PowerZoneContainer(PowerZoneVector* vector)
    {
        PowerZoneContainerBase* result = ViewMetZoneStorage((PowerZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapMetZoneStorage.
    /// </summary>
    internal static PowerZoneContainerBase* PowerZoneContainerAlt(PowerZoneVector* vector)
    {
        PowerZoneContainerBase* result = WrapMetZoneStorage((PowerZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches every iterator registered on the power zone vector.
    /// </summary>
    internal static void ReleasePowerZoneContainer(PowerZoneVector* vector)
    {
        OrphanAllIterators((_Container_base12*)PowerZoneContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginPowerZoneIterator(PowerZoneVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)PowerZoneContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 12 with count 13 gives 18; with count 30 the clamp returns 30.
    /// </summary>
    internal static ulong GrowPowerZoneCapacity(SlotEpsilon* data, ulong count)
    {
        ulong capacity = CountPowerZoneEntries(data);
        long grown;
        if (PowerZoneMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyPowerZoneListeners receives the slot range and the allocator from
    /// PowerZoneAllocatorOf.
    /// </summary>
    internal static void AssignPowerZoneRange(SlotEpsilon* data, fit.PowerZoneMesgListener** first, fit.PowerZoneMesgListener** last)
    {
        DestroyPowerZoneListeners(first, last, PowerZoneAllocatorOf((PowerZoneVector*)data));
    }

    /// <summary>
    /// Maximum count read through ReadPowerZoneListSize.
    /// </summary>
    internal static ulong PowerZoneMaxCount(SlotEpsilon* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadPowerZoneListSize(GetPowerZoneListView((PowerZoneVector*)data), nil);
        return result;
    }

    internal static ulong PowerZoneCount(SlotEpsilon* data)
    {
        // Pointer gap shifted by 3 gives the power zone element count.
        ulong result = (ulong)(*(long*)PowerZoneLastSlot((PowerZoneVector*)data) - *(long*)PowerZoneFirstSlot((PowerZoneVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Cadence zone storage viewed as its allocator.
    /// </summary>
    internal static CadenceZoneAllocator* AsCadenceZoneStorage(CadenceZoneStorage* storage)
    {
        CadenceZoneAllocator* result = (CadenceZoneAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards ptr and count to FreeCadenceZoneListeners.
    /// </summary>
    internal static void FillCadenceZoneListeners(CadenceZoneAllocator* allocator, fit.CadenceZoneMesgListener** ptr, ulong count)
    {
        FreeCadenceZoneListeners((CadenceZonePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewPowerZoneStorage.
    /// </summary>
    internal static CadenceZoneContainerBase* CadenceZoneContainer(CadenceZoneVector* vector)
    {
        CadenceZoneContainerBase* result = ViewPowerZoneStorage((CadenceZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapPowerZoneStorage.
    /// </summary>
    internal static CadenceZoneContainerBase* CadenceZoneContainerAlt(CadenceZoneVector* vector)
    {
        CadenceZoneContainerBase* result = WrapPowerZoneStorage((CadenceZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans the cadence zone vector's iterators before its storage is released.
    /// </summary>
    internal static void ReleaseCadenceZoneContainer(CadenceZoneVector* vector)
    {
        OrphanAllIterators((_Container_base12*)CadenceZoneContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginCadenceZoneIterator(CadenceZoneVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)CadenceZoneContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 5 with count 6 gives 7, since 5 plus 2 is 7, which is above 6.
    /// </summary>
    internal static ulong GrowCadenceZoneCapacity(CadenceZoneVectorData* data, ulong count)
    {
        ulong capacity = CountCadenceZoneEntries(data);
        long grown;
        if (CadenceZoneMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyCadenceZoneListeners handles the slots from first to last.
    /// </summary>
    internal static void AssignCadenceZoneRange(CadenceZoneVectorData* data, fit.CadenceZoneMesgListener** first, fit.CadenceZoneMesgListener** last)
    {
        DestroyCadenceZoneListeners(first, last, CadenceZoneAllocatorOf((CadenceZoneVector*)data));
    }

    /// <summary>
    /// Upper bound for GrowCadenceZoneCapacity.
    /// </summary>
    internal static ulong CadenceZoneMaxCount(CadenceZoneVectorData* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadCadenceZoneListSize(GetCadenceZoneListView((CadenceZoneVector*)data), nil);
        return result;
    }

    internal static ulong CadenceZoneCount(CadenceZoneVectorData* data)
    {
        // Number of 8-byte listener pointers between the stored first and last pointers.
        ulong result = (ulong)(*(long*)CadenceZoneLastSlot((CadenceZoneVector*)data) - *(long*)CadenceZoneFirstSlot((CadenceZoneVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Speed zone storage reinterpreted as its allocator.
    /// </summary>
    internal static SpeedZoneAllocator* AsSpeedZoneStorage(SpeedZoneStorage* storage)
    {
        SpeedZoneAllocator* result = (SpeedZoneAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards to FreeSpeedZoneListeners after retyping the allocator.
    /// </summary>
    internal static void FillSpeedZoneListeners(SpeedZoneAllocator* allocator, fit.SpeedZoneMesgListener** ptr, ulong count)
    {
        FreeSpeedZoneListeners((SpeedZonePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewCadenceZoneStorage.
    /// </summary>
    internal static SpeedZoneContainerBase* SpeedZoneContainer(SpeedZoneVector* vector)
    {
        SpeedZoneContainerBase* result = ViewCadenceZoneStorage((SpeedZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapCadenceZoneStorage.
    /// </summary>
    internal static SpeedZoneContainerBase* SpeedZoneContainerAlt(SpeedZoneVector* vector)
    {
        SpeedZoneContainerBase* result = WrapCadenceZoneStorage((SpeedZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches all iterators of the speed zone vector.
    /// </summary>
    internal static void ReleaseSpeedZoneContainer(SpeedZoneVector* vector)
    {
        OrphanAllIterators((_Container_base12*)SpeedZoneContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginSpeedZoneIterator(SpeedZoneVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)SpeedZoneContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 8 with count 9 gives 12 when SpeedZoneMaxCount is large; a maximum of 10 gives 10
    /// minus 4, which is 6, below 8, so the result is 9.
    /// </summary>
    internal static ulong GrowSpeedZoneCapacity(SlotMu* data, ulong count)
    {
        ulong capacity = CountSpeedZoneEntries(data);
        long grown;
        if (SpeedZoneMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// For this kind the slots go to DestroySpeedZoneRange rather than a Destroy…Listeners routine,
    /// with the allocator from SpeedZoneAllocatorOf.
    /// </summary>
    internal static void AssignSpeedZoneRange(SlotMu* data, fit.SpeedZoneMesgListener** first, fit.SpeedZoneMesgListener** last)
    {
        DestroySpeedZoneRange(first, last, SpeedZoneAllocatorOf((SpeedZoneVector*)data));
    }

    /// <summary>
    /// Maximum speed zone count through ReadSpeedZoneListSize.
    /// </summary>
    internal static ulong SpeedZoneMaxCount(SlotMu* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadSpeedZoneListSize(GetSpeedZoneListView((SpeedZoneVector*)data), nil);
        return result;
    }

    internal static ulong SpeedZoneCount(SlotMu* data)
    {
        // Stored pointers 32 bytes apart give 4 elements.
        ulong result = (ulong)(*(long*)SpeedZoneLastSlot((SpeedZoneVector*)data) - *(long*)SpeedZoneFirstSlot((SpeedZoneVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Heart-rate zone storage cast to its allocator at the same address.
    /// </summary>
    internal static HrZoneAllocator* AsHrZoneStorage(HrZoneStorage* storage)
    {
        HrZoneAllocator* result = (HrZoneAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards ptr and count to FreeHrZoneListeners.
    /// </summary>
    internal static void FillHrZoneListeners(HrZoneAllocator* allocator, fit.HrZoneMesgListener** ptr, ulong count)
    {
        FreeHrZoneListeners((HrZonePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewSpeedZoneStorage.
    /// </summary>
    internal static HrZoneContainerBase* HrZoneContainer(HrZoneVector* vector)
    {
        HrZoneContainerBase* result = ViewSpeedZoneStorage((HrZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapSpeedZoneStorage.
    /// </summary>
    internal static HrZoneContainerBase* HrZoneContainerAlt(HrZoneVector* vector)
    {
        HrZoneContainerBase* result = WrapSpeedZoneStorage((HrZoneStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans iterators before the heart-rate zone buffer changes.
    /// </summary>
    internal static void ReleaseHrZoneContainer(HrZoneVector* vector)
    {
        OrphanAllIterators((_Container_base12*)HrZoneContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginHrZoneIterator(HrZoneVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)HrZoneContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 0 always yields count, because growth by half leaves 0.
    /// </summary>
    internal static ulong GrowHrZoneCapacity(RecordXi* data, ulong count)
    {
        ulong capacity = CountHrZoneEntries(data);
        long grown;
        if (HrZoneMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyHrZoneRange receives the slots from first to last and the allocator from
    /// HrZoneAllocatorOf.
    /// </summary>
    internal static void AssignHrZoneRange(RecordXi* data, fit.HrZoneMesgListener** first, fit.HrZoneMesgListener** last)
    {
        DestroyHrZoneRange(first, last, HrZoneAllocatorOf((HrZoneVector*)data));
    }

    /// <summary>
    /// Upper bound for heart-rate zone growth.
    /// </summary>
    internal static ulong HrZoneMaxCount(RecordXi* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadHrZoneListSize(GetHrZoneListView((HrZoneVector*)data), nil);
        return result;
    }

    internal static ulong HrZoneCount(RecordXi* data)
    {
        // Byte gap over 8 gives the heart-rate zone element count.
        ulong result = (ulong)(*(long*)HrZoneLastSlot((HrZoneVector*)data) - *(long*)HrZoneFirstSlot((HrZoneVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Sport storage viewed as its allocator.
    /// </summary>
    internal static SportAllocator* AsSportStorage(SportStorage* storage)
    {
        SportAllocator* result = (SportAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards to FreeSportListeners through the pointer-allocator view.
    /// </summary>
    internal static void FillSportListeners(SportAllocator* allocator, fit.SportMesgListener** ptr, ulong count)
    {
        FreeSportListeners((SportPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewHrZoneStorage.
    /// </summary>
    internal static SportContainerBase* SportContainer(SportVector* vector)
    {
        SportContainerBase* result = ViewHrZoneStorage((SportStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapHrZoneStorage.
    /// </summary>
    internal static SportContainerBase* SportContainerAlt(SportVector* vector)
    {
        SportContainerBase* result = WrapHrZoneStorage((SportStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches all sport vector iterators.
    /// </summary>
    internal static void ReleaseSportContainer(SportVector* vector)
    {
        OrphanAllIterators((_Container_base12*)SportContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginSportIterator(SportVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)SportContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 16 with count 17 gives 24.
    /// </summary>
    internal static ulong GrowSportCapacity(SlotNu* data, ulong count)
    {
        ulong capacity = CountSportEntries(data);
        long grown;
        if (SportMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroySportRange handles the slot range with the allocator from SportAllocatorOf.
    /// </summary>
    internal static void AssignSportRange(SlotNu* data, fit.SportMesgListener** first, fit.SportMesgListener** last)
    {
        DestroySportRange(first, last, SportAllocatorOf((SportVector*)data));
    }

    /// <summary>
    /// Maximum sport count from ReadSportListSize.
    /// </summary>
    internal static ulong SportMaxCount(SlotNu* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadSportListSize(GetSportListView((SportVector*)data), nil);
        return result;
    }

    internal static ulong SportCount(SlotNu* data)
    {
        // Stored pointers 8 bytes apart give 1 element.
        ulong result = (ulong)(*(long*)SportLastSlot((SportVector*)data) - *(long*)SportFirstSlot((SportVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Zones-target storage cast to its allocator.
    /// </summary>
    internal static ZonesTargetAllocator* AsZonesTargetStorage(ZonesTargetStorage* storage)
    {
        ZonesTargetAllocator* result = (ZonesTargetAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards ptr and count to FreeZonesTargetListeners.
    /// </summary>
    internal static void FillZonesTargetListeners(ZonesTargetAllocator* allocator, fit.ZonesTargetMesgListener** ptr, ulong count)
    {
        FreeZonesTargetListeners((ZonesTargetPointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewSportStorage.
    /// </summary>
    internal static ZonesTargetContainerBase* ZonesTargetContainer(ZonesTargetVector* vector)
    {
        ZonesTargetContainerBase* result = ViewSportStorage((ZonesTargetStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapSportStorage.
    /// </summary>
    internal static ZonesTargetContainerBase* ZonesTargetContainerAlt(ZonesTargetVector* vector)
    {
        ZonesTargetContainerBase* result = WrapSportStorage((ZonesTargetStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans the zones-target vector's iterators before its storage is released.
    /// </summary>
    internal static void ReleaseZonesTargetContainer(ZonesTargetVector* vector)
    {
        OrphanAllIterators((_Container_base12*)ZonesTargetContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginZonesTargetIterator(ZonesTargetVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)ZonesTargetContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 11 with count 12 gives 16, since 11 plus 5 is 16.
    /// </summary>
    internal static ulong GrowZonesTargetCapacity(SlotTau* data, ulong count)
    {
        ulong capacity = CountZonesTargetEntries(data);
        long grown;
        if (ZonesTargetMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyZonesTargetRange receives the slots from first to last and the allocator.
    /// </summary>
    internal static void AssignZonesTargetRange(SlotTau* data, fit.ZonesTargetMesgListener** first, fit.ZonesTargetMesgListener** last)
    {
        DestroyZonesTargetRange(first, last, ZonesTargetAllocatorOf((ZonesTargetVector*)data));
    }

    /// <summary>
    /// Upper bound for zones-target growth.
    /// </summary>
    internal static ulong ZonesTargetMaxCount(SlotTau* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadZonesTargetListSize(GetZonesTargetListView((ZonesTargetVector*)data), nil);
        return result;
    }

    internal static ulong ZonesTargetCount(SlotTau* data)
    {
        // Pointer gap shifted by 3 gives the element count.
        ulong result = (ulong)(*(long*)ZonesTargetLastSlot((ZonesTargetVector*)data) - *(long*)ZonesTargetFirstSlot((ZonesTargetVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Bike profile storage viewed as its allocator.
    /// </summary>
    internal static BikeProfileAllocator* AsBikeProfileStorage(BikeProfileStorage* storage)
    {
        BikeProfileAllocator* result = (BikeProfileAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards to FreeBikeProfileListeners after retyping the allocator.
    /// </summary>
    internal static void FillBikeProfileListeners(BikeProfileAllocator* allocator, fit.BikeProfileMesgListener** ptr, ulong count)
    {
        FreeBikeProfileListeners((BikeProfilePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewZonesTargetStorage.
    /// </summary>
    internal static BikeProfileContainerBase* BikeProfileContainer(BikeProfileVector* vector)
    {
        BikeProfileContainerBase* result = ViewZonesTargetStorage((BikeProfileStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapZonesTargetStorage.
    /// </summary>
    internal static BikeProfileContainerBase* BikeProfileContainerAlt(BikeProfileVector* vector)
    {
        BikeProfileContainerBase* result = WrapZonesTargetStorage((BikeProfileStorage*)vector);
        return result;
    }

    /// <summary>
    /// Detaches bike profile vector iterators.
    /// </summary>
    internal static void ReleaseBikeProfileContainer(BikeProfileVector* vector)
    {
        OrphanAllIterators((_Container_base12*)BikeProfileContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginBikeProfileIterator(BikeProfileVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)BikeProfileContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 30 with count 31 gives 45 when the maximum allows it.
    /// </summary>
    internal static ulong GrowBikeProfileCapacity(BikeProfileVectorData* data, ulong count)
    {
        ulong capacity = CountBikeProfileEntries(data);
        long grown;
        if (BikeProfileMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroyBikeProfileRange handles the slots from first to last.
    /// </summary>
    internal static void AssignBikeProfileRange(BikeProfileVectorData* data, fit.BikeProfileMesgListener** first, fit.BikeProfileMesgListener** last)
    {
        DestroyBikeProfileRange(first, last, BikeProfileAllocatorOf((BikeProfileVector*)data));
    }

    /// <summary>
    /// Maximum bike profile count through ReadBikeProfileListSize.
    /// </summary>
    internal static ulong BikeProfileMaxCount(BikeProfileVectorData* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadBikeProfileListSize(GetBikeProfileListView((BikeProfileVector*)data), nil);
        return result;
    }

    internal static ulong BikeProfileCount(BikeProfileVectorData* data)
    {
        // Stored pointers 56 bytes apart give 7 elements.
        ulong result = (ulong)(*(long*)BikeProfileLastSlot((BikeProfileVector*)data) - *(long*)BikeProfileFirstSlot((BikeProfileVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// SDM profile storage cast to its allocator.
    /// </summary>
    internal static SdmProfileAllocator* AsSdmProfileStorage(SdmProfileStorage* storage)
    {
        SdmProfileAllocator* result = (SdmProfileAllocator*)storage;
        return result;
    }

    /// <summary>
    /// Forwards ptr and count to FreeSdmProfileListeners.
    /// </summary>
    internal static void FillSdmProfileListeners(SdmProfileAllocator* allocator, fit.SdmProfileMesgListener** ptr, ulong count)
    {
        FreeSdmProfileListeners((SdmProfilePointerAllocator*)allocator, ptr, count);
    }

    /// <summary>
    /// Iteration base from ViewBikeProfileStorage.
    /// </summary>
    internal static SdmProfileContainerBase* SdmProfileContainer(SdmProfileVector* vector)
    {
        SdmProfileContainerBase* result = ViewBikeProfileStorage((SdmProfileStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphaning base from WrapBikeProfileStorage.
    /// </summary>
    internal static SdmProfileContainerBase* SdmProfileContainerAlt(SdmProfileVector* vector)
    {
        SdmProfileContainerBase* result = WrapBikeProfileStorage((SdmProfileStorage*)vector);
        return result;
    }

    /// <summary>
    /// Orphans the SDM profile vector's iterators.
    /// </summary>
    internal static void ReleaseSdmProfileContainer(SdmProfileVector* vector)
    {
        OrphanAllIterators((_Container_base12*)SdmProfileContainerAlt(vector));
    }

    internal static _Iterator_base12** BeginSdmProfileIterator(SdmProfileVector* vector)
    {
        _Iterator_base12** result = FirstIteratorSlot((_Container_base12*)SdmProfileContainer(vector));
        return result;
    }

    /// <summary>
    /// A value of 2 with count 2 gives 3.
    /// </summary>
    internal static ulong GrowSdmProfileCapacity(SlotTheta* data, ulong count)
    {
        ulong capacity = CountSdmProfileEntries(data);
        long grown;
        if (SdmProfileMaxCount(data) - capacity / 2ul < capacity)
        {
            grown = 0L;
        }
        else
        {
            grown = (long)(capacity + capacity / 2ul);
        }
        capacity = (ulong)grown;
        if (capacity < count)
        {
            capacity = count;
        }
        return capacity;
    }

    /// <summary>
    /// DestroySdmProfileRange receives the slot range and the allocator from SdmProfileAllocatorOf.
    /// </summary>
    internal static void AssignSdmProfileRange(SlotTheta* data, fit.SdmProfileMesgListener** first, fit.SdmProfileMesgListener** last)
    {
        DestroySdmProfileRange(first, last, SdmProfileAllocatorOf((SdmProfileVector*)data));
    }

    /// <summary>
    /// Upper bound for SDM profile growth.
    /// </summary>
    internal static ulong SdmProfileMaxCount(SlotTheta* data)
    {
        NilSentinel nil = default(NilSentinel);
        ulong result = ReadSdmProfileListSize(GetSdmProfileListView((SdmProfileVector*)data), nil);
        return result;
    }

    internal static ulong SdmProfileCount(SlotTheta* data)
    {
        // Byte gap over 8 gives the SDM profile element count.
        ulong result = (ulong)(*(long*)SdmProfileLastSlot((SdmProfileVector*)data) - *(long*)SdmProfileFirstSlot((SdmProfileVector*)data) >> 3);
        return result;
    }

    /// <summary>
    /// Same-address cast from HRM profile storage to its allocator type; no other HRM profile
    /// helper appears here.
    /// </summary>
    internal static HrmProfileAllocator* AsFinalStorage(HrmProfileStorage* storage)
    {
        HrmProfileAllocator* result = (HrmProfileAllocator*)storage;
        return result;
    }
}
