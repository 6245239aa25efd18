namespace LocoSonos.Ffi;

using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using LocoSonos.Ffi.Model;

/// <summary>
/// A buffer owned by the native library's allocator. Its layout is part of the contract: capacity,
/// then len, then the data pointer.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct RustBuffer {
    public ulong capacity;
    public ulong len;
    public IntPtr data;

    /// <summary>
    /// Allocates through the library, so the buffer can be handed over and freed there; the
    /// returned len equals size.
    /// </summary>
    public static RustBuffer Alloc(int size) {
        return _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) => {
            var buffer = _UniFFILib.ffi_loco_core_rustbuffer_alloc(Convert.ToUInt64(size), ref status);
            if (buffer.data == IntPtr.Zero && size > 0) {
                throw new InternalException("RustBuffer.Alloc() returned null data pointer");
            }
            return buffer;
        });
    }

    public static void Free(RustBuffer buffer) {
        _UniffiHelpers.RustCall((ref UniffiRustCallStatus status) => {
            _UniFFILib.ffi_loco_core_rustbuffer_free(buffer, ref status);
        });
    }

    public BigEndianStream AsStream() {
        unsafe {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data.ToPointer(), Convert.ToInt64(len)));
        }
    }

    public BigEndianStream AsWriteableStream() {
        unsafe {
            return new BigEndianStream(new UnmanagedMemoryStream((byte*)data.ToPointer(), Convert.ToInt64(capacity), Convert.ToInt64(capacity), FileAccess.Write));
        }
    }
}

/// <summary>
/// Filled by the library on every call: 0 success, 1 an error serialized in error_buf, 2 an
/// unexpected error whose message is in error_buf.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
public struct UniffiRustCallStatus {
    public sbyte code;
    public RustBuffer error_buf;

    public bool IsSuccess() => code == UNIFFI_CALL_SUCCESS;
    public bool IsError() => code == UNIFFI_CALL_ERROR;
    public bool IsPanic() => code == UNIFFI_CALL_UNEXPECTED_ERROR;

    public const sbyte UNIFFI_CALL_SUCCESS = 0;
    public const sbyte UNIFFI_CALL_ERROR = 1;
    public const sbyte UNIFFI_CALL_UNEXPECTED_ERROR = 2;
}

/// <summary>
/// Reads and writes the big-endian encoding that every converter uses.
/// </summary>
public class BigEndianStream {
    Stream stream;
    public BigEndianStream(Stream stream) {
        this.stream = stream;
    }

    public bool HasRemaining() => (stream.Length - stream.Position) > 0;
    public long Position { get => stream.Position; set => stream.Position = value; }

    public void WriteBytes(byte[] value) => stream.Write(value, 0, value.Length);
    public void WriteByte(byte value) => stream.WriteByte(value);
    public void WriteSByte(sbyte value) => stream.WriteByte((byte)value);
    public void WriteUInt(uint value) {
        stream.WriteByte((byte)(value >> 24));
        stream.WriteByte((byte)(value >> 16));
        stream.WriteByte((byte)(value >> 8));
        stream.WriteByte((byte)value);
    }
    public void WriteInt(int value) => WriteUInt((uint)value);
    public void WriteULong(ulong value) {
        WriteUInt((uint)(value >> 32));
        WriteUInt((uint)value);
    }

    /// <summary>
    /// Nested strings carry their UTF-8 byte length first, which FfiConverterString.Read reads
    /// back with ReadInt.
    /// </summary>
    public void WriteUtf8String(string value) {
        var bytes = System.Text.Encoding.UTF8.GetBytes(value);
        WriteInt(bytes.Length);
        WriteBytes(bytes);
    }

    public byte[] ReadBytes(int length) {
        CheckRemaining(length);
        byte[] result = new byte[length];
        stream.ReadExactly(result, 0, length);
        return result;
    }

