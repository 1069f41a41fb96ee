// Stand-in for Cysharp UniTask (Cysharp.Threading.Tasks): a plain replacement over System.Threading.Tasks.Task
// (ToUniTask wraps an Addressables handle's Task).
// UniTask.Yield resumes through the current SynchronizationContext (the frame loop's, if it sets one), else at once.
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace Cysharp.Threading.Tasks
{
    [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
    public readonly partial struct UniTask
    {
        readonly Task task;
        public UniTask(Task task) { this.task = task; }
        public Task AsTask() => task ?? Task.CompletedTask;
        public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();
        /// <summary>
        /// Unity's UniTask.Yield resumes on its own player loop (the next Update by default). This
        /// one posts to the SynchronizationContext, and where there is none it runs the
        /// continuation inline, on the caller's stack, before the await returns.
        /// </summary>
        public static YieldAwaitable Yield() => default;

        public readonly struct YieldAwaitable : INotifyCompletion
        {
            public YieldAwaitable GetAwaiter() => this;
            public bool IsCompleted => false;
            public void GetResult() { }
            public void OnCompleted(Action continuation)
            {
                var context = SynchronizationContext.Current;
                if (context != null) context.Post(state => ((Action)state)(), continuation);
                else continuation();
            }
        }
    }

    public readonly partial struct UniTask<T>
    {
        readonly Task<T> task;
        public UniTask(Task<T> task) { this.task = task; }
        public Task<T> AsTask() => task ?? Task.FromResult(default(T));
        public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
    }

    public static partial class AddressablesAsyncExtensions
    {
        public static UniTask<T> ToUniTask<T>(this UnityEngine.ResourceManagement.AsyncOperations.AsyncOperationHandle<T> handle) => new UniTask<T>(handle.Task);
    }

    public struct UniTaskMethodBuilder
    {
        AsyncTaskMethodBuilder inner;
        public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
        public UniTask Task => new UniTask(inner.Task);
        public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
        public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
        public void SetResult() => inner.SetResult();
        public void SetException(Exception exception) => inner.SetException(exception);
        public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
        public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
            where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
    }
}

namespace Cysharp.Threading.Tasks.Linq
{
    // The game only imports this namespace.
    internal static class UniTaskLinqPlaceholder { }
}
