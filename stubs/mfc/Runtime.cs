/*
 * Stand-in for the C++ runtime under the program's managed half: operator new/delete over an
 * arena that lies below 2 GB (the code keeps addresses in 32-bit fields), atexit lists, COM error
 * raising, and the C++/CLI module start-up and unload of namespace CrtImplementationDetails.
 * Compiled into GFrc.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

internal partial class Module1
{
    /// <summary>
    /// Zeroed blocks from one region mapped below 2 GB; freed blocks are kept by size for reuse.
    /// </summary>
    private static unsafe class Arena
    {
        private const long Size = 256L << 20;
        private static byte* _next, _end;
        private static readonly Dictionary<long, uint> Blocks = new Dictionary<long, uint>();
        private static readonly Dictionary<uint, Stack<long>> Free = new Dictionary<uint, Stack<long>>();

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr mmap(IntPtr addr, UIntPtr length, int prot, int flags, int fd, IntPtr offset);

        internal static void* Alloc(uint size)
        {
            if (_next == null)
            {
                // PROT_READ | PROT_WRITE; MAP_PRIVATE | MAP_ANONYMOUS | MAP_32BIT | MAP_NORESERVE.
                var p = mmap(new IntPtr(0x20000000), new UIntPtr((ulong)Size), 3, 0x2 | 0x20 | 0x40 | 0x4000, -1, IntPtr.Zero);
                if (p == new IntPtr(-1) || (long)p + Size > int.MaxValue)
                    throw new OutOfMemoryException("no memory below 2 GB for the program's objects");
                _next = (byte*)p;
                _end = _next + Size;
            }
            uint rounded = (Math.Max(size, 1) + 15) & ~15u;
            byte* block;
            if (Free.TryGetValue(rounded, out var stack) && stack.Count > 0)
                block = (byte*)stack.Pop();
            else
            {
                // Running out throws a managed OutOfMemoryException, where MSVC's operator new
                // throws std::bad_alloc.
                if (_next + rounded > _end)
                    throw new OutOfMemoryException("arena exhausted");
                block = _next;
                _next += rounded;
            }
            // Each block is zeroed here, including a reused one, unlike MSVC's operator new, which
            // leaves new memory uninitialized.
            for (uint i = 0; i < rounded; i += 8)
                *(long*)(block + i) = 0;
            Blocks[(long)block] = rounded;
            return block;
        }

        internal static void Release(void* block)
        {
            if (block == null || !Blocks.TryGetValue((long)block, out uint size))
                return;
            Blocks.Remove((long)block);
            if (!Free.TryGetValue(size, out var stack))
                Free[size] = stack = new Stack<long>();
            stack.Push((long)block);
        }
    }

    internal static unsafe void* @new(uint size) => Arena.Alloc(size);
    internal static unsafe void delete(void* p) => Arena.Release(p);
    internal static unsafe void delete(int p) => Arena.Release((void*)p);
    /// <summary>Placement delete: the block stays.</summary>
    internal static unsafe void delete(void* p, void* place) { }
    internal static unsafe void DeleteBlock(void* p) => Arena.Release(p);

    internal static unsafe void ___CxxCallUnwindDelDtor(delegate*<void*, void> dtor, void* p) => dtor(p);

    internal static unsafe void memmove(void* dest, void* src, uint count) => Buffer.MemoryCopy(src, dest, count, count);

    /// <summary>Copies a managed string into the arena as a wide, null-terminated string.</summary>
    internal static unsafe char* ArenaString(string s)
    {
        var p = (char*)@new((uint)(s.Length + 1) * 2);
        for (int i = 0; i < s.Length; i++)
            p[i] = s[i];
        return p;
    }

    // What atexit registered, run once by whichever exit callback comes first.
    private static readonly List<IntPtr> ExitList = new List<IntPtr>();

    internal static unsafe int _atexit_m(delegate*<void> fn)
    {
        ExitList.Add((IntPtr)fn);
        return 0;
    }

    private static unsafe void RunExitList()
    {
        for (int i = ExitList.Count - 1; i >= 0; i--)
        {
            var fn = (delegate*<void>)ExitList[i];
            ExitList.RemoveAt(i);
            fn();
        }
    }

    internal static void _app_exit_callback() => RunExitList();
    internal static void _exit_callback() => RunExitList();
    internal static void _cexit() => RunExitList();

    /// <summary>
    /// This throws a managed COMException that carries hr, where the real _com_issue_error throws a
    /// C++ _com_error.
    /// </summary>
    internal static void _com_issue_error(int hr) => throw new COMException("COM error", hr);

    // The C++/CLI module's start-up state.
    internal static uint __native_dllmain_reason = uint.MaxValue;
    internal static __enative_startup_state __native_startup_state;
    internal static int DomainUninitialized, DomainInitialized, DomainCount, LockReferenceCount;
    internal static CrtImplementationDetails.Progress.State VtableProgress, ProcessProgress, NativeProgress, AppDomainProgress;
    internal static bool StartupFlag, HasPerProcess, ModuleInitialized, HasNative, NativeRuntimeStarted;
    internal static unsafe void* LockHandle;

    /// <summary>The start-up stages: the default domain, the unload events, then the module's globals.</summary>
    internal static unsafe void InitializeModule(CrtImplementationDetails.LanguageSupport* support)
    {
        InitializeDefaultDomain(support);
        RegisterUnloadEvents(support);
        __native_startup_state = __enative_startup_state.__initialized;
        NativeRuntimeStarted = HasPerProcess = HasNative = true;
        ConstructGlobals();
        DomainInitialized = 1;
        ModuleInitialized = true;
    }

    internal static unsafe void InvokeDefaultDomainCallback() => DefaultDomainCallback(null);
    internal static unsafe void InvokeDomainExitCallback() => DomainExitCallback(null);
    internal static bool IsDefaultDomain() => AppDomain.CurrentDomain.IsDefaultAppDomain();
    internal static bool HasNativeCode() => true;

    internal static unsafe void SetLockHandle(object value) => LockHandle = (void*)GCHandle.ToIntPtr(GCHandle.Alloc(value));

    internal static unsafe void FreeLockHandle()
    {
        if (LockHandle != null)
            GCHandle.FromIntPtr(new IntPtr(LockHandle)).Free();
        LockHandle = null;
    }
}

internal enum __enative_startup_state { __uninitialized, __initializing, __initialized }

[StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LoadMessageRoot { }

namespace CrtImplementationDetails
{
    [StructLayout(LayoutKind.Sequential, Size = 4)] internal struct LanguageSupport { }

    internal static class Progress
    {
        internal enum State { NotStarted, Started, Finished }
    }

    internal class ModuleLoadException : Exception
    {
        public ModuleLoadException(string message) : base(message) { }
        public ModuleLoadException(string message, Exception inner) : base(message, inner) { }
    }

    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        public ModuleLoadExceptionHandlerException(string message, Exception inner, Exception nested) : base(message, inner) { }
    }

    /// <summary>Runs the module's unload handlers when the domain unloads or the process exits.</summary>
    internal sealed class ModuleUninitializer
    {
        internal static readonly ModuleUninitializer _ModuleUninitializer = new ModuleUninitializer();
        private readonly List<EventHandler> _handlers = new List<EventHandler>();

        private ModuleUninitializer()
        {
            AppDomain.CurrentDomain.DomainUnload += (s, e) => Uninitialize();
            AppDomain.CurrentDomain.ProcessExit += (s, e) => Uninitialize();
        }

        internal void AddHandler(EventHandler handler) => _handlers.Add(handler);

        internal void Uninitialize()
        {
            for (int i = _handlers.Count - 1; i >= 0; i--)
                _handlers[i](null, EventArgs.Empty);
        }
    }
}
