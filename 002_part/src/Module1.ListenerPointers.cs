#pragma warning disable 108


internal partial class Module1
{
    /// <summary>
    /// Returns h unchanged and never reads or compares source, so the result cannot depend on it,
    /// and a null h comes back as null. Example: h at address A with any source gives A. Each
    /// helper in this family returns the same AllocatorHandleBase pointer type, so results for
    /// different source kinds can be held in one variable.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForMesgCapabilitiesPointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.MesgCapabilitiesPointerAllocator* source)
    {
        // Nothing is dereferenced, so h may point at memory that is not yet set up when it passes
        // through here.
        return h;
    }
    
    /// <summary>
    /// Same identity rule as the other ReturnAllocatorHandleFor overloads. Only the type of the ignored
    /// source argument differs, and that type selects the overload.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForFileCapabilitiesPointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.FileCapabilitiesPointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// Identity on h for a CapabilitiesPointerAllocator source; the two pointers are never checked
    /// against each other, so a handle from an unrelated allocator is returned just the same.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForCapabilitiesPointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.CapabilitiesPointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// The same pass-through of h, selected by a SlaveDevicePointerAllocator source pointer that
    /// the body never uses.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForSlaveDevicePointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.SlaveDevicePointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// Software variant: h goes in and comes out with no cast or offset applied.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForSoftwarePointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.SoftwarePointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// Here the source is a CapabilitiesVector rather than a pointer allocator type, yet the result
    /// is still h as given; no element or size of the vector is looked at.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForCapabilitiesVector(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.CapabilitiesVector* source)
    {
        return h;
    }
    
    /// <summary>
    /// FileCapabilitiesVector counterpart of the previous helper; a null vector pointer has no
    /// effect on the returned handle.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForFileCapabilitiesVector(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.FileCapabilitiesVector* source)
    {
        return h;
    }
    
    /// <summary>
    /// Mesg variant; h is returned without being tied to the MesgPointerAllocator argument in any
    /// way.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForMesgPointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.MesgPointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// For a MesgDefinitionPointerAllocator source, the handle also passes through unchanged.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForMesgDefinitionPointerAllocator(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.MesgDefinitionPointerAllocator* source)
    {
        return h;
    }
    
    /// <summary>
    /// Takes the AllocatorBase type itself as the source, so a caller holding only that base type
    /// can use it; the result is still exactly h.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForAllocatorBase(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.AllocatorBase* source)
    {
        return h;
    }
    
    /// <summary>
    /// RecordAllocatorBase variant; like the others, the body returns h and never dereferences
    /// either pointer.
    /// </summary>
    internal unsafe static NativeBlocks.AllocatorHandleBase* ReturnAllocatorHandleForRecordAllocatorBase(NativeBlocks.AllocatorHandleBase* h, NativeBlocks.RecordAllocatorBase* source)
    {
        return h;
    }
    
