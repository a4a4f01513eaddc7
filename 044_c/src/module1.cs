/*
 * Connects native callers to the managed HolderForGlobals and trace logging, and holds the
 * module's startup and shutdown plumbing. Most wrappers turn their sbyte* arguments into strings,
 * write a trace line and forward the call, returning 0 on success and 1 after passing any
 * exception to handleException. Startup keeps a failure message in a GCHandle whose value sits at
 * the start of the LanguageSupport block. ConstructLanguageSupport allocates that handle, each
 * initialize step stores its own text in it before working, a ModuleLoadException is built from
 * that text, and DestroyLanguageSupport frees it. The _initatexit methods first make sure a
 * reference-counted lock exists, then allocate encoded 128-byte tables. DomainUnload and Cleanup
 * run the app-exit callback, and UninitializeDefaultDomain runs the exit callback and _cexit.
 */
using System;
using System.Linq;
using System.IO;
using b;
using c;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;
using System.Threading;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using WELRORA.UtilsManaged;
using System.Reflection;

internal partial class Module1
{


    #region Natives
    /// <summary>
    /// Shared startup and shutdown state. FixedAddressValueType keeps each of these static fields
    /// at one address for its lifetime, and the Reset methods below put the values back to 0, false
    /// or Progress.State.Start.
    /// </summary>
    [FixedAddressValueType]
    internal static int domainUnloadEntered;
    [FixedAddressValueType]
    internal static Progress.State initState1;
    [FixedAddressValueType]
    internal static bool isInitialized;
    [FixedAddressValueType]
    internal static Progress.State initState2;
    [FixedAddressValueType]
    internal static int allowDomainUnload;
    [FixedAddressValueType]
    internal static Progress.State initState3;
    [FixedAddressValueType]
    internal static Progress.State initState4;
    [FixedAddressValueType]
    internal static uint __exit_list_size_app_domain;
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitbegin_app_domain;
    [FixedAddressValueType]
    internal static unsafe delegate*<void>* __onexitend_app_domain;
    [FixedAddressValueType]
    internal static unsafe void* lockHandle;
    [FixedAddressValueType]
    internal static int lockRefCount;

