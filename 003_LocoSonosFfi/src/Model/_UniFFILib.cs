/*
 * Declares the native entry points of the loco_core library that these bindings call, along with
 * the delegate and struct shapes that cross the boundary. It also checks, when the class
 * initializes, that the library matches what the bindings expect. Async native calls follow one
 * cycle per result type: poll the handle with a continuation callback until it is ready, take the
 * result with the matching complete function, then free the handle, with cancel available in
 * between. Byte data travels in RustBuffer values managed by the rustbuffer functions. The buffer,
 * complete and error-message calls report failure through a UniffiRustCallStatus passed by
 * reference, and the static constructor runs the version and checksum checks before any static
 * method of the class runs.
 */
using System.Runtime;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

#pragma warning disable 1591

namespace LocoSonos.Ffi.Model
{
    static partial class _UniFFILib
    {
        
        /// <summary>
        /// Polls the future behind handle for the u8 result kind. callback is an unmanaged function
        /// pointer with the UniffiRustFutureContinuationCallback shape, and callbackData is handed
        /// back to it so the caller can tell which poll woke it. The pointer must stay valid until
        /// that callback fires, after which the caller either polls again or moves on to
        /// ffi_loco_model_rust_future_complete_u8.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_u8(ulong handle, nint callback, ulong callbackData);
        
        /// <summary>
        /// Asks the native side to cancel the pending u8 future; the handle is not released by
        /// this, so it still has to go through the free function afterwards.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_u8(ulong handle);
        
