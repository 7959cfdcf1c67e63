// Stands in for SmartThreadPool (namespace Amib.Threading), which no package registry here serves:
// only the members MiteNia calls, with real worker threads (min/max workers, idle timeout,
// priority) and Cancel() dropping the work items that have not started.
using System;
using System.Collections.Generic;
using System.Threading;

namespace Amib.Threading
{
    public interface IWorkItemResult
    {
    }

    public class STPStartInfo
    {
        public ThreadPriority ThreadPriority { get; set; }
        public int IdleTimeout { get; set; }
        public int MaxWorkerThreads { get; set; }
        public int MinWorkerThreads { get; set; }
    }

    public class SmartThreadPool
    {
        private class WorkItem : IWorkItemResult
        {
            public Action Run;
        }

        private readonly STPStartInfo _info;
        private readonly Queue<WorkItem> _queue = new Queue<WorkItem>();
        // one count per queued item; a kernel semaphore, as Mono's Environment.Exit hangs while two
        // threads sit in Monitor.Wait on one object
        private readonly Semaphore _signal = new Semaphore(0, int.MaxValue);
        private int _threads, _idleThreads;

        public SmartThreadPool(STPStartInfo stpStartInfo)
        {
            _info = stpStartInfo;
            lock (_queue)
            {
                while (_threads < _info.MinWorkerThreads)
                    StartThread();
            }
        }

        public IWorkItemResult QueueWorkItem<T>(Action<T> action, T arg)
        {
            WorkItem item = new WorkItem { Run = () => action(arg) };
            lock (_queue)
            {
                _queue.Enqueue(item);
                if (_idleThreads == 0 && _threads < _info.MaxWorkerThreads)
                    StartThread();
            }
            _signal.Release();
            return item;
        }

        public void Cancel()
        {
            lock (_queue)
                _queue.Clear();
        }

        private void StartThread()
        {
            _threads++;
            new Thread(Work) { IsBackground = true, Priority = _info.ThreadPriority, Name = "SmartThreadPool" }.Start();
        }

        private void Work()
        {
            while (true)
            {
                WorkItem item = null;
                lock (_queue)
                    _idleThreads++;
                bool isSignalled = _signal.WaitOne(_info.IdleTimeout);
                lock (_queue)
                {
                    _idleThreads--;
                    if (_queue.Count > 0)
                        item = _queue.Dequeue();
                    // workers above the minimum end after IdleTimeout without work
                    else if (!isSignalled && _threads > _info.MinWorkerThreads)
                    {
                        _threads--;
                        return;
                    }
                }
                if (item == null)
                    continue;
                try
                {
                    item.Run();
                }
                catch (Exception)
                {
                    // a failing work item must not end its worker
                }
            }
        }
    }
}
