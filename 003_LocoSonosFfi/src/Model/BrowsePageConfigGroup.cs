/*
 * Defines plain data records and converters that move BrowsePage and CoreConfig values across a
 * byte buffer through BigEndianStream. Each converter handles its record field by field, in the
 * record's declared order, and hands every field to a per-type converter's INSTANCE.
 * AllocationSize sums the field sizes to give the buffer length, Write emits the fields and Read
 * rebuilds the record from them in the same order. All three methods must therefore stay in
 * lockstep.
 */
namespace LocoSonos.Ffi.Model
{
    /// <summary>
    /// Items carries one page of results, and Start, Total and UpdateId travel alongside it as
    /// unsigned 32-bit fields.
    /// </summary>
    public record BrowsePage(BrowseItem[] Items, uint Start, uint Total, uint UpdateId);
}
namespace LocoSonos.Ffi.Model
{
    class FfiConverterTypeBrowsePage: FfiConverterRustBuffer<BrowsePage>
    {
        public override BrowsePage Read(BigEndianStream stream)
        {
            // C# evaluates constructor arguments left to right, so this reads Items, then Start,
            // Total and UpdateId, the same order Write uses; reordering the arguments would shift
            // every field read after the change.
            return new BrowsePage(FfiConverterSequenceTypeBrowseItem.INSTANCE.Read(stream), FfiConverterUInt32.INSTANCE.Read(stream), FfiConverterUInt32.INSTANCE.Read(stream), FfiConverterUInt32.INSTANCE.Read(stream));
        }

        public override int AllocationSize(BrowsePage value)
        {
            // The total is the sum of each field's encoded size, so it must list exactly the
            // fields that Write emits.
            return FfiConverterSequenceTypeBrowseItem.INSTANCE.AllocationSize(value.Items) + FfiConverterUInt32.INSTANCE.AllocationSize(value.Start) + FfiConverterUInt32.INSTANCE.AllocationSize(value.Total) + FfiConverterUInt32.INSTANCE.AllocationSize(value.UpdateId);
        }

        public override void Write(BrowsePage value, BigEndianStream stream)
        {
            // This order is the byte layout; any change here needs the same change in Read and the
            // matching terms in AllocationSize.
            FfiConverterSequenceTypeBrowseItem.INSTANCE.Write(value.Items, stream);
            FfiConverterUInt32.INSTANCE.Write(value.Start, stream);
            FfiConverterUInt32.INSTANCE.Write(value.Total, stream);
            FfiConverterUInt32.INSTANCE.Write(value.UpdateId, stream);
        }
        public static FfiConverterTypeBrowsePage INSTANCE = new FfiConverterTypeBrowsePage();
    }
}
namespace LocoSonos.Ffi.Model
{
    /// <summary>
    /// The record is positional, and its parameter order is the one the converter below reads and
    /// writes.
    /// </summary>
    public record CoreConfig(string CacheDir, string[] ManualIps, string? PreferredInterface, bool DisableSsdp, bool EnableS1Experimental, bool ForcePolling, uint CommandTimeoutMs, bool InternetArt);
}
namespace LocoSonos.Ffi.Model
{
    class FfiConverterTypeCoreConfig: FfiConverterRustBuffer<CoreConfig>
    {
        public override CoreConfig Read(BigEndianStream stream)
        {
            // This makes eight reads in parameter order: a string, a string sequence, an optional
            // string, three booleans, a 32-bit unsigned value and a final boolean.
            return new CoreConfig(FfiConverterString.INSTANCE.Read(stream), FfiConverterSequenceString.INSTANCE.Read(stream), FfiConverterOptionalString.INSTANCE.Read(stream), FfiConverterBoolean.INSTANCE.Read(stream), FfiConverterBoolean.INSTANCE.Read(stream), FfiConverterBoolean.INSTANCE.Read(stream), FfiConverterUInt32.INSTANCE.Read(stream), FfiConverterBoolean.INSTANCE.Read(stream));
        }

        public override int AllocationSize(CoreConfig value)
        {
            return FfiConverterString.INSTANCE.AllocationSize(value.CacheDir) + FfiConverterSequenceString.INSTANCE.AllocationSize(value.ManualIps) + FfiConverterOptionalString.INSTANCE.AllocationSize(value.PreferredInterface) + FfiConverterBoolean.INSTANCE.AllocationSize(value.DisableSsdp) + FfiConverterBoolean.INSTANCE.AllocationSize(value.EnableS1Experimental) + FfiConverterBoolean.INSTANCE.AllocationSize(value.ForcePolling) + FfiConverterUInt32.INSTANCE.AllocationSize(value.CommandTimeoutMs) + FfiConverterBoolean.INSTANCE.AllocationSize(value.InternetArt);
        }

        public override void Write(CoreConfig value, BigEndianStream stream)
        {
            FfiConverterString.INSTANCE.Write(value.CacheDir, stream);
            FfiConverterSequenceString.INSTANCE.Write(value.ManualIps, stream);
            // PreferredInterface is nullable, so it goes through the optional-string converter
            // rather than the plain one used for CacheDir.
            FfiConverterOptionalString.INSTANCE.Write(value.PreferredInterface, stream);
            FfiConverterBoolean.INSTANCE.Write(value.DisableSsdp, stream);
            FfiConverterBoolean.INSTANCE.Write(value.EnableS1Experimental, stream);
            FfiConverterBoolean.INSTANCE.Write(value.ForcePolling, stream);
            FfiConverterUInt32.INSTANCE.Write(value.CommandTimeoutMs, stream);
            FfiConverterBoolean.INSTANCE.Write(value.InternetArt, stream);
        }
        public static FfiConverterTypeCoreConfig INSTANCE = new FfiConverterTypeCoreConfig();
    }
}
namespace LocoSonos.Ffi.Model
{
    /// <summary>
    /// The position and sleep-timer readings each sit beside a SampledAtMs field, and NowPlaying
    /// and SleepTimerRemainingS are nullable, so either may be absent.
    /// </summary>
    public record Group(string Id, string CoordinatorId, string[] MemberIds, string DisplayName, TransportState Transport, PlayMode PlayMode, bool Crossfade, NowPlaying? NowPlaying, ulong PositionMs, ulong PositionSampledAtMs, byte GroupVolume, bool GroupMuted, uint? SleepTimerRemainingS, ulong SleepTimerSampledAtMs, SourceKind Source);
}