    /// <summary>
    /// Native imports for the startup code: EncodePointer wraps the raw addresses of the tables
    /// allocated by the _initatexit methods, and UninitializeDefaultDomain calls _cexit.
    /// </summary>
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DllImport("KERNEL32.dll", EntryPoint="DecodePointer", CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe void* DecodePointer(void* Ptr);
    [SuppressUnmanagedCodeSecurity]
    [SecurityCritical]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DllImport("MSVCR100.dll", EntryPoint="_encoded_null", CallingConvention=CallingConvention.Cdecl)]
    public static extern unsafe void* _encoded_null();
    [SecurityCritical]
    [SuppressUnmanagedCodeSecurity]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [DllImport("KERNEL32.dll", EntryPoint="EncodePointer", CallingConvention=CallingConvention.StdCall)]
    public static extern unsafe void* EncodePointer(void* Ptr);
    [SuppressUnmanagedCodeSecurity]
    [DllImport("MSVCR100.dll", EntryPoint="wcstombs_s", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern unsafe int wcstombs_s(uint* convertedCount, sbyte* destination, uint destinationSize, char* source, uint count);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern unsafe void* _getFiberPtrId();
    [SuppressUnmanagedCodeSecurity]
    [DllImport("MSVCR100.dll", EntryPoint="_amsg_exit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _amsg_exit(int code);
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.Unmanaged)]
    internal static extern void __security_init_cookie();
    [SuppressUnmanagedCodeSecurity]
    [DllImport("KERNEL32.dll", EntryPoint="Sleep", SetLastError=true, CallingConvention=CallingConvention.StdCall)]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void Sleep(uint milliseconds);
    [DllImport("MSVCR100.dll", EntryPoint="_cexit", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    [SuppressUnmanagedCodeSecurity]
    [MethodImpl(MethodImplOptions.Unmanaged)]
    internal static extern void _cexit();
    [MethodImpl(MethodImplOptions.Unmanaged)]
    [SuppressUnmanagedCodeSecurity]
    [DllImport("MSVCR100.dll", EntryPoint="__FrameUnwindFilter", SetLastError=true, CallingConvention=CallingConvention.Cdecl)]
    internal static extern unsafe int __FrameUnwindFilter(_EXCEPTION_POINTERS* exceptionPointers);

    /// <summary>
    /// Pattern shared by the wrappers below. The native string is read up to its terminating zero
    /// into a managed string, and the call is traced and forwarded to HolderForGlobals. Any
    /// exception is handed to handleException and reported as 1; success returns 0.
    /// </summary>
    internal unsafe static int StoreImage(sbyte* _pathName)
    {
        try
        {
            var s = new string(_pathName);
            System.Diagnostics.Trace.WriteLine(string.Format("StoreImage('{0}')", s));
            HolderForGlobals.TakePicture(s);
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    internal static int Show()
    {
        try
        {
            System.Diagnostics.Trace.WriteLine("Show()");
            HolderForGlobals.Show();
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    internal static int Hide()
    {
        try
        {
            // With an empty argument array and no placeholders, string.Format returns the text
            // "Hide()" unchanged.
            var format = new object[0];
            System.Diagnostics.Trace.WriteLine(string.Format("Hide()", format));
            HolderForGlobals.Hide();
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    /// <summary>
    /// Both strings are converted before anything is traced or forwarded, so the trace line shows
    /// the exact pair handed to HolderForGlobals.Grab.
    /// </summary>
    internal unsafe static int Grab(sbyte* _path, sbyte* _file)
    {
        try
        {
            var s = new string(_path);
            var s2 = new string(_file);
            System.Diagnostics.Trace.WriteLine(string.Format("Grab('{0}', '{1}')", s, s2));
            HolderForGlobals.Grab(s, s2);
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    internal unsafe static int GrabVideo(sbyte* _path, sbyte* _file)
    {
        try
        {
            var s = new string(_path);
            var s2 = new string(_file);
            System.Diagnostics.Trace.WriteLine(string.Format("GrabVideo('{0}', '{1}')", s, s2));
            HolderForGlobals.GrabVideo(s, s2);
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }

    internal unsafe static int StopGrabVideo()
    {
        try
        {
            System.Diagnostics.Trace.WriteLine("StopGrabVideo()");
            HolderForGlobals.StopGrabVideo();
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }

    internal unsafe static int PlayMediaFile(sbyte* _path)
    {
        try
        {
            var s = new string(_path);
            System.Diagnostics.Trace.WriteLine(string.Format("PlayMediaFile('{0}')", s));
            HolderForGlobals.PlayMediaFile(s);
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    internal unsafe static int CAM_OpenApplication()
    {
        // The trace line is written before the try block, so it is logged even when
        // OpenApplication then throws.
        System.Diagnostics.Trace.WriteLine("CAM_OpenApplication()");
        try
        {
            HolderForGlobals.OpenApplication();
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }
    internal unsafe static int CAM_CloseApplication()
    {
        System.Diagnostics.Trace.WriteLine("CAM_CloseApplication()");
        try
        {
            HolderForGlobals.CloseApplication();
        }
        catch (Exception e)
        {
            HolderForGlobals.handleException(e);
            return 1;
        }
        return 0;
    }

    // logFile: Path to file to which errors logged in this file will be logged. Can be null or empty.
    internal unsafe static int CAM_SetLogFile(sbyte* _logFile)
    {
        // A null pointer yields an empty string here. In that case the method skips all work and
        // still returns 1.
        var logFile = new string(_logFile);
        System.Diagnostics.Trace.WriteLine(string.Format("SetLogFile('{0}')", logFile));
        if (!string.IsNullOrEmpty(logFile))
        {
            try
            {
                // Ensure path exists.
                if (!string.IsNullOrEmpty(Path.GetDirectoryName(logFile)))
                {
                    // For a bare file name such as "app.log" the directory part is empty and no
                    // directory is created. Otherwise a failure to create it is only traced, so
                    // switching the log file is still attempted.
                    try
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(logFile));
                    }
                    catch (Exception e)
                    {
                        System.Diagnostics.Trace.WriteLine(Utils.DescribeException(e));
                        // No rethrow. Log failures should not avert servers from opening...
                    }
                }
                // Any exception from the switch is traced and swallowed by the outer catch, so
                // callers never see a logging failure.
                Utils.InitLoggingSwitchLogfile(logFile, false);
            }
            catch (Exception e)
            {
                System.Diagnostics.Trace.WriteLine(Utils.DescribeException(e));
                // No rethrow. Log failures should not avert servers from opening...
            }
        }
        // Every path returns 1, including an empty name and a failed switch.
        return 1;
    }

    internal unsafe static void CAM_Log(sbyte* _text)
    {
        var sText = new string(_text);
        // The text goes only to the trace listeners; CAM_FlushLogFile pushes buffered output out.
        System.Diagnostics.Trace.WriteLine(sText);
    }
    internal static int CAM_FlushLogFile()
    {
        System.Diagnostics.Trace.Flush();
		return 1;
    }

    
    [return: MarshalAs(UnmanagedType.U1)]
    internal static bool IsManagedCodeSafe()
    {
        // The checks run in order. A dllmain reason of uint.MaxValue, or any vcclrit reason other
        // than uint.MaxValue, gives true. Otherwise the result is false only for dllmain reasons 0
        // and 1: with vcclrit at uint.MaxValue, a reason of 1 gives false and a reason of 2 gives
        // true.
        if (__native_dllmain_reason == uint.MaxValue)
            return true;
        if (__native_vcclrit_reason != uint.MaxValue)
            return true;
        return __native_dllmain_reason != 1u && __native_dllmain_reason != 0u;
    }

    internal static void ThrowNestedModuleLoadException(Exception innerException, Exception nestedException)
    {
        // Always throws. nestedException may be null when the second failure was not an Exception,
        // as in the general catch of Cleanup.
        var worker = new ModuleLoadExceptionHandlerException("A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n",
                                                            innerException,
                                                            nestedException);
        throw worker;
    }
    [SecuritySafeCritical]
    internal unsafe static Guid ToGuid(_GUID* guid)
    {
        // Reads the unmanaged GUID field by field: an int at offset 0, shorts at offsets 4 and 6,
        // then the eight single bytes at offsets 8 through 15. This matches the order of the Guid
        // constructor's parameters.
        var guid2 = new Guid(*(int*)guid, *(short*)((byte*)guid + 4), *(short*)((byte*)guid + 6), *((byte*)guid + 8), *((byte*)guid + 9), *((byte*)guid + 10), *((byte*)guid + 11), *((byte*)guid + 12), *((byte*)guid + 13), *((byte*)guid + 14), *((byte*)guid + 15));
        return guid2;
    }
    [SecuritySafeCritical]
    internal unsafe static int DoNothing(void* cookie)
    {
        // The cookie is ignored and 0 is always returned.
        GC.KeepAlive(int.MaxValue);
        return 0;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    [SecuritySafeCritical]
    internal static bool NeedsUnloading()
    {
        return (az() && !ad) || (ba() && !af && (__native_startup_state == 0));
    }
    internal static void ResetAllowDomainUnload()
    {
        allowDomainUnload = 0;
    }
    internal static void ResetDomainUnloadEntered()
    {
        domainUnloadEntered = 0;
    }
    internal static void ResetIsInitialized()
    {
        isInitialized = false;
    }
    internal static void ResetInitState3()
    {
        initState3 = Progress.State.Start;
    }
    internal static void ResetInitState2()
    {
        initState2 = Progress.State.Start;
    }
    internal static void ResetInitState4()
    {
        initState4 = Progress.State.Start;
    }
    internal static void ResetInitState1()
    {
        initState1 = Progress.State.Start;
    }
    [SecurityCritical]
    internal static unsafe void InitializeDefaultAppDomain(LanguageSupport* n)
    {
        // The stage message is stored before bc runs, so any text read back through
        // GetHandleTarget afterwards names the default-appdomain step.
        SetHandleTarget((d*)n, "The C++ module failed to load while attempting to initialize the default appdomain.\n");
        bc();
    }

    [DebuggerStepThrough]
    [SecurityCritical]
    internal static unsafe void InitializeUninitializer(LanguageSupport* n)
    {
        SetHandleTarget((d*)n, "The C++ module failed to load during registration for the unload events.\n");
        // Registration happens only after the message is set, so handle text read later describes
        // the unload-registration step.
        var handler = new EventHandler(DomainUnload);
        ModuleUninitializer._ModuleUninitializer.AddHandler(handler);
    }

    [SecurityCritical]
    internal static void RunAppExitCallback()
    {
        _app_exit_callback();
    }
    [SecurityCritical]
    internal static unsafe int UninitializeDefaultDomain(void* cookie)
    {
        // _exit_callback runs before the flags are cleared. _cexit runs only while aj is set, and
        // aj is cleared right after, so a second call skips _cexit and leaves
        // __native_startup_state at 0.
        _exit_callback();
        ad = false;
        if (aj)
        {
            _cexit();
            __native_startup_state = 0;
            aj = false;
        }
        af = false;
        return 0;
    }
    [PrePrepareMethod]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    internal static void DomainUnload(object source, EventArgs arguments)
    {
        // Nothing runs while allowDomainUnload is 0. Interlocked.Exchange lets through only the
        // first caller that finds domainUnloadEntered at 0, so repeated unload events run the
        // callbacks once until ResetDomainUnloadEntered sets it back to 0.
        if ((allowDomainUnload != 0) && (Interlocked.Exchange(ref domainUnloadEntered, 1) == 0))
        {
            // ag is decremented before the app-exit callback, and bt runs only when that decrement
            // reaches zero. For example, with ag at 2 this call leaves 1 and skips bt.
            bool flag = Interlocked.Decrement(ref ag) == 0;
            _app_exit_callback();
            if (flag)
            {
                bt();
            }
        }
    }

    [SecurityCritical]
    [DebuggerStepThrough]
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    internal static unsafe void Cleanup(LanguageSupport* n, Exception innerException)
    {
        try
        {
            // Undoes the increment made by Initialize and runs the exit callback; bt follows only
            // when the counter drops to zero.
            bool flag = Interlocked.Decrement(ref ag) == 0;
            RunAppExitCallback();
            if (flag)
            {
                bt();
            }
        }
        catch (Exception exception)
        {
            // A failure during cleanup is wrapped together with the load failure that caused the
            // cleanup, so neither exception is lost.
            ThrowNestedModuleLoadException(innerException, exception);
        }
        catch
        {
            // Catches thrown objects that are not Exception instances; the nested part is then
            // null.
            ThrowNestedModuleLoadException(innerException, null);
        }
    }

    [SecurityCritical]
    internal static unsafe LanguageSupport* ConstructLanguageSupport(LanguageSupport* n)
    {
        AllocHandle((d*)n);
        return n;
    }
    [SecurityCritical]
    internal static unsafe void DestroyLanguageSupport(LanguageSupport* n)
    {
        FreeHandle((d*)n);
    }
    [ReliabilityContract(Consistency.WillNotCorruptState, Cer.Success)]
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static unsafe void Initialize(LanguageSupport* n)
    {
        bool flag = false;
        // The increment and the flag sit in the finally block of an empty try inside a constrained
        // region. A thread abort therefore cannot land between them and leave ag raised while flag
        // is still false.
        RuntimeHelpers.PrepareConstrainedRegions();
        try
        {
            d* dPtr = (d*)n;
            SetHandleTarget(dPtr, "The C++ module failed to load.\n");
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
            }
            finally
            {
                Interlocked.Increment(ref ag);
                flag = true;
            }
            bq(n);
        }
        catch (Exception exception)
        {
            // flag is true only once ag was incremented, so Cleanup decrements only a count this
            // call actually raised.
            if (flag)
            {
                Cleanup(n, exception);
            }
            // The message is the text last stored in the handle, which this method first sets to
            // the generic load failure text.
            throw new ModuleLoadException(GetHandleTarget((d*)n), exception);
        }
        catch
        {
            if (flag)
            {
                Cleanup(n, null);
            }
            throw new ModuleLoadException(GetHandleTarget((d*)n), null);
        }
    }

    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal unsafe static d* AllocHandle(d* n)
    {
        // The GCHandle starts with a null target, and its value is written as an int into the
        // first four bytes at n. SetHandleTarget, GetHandleTarget and FreeHandle all read it back
        // from there, so ConstructLanguageSupport must run before them.
        IntPtr ptr = (IntPtr)GCHandle.Alloc(null);
        *(int*)n = ptr.ToInt32();
        return n;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static void FreeHandle(d* n)
    {
        // After Free the slot is set to 0, so the block no longer holds the released handle value.
        var ptr = new IntPtr(*(int*)n);
        var handler = (GCHandle)ptr;
        handler.Free();
        *(int*)n = 0;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static d* SetHandleTarget(d* n, string s)
    {
        // Replaces the stored text; the handle keeps the string reachable until FreeHandle.
        var ptr = new IntPtr(*(int*)n);
        var handler = (GCHandle)ptr;
        handler.Target = s;
        return n;
    }
    [SecuritySafeCritical]
    internal unsafe static string GetHandleTarget(d* n)
    {
        var ptr = new IntPtr(*(int*)n);
        var handler = (GCHandle)ptr;
        // Returns null if no target has been set since AllocHandle.
        return (string)handler.Target;
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static ValueType GetLockHandle()
    {
        // Returns the GCHandle boxed as a ValueType, or null while lockHandle is still null.
        if (lockHandle != null)
        {
            var ptr = new IntPtr(lockHandle);
            return (ValueType)GCHandle.FromIntPtr(ptr);
        }
        return null;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    [DebuggerStepThrough]
    [SecuritySafeCritical]
    internal static bool IsLockInitialized()
    {
        return cg() != null;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static void InitializeLock()
    {
        // The first call, when cg() returns null, clears lockHandle, passes a new object to cf and
        // resets the count. Every call then adds one, so two calls followed by one ReleaseLock
        // leave lockRefCount at 1.
        if (!IsLockInitialized())
        {
            lockHandle = (void*)0;
            cf(new object());
            lockRefCount = 0;
        }
        lockRefCount++;
    }
    [return: MarshalAs(UnmanagedType.U1)]
    [DebuggerStepThrough]
    [SecurityCritical]
    internal static bool EnsureLock()
    {
        InitializeLock();
        return IsLockInitialized();
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal static void ReleaseLock()
    {
        // ch runs only when the count falls to exactly 0, that is, after the last matching
        // InitializeLock has been released.
        lockRefCount--;
        if (lockRefCount == 0)
        {
            ch();
        }
    }
    [SecurityCritical]
    [DebuggerStepThrough]
    internal unsafe static int _initatexit_m()
    {
        bool flag = true;
        int num = 0;
        // The table is allocated only if the lock is ready. 0x80 requests 128 bytes from the
        // unmanaged heap, the pointer is encoded with EncodePointer, ao and ap both start at that
        // value, and an is set to 0x20 (32).
        if (EnsureLock() == flag)
        {
            var ptr = Marshal.AllocHGlobal(0x80);
            ao = (delegate*<void>*)EncodePointer(ptr.ToPointer());
            ap = ao;
            an = 0x20;
            num = 1;
        }
        // Returns 1 only when the table was set up, and 0 when EnsureLock failed.
        return num;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static int _initatexit_app_domain()
    {
        bool flag = true;
        if (EnsureLock() == flag)
        {
            // Same layout for the app-domain table: the begin and end pointers both start at the
            // encoded 128-byte block, and the size is set to 0x20 (32).
            var ptr = Marshal.AllocHGlobal(0x80);
            __onexitbegin_app_domain = (delegate*<void>*)EncodePointer(ptr.ToPointer());
            __onexitend_app_domain = __onexitbegin_app_domain;
            __exit_list_size_app_domain = 0x20;
        }
        // Unlike _initatexit_m, this returns 1 even when EnsureLock fails and nothing is
        // allocated.
        return 1;
    }
    [DebuggerStepThrough]
    [SecurityCritical]
    internal unsafe static delegate*<void*> ResolveMethod(delegate*<void*> methodToken)
    {
        IntPtr ptr;
        RuntimeMethodHandle handle;
        ModuleHandle h = GetThisModuleHandle();
        // The pointer value is converted to int and treated as a method metadata token. It is
        // resolved against this module's handle, and the resulting entry point is returned as a
        // function pointer.
        handle = h.ResolveMethodHandle((int)(void*)methodToken);
        ptr = handle.GetFunctionPointer();
        return (delegate*<void*>)ptr.ToPointer();
    }
    [DebuggerStepThrough]
    internal static ModuleHandle GetThisModuleHandle()
    {
        // typeof(ThisModule).Module names the module that holds this code, and ResolveMethod
        // resolves its tokens against that module.
        return typeof(ThisModule).Module.ModuleHandle;
    }

    #endregion
}