    public byte ReadByte() {
        CheckRemaining(1);
        return Convert.ToByte(stream.ReadByte());
    }
    public sbyte ReadSByte() => (sbyte)ReadByte();
    public uint ReadUInt() {
        CheckRemaining(4);
        return (uint)(stream.ReadByte() << 24 | stream.ReadByte() << 16 | stream.ReadByte() << 8 | stream.ReadByte());
    }
    public int ReadInt() => (int)ReadUInt();
    public ulong ReadULong() {
        uint high = ReadUInt();
        return (ulong)high << 32 | ReadUInt();
    }

    public string ReadUtf8String(int length) {
        CheckRemaining(length);
        return System.Text.Encoding.UTF8.GetString(ReadBytes(length));
    }

    void CheckRemaining(int length) {
        if (stream.Length - stream.Position < length) {
            throw new InternalException("buffer underflow");
        }
    }
}

internal abstract class FfiConverter<CsType, FfiType> {
    // Convert an FFI type to a C# type
    public abstract CsType Lift(FfiType value);

    // Convert C# type to an FFI type
    public abstract FfiType Lower(CsType value);

    // Read a C# type from a `ByteBuffer`
    public abstract CsType Read(BigEndianStream stream);

    // Calculate bytes to allocate when creating a `RustBuffer`
    //
    // This must return at least as many bytes as the write function will
    // write. It can return more bytes than needed, for example when writing
    // Strings we can't know the exact bytes needed until we the UTF-8
    // encoding, so we pessimistically allocate the largest size possible (3
    // bytes per codepoint).  Allocating extra bytes is not really a big deal
    // because the `RustBuffer` is short-lived.
    public abstract int AllocationSize(CsType value);

    // Write a C# type to a `ByteBuffer`
    public abstract void Write(CsType value, BigEndianStream stream);

    // Lower a value into a `RustBuffer`
    //
    // This method lowers a value into a `RustBuffer` rather than the normal
    // FfiType.  It's used by the callback interface code.  Callback interface
    // returns are always serialized into a `RustBuffer` regardless of their
    // normal FFI type.
    public RustBuffer LowerIntoRustBuffer(CsType value) {
        var rbuf = RustBuffer.Alloc(AllocationSize(value));
        try {
            var stream = rbuf.AsWriteableStream();
            Write(value, stream);
            rbuf.len = Convert.ToUInt64(stream.Position);
            return rbuf;
        } catch {
            RustBuffer.Free(rbuf);
            throw;
        }
    }

    // Lift a value from a `RustBuffer`.
    //
    // This here mostly because of the symmetry with `lowerIntoRustBuffer()`.
    // It's currently only used by the `FfiConverterRustBuffer` class below.
    protected CsType LiftFromRustBuffer(RustBuffer rbuf) {
        var stream = rbuf.AsStream();
        try {
            var item = Read(stream);
            if (stream.HasRemaining()) {
                throw new InternalException("junk remaining in buffer after lifting, something is very wrong!!");
            }
            return item;
        } finally {
            RustBuffer.Free(rbuf);
        }
    }
}

// FfiConverter that uses `RustBuffer` as the FfiType
internal abstract class FfiConverterRustBuffer<CsType>: FfiConverter<CsType, RustBuffer> {
    public override CsType Lift(RustBuffer value) {
        return LiftFromRustBuffer(value);
    }
    public override RustBuffer Lower(CsType value) {
        return LowerIntoRustBuffer(value);
    }
}

class FfiConverterUInt8: FfiConverter<byte, byte> {
    public static FfiConverterUInt8 INSTANCE = new FfiConverterUInt8();
    public override byte Lift(byte value) => value;
    public override byte Read(BigEndianStream stream) => stream.ReadByte();
    public override byte Lower(byte value) => value;
    public override int AllocationSize(byte value) => 1;
    public override void Write(byte value, BigEndianStream stream) => stream.WriteByte(value);
}

class FfiConverterInt8: FfiConverter<sbyte, sbyte> {
    public static FfiConverterInt8 INSTANCE = new FfiConverterInt8();
    public override sbyte Lift(sbyte value) => value;
    public override sbyte Read(BigEndianStream stream) => stream.ReadSByte();
    public override sbyte Lower(sbyte value) => value;
    public override int AllocationSize(sbyte value) => 1;
    public override void Write(sbyte value, BigEndianStream stream) => stream.WriteSByte(value);
}

