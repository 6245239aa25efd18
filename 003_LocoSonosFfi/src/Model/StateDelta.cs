/*
 * Converts a set of state-change records, two enums and two optional unsigned integers to and from
 * a BigEndianStream. Each converter supplies Read, AllocationSize and Write, and AllocationSize
 * must report exactly the bytes Write emits so a buffer can be sized before writing. The
 * StateDelta variants travel as a 4-byte tag numbered from 1, followed by the variant's fields in
 * declaration order, and Read must consume them in that same order. The enums are a bare 4-byte
 * tag, and the optional integers are a one-byte presence flag followed by the value. Unknown tags
 * on read, or values no case matches on write, raise InternalException.
 */
using System;
using System.Runtime.CompilerServices;
using System.Text.Json;
using System.Text.Json.Serialization;


namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Base of a closed family of change records; each nested record derives from it, and the
    /// converter below maps each subtype to a fixed tag. Adding a variant means adding a matching
    /// case to Read, AllocationSize and Write with the same tag number, or one of them will throw
    /// for it.
    /// </summary>
    public record StateDelta : IEquatable<StateDelta>
    {
        /// <summary>
        /// The nested positional records derive from StateDelta without passing arguments, so they
        /// go through this parameterless constructor. A bare StateDelta built here matches no
        /// converter case and makes AllocationSize and Write throw.
        /// </summary>
        public StateDelta() { }
        public record HouseholdUpdated(
            Household Household
        ) : StateDelta;
        public record HouseholdRemoved(
            string HouseholdId
        ) : StateDelta;
        public record GroupUpdated(
            string HouseholdId, 
            Group Group
        ) : StateDelta;
        public record PlayerUpdated(
            string HouseholdId, 
            Player Player
        ) : StateDelta;
        /// <summary>
        /// Wire tag 5: household id first, then coordinator id, both plain strings.
        /// </summary>
        public record QueueChanged(
            string HouseholdId, 
            string CoordinatorId
        ) : StateDelta;
        public record ContentChanged(
            string HouseholdId, 
            string ObjectId
        ) : StateDelta;
        public record AlarmsChanged(
            string HouseholdId
        ) : StateDelta;
    }
}
namespace LocoSonos.Ffi.Model {
    class FfiConverterTypeStateDelta: FfiConverterRustBuffer<StateDelta> {
        /// <summary>
        /// Single shared converter instance. The class declares no instance fields, so every call
        /// can reuse it.
        /// </summary>
        public static FfiConverterRustBuffer<StateDelta> INSTANCE = new FfiConverterTypeStateDelta();

        /// <summary>
        /// Reads the 4-byte tag, then one field reader per constructor argument. For example, tag 3
        /// reads a string as HouseholdId and then a Group.
        /// </summary>
        public override StateDelta Read(BigEndianStream stream) {
            var value = stream.ReadInt();
            switch(value) {
                case 1:
                    return new StateDelta.HouseholdUpdated(
                        FfiConverterTypeHousehold.INSTANCE.Read(stream)
                        );
                case 2:
                    return new StateDelta.HouseholdRemoved(
                        FfiConverterString.INSTANCE.Read(stream)
                        );
                case 3:
                    // Both arguments read from the same stream, and C# evaluates arguments left to
                    // right. The argument order here is therefore the wire order, and reordering
                    // it would silently misread the fields.
                    return new StateDelta.GroupUpdated(
                        FfiConverterString.INSTANCE.Read(stream),
                        FfiConverterTypeGroup.INSTANCE.Read(stream)
                        );
                case 4:
                    return new StateDelta.PlayerUpdated(
                        FfiConverterString.INSTANCE.Read(stream),
                        FfiConverterTypePlayer.INSTANCE.Read(stream)
                        );
                case 5:
                    // Two consecutive string reads. The first becomes HouseholdId and the second
                    // CoordinatorId, so swapping the parameters would swap the values without any
                    // error.
                    return new StateDelta.QueueChanged(
                        FfiConverterString.INSTANCE.Read(stream),
                        FfiConverterString.INSTANCE.Read(stream)
                        );
                case 6:
                    return new StateDelta.ContentChanged(
                        FfiConverterString.INSTANCE.Read(stream),
                        FfiConverterString.INSTANCE.Read(stream)
                        );
                case 7:
                    return new StateDelta.AlarmsChanged(
                        FfiConverterString.INSTANCE.Read(stream)
                        );
                default:
                    // Reached for tag 0, negative tags or tags above 7. By this point the 4 tag
                    // bytes have already been consumed from the stream.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeStateDelta.Read()", value));
            }
        }