        /// <summary>
        /// Releases the u8 future handle; it belongs last in the cycle, and the handle must not be
        /// polled, completed or cancelled after this call.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_u8(ulong handle);
        
        
        /// <summary>
        /// The i8 group, like each group down to the void one, mirrors the u8 group: poll, cancel
        /// and free take the same handle, and per type only the completion function's return type
        /// differs.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_i8(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_i8(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_i8(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_u16(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_u16(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_u16(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_i16(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_i16(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_i16(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_u32(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_u32(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_u32(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_i32(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_i32(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_i32(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_u64(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_u64(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_u64(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_i64(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_i64(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_i64(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_f32(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_f32(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_f32(ulong handle);
        
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_f64(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_f64(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_f64(ulong handle);
        
        
        /// <summary>
        /// The rust_buffer group serves futures whose result is a RustBuffer, which is taken with
        /// ffi_loco_model_rust_future_complete_rust_buffer before the handle is freed.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_rust_buffer(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_rust_buffer(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_rust_buffer(ulong handle);
        
        
        /// <summary>
        /// The void group serves futures that produce no value; polling and freeing still follow
        /// the same order as the typed groups.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_poll_void(ulong handle, nint callback, ulong callbackData);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_cancel_void(ulong handle);
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_free_void(ulong handle);
        
        
        /// <summary>
        /// Returns a checksum for the loco_error_message export. uniffiCheckApiChecksums compares
        /// it with the constant held in these bindings, so a library whose export has changed fails
        /// when the class loads instead of producing mismatched calls.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial ushort uniffi_loco_model_checksum_func_loco_error_message();
        
        /// <summary>
        /// Returns the binding contract version the library was built for; the static constructor
        /// reads it before anything else.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial uint ffi_loco_model_uniffi_contract_version();
        

        /// <summary>
        /// Takes the error as a RustBuffer and returns the message in a RustBuffer. The outcome of
        /// the call is written into _uniffi_out_err, which the caller has to inspect before
        /// trusting the returned buffer.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial RustBuffer uniffi_loco_model_fn_func_loco_error_message(RustBuffer @error, ref UniffiRustCallStatus _uniffi_out_err
        );
        /// <summary>
        /// Takes only a handle and returns nothing. A delegate turned into a function pointer for
        /// native code must stay reachable for as long as native code may call it, or the garbage
        /// collector can reclaim it under the pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureDroppedCallback(ulong handle);
        /// <summary>
        /// Pairs a handle with a function pointer. C# structs default to sequential layout, so
        /// field order here is the native layout: reordering, removing or inserting fields changes
        /// offsets and breaks every call that passes this struct.
        /// </summary>
        public struct UniffiForeignFutureDroppedCallbackStruct
        {
            public ulong handle;
            /// <summary>
            /// Raw function pointer held as nint, so the field is pointer-sized and the struct's
            /// size follows the process bitness (16 bytes on 64-bit, 12 on 32-bit).
            /// </summary>
            public nint free;

            
        }
        /// <summary>
        /// Completion delegate for a u8 foreign future: receives the callbackData it was registered
        /// with and the result struct by value.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteU8(ulong callbackData, UniffiForeignFutureResultU8 result);
        /// <summary>
        /// Carries the value and the call status in one struct. returnValue is laid out first, and
        /// a receiver should read callStatus before relying on returnValue.
        /// </summary>
        public struct UniffiForeignFutureResultU8
        {
            public byte returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteI8(ulong callbackData, UniffiForeignFutureResultI8 result);
        public struct UniffiForeignFutureResultI8
        {
            public sbyte returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteU16(ulong callbackData, UniffiForeignFutureResultU16 result);
        public struct UniffiForeignFutureResultU16
        {
            public ushort returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteI16(ulong callbackData, UniffiForeignFutureResultI16 result);
        public struct UniffiForeignFutureResultI16
        {
            public short returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteU32(ulong callbackData, UniffiForeignFutureResultU32 result);
        public struct UniffiForeignFutureResultU32
        {
            public uint returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteI32(ulong callbackData, UniffiForeignFutureResultI32 result);
        public struct UniffiForeignFutureResultI32
        {
            public int returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteU64(ulong callbackData, UniffiForeignFutureResultU64 result);
        public struct UniffiForeignFutureResultU64
        {
            public ulong returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteI64(ulong callbackData, UniffiForeignFutureResultI64 result);
        public struct UniffiForeignFutureResultI64
        {
            public long returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteF32(ulong callbackData, UniffiForeignFutureResultF32 result);
        public struct UniffiForeignFutureResultF32
        {
            public float returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteF64(ulong callbackData, UniffiForeignFutureResultF64 result);
        public struct UniffiForeignFutureResultF64
        {
            public double returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteRustBuffer(ulong callbackData, UniffiForeignFutureResultRustBuffer result);
        /// <summary>
        /// Same layout rule as the scalar results, with a RustBuffer in place of the number, so the
        /// struct carries the buffer's fields inline rather than a pointer to them.
        /// </summary>
        public struct UniffiForeignFutureResultRustBuffer
        {
            public RustBuffer returnValue;
            public UniffiRustCallStatus callStatus;

            
        }
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiForeignFutureCompleteVoid(ulong callbackData, UniffiForeignFutureResultVoid result);
        /// <summary>
        /// Only the status is carried, since a void future has no value; the struct therefore has
        /// exactly the layout of UniffiRustCallStatus.
        /// </summary>
        public struct UniffiForeignFutureResultVoid
        {
            public UniffiRustCallStatus callStatus;

            
        }
        /// <summary>
        /// Maps one handle to another handle. Native code calls it through a function pointer, so
        /// the same lifetime rule as for the other delegates applies.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate ulong UniffiCallbackInterfaceClone(ulong handle);
        /// <summary>
        /// Takes a handle and returns nothing; also invoked from native code, so it must remain
        /// reachable while that code can call it.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiCallbackInterfaceFree(ulong handle);
        /// <summary>
        /// Shape of the continuation passed to the poll functions: data is the callbackData given
        /// to poll, and pollResult tells the caller whether to complete the future or poll it
        /// again.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate void UniffiRustFutureContinuationCallback(ulong data, sbyte pollResult);

        /// <summary>
        /// Allocates a native buffer of size bytes. Failure is reported through the status rather
        /// than by an exception, so the result is only meaningful when the status shows success.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial RustBuffer ffi_loco_model_rustbuffer_alloc(ulong size, ref UniffiRustCallStatus _uniffi_out_err
        );

        /// <summary>
        /// Builds a native RustBuffer from the bytes described by ForeignBytes, reporting failure
        /// through the status argument.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial RustBuffer ffi_loco_model_rustbuffer_from_bytes(ForeignBytes bytes, ref UniffiRustCallStatus _uniffi_out_err
        );

        /// <summary>
        /// Hands a buffer back to the native side. Each buffer should reach this once, and the
        /// RustBuffer value must not be read or freed again afterwards.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rustbuffer_free(RustBuffer @buf, ref UniffiRustCallStatus _uniffi_out_err
        );

        /// <summary>
        /// Grows buf by additional bytes and returns a buffer. Callers should continue with the
        /// returned value, since the passed-in buf may no longer describe valid memory.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial RustBuffer ffi_loco_model_rustbuffer_reserve(RustBuffer @buf, ulong @additional, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        /// <summary>
        /// Takes the u8 result of a future whose poll reported it ready. Errors arrive through
        /// _uniffi_out_err, and the returned byte is not meaningful when the status reports one.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial byte ffi_loco_model_rust_future_complete_u8(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial sbyte ffi_loco_model_rust_future_complete_i8(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial ushort ffi_loco_model_rust_future_complete_u16(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial short ffi_loco_model_rust_future_complete_i16(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial uint ffi_loco_model_rust_future_complete_u32(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial int ffi_loco_model_rust_future_complete_i32(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial ulong ffi_loco_model_rust_future_complete_u64(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial long ffi_loco_model_rust_future_complete_i64(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial float ffi_loco_model_rust_future_complete_f32(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial double ffi_loco_model_rust_future_complete_f64(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        /// <summary>
        /// Returns the RustBuffer result of a ready future; after a successful status the caller
        /// holds that buffer and is responsible for releasing it.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial RustBuffer ffi_loco_model_rust_future_complete_rust_buffer(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
        
        /// <summary>
        /// Still needed even though nothing is returned: it is the only path by which a failure of
        /// a valueless future reaches the caller through the status.
        /// </summary>
        [LibraryImport("loco_core")]
        [UnmanagedCallConv(CallConvs = new System.Type[] {typeof(CallConvCdecl)})]
        public static partial void ffi_loco_model_rust_future_complete_void(ulong @handle, ref UniffiRustCallStatus _uniffi_out_err
        );
    }

    static partial class _UniFFILib
    {
        /// <summary>
        /// Runs once, before the first call to any static method of the class, which includes every
        /// native import, so a mismatched library fails at first use rather than mid-operation. If
        /// either check throws, the runtime wraps the exception in TypeInitializationException, and
        /// every later use of the class throws again.
        /// </summary>
        static _UniFFILib()
        {
            // The version check comes first, so a library built for another contract is reported
            // as a version mismatch rather than as a checksum mismatch.
            _UniFFILib.uniffiCheckContractApiVersion();
            _UniFFILib.uniffiCheckApiChecksums();
        }
    }

    static partial class _UniFFILib
    {
        /// <summary>
        /// Reads the library's contract version and accepts only 30. For example, a library
        /// returning 29 throws UniffiContractVersionException with a message naming both 30 and 29,
        /// and the checksum check never runs.
        /// </summary>
        static void uniffiCheckContractApiVersion() {
            var scaffoldingContractVersion = ffi_loco_model_uniffi_contract_version();
            if (30 != scaffoldingContractVersion) {
                throw new UniffiContractVersionException($"LocoSonos.Ffi.Model: uniffi bindings expected version `30`, library returned `{scaffoldingContractVersion}`");
            }
        }
        /// <summary>
        /// Compares the checksum of the error-message export with the expected constant. Any other
        /// value means the export no longer matches the declaration behind
        /// uniffi_loco_model_fn_func_loco_error_message, and the exception message carries both
        /// numbers.
        /// </summary>
        static void uniffiCheckApiChecksums() {
            var checksum = uniffi_loco_model_checksum_func_loco_error_message();
            if (checksum != 56049) {
                throw new UniffiContractChecksumException($"LocoSonos.Ffi.Model: uniffi bindings expected function `uniffi_loco_model_checksum_func_loco_error_message` checksum `56049`, library returned `{checksum}`");
            }
        }
    }
}
#pragma warning restore 1591