class FfiConverterInt32: FfiConverter<int, int> {
    public static FfiConverterInt32 INSTANCE = new FfiConverterInt32();
    public override int Lift(int value) => value;
    public override int Read(BigEndianStream stream) => stream.ReadInt();
    public override int Lower(int value) => value;
    public override int AllocationSize(int value) => 4;
    public override void Write(int value, BigEndianStream stream) => stream.WriteInt(value);
}

class FfiConverterUInt32: FfiConverter<uint, uint> {
    public static FfiConverterUInt32 INSTANCE = new FfiConverterUInt32();
    public override uint Lift(uint value) => value;
    public override uint Read(BigEndianStream stream) => stream.ReadUInt();
    public override uint Lower(uint value) => value;
    public override int AllocationSize(uint value) => 4;
    public override void Write(uint value, BigEndianStream stream) => stream.WriteUInt(value);
}

class FfiConverterUInt64: FfiConverter<ulong, ulong> {
    public static FfiConverterUInt64 INSTANCE = new FfiConverterUInt64();
    public override ulong Lift(ulong value) => value;
    public override ulong Read(BigEndianStream stream) => stream.ReadULong();
    public override ulong Lower(ulong value) => value;
    public override int AllocationSize(ulong value) => 8;
    public override void Write(ulong value, BigEndianStream stream) => stream.WriteULong(value);
}

/// <summary>
/// Booleans cross as one signed byte, 0 or 1; anything but 0 reads as true.
/// </summary>
class FfiConverterBoolean: FfiConverter<bool, sbyte> {
    public static FfiConverterBoolean INSTANCE = new FfiConverterBoolean();
    public override bool Lift(sbyte value) => value != 0;
    public override bool Read(BigEndianStream stream) => Lift(stream.ReadSByte());
    public override sbyte Lower(bool value) => value ? (sbyte)1 : (sbyte)0;
    public override int AllocationSize(bool value) => 1;
    public override void Write(bool value, BigEndianStream stream) => stream.WriteSByte(Lower(value));
}

/// <summary>
/// Bytes travel as an int length followed by the raw bytes.
/// </summary>
class FfiConverterByteArray: FfiConverterRustBuffer<byte[]> {
    public static FfiConverterByteArray INSTANCE = new FfiConverterByteArray();
    public override byte[] Read(BigEndianStream stream) => stream.ReadBytes(stream.ReadInt());
    public override int AllocationSize(byte[] value) => 4 + value.Length;
    public override void Write(byte[] value, BigEndianStream stream) {
        stream.WriteInt(value.Length);
        stream.WriteBytes(value);
    }
}

static class FfiConverterArrayExtensions {
    public static void ForEach<T>(this T[] items, Action<T> action) {
        foreach (var item in items) {
            action(item);
        }
    }
}

public class UniffiException: Exception {
    public UniffiException(): base() {}
    public UniffiException(string message): base(message) {}
}

public class InternalException: UniffiException {
    public InternalException(string message): base(message) {}
}

public class UniffiContractVersionException: UniffiException {
    public UniffiContractVersionException(string message): base(message) {}
}

public class UniffiContractChecksumException: UniffiException {
    public UniffiContractChecksumException(string message): base(message) {}
}

delegate void UniffiRustCallAction(ref UniffiRustCallStatus status);
delegate U UniffiRustCallFunc<out U>(ref UniffiRustCallStatus status);

static class _UniffiHelpers {
    // Call a rust function that returns a Result<>.  Pass in the Error class companion that corresponds to the Err
    public static U RustCallWithError<U, E>(Model.CallStatusErrorHandler<E> errorHandler, UniffiRustCallFunc<U> callback)
        where E: UniffiException
    {
        var status = new UniffiRustCallStatus();
        var return_value = callback(ref status);
        CheckCallStatus(errorHandler, status);
        return return_value;
    }

