/*
 * Exposes flat entry points that take zero-terminated byte strings and return integer codes, and
 * forwards each command to HolderForGlobals, which holds one cached ITweezer2 client on a named
 * pipe. When no endpoint answers, InitProxy launches the application and polls for up to 60
 * seconds. Each command makes two attempts and drops the cached channel after any communication
 * fault. The data-directory setters only change what LaunchApplication passes on its next run. The
 * rest of Module1 tracks module load and unload: a GC handle that holds the current stage's
 * failure text, a reference-counted data store, and exit lists in unmanaged memory.
 */
#define DEBUG
#define TRACE
#pragma warning disable 1591
#pragma warning disable 0109

using System;
using InteropServices = System.Runtime.InteropServices;
using Diagnostics = System.Diagnostics;
using Runtime = System.Runtime;

internal unsafe partial class Module1
{



    [System.Security.SecurityCritical, System.Security.SuppressUnmanagedCodeSecurity(), Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success), System.Runtime.InteropServices.DllImport("KERNEL32.dll")]
    public static extern void* DecodePointer(void* Ptr);
    [System.Security.SecurityCritical, System.Security.SuppressUnmanagedCodeSecurity(), Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success), System.Runtime.InteropServices.DllImport("MSVCR100.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    public static extern void* _encoded_null();
    /// <summary>
    /// EncodePointer is used by both _initatexit methods to store a newly allocated list address in
    /// encoded form, so a reader has to pass that value through DecodePointer before using it as an
    /// address.
    /// </summary>
    [System.Security.SecurityCritical, System.Security.SuppressUnmanagedCodeSecurity(), Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success), System.Runtime.InteropServices.DllImport("KERNEL32.dll")]
    public static extern void* EncodePointer(void* Ptr);
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged | Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    internal static extern void* _getFiberPtrId();
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged), InteropServices.DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern void _amsg_exit(int p0);
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged | Runtime.CompilerServices.MethodImplOptions.PreserveSig)]
    internal static extern void __security_init_cookie();
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged), InteropServices.DllImport("KERNEL32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall)]
    internal static extern void Sleep(uint p0);
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged), InteropServices.DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern void _cexit();
    [System.Security.SuppressUnmanagedCodeSecurity(), Runtime.CompilerServices.MethodImpl(Runtime.CompilerServices.MethodImplOptions.Unmanaged), InteropServices.DllImport("MSVCR100.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
    internal static extern int __FrameUnwindFilter(_EXCEPTION_POINTERS* p0);
    // TWEZEER COMMAND
    internal static int Trigger()
    {
        // Trigger, TWE_Open, TWE_Close, TWE_GetState, TWE_OpenApplication and TWE_CloseApplication
        // share one shape: trace the call, forward to HolderForGlobals, and return 0 on success or
        // 1 when any exception escapes, tracing its description so nothing crosses back to the
        // native caller.
        System.Diagnostics.Trace.WriteLine("Trigger()");
        try
        {
            TweezerBridge.HolderForGlobals.Trigger();
            return 0;
        }
        catch (System.Exception ex)
        {
            // Exceptions that HolderForGlobals.Trigger rethrows after its two attempts end here,
            // so the caller sees only status 1 and the trace keeps the detail.
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// HolderForGlobals.Open builds a channel first if none is cached, so the first command may
    /// launch the application and block for up to about 60 seconds while InitProxy polls.
    /// </summary>
    unsafe
    // TWEZEER COMMAND
    internal static int TWE_Open()
    {
        System.Diagnostics.Trace.WriteLine("TWE_Open()");
        try
        {
            TweezerBridge.HolderForGlobals.Open();
            return 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// On success the cached channel stays in place; only a failed attempt or CloseApplication
    /// clears it.
    /// </summary>
    unsafe
    // TWEZEER COMMAND
    internal static int TWE_Close()
    {
        System.Diagnostics.Trace.WriteLine("TWE_Close()");
        try
        {
            TweezerBridge.HolderForGlobals.Close();
            return 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// *pState is written only when GetState returns. After two communication failures GetState
    /// yields TweezerState.Error without throwing, so this returns 0 with Error stored. A
    /// TimeoutException from InitProxy is not caught by GetState, so it leads to 1 and leaves
    /// *pState unchanged.
    /// </summary>
    internal unsafe static int TWE_GetState(int* pState)
    {
        System.Diagnostics.Trace.WriteLine("TWE_GetState()");
        try
        {
            *pState = (int)TweezerBridge.HolderForGlobals.GetState();
            return 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// Only ensures that a tested channel exists, launching the application if no endpoint answers;
    /// no remote operation is invoked.
    /// </summary>
    internal static int TWE_OpenApplication()
    {
        System.Diagnostics.Trace.WriteLine("TWE_OpenApplication()");
        try
        {
            TweezerBridge.HolderForGlobals.OpenApplication();
            return 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// If no channel is cached, nothing is sent and 0 is returned, whether or not the application
    /// is running.
    /// </summary>
    internal static int TWE_CloseApplication()
    {
        System.Diagnostics.Trace.WriteLine("TWE_CloseApplication()");
        try
        {
            TweezerBridge.HolderForGlobals.CloseApplication();
            return 0;
        }
        catch (System.Exception ex)
        {
            System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            return 1;
        }
    }
    /// <summary>
    /// Creates the parent directory when the path has one, then switches logging to the file. A
    /// failed directory creation is only traced, and the switch is still attempted. Every path
    /// returns 1, so unlike the command wrappers the result does not signal success.
    /// </summary>
    internal unsafe static int TWE_SetLogFile(sbyte* _logFile)
    {
        var logFile = new string(_logFile);
        System.Diagnostics.Trace.WriteLine(String.Format("SetLogFile('{0}')", logFile));
        if (!string.IsNullOrEmpty(logFile))
        {
            try
            {
                // GetDirectoryName returns an empty string for a bare name such as "bridge.log",
                // so in that case no directory is created.
                if (!string.IsNullOrEmpty(System.IO.Path.GetDirectoryName(logFile)))
                {
                    try
                    {
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(logFile));
                    }
                    catch (System.Exception ex)
                    {
                        System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
                    }
                }
                WELRORA.UtilsManaged.Utils.InitLoggingSwitchLogfile(logFile, false);
            }
            catch (System.Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(ex));
            }
        }
        return 1;
    }
    /// <summary>
    /// Nothing is flushed here; TWE_FlushLogFile flushes the trace listeners and also returns 1
    /// regardless of outcome.
    /// </summary>
    internal unsafe static void TWE_Log(sbyte* text)
    {
        System.Diagnostics.Trace.WriteLine(new string(text));
    }
    internal unsafe static int TWE_FlushLogFile()
    {
        System.Diagnostics.Trace.Flush();
        return 1;
    }
    /// <summary>
    /// Only stores the path. LaunchApplication passes the directories only when both this one and
    /// the invariant directory are non-empty.
    /// </summary>
    internal unsafe static void TWE_SetVariantDataDirectory(sbyte* _path)
    {
        var path = new string(_path);
        Diagnostics.Trace.WriteLine(String.Format("TWE_SetVariantDataDirectory('{0}')", path));
        TweezerBridge.HolderForGlobals.SetVariantDataDirectory(path);
    }
    internal unsafe static void TWE_SetInvariantDataDirectory(sbyte* _path)
    {
        var path = new string(_path);
        System.Diagnostics.Trace.WriteLine(String.Format("TWE_SetInvariantDataDirectory('{0}')", path));
        TweezerBridge.HolderForGlobals.SetInvariantDataDirectory(path);
    }
    /// <summary>
    /// FixedAddressValueType keeps each of these static value-type fields at one address for the
    /// field's lifetime, so an address taken in unsafe code stays valid.
    /// </summary>
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static int Uninitialized;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static CrtImplementationDetails.Progress.State InitializedVtables;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static bool IsDefaultDomain;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static CrtImplementationDetails.Progress.State InitializedNative;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static int Initialized;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static CrtImplementationDetails.Progress.State InitializedPerProcess;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static CrtImplementationDetails.Progress.State InitializedPerAppDomain;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static uint __exit_list_size_app_domain;
    /// <summary>
    /// _initatexit_app_domain sets this and __onexitend_app_domain to the same encoded address of a
    /// 128-byte unmanaged block.
    /// </summary>
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    /// <summary>
    /// Raw GCHandle value read by GetDataStore; null means no handle is set.
    /// </summary>
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static unsafe void* DataStoreHandle;
    /// <summary>
    /// Counts InitializeDataStore calls that no ReleaseDataStore call has matched yet.
    /// </summary>
    [Runtime.CompilerServices.FixedAddressValueType()]
    internal static int DataStoreRefCount;
    [return: InteropServices.MarshalAs(InteropServices.UnmanagedType.U1)]
    internal static bool IsSafeForManagedCode()
    {
        // Returns false only when __native_vcclrit_reason equals uint.MaxValue and
        // __native_dllmain_reason is 0 or 1. Every other combination gives true. Example: a
        // dllmain reason of 1 with a vcclrit reason of uint.MaxValue gives false; a dllmain reason
        // of uint.MaxValue gives true.
        return __native_dllmain_reason == uint.MaxValue || __native_vcclrit_reason != uint.MaxValue || __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }
    internal static void ThrowNestedModuleLoadException(System.Exception innerException, System.Exception nestedException)
    {
        // Always throws. The message matches ModuleLoadException.Nested, and both the primary load
        // failure and the later exception are passed to the new exception.
        throw new CrtImplementationDetails.ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n", innerException, nestedException);
    }
    [System.Security.SecuritySafeCritical()]
    internal unsafe static System.Guid FromGUID(_GUID* guid)
    {
        // Reads the 16-byte native GUID layout: a uint at offset 0, ushorts at 4 and 6, then
        // single bytes at offsets 8 through 15. This is the order that the System.Guid (uint,
        // ushort, ushort, eight bytes) constructor takes them in.
        return new System.Guid(*(uint*)guid, *(ushort*)((uint)guid + 4u), *(ushort*)((uint)guid + 6u), (byte)*(sbyte*)((uint)guid + 8u), (byte)*(sbyte*)((uint)guid + 9u), (byte)*(sbyte*)((uint)guid + 10u), (byte)*(sbyte*)((uint)guid + 11u), (byte)*(sbyte*)((uint)guid + 12u), (byte)*(sbyte*)((uint)guid + 13u), (byte)*(sbyte*)((uint)guid + 14u), (byte)*(sbyte*)((uint)guid + 15u));
    }
    [System.Security.SecuritySafeCritical()]
    internal unsafe static int DoNothing(void* cookie)
    {
        // Ignores cookie and returns 0.
        System.GC.KeepAlive(int.MaxValue);
        return 0;
    }
    [System.Security.SecuritySafeCritical()]
    [return: InteropServices.MarshalAs(InteropServices.UnmanagedType.U1)]
    internal static bool NeedsInitialization()
    {
        // The second alternative also needs __native_startup_state to be 0 and ae to be false.
        // UninitializeDefaultDomain can restore both, so a torn-down default domain can report
        // needing initialization again.
        return ay() && !ac ? true : az() && !ae && __native_startup_state == 0;
    }
    internal static void InitInitialized()
    {
        // These Init methods return each load-progress field to its starting value: 0, false or
        // Progress.State.NotInvoked.
        Initialized = 0;
    }
    internal static void InitUninitialized()
    {
        Uninitialized = 0;
    }
    internal static void InitIsDefaultDomain()
    {
        IsDefaultDomain = false;
    }
    internal static void InitInitializedPerProcess()
    {
        InitializedPerProcess = CrtImplementationDetails.Progress.State.NotInvoked;
    }
    internal static void InitInitializedNative()
    {
        InitializedNative = CrtImplementationDetails.Progress.State.NotInvoked;
    }
    internal static void InitInitializedPerAppDomain()
    {
        InitializedPerAppDomain = CrtImplementationDetails.Progress.State.NotInvoked;
    }
    internal static void InitInitializedVtables()
    {
        InitializedVtables = CrtImplementationDetails.Progress.State.NotInvoked;
    }
    [System.Security.SecurityCritical()]
        internal unsafe static void InitializeDefaultAppDomain(CrtImplementationDetails.LanguageSupport* t)
    {
        // Stores this stage's failure text in the handle target before calling bb, replacing any
        // earlier stage's text. Whatever text is stored when Initialize catches an exception
        // becomes the ModuleLoadException message.
        SetHandleTarget((HandleData*)t, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bb();
    }
    [System.Security.SecurityCritical()]
    [Diagnostics.DebuggerStepThrough()]
        internal unsafe static void InitializeUninitializer(CrtImplementationDetails.LanguageSupport* t)
    {
        // The stage text is set before DomainUnload is registered with ModuleUninitializer, so a
        // failure during registration is reported with this message.
        SetHandleTarget((HandleData*)t, "The C++ module failed to load during registration for the unload events.\n");
        EventHandler a = new EventHandler(DomainUnload);
        CrtImplementationDetails.ModuleUninitializer._ModuleUninitializer.AddHandler(a);
    }
    [System.Security.SecurityCritical()]
        internal static void UninitializeAppDomain()
    {
        _app_exit_callback();
    }
    [System.Security.SecurityCritical()]
    internal unsafe static int UninitializeDefaultDomain(void* cookie)
    {
        // _cexit and the reset of __native_startup_state run only while ai is set, and ai is
        // cleared afterwards, so a repeated call skips them.
        _exit_callback();
        ac = false;
        if (ai)
        {
            _cexit();
            __native_startup_state = 0;
            ai = false;
        }
        ae = false;
        return 0;
    }
    [Runtime.ConstrainedExecution.PrePrepareMethod()]
    [System.Security.SecurityCritical()]
    [Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success)]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        // The body runs only when Initialized is non-zero, and at most once. Interlocked.Exchange
        // stores 1 and returns the old value, so only the first caller sees 0.
        if (Initialized != 0)
            if (System.Threading.Interlocked.Exchange(ref Uninitialized, 1) == 0)
            {
                // The decrement pairs with the increment in Initialize, and its result is captured
                // before the exit callbacks run. bs follows only when this release brings af to 0.
                bool flag = System.Threading.Interlocked.Decrement(ref af) == 0;
                _app_exit_callback();
                if (flag)
                    bs();
            }
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    [Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success)]
    internal unsafe static void Cleanup(CrtImplementationDetails.LanguageSupport* t, System.Exception innerException)
    {
        try
        {
            // Undoes one Initialize increment of af and runs the app-domain exit callbacks. Any
            // exception raised here is rethrown through ThrowNestedModuleLoadException together
            // with the original load failure, so the primary cause is kept.
            bool flag = System.Threading.Interlocked.Decrement(ref af) == 0;
            UninitializeAppDomain();
            if (flag)
                bs();
    }
        catch (System.Exception ex)
        {
            ThrowNestedModuleLoadException(innerException, ex);
        }
        catch
        {
            ThrowNestedModuleLoadException(innerException, null);
        }
    }
    [System.Security.SecurityCritical()]
        internal unsafe static CrtImplementationDetails.LanguageSupport* ConstructLanguageSupport(CrtImplementationDetails.LanguageSupport* t)
    {
        // Must run before SetHandleTarget, GetHandleTarget or FreeHandle, because each of them
        // reads the handle from the first four bytes of t.
        AllocateHandle((HandleData*)t);
        return t;
    }
    [System.Security.SecurityCritical()]
        internal unsafe static void DestructLanguageSupport(CrtImplementationDetails.LanguageSupport* t)
    {
        // Leaves the first int of t at 0, so the stage-message functions must not be used on this
        // block afterwards.
        FreeHandle((HandleData*)t);
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
        [Runtime.ConstrainedExecution.ReliabilityContract(Runtime.ConstrainedExecution.Consistency.WillNotCorruptState, Runtime.ConstrainedExecution.Cer.Success)]
    internal unsafe static void Initialize(CrtImplementationDetails.LanguageSupport* t)
    {
        // flag records whether af was incremented, so the catch blocks call Cleanup only when
        // there is an increment to undo.
        bool flag = false;
        Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            SetHandleTarget((HandleData*)t, "The C++ module failed to load.\n");
            // The increment and the flag assignment sit in the finally block of a prepared
            // constrained region, where a thread abort cannot land between them, so af and flag
            // always agree.
            Runtime.CompilerServices.RuntimeHelpers.PrepareConstrainedRegions();
            try { }
            finally
            {
                System.Threading.Interlocked.Increment(ref af);
                flag = true;
            }
            bp(t);
        }
        catch (System.Exception ex)
        {
            if (flag)
                Cleanup(t, ex);
            // The message is the stage text stored last, starting with the generic text set above.
            throw new CrtImplementationDetails.ModuleLoadException(GetHandleTarget((HandleData*)t), ex);
        }
        catch
        {
            if (flag)
                Cleanup(t, null);
            throw new CrtImplementationDetails.ModuleLoadException(GetHandleTarget((HandleData*)t));
        }
    }
    /// <summary>Allocates GC handle, sets the first int of the pointed buffer to refer to this handle</summary>
    [System.Security.SecuritySafeCritical()]
    [Diagnostics.DebuggerStepThrough()]
    internal unsafe static HandleData* AllocateHandle(HandleData* t)
    {
        // GCHandle.Alloc(null) creates a Normal handle with no target, and its value is kept as an
        // int in the first four bytes of the block.
        System.IntPtr intHandle = (System.IntPtr)System.Runtime.InteropServices.GCHandle.Alloc(null);
        *(int*)t = (int)intHandle;
        return t;
    }
    /// <summary>Reads GC handle from the first int of the pointed buffer and frees it.</summary>
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal unsafe static void FreeHandle(HandleData* t)
    {
        int intHandle = *(int*)t;
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(intHandle);
        // After Free, the slot is zeroed so the block no longer refers to a handle.
        h.Free();
        *(int*)t = 0;
    }
    /// <summary>Reads GC handle from the first int of the pointed buffer and sets the GC handle target.</summary>
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal unsafe static HandleData* SetHandleTarget(HandleData* pHandle, String str)
    {
        int intHandle = *(int*)pHandle;
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(intHandle);
        // Replaces the previous target; in this module the targets are stage failure messages.
        h.Target = str;
        return pHandle;
    }
    /// <summary>Reads GC handle from the first int of the pointed buffer and returns the extracted managed reference.</summary>
    [System.Security.SecuritySafeCritical()]
    internal unsafe static String GetHandleTarget(HandleData* t)
    {
        int intHandle = *(int*)t;
        System.Runtime.InteropServices.GCHandle h = (System.Runtime.InteropServices.GCHandle)new System.IntPtr(intHandle);
        // Returns null if no target has been set since the handle was allocated.
        return (String)h.Target;
    }
    [System.Security.SecurityCritical()]
    [Diagnostics.DebuggerStepThrough()]
    internal unsafe static ValueType GetDataStore()
    {
        // GCHandle is a struct, so the returned ValueType is a boxed GCHandle built from
        // DataStoreHandle, not the object the handle refers to. Reading .Target on it gives that
        // object. Returns null while DataStoreHandle is null.
        if (DataStoreHandle != null)
        {
            System.IntPtr intHandle = new System.IntPtr(DataStoreHandle);
            return (ValueType)System.Runtime.InteropServices.GCHandle.FromIntPtr(intHandle);
        }
        return null;
    }
    [System.Security.SecuritySafeCritical()]
    [Diagnostics.DebuggerStepThrough()]
    [return: InteropServices.MarshalAs(InteropServices.UnmanagedType.U1)]
    internal static bool IsDataStoreInitialized()
    {
        return cf() != null;
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal unsafe static void InitializeDataStore()
    {
        // Reference counting: the first call, made while IsDataStoreInitialized is false, clears
        // the handle, calls ce with a new object and resets the count, and then every call adds
        // one. Example: two calls followed by two ReleaseDataStore calls move the count 1, 2, 1,
        // 0, and cg runs on the second release.
        if (!IsDataStoreInitialized())
        {
            DataStoreHandle = null;
            ce(new object());
            DataStoreRefCount = 0;
        }
    DataStoreRefCount += 1;
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    [return: InteropServices.MarshalAs(InteropServices.UnmanagedType.U1)]
    internal static bool EnsureDataStore()
    {
    // Adds a reference even when the store already exists, so each call needs a matching
    // ReleaseDataStore before the count can reach 0.
    InitializeDataStore();
        return IsDataStoreInitialized();
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static void ReleaseDataStore()
    {
    DataStoreRefCount -= 1;
        if (DataStoreRefCount == 0)
            cg();
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static int _initatexit_m()
    {
        // Allocates 128 bytes and records 32 alongside, which is 4 bytes per slot. The address is
        // stored only in encoded form, and an and ao start equal. Returns 1 only when
        // EnsureDataStore reports true; otherwise it returns 0 with nothing allocated.
        bool flag = true;
        int result = 0;
        if (EnsureDataStore() == flag)
        {
            System.IntPtr clrfunctionpointer = InteropServices.Marshal.AllocHGlobal(128);
            an = (delegate*<void>*)EncodePointer(clrfunctionpointer.ToPointer());
            ao = an;
            am = 32u;
            result = 1;
        }
        return result;
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal static int _initatexit_app_domain()
    {
        // Same setup for the app-domain list fields, but it returns 1 even when EnsureDataStore
        // reports false and nothing was allocated.
        bool flag = true;
        if (EnsureDataStore() == flag)
        {
            System.IntPtr clrfunctionpointer = InteropServices.Marshal.AllocHGlobal(128);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(clrfunctionpointer.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 32u;
        }
        return 1;
    }
    [Diagnostics.DebuggerStepThrough()]
    internal static System.ModuleHandle GetThisModuleHandle()
    {
        // Finds this module through the ThisModule type, whose Module property is the module that
        // defines it.
        return typeof(CrtImplementationDetails.ThisModule).Module.ModuleHandle;
    }
    [Diagnostics.DebuggerStepThrough()]
    [System.Security.SecurityCritical()]
    internal unsafe static delegate*<void*> __GetNativeFunctionPointer(delegate*<void*> methodToken)
    {
        // The pointer argument is reinterpreted as an int metadata token, resolved to a method in
        // this module, and turned into that method's native entry address. ResolveMethodHandle
        // throws for a token that does not belong to this module.
        System.IntPtr clrfunctionpointer = GetThisModuleHandle().ResolveMethodHandle((int)methodToken).GetFunctionPointer();
        return (delegate*<void*>)clrfunctionpointer.ToPointer();
    }

}

namespace TweezerBridge
{
    /// <summary>
    /// Callback object handed to the DuplexChannelFactory in InitProxy. Both handlers only write to
    /// debug output and flush it; they leave proxy alone, so a stale channel is discarded only when
    /// a later call fails.
    /// </summary>
    internal class CallbackHandler : WELRORA.Interfaces.IApplicationClosed
    {
        public virtual void ApplicationClosed()
        {
            Diagnostics.Debug.WriteLine("CallbackHandler::ApplicationClosed()");
            Diagnostics.Debug.Flush();
        }
        public virtual void ReportProgress(string message)
        {
            Diagnostics.Debug.WriteLine(String.Format("Reportprogress('{0}')", message));
            Diagnostics.Debug.Flush();
        }
    }
    /// <summary>
    /// All state is static and shared by every exported command: the cached channel, the data
    /// directories used at launch, and the retry limit.
    /// </summary>
    internal class HolderForGlobals
    {
        /// <summary>
        /// The same name is used both for the running-process check and for launching.
        /// </summary>
        private static string application = "solbenix.exe";
        /// <summary>
        /// Null means no usable channel. Every failure path sets it back to null, so the next
        /// attempt builds a fresh channel through InitProxy.
        /// </summary>
        private static WELRORA.Interfaces.ITweezer2 proxy = null;
        private static string variantDataDirectory = null;
        private static string invariantDataDirectory = null;
        /// <summary>
        /// Attempts per command; each attempt may include a full InitProxy wait of up to 60
        /// seconds.
        /// </summary>
        private static int maxNrTries = 2;

        private static bool IsApplicationRunning()
        {
            // Besides reporting, this clears the cached channel when it decides the application is
            // absent.
            if (Diagnostics.Process.GetProcessesByName(application) == null)
            {
                Diagnostics.Debug.WriteLine("Application not running");
                Diagnostics.Debug.Flush();
                proxy = null;
                return false;
            }
            else
            {
                Diagnostics.Debug.WriteLine("Application already running");
                Diagnostics.Debug.Flush();
                return true;
            }
        }
        private static WELRORA.Interfaces.ITweezer2 InitProxy()
        {
            // This local shadows the static field, so InitProxy caches nothing itself; callers
            // store the channel it returns.
            WELRORA.Interfaces.ITweezer2 proxy = null;
            System.ServiceModel.EndpointNotFoundException firstExc = null;
            var pn = WELRORA.Interfaces.ApplicationPipenames.Tweezer;
            // Tries the pipe once. If no endpoint listens, it launches the application and polls
            // every half second for up to 60 seconds, at most about 120 further attempts. Only
            // EndpointNotFoundException is retried here; other communication errors go to the
            // caller's retry loop.
            Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.Timestamp + String.Format(" Opening channel to '{0}'", pn.FullNameIncludingEndPoint));
            // A new factory, with its own CallbackHandler, is built on every call.
            var channelFactory = new System.ServiceModel.DuplexChannelFactory<WELRORA.Interfaces.ITweezer2>(
                new CallbackHandler(),
                new System.ServiceModel.NetNamedPipeBinding(),
                pn.FullNameIncludingEndPoint);
            try
            {
                proxy = channelFactory.CreateChannel();
                // TestIsAlive makes each new channel prove that the service answers before it is
                // returned.
                proxy.TestIsAlive();
                return proxy;
            }
            catch (System.ServiceModel.EndpointNotFoundException endpointNotFoundException)
            {
                firstExc = endpointNotFoundException;
                Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeExpectedException(firstExc));
            }
            // A launch failure is only traced inside LaunchApplication. Polling continues and,
            // with no endpoint appearing, ends in the TimeoutException below, which the command
            // loops do not catch.
            LaunchApplication();
            var timeout = TimeSpan.FromSeconds(60.0);
            // The deadline is computed once from local wall-clock time, and the do-while makes at
            // least one poll.
            DateTime endTime = DateTime.Now + timeout;
            do
            {
                System.Threading.Thread.Sleep(TimeSpan.FromSeconds(0.5));
                try
                {
                    proxy = channelFactory.CreateChannel();
                    proxy.TestIsAlive();
                return proxy;
            }
            catch (System.ServiceModel.EndpointNotFoundException endpointNotFoundException)
            {
                firstExc = endpointNotFoundException;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeExpectedException(firstExc));
                }
            } while (DateTime.Now < endTime);
            throw new TimeoutException(String.Format("Unable to open a connection to the application within {0}", timeout));
        }
        private static string QuoteArgument(string value)
        {
            // Escapes embedded quotes and doubles any trailing backslashes, so the closing quote
            // is not read as escaped. Example: C:\data\ has one trailing backslash and becomes
            // "C:\data\\"; a"b becomes "a\"b".
            value = value.Replace("\"", "\\\"");
            int trailingBackslashes = value.Length - value.TrimEnd('\\').Length;
            return "\"" + value + new string('\\', trailingBackslashes) + "\"";
        }
        private static int LaunchApplication()
        {
            Exception exception = null;
            string optionalArguments = null;
            Diagnostics.Trace.WriteLine("LaunchApplication()");
            try
            {
                // Both directories must be non-empty to be passed; if only one is set, neither is
                // passed and the plain launch is used.
                if (!string.IsNullOrEmpty(invariantDataDirectory) && !string.IsNullOrEmpty(variantDataDirectory))
                {
                    optionalArguments = String.Format("-invariantDataDirectory={0} -variantDataDirectory={1}", QuoteArgument(invariantDataDirectory), QuoteArgument(variantDataDirectory));
                    WELRORA.UtilsManaged.Utils.Launch(application, optionalArguments, false);
                }
                else
                {
                    WELRORA.UtilsManaged.Utils.LaunchApplication(application, false);
                }
                return 0;
            }
            catch (Exception e)
            {
                exception = e;
                Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(exception));
                return 1;
            }
        }
        // TWEEZER COMMAND
        public static void Trigger()
        {
            System.ServiceModel.FaultException firstExc = null;
            System.ServiceModel.CommunicationException secondExc = null;
            int nrTries = 0;
            while (nrTries++ < maxNrTries)
            {
                try
                {
                    // A cached channel is reused. A new one is built only on the first call or
                    // after a failure has cleared proxy.
                    if (proxy == null)
                        proxy = InitProxy();
                    proxy.Trigger();
                    break;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    // FaultException derives from CommunicationException, so this catch has to
                    // come first for faults to be handled separately.
                    firstExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(firstExc));
                    proxy = null;
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    secondExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(secondExc));
                    proxy = null;
                }
            }
            // nrTries exceeds maxNrTries only when the loop ran out without a break. With
            // maxNrTries at 2, success on the second try leaves nrTries at 2, while two failures
            // leave it at 3. When both kinds of exception occurred, the CommunicationException is
            // rethrown.
            if (nrTries > maxNrTries)
                throw secondExc ?? firstExc;
        }
        // TWEEZER COMMAND
        public static void Open()
        {
            // Same two-attempt pattern as Trigger, calling Open.
            System.ServiceModel.FaultException firstExc = null;
            System.ServiceModel.CommunicationException secondExc = null;
            int nrTries = 0;
            while (nrTries++ < maxNrTries)
            {
                try
                {
                    if (proxy == null)
                        proxy = InitProxy();
                    proxy.Open();
                    break;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    firstExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(firstExc));
                    proxy = null;
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    secondExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(secondExc));
                    proxy = null;
                }
            }
            if (nrTries > maxNrTries)
                throw secondExc ?? firstExc;
        }
        // TWEEZER COMMAND
        public static void Close()
        {
            // Same two-attempt pattern as Trigger, calling Close; the channel stays cached after
            // success.
            System.ServiceModel.FaultException firstExc = null;
            System.ServiceModel.CommunicationException secondExc = null;
            int nrTries = 0;
            while (nrTries++ < maxNrTries)
            {
                try
                {
                    if (proxy == null)
                        proxy = InitProxy();
                    proxy.Close();
                    break;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    firstExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(firstExc));
                    proxy = null;
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    secondExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(secondExc));
                    proxy = null;
                }
            }
            if (nrTries > maxNrTries)
                throw secondExc ?? firstExc;
        }
        // TWEEZER COMMAND
        public static WELRORA.Interfaces.TweezerState GetState()
        {
            // Same retry pattern, but after both attempts fail it returns TweezerState.Error
            // instead of throwing, and the collected exceptions are only traced.
            System.ServiceModel.FaultException firstExc = null;
            System.ServiceModel.CommunicationException secondExc = null;
            int nrTries = 0;
            while (nrTries++ < maxNrTries)
            {
                try
                {
                    if (proxy == null)
                        proxy = InitProxy();
                    var state = proxy.GetState();
                    return state;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    firstExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(firstExc));
                    proxy = null;
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    secondExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(secondExc));
                    proxy = null;
                }
            }
            return WELRORA.Interfaces.TweezerState.Error;
        }
        // TWEEZER COMMAND
        public static void OpenApplication()
        {
            // Same pattern without a remote call: it stops as soon as InitProxy returns a channel
            // that passed TestIsAlive.
            System.ServiceModel.FaultException firstExc = null;
            System.ServiceModel.CommunicationException secondExc = null;
            int nrTries = 0;
            while (nrTries++ < maxNrTries)
            {
                try
                {
                    if (proxy == null)
                        proxy = InitProxy();
                    break;
                }
                catch (System.ServiceModel.FaultException e)
                {
                    firstExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(firstExc));
                    proxy = null;
                }
                catch (System.ServiceModel.CommunicationException e)
                {
                    secondExc = e;
                    Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(secondExc));
                    proxy = null;
                }
            }
            if (nrTries > maxNrTries)
                throw secondExc ?? firstExc;
        }
        // TWEEZER COMMAND
        public static void CloseApplication()
        {
            // Makes no connection attempt and no retry. proxy is cleared after a successful close,
            // and also before a failure is rethrown, so the next command starts from a fresh
            // channel.
            Exception exPossibly = null;
            try
            {
                if (proxy != null)
                {
                    proxy.CloseApplication();
                    proxy = null;
                }
            }
            catch (Exception e)
            {
                exPossibly = e;
                Diagnostics.Trace.WriteLine(WELRORA.UtilsManaged.Utils.DescribeException(exPossibly));
                proxy = null;
                throw;
            }
        }
        public static void SetInvariantDataDirectory(string path)
        {
            // Read only by LaunchApplication, so a change made while the application is already
            // connected first takes effect at the next launch.
            invariantDataDirectory = path;
        }
        public static void SetVariantDataDirectory(string path)
        {
            variantDataDirectory = path;
        }

    }
}
namespace CrtImplementationDetails
{
    using System;
    using System.Runtime.Serialization;
    using System.Security;
    using System.Security.Permissions;
    /// <summary>
    /// Thrown by Module1.Initialize with the stage text stored last. Nested holds the same text
    /// that ThrowNestedModuleLoadException uses.
    /// </summary>
    [Serializable]
    internal class ModuleLoadException : System.Exception
    {
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        /// <summary>
        /// Serialization constructor, which a [Serializable] exception needs in order to be rebuilt
        /// from SerializationInfo, for example across app domains.
        /// </summary>
        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        }
        public ModuleLoadException(System.String message, System.Exception innerException) : base(message, innerException)
        {
        }
        public ModuleLoadException(System.String message) : base(message)
        {
        }
    }
}
