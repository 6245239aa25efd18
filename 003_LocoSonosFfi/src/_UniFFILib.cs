/*
 * Connects C# to the native library loco_core. One static class declares the entry points for a
 * long-lived core object, the buffer helpers, a poll/cancel/free/complete set for each future
 * result type, and a checksum function for each exported call. It also declares the delegate and
 * struct shapes native code uses when it calls back. The start function creates the core, and a
 * 64-bit handle then addresses it as the first argument of every method call. Non-primitive values
 * cross as RustBuffer, and most calls report failure through a UniffiRustCallStatus passed by
 * reference. Before any member is used, the static constructor checks the contract version, then
 * every checksum, then registers the listener.
 */
namespace LocoSonos.Ffi;

using System;
using System.Buffers;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;
#pragma warning disable 0105
using System;
using System.Buffers;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Win32.SafeHandles;

static partial class _UniFFILib {
    /// <summary>
    /// Runs once, before the first access to any static member of this class, so no native entry
    /// point declared here can be called before the checks. If a step throws, the runtime wraps the
    /// exception in TypeInitializationException, and every later use of the class fails the same
    /// way for the rest of the process. A mismatched library therefore shows up on first touch
    /// rather than as a garbled call later.
    /// </summary>
    static _UniFFILib() {
        // The contract version is checked first, so a library built against another binding
        // contract fails with the version message before any checksum entry point is looked up.
        uniffiCheckContractApiVersion();
        // Compares each exported function's checksum with the constant written into this class. It
        // throws on the first mismatch, so once one fails the functions after it in the list are
        // not checked.
        uniffiCheckApiChecksums();
        // Reached only when both checks pass, so listener registration never runs against a
        // library whose contract version or listener checksums differ.
        UniffiCallbackInterfaceCoreListener.Register();
    }

    /// <summary>
    /// Every declaration in this class resolves its symbol in loco_core by the exact EntryPoint
    /// string and uses the cdecl convention. The library is loaded at the first such call, so a
    /// missing library surfaces there as DllNotFoundException and a renamed export as
    /// EntryPointNotFoundException. This entry takes the table address as a raw pointer-sized
    /// integer. The table shape, UniffiVTableCallbackInterfaceCoreListener at the end of this
    /// class, fixes the slot order.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_init_callback_vtable_corelistener")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_init_callback_vtable_corelistener(nint @vtable);

