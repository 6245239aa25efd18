/*
 * Defines Recurrence as a set of record variants and converts it to and from a big-endian stream.
 * Once, Daily, Weekdays and Weekends are written as tags 1 to 4 with nothing after them. Custom is
 * tag 5, followed by its Days array as encoded by the weekday sequence converter. Read, Write and
 * AllocationSize must keep the same tags and field order.
 */
using System;
using System.Runtime.CompilerServices;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using System.Collections.Concurrent;

#pragma warning disable 8625

namespace LocoSonos.Ffi.Model {
// The FfiConverter which transforms the FFI-compatible Rust representation into a C#-native representation, and back.

#pragma warning disable 1591

internal class FfiConverterTypeRecurrence: FfiConverterRustBuffer<Recurrence> {
    /// <summary>
    /// Typed as the base converter class, so callers see only the inherited Read, Write and
    /// AllocationSize.
    /// </summary>
    public static FfiConverterRustBuffer<Recurrence> INSTANCE = new FfiConverterTypeRecurrence();

    public override Recurrence Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return new Recurrence.Once();
            case 2: return new Recurrence.Daily();
            case 3: return new Recurrence.Weekdays();
            case 4: return new Recurrence.Weekends();
            // The days follow the tag immediately, so the sequence converter reads from where the
            // tag ended.
            case 5: return new Recurrence.Custom(
                FfiConverterSequenceTypeWeekday.INSTANCE.Read(stream)
                );
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeRecurrence.Read()", value));
        }
    }

    public override int AllocationSize(Recurrence value) {
        switch(value) {
            case Recurrence.Once:
                return 4;
            case Recurrence.Daily:
                return 4;
            case Recurrence.Weekdays:
                return 4;
            case Recurrence.Weekends:
                return 4;
            case Recurrence.Custom variant_value:
                // A Custom value costs 4 bytes for the tag plus whatever the weekday sequence
                // converter reports for Days.
                return 4
                    + FfiConverterSequenceTypeWeekday.INSTANCE.AllocationSize(variant_value.Days);
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeRecurrence.AllocationSize()", value));
        }
    }

    public override void Write(Recurrence value, BigEndianStream stream) {
        switch(value) {
            case Recurrence.Once:
                stream.WriteInt(1);
                break;
            case Recurrence.Daily:
                stream.WriteInt(2);
                break;
            case Recurrence.Weekdays:
                stream.WriteInt(3);
                break;
            case Recurrence.Weekends:
                stream.WriteInt(4);
                break;
            case Recurrence.Custom variant_value:
                stream.WriteInt(5);
                FfiConverterSequenceTypeWeekday.INSTANCE.Write(variant_value.Days, stream);
                break;
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeRecurrence.Write()", value));
        }
    }
}

/// <summary>
/// Variants are nested records with value equality, but Custom's Days is an array. Two Custom
/// values holding equal days in different arrays therefore compare as unequal.
/// </summary>
public record Recurrence {
    public record Once: Recurrence {}
    public record Daily: Recurrence {}
    public record Weekdays: Recurrence {}
    public record Weekends: Recurrence {}
    public record Custom(Weekday[] Days): Recurrence {}
}

#pragma warning restore 1591
}
