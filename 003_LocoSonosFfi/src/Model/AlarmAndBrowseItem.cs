/*
 * Converts strings and two records, Alarm and BrowseItem, between .NET values and the byte form
 * held in a RustBuffer or a BigEndianStream. A lone string travels in its own RustBuffer: Lift
 * decodes it and Lower encodes it. Inside a stream, a string is a 4-byte length prefix followed by
 * its UTF-8 bytes, handled by Read and Write. Each record converter reads, sizes and writes its
 * fields in one fixed positional order by delegating to per-field converters. AllocationSize sums
 * the per-field sizes, so a buffer can be sized before Write fills it.
 */
using System;

namespace LocoSonos.Ffi.Model {
    // FfiType: String
    class FfiConverterString: FfiConverter<string, RustBuffer> {
        /// <summary>
        /// Shared instance; the converter has no instance fields, so one object serves every call.
        /// </summary>
        public static FfiConverterString INSTANCE = new FfiConverterString();

        /// <summary>
        /// Lift takes ownership of the buffer. The finally frees it whether decoding succeeds or
        /// throws, so the caller must not use or free it afterwards.
        /// </summary>
        public override string Lift(RustBuffer value) {
            try {
                unsafe {
                    // The whole buffer is the UTF-8 text with no length prefix, unlike the stream
                    // form read by Read.
                    return System.Text.Encoding.UTF8.GetString((byte*)value.data, Convert.ToInt32(value.len));
                }
            }
            finally {
                RustBuffer.Free(value);
            }
        }

        public override string Read(BigEndianStream stream) {
            // The prefix counts UTF-8 bytes, not characters. For example, "héllo" has a prefix of
            // 6, not 5.
            int length = stream.ReadInt();
            return stream.ReadUtf8String(length);
        }

        public override RustBuffer Lower(string value) {
            unsafe {
                // The buffer is sized in UTF-8 bytes, which can exceed value.Length for non-ASCII
                // text; a single "é" needs 2 bytes. A null value makes GetByteCount throw before
                // anything is allocated.
                var length = System.Text.Encoding.UTF8.GetByteCount(value);
                var buffer = RustBuffer.Alloc(length);
                try {
                    // The fixed statement pins the string so the garbage collector cannot move its
                    // characters while the raw pointer copy runs.
                    fixed (char* source = value) {
                        System.Text.Encoding.UTF8.GetBytes(source, value.Length, (byte *)buffer.data, Convert.ToInt32(buffer.len));
                    }
                    // On success the caller owns the buffer and is responsible for freeing it.
                    return buffer;
                } catch {
                    // If encoding fails, the freshly allocated buffer is released before the
                    // exception is rethrown, so it does not leak.
                    RustBuffer.Free(buffer);
                    throw;
                }
            }
        }

        public override int AllocationSize(string value) {
            var length = System.Text.Encoding.UTF8.GetByteCount(value);
            // This adds 4 bytes for the length prefix that Read consumes, plus the UTF-8 byte
            // count. For example, "Kitchen" is 7 bytes, so the size is 11.
            return 4 + length;
        }

        public override void Write(string value, BigEndianStream stream) {
            // The stream writes the length prefix and the encoded bytes itself.
            stream.WriteUtf8String(value);
        }
    }

    
    /// <summary>
    /// The declaration order of these parameters is the positional order that the converter's Read
    /// fills.
    /// </summary>
    public record Alarm(
        string Id, 
        string RoomId, 
        string StartTime, 
        string Duration, 
        Recurrence Recurrence, 
        bool Enabled, 
        string? ProgramUri, 
        string? ProgramTitle, 
        string? ProgramMetadata, 
        PlayMode PlayMode, 
        byte Volume, 
        bool IncludeLinkedZones
    ) {
    }
    
    /// <summary>
    /// Fields are serialized by position with no names or tags. Adding, removing or reordering a
    /// field means changing Read, AllocationSize and Write together, in step with whatever reads or
    /// writes the other side.
    /// </summary>
    class FfiConverterTypeAlarm: FfiConverterRustBuffer<Alarm> {
        public static FfiConverterTypeAlarm INSTANCE = new FfiConverterTypeAlarm();