    /// <summary>
    /// Returns the pointer-to-pointer _Val as given. The AllocTag symptr is taken by value and
    /// never read, so its contents have no effect. Example: a slot address S yields S, and a null
    /// _Val yields null without any listener being touched.
    /// </summary>
    internal unsafe static fit.PadMesgListener** ReturnPadListenerPointer(fit.PadMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        // Only the slot address goes into h; the PadMesgListener that the slot refers to is
        // neither read nor copied.
        fit.PadMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Calls PassThroughPadListener on _Arg and gives its result, with allocator _Al and
    /// destination slot _Ptr, to AllocateAndCopyPadPointer. This method checks neither null nor
    /// range, so whatever the three pointers hold reaches those calls unchanged.
    /// </summary>
    internal unsafe static void ConstructPadListenerPointer(NativeBlocks.PadPointerAllocator* _Al, fit.PadMesgListener** _Ptr, fit.PadMesgListener** _Arg)
    {
        // The pass-through call is evaluated as the third argument, so it finishes before
        // AllocateAndCopyPadPointer starts; _Al and _Ptr are handed on as they are.
        AllocateAndCopyPadPointer(_Al, _Ptr, PassThroughPadListener(_Arg));
    }
    
    /// <summary>
    /// MemoGlob twin of ReturnPadListenerPointer: the result is the slot address in _Val, and
    /// symptr plays no part.
    /// </summary>
    internal unsafe static fit.MemoGlobMesgListener** ReturnMemoGlobListenerPointer(fit.MemoGlobMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MemoGlobMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Sends _Arg through PassThroughMemoGlobListener, then gives that result to
    /// AllocateAndCopyMemoGlobPointer along with _Al and _Ptr. The allocator must be typed
    /// MemoGlobPointerAllocator: C# has no implicit conversion between unrelated pointer types, so
    /// an allocator of another kind is not accepted without an explicit cast.
    /// </summary>
    internal unsafe static void ConstructMemoGlobListenerPointer(NativeBlocks.MemoGlobPointerAllocator* _Al, fit.MemoGlobMesgListener** _Ptr, fit.MemoGlobMesgListener** _Arg)
    {
        AllocateAndCopyMemoGlobPointer(_Al, _Ptr, PassThroughMemoGlobListener(_Arg));
    }
    
    /// <summary>
    /// Returns the Monitoring listener slot address unchanged; nothing is read through _Val.
    /// </summary>
    internal unsafe static fit.MonitoringMesgListener** ReturnMonitoringListenerPointer(fit.MonitoringMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MonitoringMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// The same route as the other Construct helpers, for Monitoring: _Arg goes through
    /// PassThroughMonitoringListener, and its result, _Al and _Ptr go to
    /// AllocateAndCopyMonitoringPointer.
    /// </summary>
    internal unsafe static void ConstructMonitoringListenerPointer(NativeBlocks.MonitoringPointerAllocator* _Al, fit.MonitoringMesgListener** _Ptr, fit.MonitoringMesgListener** _Arg)
    {
        AllocateAndCopyMonitoringPointer(_Al, _Ptr, PassThroughMonitoringListener(_Arg));
    }
    
    /// <summary>
    /// Identity on a MonitoringInfo slot; symptr plays no part in the result.
    /// </summary>
    internal unsafe static fit.MonitoringInfoMesgListener** ReturnMonitoringInfoListenerPointer(fit.MonitoringInfoMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MonitoringInfoMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// MonitoringInfo is a separate kind from Monitoring, with its own allocator, listener and
    /// helper types, so a Monitoring allocator does not fit this signature.
    /// </summary>
    internal unsafe static void ConstructMonitoringInfoListenerPointer(NativeBlocks.MonitoringInfoPointerAllocator* _Al, fit.MonitoringInfoMesgListener** _Ptr, fit.MonitoringInfoMesgListener** _Arg)
    {
        AllocateAndCopyMonitoringInfoPointer(_Al, _Ptr, PassThroughMonitoringInfoListener(_Arg));
    }
    
    /// <summary>
    /// Identity on a BloodPressure listener slot; symptr is discarded.
    /// </summary>
    internal unsafe static fit.BloodPressureMesgListener** ReturnBloodPressureListenerPointer(fit.BloodPressureMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.BloodPressureMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// In this BloodPressure helper, AllocateAndCopyBloodPressurePointer receives the result of the
    /// pass-through call as its source, not _Arg itself.
    /// </summary>
    internal unsafe static void ConstructBloodPressureListenerPointer(NativeBlocks.BloodPressurePointerAllocator* _Al, fit.BloodPressureMesgListener** _Ptr, fit.BloodPressureMesgListener** _Arg)
    {
        AllocateAndCopyBloodPressurePointer(_Al, _Ptr, PassThroughBloodPressureListener(_Arg));
    }
    
    /// <summary>
    /// WeightScale slot address comes back as received.
    /// </summary>
    internal unsafe static fit.WeightScaleMesgListener** ReturnWeightScaleListenerPointer(fit.WeightScaleMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.WeightScaleMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Nothing is written through _Ptr in this method itself; any write into the slot can happen
    /// only inside AllocateAndCopyWeightScalePointer.
    /// </summary>
    internal unsafe static void ConstructWeightScaleListenerPointer(NativeBlocks.WeightScalePointerAllocator* _Al, fit.WeightScaleMesgListener** _Ptr, fit.WeightScaleMesgListener** _Arg)
    {
        AllocateAndCopyWeightScalePointer(_Al, _Ptr, PassThroughWeightScaleListener(_Arg));
    }
    
    /// <summary>
    /// Totals slot pointer passes straight through; two calls with the same _Val and different tags
    /// give the same result.
    /// </summary>
    internal unsafe static fit.TotalsMesgListener** ReturnTotalsListenerPointer(fit.TotalsMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.TotalsMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// _Al is handed on untouched, so the TotalsPointerAllocator the caller passes is exactly the
    /// one AllocateAndCopyTotalsPointer receives.
    /// </summary>
    internal unsafe static void ConstructTotalsListenerPointer(NativeBlocks.TotalsPointerAllocator* _Al, fit.TotalsMesgListener** _Ptr, fit.TotalsMesgListener** _Arg)
    {
        AllocateAndCopyTotalsPointer(_Al, _Ptr, PassThroughTotalsListener(_Arg));
    }
    
    /// <summary>
    /// Schedule slot identity.
    /// </summary>
    internal unsafe static fit.ScheduleMesgListener** ReturnScheduleListenerPointer(fit.ScheduleMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.ScheduleMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Schedule version of the construct helper, using the same order of steps: the pass-through
    /// call first, then AllocateAndCopySchedulePointer.
    /// </summary>
    internal unsafe static void ConstructScheduleListenerPointer(NativeBlocks.SchedulePointerAllocator* _Al, fit.ScheduleMesgListener** _Ptr, fit.ScheduleMesgListener** _Arg)
    {
        AllocateAndCopySchedulePointer(_Al, _Ptr, PassThroughScheduleListener(_Arg));
    }
    
    /// <summary>
    /// Returns the WorkoutStep slot address; a null _Val gives null.
    /// </summary>
    internal unsafe static fit.WorkoutStepMesgListener** ReturnWorkoutStepListenerPointer(fit.WorkoutStepMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.WorkoutStepMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// WorkoutStep and Workout, below, have distinct listener, allocator and helper types, so one
    /// construct call cannot serve both kinds.
    /// </summary>
    internal unsafe static void ConstructWorkoutStepListenerPointer(NativeBlocks.WorkoutStepPointerAllocator* _Al, fit.WorkoutStepMesgListener** _Ptr, fit.WorkoutStepMesgListener** _Arg)
    {
        AllocateAndCopyWorkoutStepPointer(_Al, _Ptr, PassThroughWorkoutStepListener(_Arg));
    }
    
    /// <summary>
    /// Workout slot identity; symptr is not read.
    /// </summary>
    internal unsafe static fit.WorkoutMesgListener** ReturnWorkoutListenerPointer(fit.WorkoutMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.WorkoutMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// The pass-through result, _Al and _Ptr go to AllocateAndCopyWorkoutPointer in the order the
    /// other helpers use: allocator first, destination slot second, source third.
    /// </summary>
    internal unsafe static void ConstructWorkoutListenerPointer(NativeBlocks.WorkoutPointerAllocator* _Al, fit.WorkoutMesgListener** _Ptr, fit.WorkoutMesgListener** _Arg)
    {
        AllocateAndCopyWorkoutPointer(_Al, _Ptr, PassThroughWorkoutListener(_Arg));
    }
    
    /// <summary>
    /// CoursePoint slot address is returned as is, and symptr is discarded.
    /// </summary>
    internal unsafe static fit.CoursePointMesgListener** ReturnCoursePointListenerPointer(fit.CoursePointMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.CoursePointMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// The allocator type here is CoursePointPointerAllocator, which differs from the
    /// CoursePointerAllocator used by the Course helper that follows; the two are easy to confuse
    /// at a call site.
    /// </summary>
    internal unsafe static void ConstructCoursePointListenerPointer(NativeBlocks.CoursePointPointerAllocator* _Al, fit.CoursePointMesgListener** _Ptr, fit.CoursePointMesgListener** _Arg)
    {
        AllocateAndCopyCoursePointPointer(_Al, _Ptr, PassThroughCoursePointListener(_Arg));
    }
    
    /// <summary>
    /// Course slot identity.
    /// </summary>
    internal unsafe static fit.CourseMesgListener** ReturnCourseListenerPointer(fit.CourseMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.CourseMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Course version, going through PassThroughCourseListener and AllocateAndCopyCoursePointer.
    /// </summary>
    internal unsafe static void ConstructCourseListenerPointer(NativeBlocks.CoursePointerAllocator* _Al, fit.CourseMesgListener** _Ptr, fit.CourseMesgListener** _Arg)
    {
        AllocateAndCopyCoursePointer(_Al, _Ptr, PassThroughCourseListener(_Arg));
    }
    
    /// <summary>
    /// Hrv slot pass-through; symptr is unused.
    /// </summary>
    internal unsafe static fit.HrvMesgListener** ReturnHrvListenerPointer(fit.HrvMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.HrvMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// This method returns nothing and throws away any value the inner call might produce, so
    /// callers see its effect only through _Ptr or _Al.
    /// </summary>
    internal unsafe static void ConstructHrvListenerPointer(NativeBlocks.HrvPointerAllocator* _Al, fit.HrvMesgListener** _Ptr, fit.HrvMesgListener** _Arg)
    {
        AllocateAndCopyHrvPointer(_Al, _Ptr, PassThroughHrvListener(_Arg));
    }
    
    /// <summary>
    /// DeviceInfo slot address comes back unchanged.
    /// </summary>
    internal unsafe static fit.DeviceInfoMesgListener** ReturnDeviceInfoListenerPointer(fit.DeviceInfoMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.DeviceInfoMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// DeviceInfo version, with the same routing as the other helpers built on PassThrough.
    /// </summary>
    internal unsafe static void ConstructDeviceInfoListenerPointer(NativeBlocks.DeviceInfoPointerAllocator* _Al, fit.DeviceInfoMesgListener** _Ptr, fit.DeviceInfoMesgListener** _Arg)
    {
        AllocateAndCopyDeviceInfoPointer(_Al, _Ptr, PassThroughDeviceInfoListener(_Arg));
    }
    
    /// <summary>
    /// Event slot address comes back unchanged.
    /// </summary>
    internal unsafe static fit.EventMesgListener** ReturnEventListenerPointer(fit.EventMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.EventMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// The pass-through runs once per call, so calling this twice with the same _Arg calls
    /// PassThroughEventListener twice.
    /// </summary>
    internal unsafe static void ConstructEventListenerPointer(NativeBlocks.EventPointerAllocator* _Al, fit.EventMesgListener** _Ptr, fit.EventMesgListener** _Arg)
    {
        AllocateAndCopyEventPointer(_Al, _Ptr, PassThroughEventListener(_Arg));
    }
    
    /// <summary>
    /// Record slot identity.
    /// </summary>
    internal unsafe static fit.RecordMesgListener** ReturnRecordListenerPointer(fit.RecordMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.RecordMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// RecordPointerAllocator is a type of its own, separate from the RecordAllocatorBase taken by
    /// ReturnAllocatorHandleForRecordAllocatorBase.
    /// </summary>
    internal unsafe static void ConstructRecordListenerPointer(NativeBlocks.RecordPointerAllocator* _Al, fit.RecordMesgListener** _Ptr, fit.RecordMesgListener** _Arg)
    {
        AllocateAndCopyRecordPointer(_Al, _Ptr, PassThroughRecordListener(_Arg));
    }
    
    /// <summary>
    /// Length slot pointer identity, tag ignored.
    /// </summary>
    internal unsafe static fit.LengthMesgListener** ReturnLengthListenerPointer(fit.LengthMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.LengthMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Length version, going through PassThroughLengthListener and AllocateAndCopyLengthPointer.
    /// </summary>
    internal unsafe static void ConstructLengthListenerPointer(NativeBlocks.LengthPointerAllocator* _Al, fit.LengthMesgListener** _Ptr, fit.LengthMesgListener** _Arg)
    {
        AllocateAndCopyLengthPointer(_Al, _Ptr, PassThroughLengthListener(_Arg));
    }
    
    /// <summary>
    /// Lap slot identity; symptr is not read.
    /// </summary>
    internal unsafe static fit.LapMesgListener** ReturnLapListenerPointer(fit.LapMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.LapMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Lap version; the allocator and the slot are handed on without change.
    /// </summary>
    internal unsafe static void ConstructLapListenerPointer(NativeBlocks.LapPointerAllocator* _Al, fit.LapMesgListener** _Ptr, fit.LapMesgListener** _Arg)
    {
        AllocateAndCopyLapPointer(_Al, _Ptr, PassThroughLapListener(_Arg));
    }
    
    /// <summary>
    /// Session slot address comes back as received.
    /// </summary>
    internal unsafe static fit.SessionMesgListener** ReturnSessionListenerPointer(fit.SessionMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SessionMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Session version, built the same way as the other helpers of this kind.
    /// </summary>
    internal unsafe static void ConstructSessionListenerPointer(NativeBlocks.SessionPointerAllocator* _Al, fit.SessionMesgListener** _Ptr, fit.SessionMesgListener** _Arg)
    {
        AllocateAndCopySessionPointer(_Al, _Ptr, PassThroughSessionListener(_Arg));
    }
    
    /// <summary>
    /// Activity slot identity.
    /// </summary>
    internal unsafe static fit.ActivityMesgListener** ReturnActivityListenerPointer(fit.ActivityMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.ActivityMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Activity version; in this method _Arg goes only to the pass-through helper.
    /// </summary>
    internal unsafe static void ConstructActivityListenerPointer(NativeBlocks.ActivityPointerAllocator* _Al, fit.ActivityMesgListener** _Ptr, fit.ActivityMesgListener** _Arg)
    {
        AllocateAndCopyActivityPointer(_Al, _Ptr, PassThroughActivityListener(_Arg));
    }
    
    /// <summary>
    /// Goal slot identity.
    /// </summary>
    internal unsafe static fit.GoalMesgListener** ReturnGoalListenerPointer(fit.GoalMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.GoalMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Goal version, routing through PassThroughGoalListener into AllocateAndCopyGoalPointer.
    /// </summary>
    internal unsafe static void ConstructGoalListenerPointer(NativeBlocks.GoalPointerAllocator* _Al, fit.GoalMesgListener** _Ptr, fit.GoalMesgListener** _Arg)
    {
        AllocateAndCopyGoalPointer(_Al, _Ptr, PassThroughGoalListener(_Arg));
    }
    
    /// <summary>
    /// MetZone slot address comes back unchanged.
    /// </summary>
    internal unsafe static fit.MetZoneMesgListener** ReturnMetZoneListenerPointer(fit.MetZoneMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MetZoneMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Each zone kind (MetZone, PowerZone, CadenceZone, SpeedZone and HrZone) has its own construct
    /// helper, and no two of them share an allocator type.
    /// </summary>
    internal unsafe static void ConstructMetZoneListenerPointer(NativeBlocks.MetZonePointerAllocator* _Al, fit.MetZoneMesgListener** _Ptr, fit.MetZoneMesgListener** _Arg)
    {
        AllocateAndCopyMetZonePointer(_Al, _Ptr, PassThroughMetZoneListener(_Arg));
    }
    
    internal unsafe static fit.PowerZoneMesgListener** ReturnPowerZoneListenerPointer(fit.PowerZoneMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.PowerZoneMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// PowerZone version of the same pattern.
    /// </summary>
    internal unsafe static void ConstructPowerZoneListenerPointer(NativeBlocks.PowerZonePointerAllocator* _Al, fit.PowerZoneMesgListener** _Ptr, fit.PowerZoneMesgListener** _Arg)
    {
        AllocateAndCopyPowerZonePointer(_Al, _Ptr, PassThroughPowerZoneListener(_Arg));
    }
    
    internal unsafe static fit.CadenceZoneMesgListener** ReturnCadenceZoneListenerPointer(fit.CadenceZoneMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.CadenceZoneMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// CadenceZone version of the same pattern.
    /// </summary>
    internal unsafe static void ConstructCadenceZoneListenerPointer(NativeBlocks.CadenceZonePointerAllocator* _Al, fit.CadenceZoneMesgListener** _Ptr, fit.CadenceZoneMesgListener** _Arg)
    {
        AllocateAndCopyCadenceZonePointer(_Al, _Ptr, PassThroughCadenceZoneListener(_Arg));
    }
    
    internal unsafe static fit.SpeedZoneMesgListener** ReturnSpeedZoneListenerPointer(fit.SpeedZoneMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SpeedZoneMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// SpeedZone version of the same pattern.
    /// </summary>
    internal unsafe static void ConstructSpeedZoneListenerPointer(NativeBlocks.SpeedZonePointerAllocator* _Al, fit.SpeedZoneMesgListener** _Ptr, fit.SpeedZoneMesgListener** _Arg)
    {
        AllocateAndCopySpeedZonePointer(_Al, _Ptr, PassThroughSpeedZoneListener(_Arg));
    }
    
    internal unsafe static fit.HrZoneMesgListener** ReturnHrZoneListenerPointer(fit.HrZoneMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.HrZoneMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// HrZone version of the same pattern.
    /// </summary>
    internal unsafe static void ConstructHrZoneListenerPointer(NativeBlocks.HrZonePointerAllocator* _Al, fit.HrZoneMesgListener** _Ptr, fit.HrZoneMesgListener** _Arg)
    {
        AllocateAndCopyHrZonePointer(_Al, _Ptr, PassThroughHrZoneListener(_Arg));
    }
    
    /// <summary>
    /// Sport slot identity.
    /// </summary>
    internal unsafe static fit.SportMesgListener** ReturnSportListenerPointer(fit.SportMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SportMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Sport version through PassThroughSportListener.
    /// </summary>
    internal unsafe static void ConstructSportListenerPointer(NativeBlocks.SportPointerAllocator* _Al, fit.SportMesgListener** _Ptr, fit.SportMesgListener** _Arg)
    {
        AllocateAndCopySportPointer(_Al, _Ptr, PassThroughSportListener(_Arg));
    }
    
    internal unsafe static fit.ZonesTargetMesgListener** ReturnZonesTargetListenerPointer(fit.ZonesTargetMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.ZonesTargetMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// ZonesTarget version through PassThroughZonesTargetListener.
    /// </summary>
    internal unsafe static void ConstructZonesTargetListenerPointer(NativeBlocks.ZonesTargetPointerAllocator* _Al, fit.ZonesTargetMesgListener** _Ptr, fit.ZonesTargetMesgListener** _Arg)
    {
        AllocateAndCopyZonesTargetPointer(_Al, _Ptr, PassThroughZonesTargetListener(_Arg));
    }
    
    internal unsafe static fit.BikeProfileMesgListener** ReturnBikeProfileListenerPointer(fit.BikeProfileMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.BikeProfileMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// BikeProfile version through PassThroughBikeProfileListener.
    /// </summary>
    internal unsafe static void ConstructBikeProfileListenerPointer(NativeBlocks.BikeProfilePointerAllocator* _Al, fit.BikeProfileMesgListener** _Ptr, fit.BikeProfileMesgListener** _Arg)
    {
        AllocateAndCopyBikeProfilePointer(_Al, _Ptr, PassThroughBikeProfileListener(_Arg));
    }
    
    internal unsafe static fit.SdmProfileMesgListener** ReturnSdmProfileListenerPointer(fit.SdmProfileMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SdmProfileMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// SdmProfile version, with its own SdmProfilePointerAllocator type.
    /// </summary>
    internal unsafe static void ConstructSdmProfileListenerPointer(NativeBlocks.SdmProfilePointerAllocator* _Al, fit.SdmProfileMesgListener** _Ptr, fit.SdmProfileMesgListener** _Arg)
    {
        AllocateAndCopySdmProfilePointer(_Al, _Ptr, PassThroughSdmProfileListener(_Arg));
    }
    
    internal unsafe static fit.HrmProfileMesgListener** ReturnHrmProfileListenerPointer(fit.HrmProfileMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.HrmProfileMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// HrmProfile version, with its own HrmProfilePointerAllocator type.
    /// </summary>
    internal unsafe static void ConstructHrmProfileListenerPointer(NativeBlocks.HrmProfilePointerAllocator* _Al, fit.HrmProfileMesgListener** _Ptr, fit.HrmProfileMesgListener** _Arg)
    {
        AllocateAndCopyHrmProfilePointer(_Al, _Ptr, PassThroughHrmProfileListener(_Arg));
    }
    
    internal unsafe static fit.UserProfileMesgListener** ReturnUserProfileListenerPointer(fit.UserProfileMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.UserProfileMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// UserProfile version through PassThroughUserProfileListener.
    /// </summary>
    internal unsafe static void ConstructUserProfileListenerPointer(NativeBlocks.UserProfilePointerAllocator* _Al, fit.UserProfileMesgListener** _Ptr, fit.UserProfileMesgListener** _Arg)
    {
        AllocateAndCopyUserProfilePointer(_Al, _Ptr, PassThroughUserProfileListener(_Arg));
    }
    
    internal unsafe static fit.DeviceSettingsMesgListener** ReturnDeviceSettingsListenerPointer(fit.DeviceSettingsMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.DeviceSettingsMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// DeviceSettings version through PassThroughDeviceSettingsListener.
    /// </summary>
    internal unsafe static void ConstructDeviceSettingsListenerPointer(NativeBlocks.DeviceSettingsPointerAllocator* _Al, fit.DeviceSettingsMesgListener** _Ptr, fit.DeviceSettingsMesgListener** _Arg)
    {
        AllocateAndCopyDeviceSettingsPointer(_Al, _Ptr, PassThroughDeviceSettingsListener(_Arg));
    }
    
    internal unsafe static fit.FieldCapabilitiesMesgListener** ReturnFieldCapabilitiesListenerPointer(fit.FieldCapabilitiesMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.FieldCapabilitiesMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// FieldCapabilities version; its allocator type differs from those of the MesgCapabilities,
    /// FileCapabilities and Capabilities helpers below.
    /// </summary>
    internal unsafe static void ConstructFieldCapabilitiesListenerPointer(NativeBlocks.FieldCapabilitiesPointerAllocator* _Al, fit.FieldCapabilitiesMesgListener** _Ptr, fit.FieldCapabilitiesMesgListener** _Arg)
    {
        AllocateAndCopyFieldCapabilitiesPointer(_Al, _Ptr, PassThroughFieldCapabilitiesListener(_Arg));
    }
    
    internal unsafe static fit.MesgCapabilitiesMesgListener** ReturnMesgCapabilitiesListenerPointer(fit.MesgCapabilitiesMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MesgCapabilitiesMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// MesgCapabilities version through PassThroughMesgCapabilitiesListener.
    /// </summary>
    internal unsafe static void ConstructMesgCapabilitiesListenerPointer(NativeBlocks.MesgCapabilitiesPointerAllocator* _Al, fit.MesgCapabilitiesMesgListener** _Ptr, fit.MesgCapabilitiesMesgListener** _Arg)
    {
        AllocateAndCopyMesgCapabilitiesPointer(_Al, _Ptr, PassThroughMesgCapabilitiesListener(_Arg));
    }
    
    internal unsafe static fit.FileCapabilitiesMesgListener** ReturnFileCapabilitiesListenerPointer(fit.FileCapabilitiesMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.FileCapabilitiesMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// FileCapabilities version through PassThroughFileCapabilitiesListener.
    /// </summary>
    internal unsafe static void ConstructFileCapabilitiesListenerPointer(NativeBlocks.FileCapabilitiesPointerAllocator* _Al, fit.FileCapabilitiesMesgListener** _Ptr, fit.FileCapabilitiesMesgListener** _Arg)
    {
        AllocateAndCopyFileCapabilitiesPointer(_Al, _Ptr, PassThroughFileCapabilitiesListener(_Arg));
    }
    
    internal unsafe static fit.CapabilitiesMesgListener** ReturnCapabilitiesListenerPointer(fit.CapabilitiesMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.CapabilitiesMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Capabilities version through PassThroughCapabilitiesListener.
    /// </summary>
    internal unsafe static void ConstructCapabilitiesListenerPointer(NativeBlocks.CapabilitiesPointerAllocator* _Al, fit.CapabilitiesMesgListener** _Ptr, fit.CapabilitiesMesgListener** _Arg)
    {
        AllocateAndCopyCapabilitiesPointer(_Al, _Ptr, PassThroughCapabilitiesListener(_Arg));
    }
    
    internal unsafe static fit.SlaveDeviceMesgListener** ReturnSlaveDeviceListenerPointer(fit.SlaveDeviceMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SlaveDeviceMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// SlaveDevice version through PassThroughSlaveDeviceListener.
    /// </summary>
    internal unsafe static void ConstructSlaveDeviceListenerPointer(NativeBlocks.SlaveDevicePointerAllocator* _Al, fit.SlaveDeviceMesgListener** _Ptr, fit.SlaveDeviceMesgListener** _Arg)
    {
        AllocateAndCopySlaveDevicePointer(_Al, _Ptr, PassThroughSlaveDeviceListener(_Arg));
    }
    
    internal unsafe static fit.SoftwareMesgListener** ReturnSoftwareListenerPointer(fit.SoftwareMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.SoftwareMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Software version, the last kind here that goes through a PassThrough helper.
    /// </summary>
    internal unsafe static void ConstructSoftwareListenerPointer(NativeBlocks.SoftwarePointerAllocator* _Al, fit.SoftwareMesgListener** _Ptr, fit.SoftwareMesgListener** _Arg)
    {
        AllocateAndCopySoftwarePointer(_Al, _Ptr, PassThroughSoftwareListener(_Arg));
    }
    
    /// <summary>
    /// FileCreator slot identity; symptr is unused.
    /// </summary>
    internal unsafe static fit.FileCreatorMesgListener** ReturnFileCreatorListenerPointer(fit.FileCreatorMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.FileCreatorMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Unlike the helpers above, the allocator parameter here is typed CapabilitiesVector rather
    /// than a pointer allocator, and _Arg goes through ForwardFileCreatorListenerPointer instead of
    /// a PassThrough helper.
    /// </summary>
    internal unsafe static void ConstructFileCreatorListenerPointer(NativeBlocks.CapabilitiesVector* _Al, fit.FileCreatorMesgListener** _Ptr, fit.FileCreatorMesgListener** _Arg)
    {
        // ForwardFileCreatorListenerPointer is evaluated first; then
        // AllocateAndCopyFileCreatorPointer receives the vector pointer _Al in the allocator
        // position.
        AllocateAndCopyFileCreatorPointer(_Al, _Ptr, ForwardFileCreatorListenerPointer(_Arg));
    }
    
    /// <summary>
    /// FileId slot identity.
    /// </summary>
    internal unsafe static fit.FileIdMesgListener** ReturnFileIdListenerPointer(fit.FileIdMesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.FileIdMesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Takes a FileCapabilitiesVector as allocator and uses ForwardFileIdListenerPointer; the order
    /// of steps matches the FileCreator helper.
    /// </summary>
    internal unsafe static void ConstructFileIdListenerPointer(NativeBlocks.FileCapabilitiesVector* _Al, fit.FileIdMesgListener** _Ptr, fit.FileIdMesgListener** _Arg)
    {
        AllocateAndCopyFileIdPointer(_Al, _Ptr, ForwardFileIdListenerPointer(_Arg));
    }
    
    /// <summary>
    /// Identity on a MesgListener slot; symptr is unused.
    /// </summary>
    internal unsafe static fit.MesgListener** ReturnMesgListenerPointer(fit.MesgListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MesgListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// Uses ForwardMesgListenerPointer, not a PassThrough helper, and takes a MesgPointerAllocator
    /// for _Al.
    /// </summary>
    internal unsafe static void ConstructMesgListenerPointer(NativeBlocks.MesgPointerAllocator* _Al, fit.MesgListener** _Ptr, fit.MesgListener** _Arg)
    {
        AllocateAndCopyMesgPointer(_Al, _Ptr, ForwardMesgListenerPointer(_Arg));
    }
    
    /// <summary>
    /// MesgDefinitionListener slot identity.
    /// </summary>
    internal unsafe static fit.MesgDefinitionListener** ReturnMesgDefinitionListenerPointer(fit.MesgDefinitionListener** _Val, NativeBlocks.AllocTag symptr)
    {
        fit.MesgDefinitionListener** h = _Val;
        return h;
    }
    
    /// <summary>
    /// MesgDefinition version, using ForwardMesgDefinitionListenerPointer and
    /// AllocateAndCopyMesgDefinitionPointer.
    /// </summary>
    internal unsafe static void ConstructMesgDefinitionListenerPointer(NativeBlocks.MesgDefinitionPointerAllocator* _Al, fit.MesgDefinitionListener** _Ptr, fit.MesgDefinitionListener** _Arg)
    {
        AllocateAndCopyMesgDefinitionPointer(_Al, _Ptr, ForwardMesgDefinitionListenerPointer(_Arg));
    }
    
    /// <summary>
    /// Returns the allocator pointer it is given; nothing checks that it is non-null or that it
    /// points to a live allocator.
    /// </summary>
    internal unsafe static NativeBlocks.PadPointerAllocator* ReturnPadAllocatorPointer(NativeBlocks.PadPointerAllocator* _Arg)
    {
        // The local holds the pointer value only; the PadPointerAllocator object itself is not
        // copied.
        NativeBlocks.PadPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.MemoGlobPointerAllocator* ReturnMemoGlobAllocatorPointer(NativeBlocks.MemoGlobPointerAllocator* _Arg)
    {
        NativeBlocks.MemoGlobPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.MonitoringPointerAllocator* ReturnMonitoringAllocatorPointer(NativeBlocks.MonitoringPointerAllocator* _Arg)
    {
        NativeBlocks.MonitoringPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// MonitoringInfo allocator pointer comes back unchanged.
    /// </summary>
    internal unsafe static NativeBlocks.MonitoringInfoPointerAllocator* ReturnMonitoringInfoAllocatorPointer(NativeBlocks.MonitoringInfoPointerAllocator* _Arg)
    {
        NativeBlocks.MonitoringInfoPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.BloodPressurePointerAllocator* ReturnBloodPressureAllocatorPointer(NativeBlocks.BloodPressurePointerAllocator* _Arg)
    {
        NativeBlocks.BloodPressurePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.WeightScalePointerAllocator* ReturnWeightScaleAllocatorPointer(NativeBlocks.WeightScalePointerAllocator* _Arg)
    {
        NativeBlocks.WeightScalePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.TotalsPointerAllocator* ReturnTotalsAllocatorPointer(NativeBlocks.TotalsPointerAllocator* _Arg)
    {
        NativeBlocks.TotalsPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SchedulePointerAllocator* ReturnScheduleAllocatorPointer(NativeBlocks.SchedulePointerAllocator* _Arg)
    {
        NativeBlocks.SchedulePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.WorkoutStepPointerAllocator* ReturnWorkoutStepAllocatorPointer(NativeBlocks.WorkoutStepPointerAllocator* _Arg)
    {
        NativeBlocks.WorkoutStepPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// Workout allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.WorkoutPointerAllocator* ReturnWorkoutAllocatorPointer(NativeBlocks.WorkoutPointerAllocator* _Arg)
    {
        NativeBlocks.WorkoutPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.CoursePointPointerAllocator* ReturnCoursePointAllocatorPointer(NativeBlocks.CoursePointPointerAllocator* _Arg)
    {
        NativeBlocks.CoursePointPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.CoursePointerAllocator* ReturnCourseAllocatorPointer(NativeBlocks.CoursePointerAllocator* _Arg)
    {
        NativeBlocks.CoursePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.HrvPointerAllocator* ReturnHrvAllocatorPointer(NativeBlocks.HrvPointerAllocator* _Arg)
    {
        NativeBlocks.HrvPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.DeviceInfoPointerAllocator* ReturnDeviceInfoAllocatorPointer(NativeBlocks.DeviceInfoPointerAllocator* _Arg)
    {
        NativeBlocks.DeviceInfoPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.EventPointerAllocator* ReturnEventAllocatorPointer(NativeBlocks.EventPointerAllocator* _Arg)
    {
        NativeBlocks.EventPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// Record allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.RecordPointerAllocator* ReturnRecordAllocatorPointer(NativeBlocks.RecordPointerAllocator* _Arg)
    {
        NativeBlocks.RecordPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.LengthPointerAllocator* ReturnLengthAllocatorPointer(NativeBlocks.LengthPointerAllocator* _Arg)
    {
        NativeBlocks.LengthPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.LapPointerAllocator* ReturnLapAllocatorPointer(NativeBlocks.LapPointerAllocator* _Arg)
    {
        NativeBlocks.LapPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SessionPointerAllocator* ReturnSessionAllocatorPointer(NativeBlocks.SessionPointerAllocator* _Arg)
    {
        NativeBlocks.SessionPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.ActivityPointerAllocator* ReturnActivityAllocatorPointer(NativeBlocks.ActivityPointerAllocator* _Arg)
    {
        NativeBlocks.ActivityPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.GoalPointerAllocator* ReturnGoalAllocatorPointer(NativeBlocks.GoalPointerAllocator* _Arg)
    {
        NativeBlocks.GoalPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// MetZone allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.MetZonePointerAllocator* ReturnMetZoneAllocatorPointer(NativeBlocks.MetZonePointerAllocator* _Arg)
    {
        NativeBlocks.MetZonePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.PowerZonePointerAllocator* ReturnPowerZoneAllocatorPointer(NativeBlocks.PowerZonePointerAllocator* _Arg)
    {
        NativeBlocks.PowerZonePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.CadenceZonePointerAllocator* ReturnCadenceZoneAllocatorPointer(NativeBlocks.CadenceZonePointerAllocator* _Arg)
    {
        NativeBlocks.CadenceZonePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SpeedZonePointerAllocator* ReturnSpeedZoneAllocatorPointer(NativeBlocks.SpeedZonePointerAllocator* _Arg)
    {
        NativeBlocks.SpeedZonePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.HrZonePointerAllocator* ReturnHrZoneAllocatorPointer(NativeBlocks.HrZonePointerAllocator* _Arg)
    {
        NativeBlocks.HrZonePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SportPointerAllocator* ReturnSportAllocatorPointer(NativeBlocks.SportPointerAllocator* _Arg)
    {
        NativeBlocks.SportPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// ZonesTarget allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.ZonesTargetPointerAllocator* ReturnZonesTargetAllocatorPointer(NativeBlocks.ZonesTargetPointerAllocator* _Arg)
    {
        NativeBlocks.ZonesTargetPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.BikeProfilePointerAllocator* ReturnBikeProfileAllocatorPointer(NativeBlocks.BikeProfilePointerAllocator* _Arg)
    {
        NativeBlocks.BikeProfilePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SdmProfilePointerAllocator* ReturnSdmProfileAllocatorPointer(NativeBlocks.SdmProfilePointerAllocator* _Arg)
    {
        NativeBlocks.SdmProfilePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.HrmProfilePointerAllocator* ReturnHrmProfileAllocatorPointer(NativeBlocks.HrmProfilePointerAllocator* _Arg)
    {
        NativeBlocks.HrmProfilePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.UserProfilePointerAllocator* ReturnUserProfileAllocatorPointer(NativeBlocks.UserProfilePointerAllocator* _Arg)
    {
        NativeBlocks.UserProfilePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.DeviceSettingsPointerAllocator* ReturnDeviceSettingsAllocatorPointer(NativeBlocks.DeviceSettingsPointerAllocator* _Arg)
    {
        NativeBlocks.DeviceSettingsPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// FieldCapabilities allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.FieldCapabilitiesPointerAllocator* ReturnFieldCapabilitiesAllocatorPointer(NativeBlocks.FieldCapabilitiesPointerAllocator* _Arg)
    {
        NativeBlocks.FieldCapabilitiesPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.MesgCapabilitiesPointerAllocator* ReturnMesgCapabilitiesAllocatorPointer(NativeBlocks.MesgCapabilitiesPointerAllocator* _Arg)
    {
        NativeBlocks.MesgCapabilitiesPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.FileCapabilitiesPointerAllocator* ReturnFileCapabilitiesAllocatorPointer(NativeBlocks.FileCapabilitiesPointerAllocator* _Arg)
    {
        NativeBlocks.FileCapabilitiesPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.CapabilitiesPointerAllocator* ReturnCapabilitiesAllocatorPointer(NativeBlocks.CapabilitiesPointerAllocator* _Arg)
    {
        NativeBlocks.CapabilitiesPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SlaveDevicePointerAllocator* ReturnSlaveDeviceAllocatorPointer(NativeBlocks.SlaveDevicePointerAllocator* _Arg)
    {
        NativeBlocks.SlaveDevicePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    internal unsafe static NativeBlocks.SoftwarePointerAllocator* ReturnSoftwareAllocatorPointer(NativeBlocks.SoftwarePointerAllocator* _Arg)
    {
        NativeBlocks.SoftwarePointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// Named like the allocator-pointer helpers but typed on CapabilitiesVector, the same type as
    /// the allocator parameter of ConstructFileCreatorListenerPointer; the pointer passes through
    /// unchanged.
    /// </summary>
    internal unsafe static NativeBlocks.CapabilitiesVector* ReturnCapabilitiesVectorAllocatorPointer(NativeBlocks.CapabilitiesVector* _Arg)
    {
        NativeBlocks.CapabilitiesVector* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// FileCapabilitiesVector counterpart, matching the allocator type of
    /// ConstructFileIdListenerPointer.
    /// </summary>
    internal unsafe static NativeBlocks.FileCapabilitiesVector* ReturnFileCapabilitiesVectorAllocatorPointer(NativeBlocks.FileCapabilitiesVector* _Arg)
    {
        NativeBlocks.FileCapabilitiesVector* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// Mesg allocator pointer identity.
    /// </summary>
    internal unsafe static NativeBlocks.MesgPointerAllocator* ReturnMesgAllocatorPointer(NativeBlocks.MesgPointerAllocator* _Arg)
    {
        NativeBlocks.MesgPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// MesgDefinition allocator pointer identity, the last helper of this kind.
    /// </summary>
    internal unsafe static NativeBlocks.MesgDefinitionPointerAllocator* ReturnMesgDefinitionAllocatorPointer(NativeBlocks.MesgDefinitionPointerAllocator* _Arg)
    {
        NativeBlocks.MesgDefinitionPointerAllocator* _Val = _Arg;
        return _Val;
    }
    
    /// <summary>
    /// Builds and returns a default _Scalar_ptr_iterator_tag, of the same type as the last
    /// parameter of DestroyPadListenerRange. first and last are never read, so an empty range
    /// (first equal to last), a reversed range or a null pair all yield the same tag.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForPadListeners(fit.PadMesgListener** first, fit.PadMesgListener** last)
    {
        // Two tags are constructed, and the assignment below keeps this first one as the result.
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        // After this assignment, _Val holds what _Unused holds, so the tag built on the line above
        // does not reach the caller.
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// The body is empty: the pointers from _First to _Last, the PadAllocator and the tag are never
    /// read, so a call releases no listener and clears no slot. PadAllocator is a different type
    /// from the PadPointerAllocator taken by ConstructPadListenerPointer, so the two cannot be
    /// swapped at a call site.
    /// </summary>
    internal unsafe static void DestroyPadListenerRange(fit.PadMesgListener** _First, fit.PadMesgListener** _Last, NativeBlocks.PadAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// MemoGlob tag helper; it gives the same default tag whatever the range.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForMemoGlobListeners(fit.MemoGlobMesgListener** first, fit.MemoGlobMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Empty for MemoGlob as well; the MemoGlobAllocator argument is not read.
    /// </summary>
    internal unsafe static void DestroyMemoGlobListenerRange(fit.MemoGlobMesgListener** _First, fit.MemoGlobMesgListener** _Last, NativeBlocks.MemoGlobAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// Monitoring tag helper, with identical steps.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForMonitoringListeners(fit.MonitoringMesgListener** first, fit.MonitoringMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Monitoring range destroy does nothing with its arguments.
    /// </summary>
    internal unsafe static void DestroyMonitoringListenerRange(fit.MonitoringMesgListener** _First, fit.MonitoringMesgListener** _Last, NativeBlocks.MonitoringAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// MonitoringInfo tag helper; first and last are ignored.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForMonitoringInfoListeners(fit.MonitoringInfoMesgListener** first, fit.MonitoringInfoMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Empty body, so neither the slots nor their listeners change.
    /// </summary>
    internal unsafe static void DestroyMonitoringInfoListenerRange(fit.MonitoringInfoMesgListener** _First, fit.MonitoringInfoMesgListener** _Last, NativeBlocks.MonitoringInfoAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForBloodPressureListeners(fit.BloodPressureMesgListener** first, fit.BloodPressureMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// BloodPressure range destroy is empty too.
    /// </summary>
    internal unsafe static void DestroyBloodPressureListenerRange(fit.BloodPressureMesgListener** _First, fit.BloodPressureMesgListener** _Last, NativeBlocks.BloodPressureAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// WeightScale tag helper, returning a default tag.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForWeightScaleListeners(fit.WeightScaleMesgListener** first, fit.WeightScaleMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Empty; the WeightScaleAllocator type differs from WeightScalePointerAllocator.
    /// </summary>
    internal unsafe static void DestroyWeightScaleListenerRange(fit.WeightScaleMesgListener** _First, fit.WeightScaleMesgListener** _Last, NativeBlocks.WeightScaleAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForTotalsListeners(fit.TotalsMesgListener** first, fit.TotalsMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Totals range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyTotalsListenerRange(fit.TotalsMesgListener** _First, fit.TotalsMesgListener** _Last, NativeBlocks.TotalsAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForScheduleListeners(fit.ScheduleMesgListener** first, fit.ScheduleMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Schedule range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyScheduleListenerRange(fit.ScheduleMesgListener** _First, fit.ScheduleMesgListener** _Last, NativeBlocks.ScheduleAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// WorkoutStep tag helper; the pointer arguments only fix the type.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForWorkoutStepListeners(fit.WorkoutStepMesgListener** first, fit.WorkoutStepMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Empty, so the pointers between _First and _Last keep their values.
    /// </summary>
    internal unsafe static void DestroyWorkoutStepListenerRange(fit.WorkoutStepMesgListener** _First, fit.WorkoutStepMesgListener** _Last, NativeBlocks.WorkoutStepAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForWorkoutListeners(fit.WorkoutMesgListener** first, fit.WorkoutMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Workout range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyWorkoutListenerRange(fit.WorkoutMesgListener** _First, fit.WorkoutMesgListener** _Last, NativeBlocks.WorkoutAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForCoursePointListeners(fit.CoursePointMesgListener** first, fit.CoursePointMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// CoursePoint range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyCoursePointListenerRange(fit.CoursePointMesgListener** _First, fit.CoursePointMesgListener** _Last, NativeBlocks.CoursePointAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForCourseListeners(fit.CourseMesgListener** first, fit.CourseMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Course range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyCourseListenerRange(fit.CourseMesgListener** _First, fit.CourseMesgListener** _Last, NativeBlocks.CourseAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForHrvListeners(fit.HrvMesgListener** first, fit.HrvMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Hrv range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyHrvListenerRange(fit.HrvMesgListener** _First, fit.HrvMesgListener** _Last, NativeBlocks.HrvAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForDeviceInfoListeners(fit.DeviceInfoMesgListener** first, fit.DeviceInfoMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// DeviceInfo range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyDeviceInfoListenerRange(fit.DeviceInfoMesgListener** _First, fit.DeviceInfoMesgListener** _Last, NativeBlocks.DeviceInfoAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// Event tag helper, with the same construct-then-assign steps as the Pad version.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForEventListeners(fit.EventMesgListener** first, fit.EventMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Event range destroy, empty.
    /// </summary>
    internal unsafe static void DestroyEventListenerRange(fit.EventMesgListener** _First, fit.EventMesgListener** _Last, NativeBlocks.EventAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForRecordListeners(fit.RecordMesgListener** first, fit.RecordMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Record range destroy; RecordAllocator here is yet another type, distinct from
    /// RecordPointerAllocator and RecordAllocatorBase.
    /// </summary>
    internal unsafe static void DestroyRecordListenerRange(fit.RecordMesgListener** _First, fit.RecordMesgListener** _Last, NativeBlocks.RecordAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
    
    /// <summary>
    /// Length tag helper, the last of this group; it ignores first and last.
    /// </summary>
    internal unsafe static NativeBlocks._Scalar_ptr_iterator_tag DefaultIteratorTagForLengthListeners(fit.LengthMesgListener** first, fit.LengthMesgListener** last)
    {
        NativeBlocks._Scalar_ptr_iterator_tag _Unused = new NativeBlocks._Scalar_ptr_iterator_tag();
        NativeBlocks._Scalar_ptr_iterator_tag _Val = new NativeBlocks._Scalar_ptr_iterator_tag();
        _Val=_Unused;
        return _Val;
    }
    
    /// <summary>
    /// Length range destroy, empty like the others, so calling it has no effect on the range or the
    /// allocator.
    /// </summary>
    internal unsafe static void DestroyLengthListenerRange(fit.LengthMesgListener** _First, fit.LengthMesgListener** _Last, NativeBlocks.LengthAllocator* _Al, NativeBlocks._Scalar_ptr_iterator_tag _UFirst)
    {
    }
}
