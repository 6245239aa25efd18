/*
 * Converts optional values and arrays of model types to and from the byte layout held in a
 * RustBuffer. It also declares the model enums, a native byte-block struct, and the core and
 * listener interfaces. Each converter is a singleton in its static INSTANCE field and hands
 * per-item work to the element type's own INSTANCE, so an optional or sequence wraps whatever that
 * element converter writes. Write, Read and AllocationSize of a converter follow one layout and
 * must be changed together, or every later field in the same stream is read from the wrong offset.
 * LocoErrorMessage shows the call pattern: lower the argument, call the native function through
 * RustCall with a status, then lift the returned buffer.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;


namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Layout: one tag byte, 0 for null and 1 for present, followed by the string's own encoding
    /// only when present.
    /// </summary>
    class FfiConverterOptionalString: FfiConverterRustBuffer<string?>
    {
        public override string? Read(BigEndianStream stream)
        {
            // Any non-zero tag counts as present, not just 1; on a 0 tag nothing more is consumed,
            // so the next field starts right after the tag.
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterString.INSTANCE.Read(stream);
        }

        public override int AllocationSize(string? value)
        {
            if (value == null) {
                // Example: null costs 1 byte; a present value costs 1 plus whatever the string
                // converter reports for it, matching the tag plus payload that Write emits.
                return 1;
            } else {
                return 1 + FfiConverterString.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(string? value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                // The tag is written before the payload because Read decides from the first byte
                // whether to read anything further.
                stream.WriteByte(1);
                FfiConverterString.INSTANCE.Write(value, stream);
            }
        }
        public static FfiConverterOptionalString INSTANCE = new FfiConverterOptionalString();
    }

    /// <summary>
    /// Same tag-byte layout as the optional string, with the payload framed by the NowPlaying
    /// converter.
    /// </summary>
    class FfiConverterOptionalTypeNowPlaying: FfiConverterRustBuffer<NowPlaying?>
    {
        public override NowPlaying? Read(BigEndianStream stream)
        {
            // Tag 0 yields null without calling the NowPlaying converter; any other tag value
            // reads a full NowPlaying next.
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterTypeNowPlaying.INSTANCE.Read(stream);
        }

        public override int AllocationSize(NowPlaying? value)
        {
            if (value == null) {
                return 1;
            } else {
                return 1 + FfiConverterTypeNowPlaying.INSTANCE.AllocationSize(value);
            }
        }

        public override void Write(NowPlaying? value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteByte(0);
            } else {
                stream.WriteByte(1);
                FfiConverterTypeNowPlaying.INSTANCE.Write(value, stream);
            }
        }
        public static FfiConverterOptionalTypeNowPlaying INSTANCE = new FfiConverterOptionalTypeNowPlaying();
    }

    /// <summary>
    /// Layout: a 4-byte count written by WriteInt, then each element's encoding in array order; how
    /// a single string is framed is left to the string converter.
    /// </summary>
    class FfiConverterSequenceString: FfiConverterRustBuffer<string[]>
    {
        public override string[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                // A zero count returns an empty array and reads nothing more from the stream.
                return [];
            }
            // A negative count makes this allocation throw OverflowException, so a bad prefix
            // fails here before any element is read.
            var array = new string[length];
            var readItemFn = FfiConverterString.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(string[] value)
        {
            // 4 bytes for the count, which Write emits in every case, including null.
            var sizeForLength = 4;
            // Null is sized and written as a zero count, so it comes back from Read as an empty
            // array, not as null.
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterString.INSTANCE.AllocationSize;
            // Example: two strings the element converter sizes at 7 and 9 bytes give 4 + 16 = 20
            // bytes in total.
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(string[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            // The count goes first because Read sizes the array from it before reading any
            // element.
            stream.WriteInt(value.Length);
            var writerFn = FfiConverterString.INSTANCE.Write;
            // Elements are written in index order, the same order in which Read fills the array.
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceString INSTANCE = new FfiConverterSequenceString();
    }

    /// <summary>
    /// Same count-then-items layout, with each item encoded by the Alarm converter.
    /// </summary>
    class FfiConverterSequenceTypeAlarm: FfiConverterRustBuffer<Alarm[]>
    {
        /// <summary>
        /// Reads the count, then exactly that many Alarm encodings; a stream holding fewer would
        /// fail inside the element converter.
        /// </summary>
        public override Alarm[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new Alarm[length];
            var readItemFn = FfiConverterTypeAlarm.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(Alarm[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeAlarm.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(Alarm[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeAlarm.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeAlarm INSTANCE = new FfiConverterSequenceTypeAlarm();
    }

    /// <summary>
    /// Count-then-items layout again, with items framed by the BrowseItem converter.
    /// </summary>
    class FfiConverterSequenceTypeBrowseItem: FfiConverterRustBuffer<BrowseItem[]>
    {
        public override BrowseItem[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new BrowseItem[length];
            var readItemFn = FfiConverterTypeBrowseItem.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(BrowseItem[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeBrowseItem.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(BrowseItem[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeBrowseItem.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeBrowseItem INSTANCE = new FfiConverterSequenceTypeBrowseItem();
    }

    /// <summary>
    /// Count-then-items layout again, with items framed by the Group converter.
    /// </summary>
    class FfiConverterSequenceTypeGroup: FfiConverterRustBuffer<Group[]>
    {
        public override Group[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new Group[length];
            var readItemFn = FfiConverterTypeGroup.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(Group[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeGroup.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(Group[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeGroup.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeGroup INSTANCE = new FfiConverterSequenceTypeGroup();
    }

    /// <summary>
    /// Same count-then-items layout, with each item encoded by the Household converter.
    /// </summary>
    class FfiConverterSequenceTypeHousehold: FfiConverterRustBuffer<Household[]>
    {
        public override Household[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new Household[length];
            var readItemFn = FfiConverterTypeHousehold.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(Household[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeHousehold.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(Household[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeHousehold.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeHousehold INSTANCE = new FfiConverterSequenceTypeHousehold();
    }

    /// <summary>
    /// Count-then-items layout again, with items framed by the Player converter.
    /// </summary>
    class FfiConverterSequenceTypePlayer: FfiConverterRustBuffer<Player[]>
    {
        public override Player[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new Player[length];
            var readItemFn = FfiConverterTypePlayer.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(Player[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypePlayer.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(Player[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypePlayer.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypePlayer INSTANCE = new FfiConverterSequenceTypePlayer();
    }

    /// <summary>
    /// Count-then-items layout again, with items framed by the QueueItem converter.
    /// </summary>
    class FfiConverterSequenceTypeQueueItem: FfiConverterRustBuffer<QueueItem[]>
    {
        public override QueueItem[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new QueueItem[length];
            var readItemFn = FfiConverterTypeQueueItem.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(QueueItem[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeQueueItem.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(QueueItem[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeQueueItem.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeQueueItem INSTANCE = new FfiConverterSequenceTypeQueueItem();
    }

    /// <summary>
    /// Count-then-items layout; each Weekday is encoded by FfiConverterTypeWeekday, so this class
    /// never writes the enum's number itself.
    /// </summary>
    class FfiConverterSequenceTypeWeekday: FfiConverterRustBuffer<Weekday[]>
    {
        public override Weekday[] Read(BigEndianStream stream)
        {
            var length = stream.ReadInt();
            if (length == 0) {
                return [];
            }
            var array = new Weekday[length];
            var readItemFn = FfiConverterTypeWeekday.INSTANCE.Read;
            for (int i = 0; i < length; i++) {
                array[i] = readItemFn(stream);
            }
            return array;
        }

        public override int AllocationSize(Weekday[] value)
        {
            var sizeForLength = 4;
            if (value == null) {
                return sizeForLength;
            }

            var allocationSizeFn = FfiConverterTypeWeekday.INSTANCE.AllocationSize;
            var sizeForItems = value.Sum(item => allocationSizeFn(item));
            return sizeForLength + sizeForItems;
        }

        public override void Write(Weekday[] value, BigEndianStream stream)
        {
            if (value == null) {
                stream.WriteInt(0);
                return;
            }

            stream.WriteInt(value.Length);
            var writerFn = FfiConverterTypeWeekday.INSTANCE.Write;
            value.ForEach(item => writerFn(item, stream));
        }
        public static FfiConverterSequenceTypeWeekday INSTANCE = new FfiConverterSequenceTypeWeekday();
    }

    #pragma warning disable 612, 618

    public static class LocoModelMethods
    {
        /// <summary>
        /// Lowers the exception through the LocoError converter and calls the native function
        /// inside RustCall, which supplies the status passed by ref. It then lifts the returned
        /// buffer as a string.
        /// </summary>
        public static string LocoErrorMessage(this LocoException error) => FfiConverterString.INSTANCE.Lift(_UniffiHelpers.RustCall((ref UniffiRustCallStatus status) => _UniFFILib.uniffi_loco_model_fn_func_loco_error_message(
            FfiConverterTypeLocoError.INSTANCE.Lower(error), ref status)));

    }

    #pragma warning restore 612, 618

    /// <summary>
    /// Turns the error buffer that accompanies a failed call status into an exception of type E;
    /// the Exception constraint means the result can be thrown directly.
    /// </summary>
    internal interface CallStatusErrorHandler<E> where E: Exception {
        E Lift(RustBuffer error_buf);
    }

    /// <summary>
    /// The explicit numbers stay on this side: the converters send each member as its value plus
    /// one, a tag from 1.
    /// </summary>
    public enum ItemKind
    {
        Favourite = 0,
        Playlist = 1,
        Radio = 2,
        Artist = 3,
        Album = 4,
        Track = 5,
        Genre = 6,
        Composer = 7,
        Folder = 8,
        Other = 9,
    }

    /// <summary>
    /// PlayNow has value 0, so default(PlayAction) and an uninitialised field mean PlayNow.
    /// </summary>
    public enum PlayAction
    {
        PlayNow = 0,
        PlayNext = 1,
        AddToEnd = 2,
        ReplaceQueue = 3,
    }

    /// <summary>
    /// Off is 0, so default(RepeatMode) is Off.
    /// </summary>
    public enum RepeatMode
    {
        Off = 0,
        All = 1,
        One = 2,
    }

    /// <summary>
    /// Unknown is the highest value, 2, not 0, so default(SonosGen) is S1 rather than Unknown.
    /// </summary>
    public enum SonosGen
    {
        S1 = 0,
        S2 = 1,
        Unknown = 2,
    }

    /// <summary>
    /// Queue is 0, so default(SourceKind) is Queue rather than Other.
    /// </summary>
    public enum SourceKind
    {
        Queue = 0,
        Radio = 1,
        LineIn = 2,
        Tv = 3,
        Other = 4,
    }

    /// <summary>
    /// Playing is 0, so default(TransportState) reads as Playing, not Stopped.
    /// </summary>
    public enum TransportState
    {
        Playing = 0,
        PausedPlayback = 1,
        Stopped = 2,
        Transitioning = 3,
    }

    /// <summary>
    /// Values run from Mon = 0 to Sun = 6, so the week starts on Monday in this numbering.
    /// </summary>
    public enum Weekday
    {
        Mon = 0,
        Tue = 1,
        Wed = 2,
        Thu = 3,
        Fri = 4,
        Sat = 5,
        Sun = 6,
    }
}

namespace LocoSonos.Ffi {
    using LocoSonos.Ffi.Model;

    /// <summary>
    /// Sequential layout fixes length before data in memory; reordering or adding fields changes
    /// the struct's shape as seen across the native boundary.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal struct ForeignBytes {
        /// <summary>
        /// Byte count of the block at data; as an int it cannot describe more than int.MaxValue
        /// bytes.
        /// </summary>
        public int length;
        public IntPtr data;
    }

    /// <summary>
    /// Volume parameters are bounded by their types: SetGroupVolume and SetPlayerVolume take a byte
    /// from 0 to 255, while AdjustGroupVolume takes an sbyte delta from -128 to 127.
    /// </summary>
    public interface ILocoCore
    {
        void AdjustGroupVolume(string groupId, sbyte delta);
        void AlarmDelete(string householdId, string alarmId);
        string AlarmUpsert(string householdId, Alarm alarm);
        Alarm[] Alarms(string householdId);
        ulong ArtCacheBytes();
        BrowsePage Browse(string householdId, string objectId, uint start, uint count);
        uint BrowseLetterIndex(string householdId, string objectId, string letter);
        void ClearArtCache();
        void DeletePlaylist(string householdId, string objectId);
        byte[] FetchArt(string artKey, uint maxPx);
        void Join(string playerId, string targetGroupId);
        void Leave(string playerId);
        void NetworkChanged();
        void Next(string groupId);
        void Pause(string groupId);
        void Play(string groupId);
        void PlayItem(string groupId, BrowseItem item, PlayAction action);
        void PlayLineIn(string groupId, string sourcePlayerId);
        void PlayTv(string groupId, string playerId);
        void Previous(string groupId);
        QueuePage Queue(string groupId, uint start, uint count);
        void QueueClear(string groupId);
        void QueueMove(string groupId, uint from, uint to);
        void QueuePlayAt(string groupId, uint position);
        void QueueRemove(string groupId, uint position);
        void QueueSave(string groupId, string title);
        void Rescan();
        SearchResults SearchLibrary(string householdId, string term);
        void Seek(string groupId, ulong positionMs);
        void SetCrossfade(string groupId, bool on);
        /// <summary>
        /// SetFocus and SetSleepTimer are the only members here with nullable parameters, so null
        /// is a declared argument only for these two.
        /// </summary>
        void SetFocus(string? groupId);
        void SetGroupMembers(string coordinatorId, string[] memberIds);
        void SetGroupMute(string groupId, bool muted);
        void SetGroupVolume(string groupId, byte volume);
        void SetInternetArt(bool enabled);
        void SetPlayMode(string groupId, PlayMode mode);
        void SetPlayerMute(string playerId, bool muted);
        void SetPlayerVolume(string playerId, byte volume);
        /// <summary>
        /// Minutes is a nullable uint, so callers can pass no value at all, distinct from passing
        /// 0.
        /// </summary>
        void SetSleepTimer(string groupId, uint? minutes);
        void Shutdown();
        Household[] Snapshot();
        SpeakerClock SpeakerClock(string householdId);
        void TogglePlayPause(string groupId);
    }

    /// <summary>
    /// Three callbacks: a full households array, a single StateDelta, and a CoreStatus.
    /// </summary>
    public interface CoreListener
    {
        void OnSnapshot(Household[] households);
        void OnDelta(StateDelta delta);
        void OnStatus(CoreStatus status);
    }
}
