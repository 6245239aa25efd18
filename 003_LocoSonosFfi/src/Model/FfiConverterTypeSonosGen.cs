/*
 * Converts SonosGen to and from a 4-byte big-endian integer tag: S1 is 1, S2 is 2 and Unknown is
 * 3, in both directions.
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

internal class FfiConverterTypeSonosGen: FfiConverterRustBuffer<SonosGen> {
    public static FfiConverterTypeSonosGen INSTANCE = new FfiConverterTypeSonosGen();

    public override SonosGen Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return SonosGen.S1;
            case 2: return SonosGen.S2;
            // Unknown is an ordinary tag here, not a fallback; unrecognised numbers such as 4
            // still throw below.
            case 3: return SonosGen.Unknown;
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSonosGen.Read()", value));
        }
    }

    public override int AllocationSize(SonosGen value) {
        // Always the 4-byte tag, since no member holds extra fields.
        return 4;
    }

    /// <summary>
    /// Keep these numbers in step with Read.
    /// </summary>
    public override void Write(SonosGen value, BigEndianStream stream) {
        switch(value) {
            case SonosGen.S1:
                stream.WriteInt(1);
                break;
            case SonosGen.S2:
                stream.WriteInt(2);
                break;
            case SonosGen.Unknown:
                stream.WriteInt(3);
                break;
            // Hit only by values cast from integers outside the declared members.
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSonosGen.Write()", value));
        }
    }
}

#pragma warning restore 1591
}