        public override Alarm Read(BigEndianStream stream) {
            // C# evaluates arguments left to right, so each Read consumes the next field from the
            // stream. This argument order is the wire order.
            return new Alarm(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterTypeRecurrence.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterTypePlayMode.INSTANCE.Read(stream),
                FfiConverterUInt8.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(Alarm value) {
            // Each string adds 4 plus its byte count. Booleans, the byte Volume and the enum-like
            // fields add whatever their own converters report.
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.Id) +
                FfiConverterString.INSTANCE.AllocationSize(value.RoomId) +
                FfiConverterString.INSTANCE.AllocationSize(value.StartTime) +
                FfiConverterString.INSTANCE.AllocationSize(value.Duration) +
                FfiConverterTypeRecurrence.INSTANCE.AllocationSize(value.Recurrence) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Enabled) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.ProgramUri) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.ProgramTitle) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.ProgramMetadata) +
                FfiConverterTypePlayMode.INSTANCE.AllocationSize(value.PlayMode) +
                FfiConverterUInt8.INSTANCE.AllocationSize(value.Volume) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.IncludeLinkedZones);
        }

        public override void Write(Alarm value, BigEndianStream stream) {
            // The write order must mirror Read exactly, or every later field is misread.
            FfiConverterString.INSTANCE.Write(value.Id, stream);
            FfiConverterString.INSTANCE.Write(value.RoomId, stream);
            FfiConverterString.INSTANCE.Write(value.StartTime, stream);
            FfiConverterString.INSTANCE.Write(value.Duration, stream);
            FfiConverterTypeRecurrence.INSTANCE.Write(value.Recurrence, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Enabled, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.ProgramUri, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.ProgramTitle, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.ProgramMetadata, stream);
            FfiConverterTypePlayMode.INSTANCE.Write(value.PlayMode, stream);
            FfiConverterUInt8.INSTANCE.Write(value.Volume, stream);
            FfiConverterBoolean.INSTANCE.Write(value.IncludeLinkedZones, stream);
        }
    }

    
    /// <summary>
    /// BrowseItem uses the same positional scheme as Alarm.
    /// </summary>
    public record BrowseItem(
        string Id, 
        string ParentId, 
        string Title, 
        string? Subtitle, 
        ItemKind Kind, 
        string? ArtKey, 
        bool Playable, 
        bool Browsable, 
        string? Uri, 
        string? Metadata, 
        bool Queueable
    ) {
    }
    
    class FfiConverterTypeBrowseItem: FfiConverterRustBuffer<BrowseItem> {
        public static FfiConverterTypeBrowseItem INSTANCE = new FfiConverterTypeBrowseItem();

        public override BrowseItem Read(BigEndianStream stream) {
            // Playable and Browsable are adjacent booleans. Swapping them here or in Write would
            // still parse, but it would silently exchange their values.
            return new BrowseItem(
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterTypeItemKind.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterOptionalString.INSTANCE.Read(stream),
                FfiConverterBoolean.INSTANCE.Read(stream)
            );
        }

        public override int AllocationSize(BrowseItem value) {
            // The sum must cover every field that Write emits, or the buffer sized from it will be
            // too small or too large.
            return 
                FfiConverterString.INSTANCE.AllocationSize(value.Id) +
                FfiConverterString.INSTANCE.AllocationSize(value.ParentId) +
                FfiConverterString.INSTANCE.AllocationSize(value.Title) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Subtitle) +
                FfiConverterTypeItemKind.INSTANCE.AllocationSize(value.Kind) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.ArtKey) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Playable) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Browsable) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Uri) +
                FfiConverterOptionalString.INSTANCE.AllocationSize(value.Metadata) +
                FfiConverterBoolean.INSTANCE.AllocationSize(value.Queueable);
        }

        public override void Write(BrowseItem value, BigEndianStream stream) {
            // The order here must match Read field for field, including where the optional strings
            // sit between the required ones.
            FfiConverterString.INSTANCE.Write(value.Id, stream);
            FfiConverterString.INSTANCE.Write(value.ParentId, stream);
            FfiConverterString.INSTANCE.Write(value.Title, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Subtitle, stream);
            FfiConverterTypeItemKind.INSTANCE.Write(value.Kind, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.ArtKey, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Playable, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Browsable, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Uri, stream);
            FfiConverterOptionalString.INSTANCE.Write(value.Metadata, stream);
            FfiConverterBoolean.INSTANCE.Write(value.Queueable, stream);
        }
    }
}