    // Same as above, but for callbacks that return nothing.
    public static void RustCallWithError<E>(Model.CallStatusErrorHandler<E> errorHandler, UniffiRustCallAction callback)
        where E: UniffiException
    {
        RustCallWithError(errorHandler, (ref UniffiRustCallStatus status) => {
            callback(ref status);
            return 0;
        });
    }

    // Call a rust function that returns a plain value
    public static U RustCall<U>(UniffiRustCallFunc<U> callback) {
        return RustCallWithError(NullCallStatusErrorHandler.INSTANCE, callback);
    }

    // Call a rust function that returns nothing
    public static void RustCall(UniffiRustCallAction callback) {
        RustCall((ref UniffiRustCallStatus status) => {
            callback(ref status);
            return 0;
        });
    }

    static void CheckCallStatus<E>(Model.CallStatusErrorHandler<E> errorHandler, UniffiRustCallStatus status)
        where E: UniffiException
    {
        if (status.IsSuccess()) {
            return;
        } else if (status.IsError()) {
            throw errorHandler.Lift(status.error_buf);
        } else if (status.IsPanic()) {
            // when the rust code sees a panic, it tries to construct a rustbuffer
            // with the message.  but if that code panics, then it just sends back
            // an empty buffer.
            if (status.error_buf.len > 0) {
                throw new InternalException(FfiConverterString.INSTANCE.Lift(status.error_buf));
            } else {
                throw new InternalException("Rust panic");
            }
        } else {
            throw new InternalException($"Unknown rust call status: {status.code}");
        }
    }

    // A handler for calls that declare no error type: code 1 cannot come from them.
    class NullCallStatusErrorHandler: Model.CallStatusErrorHandler<UniffiException> {
        public static NullCallStatusErrorHandler INSTANCE = new NullCallStatusErrorHandler();

        public UniffiException Lift(RustBuffer error_buf) {
            RustBuffer.Free(error_buf);
            return new UniffiException("Unexpected CALL_ERROR");
        }
    }
}

/// <summary>
/// Maps the handles given to native code onto the managed objects behind them; a handle stays
/// valid until the library calls the vtable's free for it.
/// </summary>
class ConcurrentHandleMap<T> where T: notnull {
    Dictionary<ulong, T> map = new Dictionary<ulong, T>();

    Object lock_ = new Object();
    ulong currentHandle = 0;

    public ulong Insert(T obj) {
        lock (lock_) {
            currentHandle += 1;
            map[currentHandle] = obj;
            return currentHandle;
        }
    }

    public bool TryGet(ulong handle, out T result) {
        lock (lock_) {
            #pragma warning disable 8601 // Possible null reference assignment
            return map.TryGetValue(handle, out result);
            #pragma warning restore 8601
        }
    }

    public bool Remove(ulong handle) {
        lock (lock_) {
            return map.Remove(handle);
        }
    }
}

class FfiConverterTypeCoreListener: FfiConverter<CoreListener, ulong> {
    public static FfiConverterTypeCoreListener INSTANCE = new FfiConverterTypeCoreListener();

    public ConcurrentHandleMap<CoreListener> handleMap = new ConcurrentHandleMap<CoreListener>();

    public override ulong Lower(CoreListener value) {
        return handleMap.Insert(value);
    }

    public override CoreListener Lift(ulong value) {
        if (handleMap.TryGet(value, out var uniffiCallback)) {
            return uniffiCallback;
        } else {
            throw new InternalException($"No callback in handlemap '{value}'");
        }
    }

    public override CoreListener Read(BigEndianStream stream) {
        return Lift(stream.ReadULong());
    }

    public override int AllocationSize(CoreListener value) {
        return 8;
    }

    public override void Write(CoreListener value, BigEndianStream stream) {
        stream.WriteULong(Lower(value));
    }
}

/// <summary>
/// The vtable through which the library calls a CoreListener. Each method lifts its buffer and
/// calls the listener; a failure is reported through the out status, never thrown across the
/// boundary.
/// </summary>
static class UniffiCallbackInterfaceCoreListener {
    static void InvokeOnSnapshot(ulong handle, RustBuffer households, IntPtr uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err) {
        Invoke(handle, ref _uniffi_out_err, listener => listener.OnSnapshot(FfiConverterSequenceTypeHousehold.INSTANCE.Lift(households)));
    }

