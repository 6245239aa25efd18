/*
 * Converts RepeatMode to and from a 4-byte big-endian integer tag, with Off, All and One encoded
 * as 1, 2 and 3. Read and Write hold the same mapping in opposite directions.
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

internal class FfiConverterTypeRepeatMode: FfiConverterRustBuffer<RepeatMode> {
    public static FfiConverterTypeRepeatMode INSTANCE = new FfiConverterTypeRepeatMode();

    public override RepeatMode Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return RepeatMode.Off;
            case 2: return RepeatMode.All;
            case 3: return RepeatMode.One;
            // Tag 0 or anything above 3 throws, so a corrupt or mismatched buffer fails loudly
            // instead of yielding Off.
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeRepeatMode.Read()", value));
        }
    }

    public override int AllocationSize(RepeatMode value) {
        // Fixed size, since no member carries data beyond its tag.
        return 4;
    }

    public override void Write(RepeatMode value, BigEndianStream stream) {
        switch(value) {
            case RepeatMode.Off:
                stream.WriteInt(1);
                break;
            case RepeatMode.All:
                stream.WriteInt(2);
                break;
            case RepeatMode.One:
                stream.WriteInt(3);
                break;
            // Only an out-of-range value cast into RepeatMode reaches this branch.
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeRepeatMode.Write()", value));
        }
    }
}

#pragma warning restore 1591
}
