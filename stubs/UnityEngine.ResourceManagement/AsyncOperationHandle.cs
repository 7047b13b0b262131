// Stand-in for Addressables' operation handles (UnityEngine.ResourceManagement.AsyncOperations): a handle
// over a task that a coroutine can yield until it is done.
using System;
using System.Collections;
using System.Threading.Tasks;

namespace UnityEngine.ResourceManagement.AsyncOperations
{
    public enum AsyncOperationStatus { None, Succeeded, Failed }

    public struct AsyncOperationHandle<TObject> : IEnumerator
    {
        readonly Task<TObject> m_Task;

        internal AsyncOperationHandle(Task<TObject> task) { m_Task = task; }
        internal static AsyncOperationHandle<TObject> Done(TObject result) => new AsyncOperationHandle<TObject>(Task.FromResult(result));
        internal static AsyncOperationHandle<TObject> Fail(string message) => new AsyncOperationHandle<TObject>(Task.FromException<TObject>(new Exception(message)));

        public bool IsDone => m_Task.IsCompleted;
        public AsyncOperationStatus Status => !m_Task.IsCompleted ? AsyncOperationStatus.None
            : m_Task.Status == TaskStatus.RanToCompletion ? AsyncOperationStatus.Succeeded : AsyncOperationStatus.Failed;
        public TObject Result => Status == AsyncOperationStatus.Succeeded ? m_Task.Result : default;
        /// <summary>
        /// Does nothing here; in Addressables, Release frees the operation and leaves the handle
        /// invalid.
        /// </summary>
        public void Release() { }

        object IEnumerator.Current => null;
        bool IEnumerator.MoveNext() => !IsDone;
        void IEnumerator.Reset() { }
    }
}