    /// <summary>
    /// Returns a second handle to the same core object. Each handle, whether it came from
    /// core_start or from here, is released on its own through free_lococore.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_clone_lococore")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ulong uniffi_loco_core_fn_clone_lococore(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Releases one handle. After this call the handle value must not be passed to any lococore
    /// method, or to clone, because the object it named may already be gone on the native side.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_free_lococore")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_free_lococore(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// The delta crosses as a signed byte, so only -128 to 127 fit. A C# int cast to sbyte in an
    /// unchecked context wraps: (sbyte)200 becomes -56, which turns an intended raise into a cut.
    /// Range checks belong before the cast.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_adjust_group_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_adjust_group_volume(
        ulong @ptr,
        RustBuffer @groupId,
        sbyte @delta,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Both identifiers arrive as serialized RustBuffer values. Argument buffers pass over to the
    /// native side, which takes them, so the caller must not free them again after the call. Both
    /// parameters share one type, so type checking cannot catch the household and alarm identifiers
    /// being swapped.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_alarm_delete")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_alarm_delete(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @alarmId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Returns a RustBuffer that belongs to the caller, who reads the serialized result and then
    /// releases it with ffi_loco_core_rustbuffer_free. When the status reports an error, the
    /// returned buffer is not a result and should not be decoded as one.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_alarm_upsert")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_alarm_upsert(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @alarm,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same ownership as alarm_upsert: only the household identifier is sent, and the returned
    /// buffer is the caller's to read and free.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_alarms")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_alarms(
        ulong @ptr,
        RustBuffer @householdId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Returns its figure directly as a 64-bit unsigned value, so no buffer needs freeing. A value
    /// above long.MaxValue would turn negative if cast to long without checking.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_art_cache_bytes")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ulong uniffi_loco_core_fn_method_lococore_art_cache_bytes(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// start and count are unsigned 32-bit values. A negative C# int cast to uint wraps, so -1
    /// becomes 4294967295 and asks for a huge window instead of failing on this side. The result
    /// comes back as a caller-owned buffer.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_browse")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_browse(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @objectId,
        uint @start,
        uint @count,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Returns a plain uint rather than a buffer, so nothing needs freeing. The letter itself
    /// crosses as a RustBuffer like the identifiers, not as a char.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_browse_letter_index")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial uint uniffi_loco_core_fn_method_lococore_browse_letter_index(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @objectId,
        RustBuffer @letter,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes only the core handle, with no household or group argument, and returns nothing but the
    /// status.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_clear_art_cache")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_clear_art_cache(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Sends a household and an object identifier and returns nothing. Failure is reported only
    /// through the status argument, so callers must inspect it to learn whether the call succeeded.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_delete_playlist")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_delete_playlist(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @objectId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// maxPx is an unsigned 32-bit bound, and the art key crosses as a buffer. The result is a
    /// caller-owned RustBuffer that must be freed after it is read.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_fetch_art")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_fetch_art(
        ulong @ptr,
        RustBuffer @artKey,
        uint @maxPx,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes the player and the target group, in that order. Both are RustBuffer, so type checking
    /// cannot catch swapped arguments; only the order at the call site keeps them apart.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_join")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_join(
        ulong @ptr,
        RustBuffer @playerId,
        RustBuffer @targetGroupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes only the player identifier. Unlike join, there is no target group.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_leave")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_leave(
        ulong @ptr,
        RustBuffer @playerId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Carries no payload beyond the handle, and any outcome arrives only through the status.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_network_changed")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_network_changed(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// next, pause, play, previous and toggle_play_pause share this shape: the core handle plus one
    /// serialized group identifier, with no return value. A call wired to the wrong one of them
    /// still compiles.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_next")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_next(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same shape as next. Success is known only from the status, since nothing is returned.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_pause")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_pause(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_play")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_play(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes three buffers in the order group, item, action. All share the RustBuffer type, so a
    /// swap between any two of them is not caught by type checking.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_play_item")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_play_item(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @item,
        RustBuffer @action,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Both the group and the source player cross as buffers, in this order. play_tv below has the
    /// same two-buffer shape with a player in second place.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_play_line_in")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_play_line_in(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @sourcePlayerId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same two-buffer shape as play_line_in: group first, player second.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_play_tv")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_play_tv(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @playerId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_previous")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_previous(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same unsigned 32-bit paging pair as browse, keyed by group instead of household and object.
    /// The returned buffer is the caller's to read and free.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_queue(
        ulong @ptr,
        RustBuffer @groupId,
        uint @start,
        uint @count,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Group identifier only. Nothing is returned, so the status is the only sign of the result.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue_clear")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_queue_clear(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// from and to are unsigned 32-bit positions, so a -1 sentinel from C# would wrap to 4294967295
    /// rather than fail on this side.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue_move")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_queue_move(
        ulong @ptr,
        RustBuffer @groupId,
        uint @from,
        uint @to,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// position is unsigned 32-bit, like the queue_move indices, and is not range-checked on this
    /// side.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue_play_at")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_queue_play_at(
        ulong @ptr,
        RustBuffer @groupId,
        uint @position,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Shares queue_play_at's exact shape (handle, group buffer, uint position), so a call aimed at
    /// the wrong one of the two would still compile.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue_remove")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_queue_remove(
        ulong @ptr,
        RustBuffer @groupId,
        uint @position,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// The title is serialized into a RustBuffer like any identifier. The call returns only status.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_queue_save")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_queue_save(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @title,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes only the core handle, like network_changed and clear_art_cache.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_rescan")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_rescan(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// The search term crosses as a buffer, and the results return as a caller-owned buffer to read
    /// and then free.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_search_library")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_search_library(
        ulong @ptr,
        RustBuffer @householdId,
        RustBuffer @term,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// positionMs is an unsigned 64-bit value. A negative long cast to ulong wraps, for example -1
    /// to 18446744073709551615.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_seek")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_seek(
        ulong @ptr,
        RustBuffer @groupId,
        ulong @positionMs,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Booleans cross as sbyte, 1 for true and 0 for false. The same encoding applies to the muted
    /// and enabled parameters below.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_crossfade")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_crossfade(
        ulong @ptr,
        RustBuffer @groupId,
        sbyte @on,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Group identifier only, with no return value beyond the status.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_focus")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_focus(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// memberIds travels as one RustBuffer holding every member identifier serialized together, not
    /// one buffer per member. The coordinator comes first, and both parameters are buffers, so
    /// their order is not checked by type.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_group_members")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_group_members(
        ulong @ptr,
        RustBuffer @coordinatorId,
        RustBuffer @memberIds,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// muted uses the sbyte boolean encoding noted at set_crossfade.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_group_mute")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_group_mute(
        ulong @ptr,
        RustBuffer @groupId,
        sbyte @muted,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// volume is an unsigned byte, so only 0 to 255 can be sent; any narrower limit is for the
    /// native side to apply. In an unchecked context (byte)300 becomes 44, a much quieter setting
    /// than intended.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_group_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_group_volume(
        ulong @ptr,
        RustBuffer @groupId,
        byte @volume,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// A core-wide switch with no household, group or player argument. enabled uses the sbyte
    /// boolean encoding.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_internet_art")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_internet_art(
        ulong @ptr,
        sbyte @enabled,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// mode crosses as a serialized buffer rather than as a numeric code.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_play_mode")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_play_mode(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @mode,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Per-player counterpart of set_group_mute with an identical shape, but the buffer names a
    /// player, so passing a group identifier would still compile.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_player_mute")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_player_mute(
        ulong @ptr,
        RustBuffer @playerId,
        sbyte @muted,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Per-player counterpart of set_group_volume, with the same 0 to 255 byte range and the same
    /// wrap on unchecked casts.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_player_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_player_volume(
        ulong @ptr,
        RustBuffer @playerId,
        byte @volume,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// minutes is a RustBuffer, not an integer like the other numeric parameters here, so it has to
    /// be serialized before the call.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_set_sleep_timer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_set_sleep_timer(
        ulong @ptr,
        RustBuffer @groupId,
        RustBuffer @minutes,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes only the handle and is a separate entry point from free_lococore. Releasing the handle
    /// still goes through that free call.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_shutdown")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_shutdown(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Returns a caller-owned buffer holding the serialized snapshot, to be read and then freed.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_snapshot")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_snapshot(
        ulong @ptr,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same shape as alarms: a household goes in and a caller-owned buffer comes out.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_speaker_clock")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer uniffi_loco_core_fn_method_lococore_speaker_clock(
        ulong @ptr,
        RustBuffer @householdId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Same shape as play and pause: group identifier in, status only out.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_method_lococore_toggle_play_pause")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void uniffi_loco_core_fn_method_lococore_toggle_play_pause(
        ulong @ptr,
        RustBuffer @groupId,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// A free function, not a method: it takes no core handle. It receives the serialized config,
    /// and the listener as a 64-bit handle, the same width as the uniffiHandle the listener
    /// delegates receive. It returns the core handle that every lococore method takes as its first
    /// argument.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_fn_func_core_start")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ulong uniffi_loco_core_fn_func_core_start(
        RustBuffer @config,
        ulong @listener,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Asks the native side for a buffer of size bytes. The result is owned by the caller until it
    /// is passed as an argument or freed.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rustbuffer_alloc")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer ffi_loco_core_rustbuffer_alloc(
        ulong @size,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Builds a RustBuffer from a ForeignBytes value. The result is owned by the caller like any
    /// returned buffer.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rustbuffer_from_bytes")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer ffi_loco_core_rustbuffer_from_bytes(
        ForeignBytes @bytes,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Releases a buffer from the native side. Each buffer is freed at most once, and not at all
    /// after it has been passed as an argument.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rustbuffer_free")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rustbuffer_free(
        RustBuffer @buf,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Takes the old buffer and returns one with room for at least additional more bytes. The
    /// storage may move, so only the returned buffer may be used afterwards.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rustbuffer_reserve")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer ffi_loco_core_rustbuffer_reserve(
        RustBuffer @buf,
        ulong @additional,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Each future result type has the same four entry points. poll registers a continuation
    /// function pointer (UniffiRustFutureContinuationCallback shape) together with callbackData,
    /// which comes back to that function. Once the future is ready, complete reads the value and
    /// status, and free releases the handle. cancel asks the future to stop, but the handle still
    /// goes through free afterwards.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_u8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_u8(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    /// <summary>
    /// Cancellation carries no status argument, so it cannot report failure.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_u8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_u8(
        ulong @handle
    );

    /// <summary>
    /// Releases the future handle. The handle must not be polled or completed after this.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_u8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_u8(
        ulong @handle
    );

    /// <summary>
    /// Returns the byte result. When the status reports an error, the returned byte is not a
    /// result.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_u8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial byte ffi_loco_core_rust_future_complete_u8(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Signed-byte group: same protocol as the u8 group, and only the complete return type differs.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_i8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_i8(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_i8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_i8(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_i8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_i8(
        ulong @handle
    );

    /// <summary>
    /// Returns sbyte, the same type used for booleans elsewhere here, so 1 and 0 read as true and
    /// false where the awaited call yields a boolean.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_i8")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial sbyte ffi_loco_core_rust_future_complete_i8(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Unsigned 16-bit group, following the same poll, cancel, free, complete order.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_u16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_u16(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_u16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_u16(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_u16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_u16(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_u16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort ffi_loco_core_rust_future_complete_u16(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Signed 16-bit group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_i16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_i16(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_i16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_i16(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_i16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_i16(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_i16")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial short ffi_loco_core_rust_future_complete_i16(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Unsigned 32-bit group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_u32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_u32(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_u32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_u32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_u32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_u32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_u32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial uint ffi_loco_core_rust_future_complete_u32(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Signed 32-bit group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_i32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_i32(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_i32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_i32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_i32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_i32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_i32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial int ffi_loco_core_rust_future_complete_i32(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Unsigned 64-bit group. complete_u64 returns a ulong, the same width as the object handles
    /// used elsewhere here.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_u64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_u64(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_u64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_u64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_u64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_u64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_u64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ulong ffi_loco_core_rust_future_complete_u64(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Signed 64-bit group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_i64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_i64(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_i64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_i64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_i64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_i64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_i64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial long ffi_loco_core_rust_future_complete_i64(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// 32-bit floating-point group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_f32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_f32(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_f32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_f32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_f32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_f32(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_f32")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial float ffi_loco_core_rust_future_complete_f32(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// 64-bit floating-point group, with the same protocol.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_f64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_f64(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_f64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_f64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_f64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_f64(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_f64")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial double ffi_loco_core_rust_future_complete_f64(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// RustBuffer group: the poll and cancel steps match the other types, but the completed value
    /// is itself a buffer that needs its own release.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_rust_buffer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_rust_buffer(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_rust_buffer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_rust_buffer(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_rust_buffer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_rust_buffer(
        ulong @handle
    );

    /// <summary>
    /// The returned RustBuffer belongs to the caller and is freed with
    /// ffi_loco_core_rustbuffer_free, separately from freeing the future handle.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_rust_buffer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial RustBuffer ffi_loco_core_rust_future_complete_rust_buffer(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Void group: the future produces no value, only an outcome.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_poll_void")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_poll_void(
        ulong @handle,
        nint @callback,
        ulong @callbackData
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_cancel_void")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_cancel_void(
        ulong @handle
    );

    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_free_void")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_free_void(
        ulong @handle
    );

    /// <summary>
    /// Returns no value, so the status argument is the only signal of whether the awaited call
    /// succeeded.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_rust_future_complete_void")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial void ffi_loco_core_rust_future_complete_void(
        ulong @handle,
        ref UniffiRustCallStatus @rustCallStatus
    );

    /// <summary>
    /// Checksum entry points take no arguments and no status. Each returns a 16-bit value that
    /// uniffiCheckApiChecksums compares with the constant written into this class.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_func_core_start")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_func_core_start();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_adjust_group_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_adjust_group_volume();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_alarm_delete")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_alarm_delete();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_alarm_upsert")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_alarm_upsert();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_alarms")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_alarms();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_art_cache_bytes")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_art_cache_bytes();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_browse")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_browse();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_browse_letter_index")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_browse_letter_index();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_clear_art_cache")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_clear_art_cache();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_delete_playlist")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_delete_playlist();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_fetch_art")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_fetch_art();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_join")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_join();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_leave")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_leave();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_network_changed")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_network_changed();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_next")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_next();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_pause")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_pause();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_play")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_play();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_play_item")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_play_item();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_play_line_in")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_play_line_in();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_play_tv")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_play_tv();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_previous")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_previous();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue_clear")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue_clear();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue_move")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue_move();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue_play_at")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue_play_at();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue_remove")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue_remove();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_queue_save")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_queue_save();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_rescan")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_rescan();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_search_library")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_search_library();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_seek")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_seek();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_crossfade")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_crossfade();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_focus")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_focus();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_group_members")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_group_members();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_group_mute")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_group_mute();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_group_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_group_volume();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_internet_art")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_internet_art();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_play_mode")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_play_mode();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_player_mute")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_player_mute();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_player_volume")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_player_volume();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_set_sleep_timer")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_set_sleep_timer();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_shutdown")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_shutdown();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_snapshot")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_snapshot();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_speaker_clock")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_speaker_clock();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_lococore_toggle_play_pause")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_lococore_toggle_play_pause();

    /// <summary>
    /// The three corelistener checksums cover the callback side, so a change in a listener method's
    /// shape is caught the same way as a change in a core method.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_corelistener_on_snapshot")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_corelistener_on_snapshot();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_corelistener_on_delta")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_corelistener_on_delta();

    [LibraryImport("loco_core", EntryPoint = "uniffi_loco_core_checksum_method_corelistener_on_status")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial ushort uniffi_loco_core_checksum_method_corelistener_on_status();

    /// <summary>
    /// Takes no status argument, so it can only return a number, which
    /// uniffiCheckContractApiVersion compares.
    /// </summary>
    [LibraryImport("loco_core", EntryPoint = "ffi_loco_core_uniffi_contract_version")]
    [UnmanagedCallConv(CallConvs = [typeof(System.Runtime.CompilerServices.CallConvCdecl)])]
    public static partial uint ffi_loco_core_uniffi_contract_version();

    /// <summary>
    /// Reads the library's contract version and throws UniffiContractVersionException unless it
    /// equals 30. There is no accepted range: any other value fails, higher or lower. A library
    /// returning 29, for example, gets a message with expected `30` and returned `29`.
    /// </summary>
    private static void uniffiCheckContractApiVersion() {
        uint libraryVersion = ffi_loco_core_uniffi_contract_version();
        if (30u != libraryVersion) {
            throw new UniffiContractVersionException($"LocoSonos.Ffi: uniffi bindings expected version `30`, library returned `{libraryVersion}`");
        }
    }

    /// <summary>
    /// Calls every checksum entry point declared above, each paired with its expected constant; the
    /// string argument only labels the error message. The order changes only which mismatch is
    /// reported, because the first failing line throws and the rest are skipped.
    /// </summary>
    private static void uniffiCheckApiChecksums() {
        // Each line names the export, gives the expected constant, and calls the export. The name
        // string and the called function must stay in step, or a mismatch would be reported under
        // the wrong name.
        uniffiCheckChecksum("uniffi_loco_core_checksum_func_core_start", 42647, uniffi_loco_core_checksum_func_core_start());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_adjust_group_volume", 31181, uniffi_loco_core_checksum_method_lococore_adjust_group_volume());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_alarm_delete", 26857, uniffi_loco_core_checksum_method_lococore_alarm_delete());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_alarm_upsert", 47058, uniffi_loco_core_checksum_method_lococore_alarm_upsert());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_alarms", 28149, uniffi_loco_core_checksum_method_lococore_alarms());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_art_cache_bytes", 37654, uniffi_loco_core_checksum_method_lococore_art_cache_bytes());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_browse", 63822, uniffi_loco_core_checksum_method_lococore_browse());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_browse_letter_index", 29245, uniffi_loco_core_checksum_method_lococore_browse_letter_index());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_clear_art_cache", 2866, uniffi_loco_core_checksum_method_lococore_clear_art_cache());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_delete_playlist", 55707, uniffi_loco_core_checksum_method_lococore_delete_playlist());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_fetch_art", 24511, uniffi_loco_core_checksum_method_lococore_fetch_art());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_join", 9478, uniffi_loco_core_checksum_method_lococore_join());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_leave", 19294, uniffi_loco_core_checksum_method_lococore_leave());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_network_changed", 17936, uniffi_loco_core_checksum_method_lococore_network_changed());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_next", 23867, uniffi_loco_core_checksum_method_lococore_next());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_pause", 6634, uniffi_loco_core_checksum_method_lococore_pause());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_play", 3093, uniffi_loco_core_checksum_method_lococore_play());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_play_item", 34889, uniffi_loco_core_checksum_method_lococore_play_item());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_play_line_in", 58931, uniffi_loco_core_checksum_method_lococore_play_line_in());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_play_tv", 14976, uniffi_loco_core_checksum_method_lococore_play_tv());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_previous", 43175, uniffi_loco_core_checksum_method_lococore_previous());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue", 11521, uniffi_loco_core_checksum_method_lococore_queue());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue_clear", 51371, uniffi_loco_core_checksum_method_lococore_queue_clear());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue_move", 36135, uniffi_loco_core_checksum_method_lococore_queue_move());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue_play_at", 33304, uniffi_loco_core_checksum_method_lococore_queue_play_at());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue_remove", 1430, uniffi_loco_core_checksum_method_lococore_queue_remove());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_queue_save", 11622, uniffi_loco_core_checksum_method_lococore_queue_save());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_rescan", 9943, uniffi_loco_core_checksum_method_lococore_rescan());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_search_library", 4503, uniffi_loco_core_checksum_method_lococore_search_library());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_seek", 44214, uniffi_loco_core_checksum_method_lococore_seek());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_crossfade", 35238, uniffi_loco_core_checksum_method_lococore_set_crossfade());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_focus", 18579, uniffi_loco_core_checksum_method_lococore_set_focus());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_group_members", 52363, uniffi_loco_core_checksum_method_lococore_set_group_members());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_group_mute", 35980, uniffi_loco_core_checksum_method_lococore_set_group_mute());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_group_volume", 65049, uniffi_loco_core_checksum_method_lococore_set_group_volume());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_internet_art", 41901, uniffi_loco_core_checksum_method_lococore_set_internet_art());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_play_mode", 19492, uniffi_loco_core_checksum_method_lococore_set_play_mode());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_player_mute", 28409, uniffi_loco_core_checksum_method_lococore_set_player_mute());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_player_volume", 49849, uniffi_loco_core_checksum_method_lococore_set_player_volume());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_set_sleep_timer", 35673, uniffi_loco_core_checksum_method_lococore_set_sleep_timer());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_shutdown", 45131, uniffi_loco_core_checksum_method_lococore_shutdown());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_snapshot", 9519, uniffi_loco_core_checksum_method_lococore_snapshot());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_speaker_clock", 39459, uniffi_loco_core_checksum_method_lococore_speaker_clock());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_lococore_toggle_play_pause", 40979, uniffi_loco_core_checksum_method_lococore_toggle_play_pause());
        // The listener checks come last. A mismatch here still fails the type initializer before
        // listener registration runs.
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_corelistener_on_snapshot", 42148, uniffi_loco_core_checksum_method_corelistener_on_snapshot());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_corelistener_on_delta", 64856, uniffi_loco_core_checksum_method_corelistener_on_delta());
        uniffiCheckChecksum("uniffi_loco_core_checksum_method_corelistener_on_status", 22164, uniffi_loco_core_checksum_method_corelistener_on_status());
    }

    /// <summary>
    /// Plain equality on two ushort values, with no tolerance. If the library returned 12345 for
    /// core_start, the message would read expected `42647`, library returned `12345`.
    /// </summary>
    private static void uniffiCheckChecksum(string function, ushort expected, ushort actual) {
        if (actual != expected) {
            throw new UniffiContractChecksumException($"LocoSonos.Ffi: uniffi bindings expected function `{function}` checksum `{expected}`, library returned `{actual}`");
        }
    }

    /// <summary>
    /// Shape of the clone slot in the listener table: a handle in, a handle out. Any delegate
    /// passed to native code as a function pointer must stay referenced for as long as native code
    /// may call it. Otherwise the garbage collector can reclaim it and leave native code holding a
    /// dead pointer.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate ulong UniffiCallbackInterfaceClone(ulong handle);

    /// <summary>
    /// Shape of the onSnapshot slot, paired by its households parameter with the on_snapshot
    /// checksum. uniffiOutReturn is a raw address for a return value, and _uniffi_out_err is where
    /// the handler reports a failure back to native code instead of throwing across the boundary.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiCallbackInterfaceCoreListenerMethod0(ulong uniffiHandle, RustBuffer households, nint uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err);

    /// <summary>
    /// Shape of the onDelta slot: same layout as Method0, with the serialized delta in the buffer
    /// position.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiCallbackInterfaceCoreListenerMethod1(ulong uniffiHandle, RustBuffer delta, nint uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err);

    /// <summary>
    /// Shape of the onStatus slot: same layout again, with the serialized status in the buffer
    /// position.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiCallbackInterfaceCoreListenerMethod2(ulong uniffiHandle, RustBuffer status, nint uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err);

    /// <summary>
    /// Shape of the free slot. It has no status argument, so it cannot report failure back.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiCallbackInterfaceFree(ulong handle);

    /// <summary>
    /// Foreign-future completion callbacks, one per result type. Each receives the callbackData
    /// value and a result struct that pairs the value with a status.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteF32(ulong callbackData, UniffiForeignFutureResultF32 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteF64(ulong callbackData, UniffiForeignFutureResultF64 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteI16(ulong callbackData, UniffiForeignFutureResultI16 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteI32(ulong callbackData, UniffiForeignFutureResultI32 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteI64(ulong callbackData, UniffiForeignFutureResultI64 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteI8(ulong callbackData, UniffiForeignFutureResultI8 result);

    /// <summary>
    /// The RustBuffer variant hands over a result struct whose buffer carries the value.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteRustBuffer(ulong callbackData, UniffiForeignFutureResultRustBuffer result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteU16(ulong callbackData, UniffiForeignFutureResultU16 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteU32(ulong callbackData, UniffiForeignFutureResultU32 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteU64(ulong callbackData, UniffiForeignFutureResultU64 result);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteU8(ulong callbackData, UniffiForeignFutureResultU8 result);

    /// <summary>
    /// The void variant receives only a status inside its result struct.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureCompleteVoid(ulong callbackData, UniffiForeignFutureResultVoid result);

    /// <summary>
    /// Takes only a handle, with no status.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiForeignFutureDroppedCallback(ulong handle);

    /// <summary>
    /// Pairs a handle with a function address stored as nint. As with every struct here, the
    /// default sequential layout makes field order part of the native contract.
    /// </summary>
    public struct UniffiForeignFutureDroppedCallbackStruct {
        public ulong handle;
        public nint free;
    }

    /// <summary>
    /// All result structs share one layout: the value first, then the status. The status must be
    /// checked before the value is used, because on error the value is not a result.
    /// </summary>
    public struct UniffiForeignFutureResultF32 {
        public float returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultF64 {
        public double returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultI16 {
        public short returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultI32 {
        public int returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultI64 {
        public long returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultI8 {
        public sbyte returnValue;
        public UniffiRustCallStatus callStatus;
    }

    /// <summary>
    /// The buffer in returnValue follows the usual ownership rule: whoever receives it reads it and
    /// then frees it once.
    /// </summary>
    public struct UniffiForeignFutureResultRustBuffer {
        public RustBuffer returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultU16 {
        public ushort returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultU32 {
        public uint returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultU64 {
        public ulong returnValue;
        public UniffiRustCallStatus callStatus;
    }

    public struct UniffiForeignFutureResultU8 {
        public byte returnValue;
        public UniffiRustCallStatus callStatus;
    }

    /// <summary>
    /// Holds only a status, since there is no value to return.
    /// </summary>
    public struct UniffiForeignFutureResultVoid {
        public UniffiRustCallStatus callStatus;
    }

    /// <summary>
    /// Continuation passed to the poll functions as nint. data is the callbackData given to poll,
    /// handed back so one function can serve many futures. pollResult is a signed byte.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void UniffiRustFutureContinuationCallback(ulong data, sbyte pollResult);

    /// <summary>
    /// Five function pointers in a fixed order: free, clone, then one slot per listener method in
    /// the order on_snapshot, on_delta, on_status, matching Method0, Method1 and Method2.
    /// Sequential layout makes this order binding, so inserting or reordering a field would make
    /// native code call the wrong function.
    /// </summary>
    public struct UniffiVTableCallbackInterfaceCoreListener {
        /// <summary>
        /// Takes a pointer to a function of the UniffiCallbackInterfaceFree shape.
        /// </summary>
        public nint uniffiFree;
        /// <summary>
        /// Takes a pointer to a function of the UniffiCallbackInterfaceClone shape.
        /// </summary>
        public nint uniffiClone;
        /// <summary>
        /// Takes a pointer to a function of the UniffiCallbackInterfaceCoreListenerMethod0 shape.
        /// </summary>
        public nint onSnapshot;
        /// <summary>
        /// Takes a pointer to a function of the Method1 shape.
        /// </summary>
        public nint onDelta;
        /// <summary>
        /// Takes a pointer to a function of the Method2 shape.
        /// </summary>
        public nint onStatus;
    }
}
#pragma warning restore 0105
