/*
 * Maps PlayAction to and from a single 4-byte integer tag on a big-endian stream. PlayNow,
 * PlayNext, AddToEnd and ReplaceQueue are numbered 1 to 4 in both Read and Write.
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

internal class FfiConverterTypePlayAction: FfiConverterRustBuffer<PlayAction> {
    public static FfiConverterTypePlayAction INSTANCE = new FfiConverterTypePlayAction();

    public override PlayAction Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return PlayAction.PlayNow;
            case 2: return PlayAction.PlayNext;
            case 3: return PlayAction.AddToEnd;
            case 4: return PlayAction.ReplaceQueue;
            // Any tag other than 1 to 4 throws instead of falling back to a default action.
            default: throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypePlayAction.Read()", value));
        }
    }

    public override int AllocationSize(PlayAction value) {
        // Every member is encoded as the tag alone, so the size never depends on the value.
        return 4;
    }

    /// <summary>
    /// These numbers must mirror Read's mapping exactly.
    /// </summary>
    public override void Write(PlayAction value, BigEndianStream stream) {
        switch(value) {
            case PlayAction.PlayNow:
                stream.WriteInt(1);
                break;
            case PlayAction.PlayNext:
                stream.WriteInt(2);
                break;
            case PlayAction.AddToEnd:
                stream.WriteInt(3);
                break;
            case PlayAction.ReplaceQueue:
                stream.WriteInt(4);
                break;
            // Reached by a PlayAction cast from an integer that names no declared member.
            default:
                throw new InternalException(String.Format("invalid enum value '{0}' in FfiConverterTypePlayAction.Write()", value));
        }
    }
}

#pragma warning restore 1591
}
