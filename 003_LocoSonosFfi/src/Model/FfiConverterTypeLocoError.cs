/*
 * Converts LocoException values to and from a big-endian byte stream. Each variant is written as a
 * 4-byte integer tag from 1 to 9, followed by its fields, and Read turns the tag back into the
 * matching variant. AllocationSize, Write and Read must agree case by case on tag numbers, field
 * order and field sizes. A buffer sized by AllocationSize is filled by Write and parsed by Read
 * with no other framing.
 */
using System;
using System.Runtime.CompilerServices;
using LocoSonos.Ffi;
using LocoSonos.Ffi.Model;
using System.Threading;
using System.Collections.Concurrent;

#pragma warning disable 8625

namespace LocoSonos.Ffi.Model {
// The FfiConverter which transforms the FFI-compatible Rust representation into a C#-native representation, and back.

#pragma warning disable 1591

internal class FfiConverterTypeLocoError: FfiConverterRustBuffer<LocoException>, CallStatusErrorHandler<LocoException> {
    /// <summary>
    /// Single shared converter with no fields, so callers and other converters can reuse it across
    /// calls.
    /// </summary>
    public static FfiConverterTypeLocoError INSTANCE = new FfiConverterTypeLocoError();

    /// <summary>
    /// Reads the tag first, then exactly the fields that Write put after that tag; reading too few
    /// or too many leaves the stream misaligned for whatever follows.
    /// </summary>
    public override LocoException Read(BigEndianStream stream) {
        var value = stream.ReadInt();
        switch(value) { 
            case 1: return new LocoException.Timeout();
            case 2: return new LocoException.Unreachable(
                FfiConverterString.INSTANCE.Read(stream)
                );
            // C# evaluates arguments left to right, so the code is read before the description,
            // matching the order Write emits them; swapping the arguments would mis-parse the
            // stream.
            case 3: return new LocoException.UpnpFault(
                FfiConverterInt32.INSTANCE.Read(stream),
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 4: return new LocoException.NotCoordinator();
            case 5: return new LocoException.Unsupported(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 6: return new LocoException.Parse(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 7: return new LocoException.Io(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 8: return new LocoException.NotFound(
                FfiConverterString.INSTANCE.Read(stream)
                );
            case 9: return new LocoException.NotPlayable(
                FfiConverterString.INSTANCE.Read(stream)
                );
            // Tags outside 1 to 9, including 0 or negative numbers from a corrupt buffer, end here
            // rather than producing some default error.
            default: throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLocoError.Read()", value));
        }
    }

    /// <summary>
    /// Byte count for Write's output: 4 for the tag plus the size of each field. For example,
    /// NotCoordinator needs 4 bytes, while UpnpFault needs 4 plus the Int32 converter's size plus
    /// the string converter's size for its description.
    /// </summary>
    public override int AllocationSize(LocoException value) {
        switch(value) {
            case LocoException.Timeout:
                return 4;
            case LocoException.Unreachable variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.playerId);
            case LocoException.UpnpFault variant_value:
                return 4
                    + FfiConverterInt32.INSTANCE.AllocationSize(variant_value.code)
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.description);
            case LocoException.NotCoordinator:
                return 4;
            case LocoException.Unsupported variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.feature);
            case LocoException.Parse variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.context);
            case LocoException.Io variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.message);
            case LocoException.NotFound variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.id);
            case LocoException.NotPlayable variant_value:
                return 4
                    + FfiConverterString.INSTANCE.AllocationSize(variant_value.message);
            default:
                // A null value matches none of the type patterns and lands here, as does any
                // LocoException type not listed above.
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLocoError.AllocationSize()", value));
        }
    }

    /// <summary>
    /// Tag numbers here must equal those in Read; changing one side alone would decode later errors
    /// as the wrong variant.
    /// </summary>
    public override void Write(LocoException value, BigEndianStream stream) {
        switch(value) {
            case LocoException.Timeout:
                stream.WriteInt(1);
                break;
            case LocoException.Unreachable variant_value:
                stream.WriteInt(2);
                FfiConverterString.INSTANCE.Write(variant_value.playerId, stream);
                break;
            case LocoException.UpnpFault variant_value:
                stream.WriteInt(3);
                FfiConverterInt32.INSTANCE.Write(variant_value.code, stream);
                FfiConverterString.INSTANCE.Write(variant_value.description, stream);
                break;
            case LocoException.NotCoordinator:
                stream.WriteInt(4);
                break;
            case LocoException.Unsupported variant_value:
                stream.WriteInt(5);
                FfiConverterString.INSTANCE.Write(variant_value.feature, stream);
                break;
            case LocoException.Parse variant_value:
                stream.WriteInt(6);
                FfiConverterString.INSTANCE.Write(variant_value.context, stream);
                break;
            case LocoException.Io variant_value:
                stream.WriteInt(7);
                FfiConverterString.INSTANCE.Write(variant_value.message, stream);
                break;
            case LocoException.NotFound variant_value:
                stream.WriteInt(8);
                FfiConverterString.INSTANCE.Write(variant_value.id, stream);
                break;
            case LocoException.NotPlayable variant_value:
                stream.WriteInt(9);
                FfiConverterString.INSTANCE.Write(variant_value.message, stream);
                break;
            default:
                throw new InternalException(String.Format("invalid error value '{0}' in FfiConverterTypeLocoError.Write()", value));
        }
    }
}

#pragma warning restore 1591
}
