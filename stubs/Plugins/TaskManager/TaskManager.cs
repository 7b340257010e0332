// Stand-in for the vendored TaskManager plug-in (the public-domain Unity "TaskManager" coroutine tasks, with the
// studio's groups, CreateTask and coroutine): each Task runs its routine as a coroutine on a hidden, persistent
// host object that carries the TaskManager component. A Task is a yield instruction that waits until it ends.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace SoltaVex.ThirdParty.TaskManager
{
    public class Task : CustomYieldInstruction
    {
        /// <summary>manual is true when the task ended through Stop.</summary>
        public delegate void FinishedHandler(bool manual);
        public event FinishedHandler Finished;

        readonly IEnumerator _routine;
        bool _stopped;

        public Task(IEnumerator routine, bool autoStart = true) : this(routine, null, autoStart) { }

        internal Task(IEnumerator routine, string group, bool autoStart)
        {
            _routine = routine;
            this.group = group ?? TaskManager.DEFAULT_GROUP;
            if (autoStart) Start();
        }

        internal string group { get; private set; }
        public bool Running { get; private set; }
        public bool Paused { get; private set; }
        public Coroutine coroutine { get; private set; }
        public override bool keepWaiting { get { return Running; } }

        public Coroutine Start()
        {
            if (Running) return coroutine;
            Running = true;
            _stopped = false;
            TaskManager host = TaskManager.host;
            TaskManager.Register(this);
            coroutine = host.StartCoroutine(Wrapper());
            return coroutine;
        }

        public void Stop()
        {
            if (!Running) return;
            _stopped = true;
            Running = false;
            // The wrapper coroutine ends at once, so whoever yields on it or on this task goes on.
            TaskManager.host.StopCoroutine(coroutine);
            End();
        }

        public void Pause() { Paused = true; }

        IEnumerator Wrapper()
        {
            while (Running)
            {
                if (Paused) yield return null;
                else if (_routine != null && _routine.MoveNext()) yield return _routine.Current;
                else Running = false;
            }
            if (!_stopped) End();
        }

        void End()
        {
            TaskManager.Unregister(this);
            FinishedHandler handler = Finished;
            if (handler != null) handler(_stopped);
        }
    }

    public class TaskManager : MonoBehaviour
    {
        internal const string DEFAULT_GROUP = "";
        static TaskManager _host;
        static readonly List<Task> _tasks = new List<Task>();

        internal static TaskManager host
        {
            get
            {
                if (_host == null)
                {
                    _tasks.Clear();
                    GameObject go = new GameObject("TaskManager");
                    go.hideFlags = HideFlags.HideAndDontSave;
                    DontDestroyOnLoad(go);
                    _host = go.AddComponent<TaskManager>();
                }
                return _host;
            }
        }

        public static Task CreateTask(IEnumerator routine)
        {
            return new Task(routine, null, false);
        }

        public static Task CreateTask(IEnumerator routine, string group)
        {
            return new Task(routine, group, false);
        }

        public static void StopAllTasksInGroup(string group)
        {
            foreach (Task task in _tasks.ToArray())
            {
                if (task.group == group) task.Stop();
            }
        }

        internal static void Register(Task task) { _tasks.Add(task); }
        internal static void Unregister(Task task) { _tasks.Remove(task); }
    }
}
