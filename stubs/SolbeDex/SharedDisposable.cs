// Stand-in for the missing part of SolbeDex's NativeCollections (SolbeDex.NativeCollections.SharedDisposable<T>), written
// from its callers in src (IDisposableExtensions.Share, SharedDisposableDebugView): a shared owner of a disposable; the
// last Dispose of the copies sharing it disposes the target. The allocator is only held.
using System;
using Unity.Collections;

namespace SolbeDex.NativeCollections
{
    public partial struct SharedDisposable<TDisposable> : IDisposable where TDisposable : IDisposable
    {
        sealed class Shared
        {
            public TDisposable Value;
            public int Owners;
            public Allocator Allocator;
        }

        readonly Shared shared;

        public SharedDisposable(TDisposable disposable, Allocator allocator)
        {
            shared = new Shared { Value = disposable, Owners = 1, Allocator = allocator };
        }

        public TDisposable Value => shared == null ? default : shared.Value;

        public void Dispose()
        {
            if (shared == null || shared.Owners <= 0) return;
            if (--shared.Owners == 0) shared.Value?.Dispose();
        }
    }
}