        /// <summary>
        /// Tag size of 4 plus the size of each field, summed in the order Write emits them. For
        /// example, HouseholdRemoved needs 4 plus whatever FfiConverterString reports for the id.
        /// </summary>
        public override int AllocationSize(StateDelta value) {
            // Type patterns never match null, so a null value falls through to the default branch
            // and throws. A bare base StateDelta does the same.
            switch(value) {
                case StateDelta.HouseholdUpdated variant_value:
                    return 4
                        + FfiConverterTypeHousehold.INSTANCE.AllocationSize(variant_value.Household);
                case StateDelta.HouseholdRemoved variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId);
                case StateDelta.GroupUpdated variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId)
                        + FfiConverterTypeGroup.INSTANCE.AllocationSize(variant_value.Group);
                case StateDelta.PlayerUpdated variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId)
                        + FfiConverterTypePlayer.INSTANCE.AllocationSize(variant_value.Player);
                case StateDelta.QueueChanged variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId)
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.CoordinatorId);
                case StateDelta.ContentChanged variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId)
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.ObjectId);
                case StateDelta.AlarmsChanged variant_value:
                    return 4
                        + FfiConverterString.INSTANCE.AllocationSize(variant_value.HouseholdId);
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeStateDelta.AllocationSize()", value));
            }
        }

        /// <summary>
        /// Writes the tag and then the fields. Each tag number must be the one Read maps back to
        /// the same variant, and the field order must match Read's argument order.
        /// </summary>
        public override void Write(StateDelta value, BigEndianStream stream) {
            switch(value) {
                case StateDelta.HouseholdUpdated variant_value:
                    // Tag 1 pairs with case 1 in Read. The numbering starts at 1, not 0.
                    stream.WriteInt(1);
                    FfiConverterTypeHousehold.INSTANCE.Write(variant_value.Household, stream);
                    break;
                case StateDelta.HouseholdRemoved variant_value:
                    stream.WriteInt(2);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    break;
                case StateDelta.GroupUpdated variant_value:
                    stream.WriteInt(3);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    FfiConverterTypeGroup.INSTANCE.Write(variant_value.Group, stream);
                    break;
                case StateDelta.PlayerUpdated variant_value:
                    stream.WriteInt(4);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    FfiConverterTypePlayer.INSTANCE.Write(variant_value.Player, stream);
                    break;
                case StateDelta.QueueChanged variant_value:
                    stream.WriteInt(5);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    FfiConverterString.INSTANCE.Write(variant_value.CoordinatorId, stream);
                    break;
                case StateDelta.ContentChanged variant_value:
                    stream.WriteInt(6);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    FfiConverterString.INSTANCE.Write(variant_value.ObjectId, stream);
                    break;
                case StateDelta.AlarmsChanged variant_value:
                    stream.WriteInt(7);
                    FfiConverterString.INSTANCE.Write(variant_value.HouseholdId, stream);
                    break;
                default:
                    // Reached for null or for a StateDelta that is none of the seven nested
                    // records. Nothing has been written to the stream at that point.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeStateDelta.Write()", value));
            }
        }
    }
}
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Encodes TransportState as a bare 4-byte tag: Playing 1, PausedPlayback 2, Stopped 3,
    /// Transitioning 4.
    /// </summary>
    class FfiConverterTypeTransportState: FfiConverterRustBuffer<TransportState> {
        public static FfiConverterTypeTransportState INSTANCE = new FfiConverterTypeTransportState();

        public override TransportState Read(BigEndianStream stream) {
            var value = stream.ReadInt();
            switch(value) {
                case 1:
                    return TransportState.Playing;
                case 2:
                    return TransportState.PausedPlayback;
                case 3:
                    return TransportState.Stopped;
                case 4:
                    return TransportState.Transitioning;
                default:
                    // Any tag outside 1 to 4 throws after the 4 bytes are consumed.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeTransportState.Read()", value));
            }
        }

        /// <summary>
        /// Every value costs 4 bytes, since no payload follows the tag. This holds even for a value
        /// that Write would reject.
        /// </summary>
        public override int AllocationSize(TransportState value) {
            return 4;
        }

        public override void Write(TransportState value, BigEndianStream stream) {
            switch (value) {
                case TransportState.Playing:
                    stream.WriteInt(1);
                    break;
                case TransportState.PausedPlayback:
                    stream.WriteInt(2);
                    break;
                case TransportState.Stopped:
                    stream.WriteInt(3);
                    break;
                case TransportState.Transitioning:
                    stream.WriteInt(4);
                    break;
                // Catches any value other than the four named cases, such as an integer cast to
                // the enum type.
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeTransportState.Write()", value));
            }
        }
    }
}
namespace LocoSonos.Ffi.Model {
    /// <summary>
    /// Encodes Weekday as a 4-byte tag from Mon as 1 through Sun as 7. For example, Fri is written
    /// as 5 and read back from 5.
    /// </summary>
    class FfiConverterTypeWeekday: FfiConverterRustBuffer<Weekday> {
        public static FfiConverterTypeWeekday INSTANCE = new FfiConverterTypeWeekday();

