/*
 * Wraps a handle to a native core object and exposes its operations (playback, grouping, volume,
 * queue, browsing, alarms and artwork) as ordinary C# methods. Each public method goes through
 * CallWithPointer, which first counts the call in _callCounter, then passes a handle from the
 * native clone function to the native method. After the native call returns or throws,
 * CallWithPointer drops the count again. Arguments are converted with the FfiConverter Lower
 * methods, and results are converted back with Lift. Destroy, Dispose and the finalizer share that
 * counter, so the native free runs at most once and only after the object's own reference and
 * every in-flight call have been released.
 */
namespace LocoSonos.Ffi {
    using LocoSonos.Ffi.Model;
    using System;
    using System.Threading;
    using System.Runtime.CompilerServices;

    public class LocoCore:
        ILocoCore, IDisposable
    {
        /// <summary>
        /// Native handle received in the constructor and never reassigned by the code here. It is
        /// passed to the native clone and free functions, while the public methods receive the
        /// cloned handle instead.
        /// </summary>
        protected ulong pointer;
        /// <summary>
        /// Flag that moves from 0 to 1 exactly once, through the compare-exchange in Destroy. It
        /// keeps Destroy from releasing the object's own reference a second time when called from
        /// both Dispose and the finalizer, or from two threads.
        /// </summary>
        private int _wasDestroyed;
        /// <summary>
        /// Starts at 1, which stands for the object's own reference; each running call adds one
        /// more. The native free happens when the count reaches 0. For example, a call in progress
        /// raises it to 2, Destroy during that call lowers it to 1 without freeing, and the call's
        /// finally block lowers it to 0 and frees.
        /// </summary>
        private long _callCounter = 1;

        /// <summary>
        /// Stores the handle without checking it. The counter is already 1, so the object is
        /// immediately usable.
        /// </summary>
        public LocoCore(ulong pointer)
        {
            this.pointer = pointer;
        }

        /// <summary>
        /// Runs when the object is collected without Dispose. Because Destroy is guarded by
        /// _wasDestroyed, a finalizer run after an earlier Destroy does nothing.
        /// </summary>
        ~LocoCore()
        {
            Destroy();
        }

        /// <summary>
        /// Called only when the counter has just reached 0, from either Destroy or
        /// DecrementCallCounter. Since IncrementCallCounter refuses to raise a zero count, the
        /// counter can reach 0 only once, so this free runs at most once per instance.
        /// </summary>
        protected void FreeRustArcPtr()
        {
            _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                _UniFFILib.uniffi_loco_core_fn_free_lococore(
                    this.pointer, ref status);
            });
        }

        /// <summary>
        /// Asks the native side to clone the stored handle and returns the new handle.
        /// CallWithPointer uses this so each method call gets its own clone rather than the stored
        /// value.
        /// </summary>
        protected ulong CloneRustArcPtr()
        {
            return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) =>
            {
                return _UniFFILib.uniffi_loco_core_fn_clone_lococore(this.pointer, ref status);
            });
        }

        /// <summary>
        /// Drops the object's own reference instead of freeing outright. If calls are still
        /// running, the last one to finish performs the free in DecrementCallCounter.
        /// </summary>
        public void Destroy()
        {
            // Only the first caller sees the old value 0, so only that caller goes on to
            // decrement. Later calls return without touching the counter.
            if (
            Interlocked.CompareExchange(ref _wasDestroyed, 1, 0) == 0)
            {
                // With no calls in flight the count goes from 1 to 0 here and the native object is
                // freed immediately.
                if (Interlocked.Decrement(ref _callCounter) == 0)
                {
                    FreeRustArcPtr();
                }
            }
        }

        /// <summary>
        /// Destroys first and then suppresses finalization, so the finalizer will not call Destroy
        /// again for an object already released.
        /// </summary>
        public void Dispose()
        {
            Destroy();
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Registers one in-flight call with a compare-and-swap retry loop. The loop never raises a
        /// count that is 0, so a freed handle cannot be brought back into use.
        /// </summary>
        private void IncrementCallCounter()
        {
            long prev, incremented;
            do
            {
                // Interlocked.Read gives an atomic 64-bit read, even on platforms where a plain
                // long read could tear.
                prev = Interlocked.Read(in _callCounter);
                // A zero count means the native free has already happened, so the call is rejected
                // before any handle is used.
                if (prev == 0)
                    throw new ObjectDisposedException($"'{GetType().Name}' object has already been destroyed");
                // Refuses to go past long.MaxValue, which would wrap the count to a negative value
                // and break the zero test.
                if (prev == long.MaxValue)
                    throw new OverflowException($"'{GetType().Name}' call counter would overflow");
                incremented = prev + 1;
            }
            // Retries when another thread changed the counter between the read and the swap, for
            // instance a concurrent call or Destroy.
            while (Interlocked.CompareExchange(
                ref _callCounter, incremented, prev) != prev);
        }

        /// <summary>
        /// Undoes one IncrementCallCounter. If Destroy already ran and this was the last running
        /// call, this is where the native object gets freed.
        /// </summary>
        private void DecrementCallCounter()
        {
            if (Interlocked.Decrement(ref _callCounter) == 0)
            {
                FreeRustArcPtr();
            }
        }

        /// <summary>
        /// Bracketing used by every void method. If IncrementCallCounter throws, the try block is
        /// never entered, so no decrement is made for a call that was never counted.
        /// </summary>
        internal void CallWithPointer(Action<ulong> action)
        {
            IncrementCallCounter();
            try
            {
                // The clone is taken inside the try block, so the count is released by the finally
                // block even when cloning or the action throws.
                action(CloneRustArcPtr());
            }
            finally
            {
                // Always runs, so an exception from the native call still releases this call's
                // count and cannot hold off the free forever.
                DecrementCallCounter();
            }
        }

        /// <summary>
        /// Same counting and cloning as the void overload, but returns the value produced by func.
        /// The finally block runs after that value is computed, so the native object stays alive
        /// until the result has been lifted.
        /// </summary>
        internal T CallWithPointer<T>(Func<ulong, T> func)
        {
            IncrementCallCounter();
            try
            {
                return func(CloneRustArcPtr());
            }
            finally
            {
                DecrementCallCounter();
            }
        }


        /// <summary>
        /// The delta is an sbyte, so each call carries a value from -128 to 127. Failures reported
        /// by the native call go through the LocoError converter, as in the other methods that use
        /// RustCallWithError.
        /// </summary>
        public void AdjustGroupVolume(string groupId, sbyte delta) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_adjust_group_volume(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterInt8.INSTANCE.Lower(delta), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Both identifiers are lowered as strings and passed in order with the cloned handle.
        /// There is no return value; a reported failure surfaces through the LocoError converter.
        /// </summary>
        public void AlarmDelete(string householdId, string alarmId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_alarm_delete(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterString.INSTANCE.Lower(alarmId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Returns the string lifted from the native result, after lowering the alarm through its
        /// own converter.
        /// </summary>
        public string AlarmUpsert(string householdId, Model.Alarm alarm) {
            return CallWithPointer(thisPtr =>
                FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_alarm_upsert(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterTypeAlarm.INSTANCE.Lower(alarm), ref _status)
                ))
            );
        }
    
        /// <summary>
        /// The native result is lifted as a sequence of Alarm values into a C# array.
        /// </summary>
        public Model.Alarm[] Alarms(string householdId) {
            return CallWithPointer(thisPtr =>
                FfiConverterSequenceTypeAlarm.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_alarms(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), ref _status)
                ))
            );
        }
    
        /// <summary>
        /// Uses RustCall rather than RustCallWithError, so no LocoError converter is applied. The
        /// value is lifted as an unsigned 64-bit number.
        /// </summary>
        public ulong ArtCacheBytes() {
            return CallWithPointer(thisPtr =>
                FfiConverterUInt64.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_art_cache_bytes(thisPtr, ref _status)
                ))
            );
        }
    
        /// <summary>
        /// start and count are unsigned 32-bit values passed through unchanged. The lifted
        /// BrowsePage is whatever the native side returns for that range.
        /// </summary>
        public Model.BrowsePage Browse(string householdId, string objectId, uint start, uint count) {
            return CallWithPointer(thisPtr =>
                FfiConverterTypeBrowsePage.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_browse(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterString.INSTANCE.Lower(objectId), 
        FfiConverterUInt32.INSTANCE.Lower(start), 
        FfiConverterUInt32.INSTANCE.Lower(count), ref _status)
                ))
            );
        }
    
        /// <summary>
        /// Lowers three strings and lifts the native result as an unsigned 32-bit number.
        /// </summary>
        public uint BrowseLetterIndex(string householdId, string objectId, string letter) {
            return CallWithPointer(thisPtr =>
                FfiConverterUInt32.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_browse_letter_index(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterString.INSTANCE.Lower(objectId), 
        FfiConverterString.INSTANCE.Lower(letter), ref _status)
                ))
            );
        }
    
        /// <summary>
        /// Another call made with plain RustCall, taking no arguments beyond the handle and
        /// returning nothing.
        /// </summary>
        public void ClearArtCache() {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_clear_art_cache(thisPtr, ref _status)
                )
            );
        }
    
        public void DeletePlaylist(string householdId, string objectId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_delete_playlist(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterString.INSTANCE.Lower(objectId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// The native result is lifted through the byte-array converter. maxPx is passed as an
        /// unsigned 32-bit value.
        /// </summary>
        public byte[] FetchArt(string artKey, uint maxPx) {
            return CallWithPointer(thisPtr =>
                FfiConverterByteArray.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_fetch_art(thisPtr, 
        FfiConverterString.INSTANCE.Lower(artKey), 
        FfiConverterUInt32.INSTANCE.Lower(maxPx), ref _status)
                ))
            );
        }
    
        public void Join(string playerId, string targetGroupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_join(thisPtr, 
        FfiConverterString.INSTANCE.Lower(playerId), 
        FfiConverterString.INSTANCE.Lower(targetGroupId), ref _status)
                )
            );
        }
    
        public void Leave(string playerId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_leave(thisPtr, 
        FfiConverterString.INSTANCE.Lower(playerId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Takes only the handle and uses RustCall, so no LocoError conversion is applied.
        /// </summary>
        public void NetworkChanged() {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_network_changed(thisPtr, ref _status)
                )
            );
        }
    
        public void Next(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_next(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        public void Pause(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_pause(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        public void Play(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_play(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// The item and the action each go through their own type converter before the native call.
        /// </summary>
        public void PlayItem(string groupId, Model.BrowseItem item, Model.PlayAction action) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_play_item(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterTypeBrowseItem.INSTANCE.Lower(item), 
        FfiConverterTypePlayAction.INSTANCE.Lower(action), ref _status)
                )
            );
        }
    
        public void PlayLineIn(string groupId, string sourcePlayerId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_play_line_in(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterString.INSTANCE.Lower(sourcePlayerId), ref _status)
                )
            );
        }
    
        public void PlayTv(string groupId, string playerId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_play_tv(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterString.INSTANCE.Lower(playerId), ref _status)
                )
            );
        }
    
        public void Previous(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_previous(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Paged like Browse: start and count go through as unsigned 32-bit numbers, and the result
        /// is lifted as a QueuePage.
        /// </summary>
        public Model.QueuePage Queue(string groupId, uint start, uint count) {
            return CallWithPointer(thisPtr =>
                FfiConverterTypeQueuePage.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_queue(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt32.INSTANCE.Lower(start), 
        FfiConverterUInt32.INSTANCE.Lower(count), ref _status)
                ))
            );
        }
    
        public void QueueClear(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_queue_clear(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// from and to are passed as unsigned 32-bit positions without any range check on this
        /// side.
        /// </summary>
        public void QueueMove(string groupId, uint from, uint to) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_queue_move(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt32.INSTANCE.Lower(from), 
        FfiConverterUInt32.INSTANCE.Lower(to), ref _status)
                )
            );
        }
    
        public void QueuePlayAt(string groupId, uint position) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_queue_play_at(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt32.INSTANCE.Lower(position), ref _status)
                )
            );
        }
    
        public void QueueRemove(string groupId, uint position) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_queue_remove(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt32.INSTANCE.Lower(position), ref _status)
                )
            );
        }
    
        public void QueueSave(string groupId, string title) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_queue_save(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterString.INSTANCE.Lower(title), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Uses plain RustCall and passes only the handle.
        /// </summary>
        public void Rescan() {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_rescan(thisPtr, ref _status)
                )
            );
        }
    
        public Model.SearchResults SearchLibrary(string householdId, string term) {
            return CallWithPointer(thisPtr =>
                FfiConverterTypeSearchResults.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_search_library(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), 
        FfiConverterString.INSTANCE.Lower(term), ref _status)
                ))
            );
        }
    
        /// <summary>
        /// positionMs is an unsigned 64-bit value, so negative positions cannot be expressed.
        /// </summary>
        public void Seek(string groupId, ulong positionMs) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_seek(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt64.INSTANCE.Lower(positionMs), ref _status)
                )
            );
        }
    
        public void SetCrossfade(string groupId, bool on) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_crossfade(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterBoolean.INSTANCE.Lower(on), ref _status)
                )
            );
        }
    
        /// <summary>
        /// groupId may be null; the optional-string converter lowers null and non-null values
        /// differently, so null does not travel as an empty string.
        /// </summary>
        public void SetFocus(string? groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_focus(thisPtr, 
        FfiConverterOptionalString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    
        /// <summary>
        /// The members array is lowered as one string sequence, together with the coordinator id.
        /// </summary>
        public void SetGroupMembers(string coordinatorId, string[] memberIds) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_group_members(thisPtr, 
        FfiConverterString.INSTANCE.Lower(coordinatorId), 
        FfiConverterSequenceString.INSTANCE.Lower(memberIds), ref _status)
                )
            );
        }
    
        public void SetGroupMute(string groupId, bool muted) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_group_mute(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterBoolean.INSTANCE.Lower(muted), ref _status)
                )
            );
        }
    
        /// <summary>
        /// volume is a byte, so only 0 to 255 can be sent; narrower limits, if any, are not checked
        /// here.
        /// </summary>
        public void SetGroupVolume(string groupId, byte volume) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_group_volume(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterUInt8.INSTANCE.Lower(volume), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Uses RustCall without the LocoError converter, like the other settings call SetFocus.
        /// </summary>
        public void SetInternetArt(bool enabled) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_internet_art(thisPtr, 
        FfiConverterBoolean.INSTANCE.Lower(enabled), ref _status)
                )
            );
        }
    
        public void SetPlayMode(string groupId, Model.PlayMode mode) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_play_mode(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterTypePlayMode.INSTANCE.Lower(mode), ref _status)
                )
            );
        }
    
        public void SetPlayerMute(string playerId, bool muted) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_player_mute(thisPtr, 
        FfiConverterString.INSTANCE.Lower(playerId), 
        FfiConverterBoolean.INSTANCE.Lower(muted), ref _status)
                )
            );
        }
    
        public void SetPlayerVolume(string playerId, byte volume) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_player_volume(thisPtr, 
        FfiConverterString.INSTANCE.Lower(playerId), 
        FfiConverterUInt8.INSTANCE.Lower(volume), ref _status)
                )
            );
        }
    
        /// <summary>
        /// A null minutes value is lowered through the optional converter as an absent value rather
        /// than as 0.
        /// </summary>
        public void SetSleepTimer(string groupId, uint? minutes) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_set_sleep_timer(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), 
        FfiConverterOptionalUInt32.INSTANCE.Lower(minutes), ref _status)
                )
            );
        }
    
        /// <summary>
        /// Makes the native shutdown call but does not call Destroy, so the handle stays counted
        /// until Dispose or the finalizer releases it.
        /// </summary>
        public void Shutdown() {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_shutdown(thisPtr, ref _status)
                )
            );
        }
    
        /// <summary>
        /// Uses plain RustCall and lifts the result as an array of Household values.
        /// </summary>
        public Model.Household[] Snapshot() {
            return CallWithPointer(thisPtr =>
                FfiConverterSequenceTypeHousehold.INSTANCE.Lift(_UniffiHelpers.RustCall( (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_snapshot(thisPtr, ref _status)
                ))
            );
        }
    
        /// <summary>
        /// The native result for the given household is lifted as a SpeakerClock value.
        /// </summary>
        public Model.SpeakerClock SpeakerClock(string householdId) {
            return CallWithPointer(thisPtr =>
                FfiConverterTypeSpeakerClock.INSTANCE.Lift(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                    _UniFFILib.uniffi_loco_core_fn_method_lococore_speaker_clock(thisPtr, 
        FfiConverterString.INSTANCE.Lower(householdId), ref _status)
                ))
            );
        }
    
        public void TogglePlayPause(string groupId) {
            CallWithPointer(thisPtr =>
                _UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
                _UniFFILib.uniffi_loco_core_fn_method_lococore_toggle_play_pause(thisPtr, 
        FfiConverterString.INSTANCE.Lower(groupId), ref _status)
                )
            );
        }
    }
}
