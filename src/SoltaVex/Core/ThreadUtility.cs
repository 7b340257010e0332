using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using UnityEngine;
using SoltaVex.ThirdParty.TaskManager;

namespace SoltaVex.Core
{
    /// <summary>
    /// Thread utility to make some thread management simpler and to help running things on the main thread 
    /// when working in another thread.
    /// </summary>
    public static class ThreadUtility
    {
        /// <summary>
        /// Returns the current main thread. This should be on the main Unity game thread.
        /// </summary>
        public static Thread mainThread { get; private set; }
        /// <summary>
        /// Returns true if this code is being run on the main thread.
        /// </summary>
        public static bool onMainThread { get { return Thread.CurrentThread == mainThread; } }
        /// <summary>
        /// Actions waiting to be run on the main thread.
        /// </summary>
        private static List<Action> queue = new List<Action>();
        /// <summary>
        /// A coroutine to allow actions when on the main thread.
        /// </summary>
        private static Coroutine _mainThreadCoroutine;
        /// <summary>
        /// The game object that holds the coroutine.
        /// </summary>
        private static GameObject _mainThreadCoroutineRunner;

        /// <summary>
        /// Used to queue an action to run on the main thread without blocking
        /// </summary>
        /// <param name="action"></param>
        public static void QueueOnMainThread(Action action)
        {
            // Called from worker threads, so every access to the queue takes this lock.
            lock (queue)
            {
                queue.Add(action);
            }
        }

        /// <summary>
        /// Used to run a function on the main thread and get it's result.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="func"></param>
        /// <returns></returns>
        public static T RunOnMainThread<T>(Func<T> func)
        {
            // The result is captured by the lambda; RunOnMainThread blocks until it runs, so the
            // value is set before it is returned.
            T result = default(T);
            RunOnMainThread(() => { result = func(); });
            return result;
        }
        
        /// <summary>
        /// Used to run an action on the main thread.
        /// </summary>
        /// <param name="action"></param>
        public static void RunOnMainThread(Action action)
        {
            //Check if the current thread is the main thread
            if (onMainThread)
            {
                //Run the action right away because we are on the main thread already.
                action();
            }
            else
            {
                // From a worker thread the action is queued and this thread waits; if the main
                // thread is blocked waiting on this thread, both wait forever.
                ActionExecution execution = ActionExecution.Run(action, queue);

                // Blocks until the main thread coroutine has run the action and set the handle; the
                // handle is set even when the action throws.
                execution.completeHandle.WaitOne();
            }
        }

        /// <summary>
        /// Used Inside the Utility class to run things on the main thread when using multithreading
        /// </summary>
        private class ActionExecution
        {
            private Action _toRun;
            private ManualResetEvent _completeHandle;

            private ActionExecution(Action toRun)
            {
                _toRun = toRun;

                _completeHandle = new ManualResetEvent(false);
            }

            public ManualResetEvent completeHandle { get { return _completeHandle; } }

            public static ActionExecution Run(Action action, List<Action> queue)
            {
                ActionExecution execution = new ActionExecution(action);

                lock (queue)
                {
                    // Queues the wrapper rather than the raw action so completion can be
                    // signalled.
                    queue.Add(execution.Run);
                }

                return execution;
            }

            private void Run()
            {
                try
                {
                    //Run the action
                    _toRun();
                }
                finally
                {
                    //Signal the action is done.
                    _completeHandle.Set();
                }
            }
        }
        /// <summary>
        /// Runs on the main thread at startup, which is why CurrentThread is recorded as the main
        /// thread here.
        /// </summary>
        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void BeforeSceneLoad()
        {
            _mainThreadCoroutineRunner = new GameObject("ThreadUtilityProxy", typeof(TaskManager));
                    
            // Keeps the coroutine runner alive across scene loads so the queue keeps draining.
            GameObject.DontDestroyOnLoad(_mainThreadCoroutineRunner);

            mainThread = Thread.CurrentThread;

            if (_mainThreadCoroutine == null)
            {
                _mainThreadCoroutine = _mainThreadCoroutineRunner.GetComponent<TaskManager>().StartCoroutine(MainThreadCoroutine());
            }
        }

        private static IEnumerator MainThreadCoroutine()
        {
            while (true)
            {
                Action[] toRun = null;

                // Swaps out the queue under the lock and runs the actions outside it, so actions
                // can queue more work without deadlocking; those run next frame.
                lock (queue)
                {
                    //Get the actions that is currently in the queue.                    
                    toRun = queue.ToArray();
                    //Clear the queue
                    queue.Clear();
                }

                foreach (Action a in toRun)
                {
                    try
                    {
                        a();
                    }
                    catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }

                // Drains the queue at most once per frame.
                yield return null;
            }
        }
    }
}
