/*
 * Runs actions on the UI thread through the WinUI dispatcher queue, taking the queue of the
 * constructing thread or, if that was null, the first one later found on a calling thread.
 * Exceptions from actions are swallowed.
 */
using System;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using ZendeRio.Core;
using ZendeRio.Core.Interfaces;
using System.Threading;

namespace ZendeRio.Infrastructure.Services
{
    public class WindowsDispatcherService : IDispatcherService
    {
        private DispatcherQueue _dispatcherQueue;
        private readonly int _capturedOnThreadId;
        private bool _warnedAboutNullQueue = false;

        /// <summary>
        /// Construct on the UI thread; on a thread without a queue GetForCurrentThread returns
        /// null.
        /// </summary>
        public WindowsDispatcherService()
        {
            _dispatcherQueue = DispatcherQueue.GetForCurrentThread();
            _capturedOnThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public void RunOnUIThread(Action action)
        {
            if (action == null) return;

            // Refresh queue if it was null at startup (common in Win32 hosts)
            var queue = _dispatcherQueue ?? DispatcherQueue.GetForCurrentThread();
            if (queue != null && _dispatcherQueue == null)
            {
                _dispatcherQueue = queue;
            }

            if (queue == null)
            {
                if (!_warnedAboutNullQueue)
                {
                    _warnedAboutNullQueue = true;
                }
                // Last resort: try just running it if we are on a thread that might work
                try { action(); } catch { }
                return;
            }

            // On the queue's own thread the action runs at once; from any other thread it is
            // posted, so it may not have run when this method returns.
            if (queue.HasThreadAccess)
            {
                try { action(); } catch { }
            }
            else
            {
                queue.TryEnqueue(() => {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                    }
                });
            }
        }

        public void ExitApp()
        {
            // Set before Exit so the flag is already true once shutdown begins.
            AppLifecycle.IsExitApproved = true;
            Microsoft.UI.Xaml.Application.Current.Exit();
        }
    }
}