        public override Weekday Read(BigEndianStream stream) {
            var value = stream.ReadInt();
            switch(value) {
                case 1:
                    return Weekday.Mon;
                case 2:
                    return Weekday.Tue;
                case 3:
                    return Weekday.Wed;
                case 4:
                    return Weekday.Thu;
                case 5:
                    return Weekday.Fri;
                case 6:
                    return Weekday.Sat;
                case 7:
                    return Weekday.Sun;
                default:
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeWeekday.Read()", value));
            }
        }

        public override int AllocationSize(Weekday value) {
            // Fixed 4 bytes per value, with no payload after the tag.
            return 4;
        }

        public override void Write(Weekday value, BigEndianStream stream) {
            switch (value) {
                case Weekday.Mon:
                    stream.WriteInt(1);
                    break;
                case Weekday.Tue:
                    stream.WriteInt(2);
                    break;
                case Weekday.Wed:
                    stream.WriteInt(3);
                    break;
                case Weekday.Thu:
                    stream.WriteInt(4);
                    break;
                case Weekday.Fri:
                    stream.WriteInt(5);
                    break;
                case Weekday.Sat:
                    stream.WriteInt(6);
                    break;
                case Weekday.Sun:
                    stream.WriteInt(7);
                    break;
                default:
                    // Rejects any value other than the seven named days, and nothing is written
                    // before throwing.
                    throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeWeekday.Write()", value));
            }
        }
    }
}



namespace LocoSonos.Ffi.Model { 

    /// <summary>
    /// Nullable uint on the wire: one flag byte, 0 for absent and 1 for present, followed by the
    /// value only when present.
    /// </summary>
    class FfiConverterOptionalUInt32: FfiConverterRustBuffer<uint?> {
        public static FfiConverterOptionalUInt32 INSTANCE = new FfiConverterOptionalUInt32();

        public override uint? Read(BigEndianStream stream) {
            // Only a zero byte means absent. Any nonzero flag, not just 1, is treated as present,
            // and the value is then read.
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterUInt32.INSTANCE.Read(stream);
        }

        /// <summary>
        /// Null costs 1 byte. A value costs 1 plus whatever FfiConverterUInt32 reports for it,
        /// matching the two paths in Write.
        /// </summary>
        public override int AllocationSize(uint? value) {
            if (!value.HasValue) {
                return 1;
            } else {
                return 1 + FfiConverterUInt32.INSTANCE.AllocationSize(value.Value);
            }
        }

        public override void Write(uint? value, BigEndianStream stream) {
            if (!value.HasValue) {
                // For null, only the flag is written, so nothing follows it for Read to consume.
                stream.WriteByte(0);
                return;
            }
            stream.WriteByte(1);
            FfiConverterUInt32.INSTANCE.Write(value.Value, stream);
        }
    }
}


namespace LocoSonos.Ffi.Model { 

    /// <summary>
    /// Same flag-then-value layout as the 32-bit variant, delegating the value to
    /// FfiConverterUInt64.
    /// </summary>
    class FfiConverterOptionalUInt64: FfiConverterRustBuffer<ulong?> {
        public static FfiConverterOptionalUInt64 INSTANCE = new FfiConverterOptionalUInt64();

        public override ulong? Read(BigEndianStream stream) {
            // A zero flag yields null without reading further, and any other byte leads to a
            // 64-bit read.
            if (stream.ReadByte() == 0) {
                return null;
            }
            return FfiConverterUInt64.INSTANCE.Read(stream);
        }

        /// <summary>
        /// Size is 1 for null, or 1 plus the UInt64 converter's size, and it must match the bytes
        /// Write produces.
        /// </summary>
        public override int AllocationSize(ulong? value) {
            if (!value.HasValue) {
                return 1;
            } else {
                return 1 + FfiConverterUInt64.INSTANCE.AllocationSize(value.Value);
            }
        }

        public override void Write(ulong? value, BigEndianStream stream) {
            if (!value.HasValue) {
                stream.WriteByte(0);
                return;
            }
            // Presence is always written as 1, although Read accepts any nonzero byte.
            stream.WriteByte(1);
            FfiConverterUInt64.INSTANCE.Write(value.Value, stream);
        }
    }
}
