using System;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace AddinManagement
{
    internal sealed class AsyncHelpers
    {
        private AsyncHelpers()
        {
        }

        internal sealed class AsyncFunc<T>
        {
            private IAsyncResult Result;
            private Func<T> AsyncDelegate;
            private T Value;

            internal AsyncFunc(Func<T> syncDelegate, int applyAsync)
            {
                AsyncDelegate = syncDelegate;
                if (applyAsync != 0) SetAsync(applyAsync == 2);
            }

            public void RunFunction(object state)
            {
                lock (this)
                {
                    if (AsyncDelegate == null)
                    {
                        return;
                    }
                    Value = AsyncDelegate();
                    AsyncDelegate = null;
                }
            }

            private void SetAsync(bool useThreadPool)
            {
                if (useThreadPool)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RunFunction));
                }
                else
                {
                    Result = AsyncDelegate.BeginInvoke(null, null);
                }
            }

            private T WaitForResult()
            {
                Monitor.Enter(this);
                try
                {
                    if (AsyncDelegate == null)
                    {
                        return Value;
                    }
                    if (Result != null)
                    {
                        Value = AsyncDelegate.EndInvoke(Result);
                    }
                    else
                    {
                        Value = AsyncDelegate();
                    }
                    AsyncDelegate = null;
                    return Value;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }

            public static bool IsCompleted(Func<T> target)
            {
                AsyncFunc<T> asyncInvoker = target.Target as AsyncFunc<T>;
                if (asyncInvoker == null)
                {
                    throw new ArgumentException();
                }
                return ((asyncInvoker.AsyncDelegate == null) || (asyncInvoker.Result == null) || asyncInvoker.Result.IsCompleted);
            }

            public static Func<T> WrapFunc(Func<T> target)
            {
                AsyncFunc<T> asyncProxy = new AsyncFunc<T>(target, 0);
                return new Func<T>(asyncProxy.WaitForResult);
            }

            public static Func<T> WrapFuncAsync(Func<T> target, bool waitable)
            {
                AsyncFunc<T> asyncProxy = new AsyncFunc<T>(target, waitable ? 1 : 2);
                return new Func<T>(asyncProxy.WaitForResult);
            }
        }

        internal sealed class AsyncAction
        {
            private IAsyncResult Result;
            private Action AsyncDelegate;

            private AsyncAction(Action syncDelegate, int applyAsync)
            {
                AsyncDelegate = syncDelegate;
                if (applyAsync != 0) SetAsync(applyAsync == 2);
            }

            public void RunAction(object state)
            {
                AsyncDelegate();
            }

            private void SetAsync(bool useThreadPool)
            {
                if (useThreadPool)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(RunAction));
                }
                else
                {
                    Result = AsyncDelegate.BeginInvoke(null, null);
                }
            }

            private void WaitForCompletion()
            {
                Monitor.Enter(this);
                try
                {
                    if (AsyncDelegate == null)
                    {
                        return;
                    }
                    if (Result != null)
                    {
                        AsyncDelegate.EndInvoke(Result);
                    }
                    else
                    {
                        AsyncDelegate();
                    }
                    AsyncDelegate = null;
                }
                finally
                {
                    Monitor.Exit(this);
                }
            }

            public static bool IsCompleted(Action target)
            {
                AsyncAction asyncInvoker = target.Target as AsyncAction;
                if (asyncInvoker == null)
                {
                    throw new ArgumentException();
                }
                return ((asyncInvoker.AsyncDelegate == null) || (asyncInvoker.Result == null) || asyncInvoker.Result.IsCompleted);
            }

            public static Action WrapAction(Action target)
            {
                AsyncAction asyncProxy = new AsyncAction(target, 0);
                return new Action(asyncProxy.WaitForCompletion);
            }

            public static Action WrapActionAsync(Action target, bool waitable)
            {
                AsyncAction asyncProxy = new AsyncAction(target, waitable ? 1 : 2);
                Action result = null;
                if (waitable)
                {
                    result = new Action(asyncProxy.WaitForCompletion);
                }
                return result;
            }

            public static bool IsFuncCompleted<T>(Func<T> target)
            {
                return AsyncFunc<T>.IsCompleted(target);
            }

            public static Func<T> WrapFunc<T>(Func<T> target)
            {
                return AsyncFunc<T>.WrapFunc(target);
            }

            public static Func<T> WrapFuncAsync<T>(Func<T> target, bool waitable)
            {
                return AsyncFunc<T>.WrapFuncAsync(target, waitable);
            }
        }
    }
}
