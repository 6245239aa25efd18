/*
 * Converts SourceKind to and from a 4-byte big-endian integer tag. Queue, Radio, LineIn, Tv and
 * Other are numbered 1 to 5 in the same order for Read and Write.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using System.Collections.Concurrent;

#pragma warning disable 8625

namespace LocoSonos.Ffi.Model {
// The FfiConverter which transforms the FFI-compatible Rust representation into a C#-native representation, and back.

#pragma warning disable 1591

internal class FfiConverterTypeSourceKind: FfiConverterRustBuffer<SourceKind> {
    public static FfiConverterTypeSourceKind INSTANCE = new FfiConverterTypeSourceKind();

    public override SourceKind Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return SourceKind.Queue;
            case 2: return SourceKind.Radio;
            case 3: return SourceKind.LineIn;
            case 4: return SourceKind.Tv;
            // Other is a real tag with value 5, not a catch-all: tags outside 1 to 5 throw rather
            // than mapping to it.
            case 5: return SourceKind.Other;
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSourceKind.Read()", value));
        }
    }

    public override int AllocationSize(SourceKind value) {
        // Each member is just its tag, so the size is constant.
        return 4;
    }

    /// <summary>
    /// Adding a member means choosing a new number in both this switch and Read; otherwise values
    /// round-trip to the wrong kind.
    /// </summary>
    public override void Write(SourceKind value, BigEndianStream stream) {
        switch(value) {
            case SourceKind.Queue:
                stream.WriteInt(1);
                break;
            case SourceKind.Radio:
                stream.WriteInt(2);
                break;
            case SourceKind.LineIn:
                stream.WriteInt(3);
                break;
            case SourceKind.Tv:
                stream.WriteInt(4);
                break;
            case SourceKind.Other:
                stream.WriteInt(5);
                break;
            // Only reached for integers cast to SourceKind that match no member.
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypeSourceKind.Write()", value));
        }
    }
}

#pragma warning restore 1591
}