    static void InvokeOnDelta(ulong handle, RustBuffer delta, IntPtr uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err) {
        Invoke(handle, ref _uniffi_out_err, listener => listener.OnDelta(FfiConverterTypeStateDelta.INSTANCE.Lift(delta)));
    }

    static void InvokeOnStatus(ulong handle, RustBuffer status, IntPtr uniffiOutReturn, ref UniffiRustCallStatus _uniffi_out_err) {
        Invoke(handle, ref _uniffi_out_err, listener => listener.OnStatus(FfiConverterTypeCoreStatus.INSTANCE.Lift(status)));
    }

    static void Invoke(ulong handle, ref UniffiRustCallStatus _uniffi_out_err, Action<CoreListener> call) {
        try {
            call(FfiConverterTypeCoreListener.INSTANCE.Lift(handle));
        } catch (Exception e) {
            _uniffi_out_err.code = UniffiRustCallStatus.UNIFFI_CALL_UNEXPECTED_ERROR;
            _uniffi_out_err.error_buf = FfiConverterString.INSTANCE.Lower(e.ToString());
        }
    }

    static ulong UniffiClone(ulong handle) {
        return FfiConverterTypeCoreListener.INSTANCE.Lower(FfiConverterTypeCoreListener.INSTANCE.Lift(handle));
    }

    static void UniffiFree(ulong handle) {
        FfiConverterTypeCoreListener.INSTANCE.handleMap.Remove(handle);
    }

    // The delegates stay rooted here for the life of the process, since the library keeps their
    // addresses.
    static _UniFFILib.UniffiCallbackInterfaceCoreListenerMethod0 _m0 = InvokeOnSnapshot;
    static _UniFFILib.UniffiCallbackInterfaceCoreListenerMethod1 _m1 = InvokeOnDelta;
    static _UniFFILib.UniffiCallbackInterfaceCoreListenerMethod2 _m2 = InvokeOnStatus;
    static _UniFFILib.UniffiCallbackInterfaceClone _clone = UniffiClone;
    static _UniFFILib.UniffiCallbackInterfaceFree _free = UniffiFree;

    public static void Register() {
        var vtable = new _UniFFILib.UniffiVTableCallbackInterfaceCoreListener {
            uniffiFree = Marshal.GetFunctionPointerForDelegate(_free),
            uniffiClone = Marshal.GetFunctionPointerForDelegate(_clone),
            onSnapshot = Marshal.GetFunctionPointerForDelegate(_m0),
            onDelta = Marshal.GetFunctionPointerForDelegate(_m1),
            onStatus = Marshal.GetFunctionPointerForDelegate(_m2),
        };
        // Unmanaged memory never moves and is never freed, as the library requires.
        var pinned = Marshal.AllocHGlobal(Marshal.SizeOf<_UniFFILib.UniffiVTableCallbackInterfaceCoreListener>());
        Marshal.StructureToPtr(vtable, pinned, false);
        _UniFFILib.uniffi_loco_core_fn_init_callback_vtable_corelistener(pinned);
    }
}

public static class LocoCoreMethods {
    /// <summary>
    /// Starts the engine with config; the engine reports to listener from its own threads until
    /// Shutdown. A start that fails, such as an unreadable household, raises its LocoException.
    /// </summary>
    public static ILocoCore CoreStart(CoreConfig config, CoreListener listener) {
        return new LocoCore(_UniffiHelpers.RustCallWithError(FfiConverterTypeLocoError.INSTANCE, (ref UniffiRustCallStatus _status) =>
            _UniFFILib.uniffi_loco_core_fn_func_core_start(
                FfiConverterTypeCoreConfig.INSTANCE.Lower(config),
                FfiConverterTypeCoreListener.INSTANCE.Lower(listener), ref _status)
        ));
    }
}
