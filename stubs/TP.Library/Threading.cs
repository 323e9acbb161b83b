// Stand-in for the TP library's threading (outside code, not served): called members only.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace TP.Library.Threading
{
    /// <summary>
    /// Thread-safe queue; Enqueue signals DataAvailableEvent, Dequeue gives null when empty.
    /// </summary>
    public class ThreadQueue<T> where T : class
    {
        private readonly ConcurrentQueue<T> queue = new ConcurrentQueue<T>();

        public AutoResetEvent DataAvailableEvent { get; } = new AutoResetEvent(false);

        public ThreadQueue()
        {
        }

        public ThreadQueue(string name)
        {
        }

        public void Enqueue(T item)
        {
            queue.Enqueue(item);
            DataAvailableEvent.Set();
        }

        public T Dequeue()
        {
            return queue.TryDequeue(out T item) ? item : null;
        }
    }

    /// <summary>
    /// A point in time to wait for; it has elapsed until first initialised.
    /// </summary>
    public class TimePeriod
    {
        private DateTime end = DateTime.MinValue;

        public bool HasElapsed => DateTime.UtcNow >= end;

        public void InitialiseFromSeconds(int seconds)
        {
            end = DateTime.UtcNow.AddSeconds(seconds);
        }
    }

    /// <summary>
    /// One thread that runs StartDelegate, then the callbacks of its timers and signalled events,
    /// then StopDelegate once Stop is called.
    /// </summary>
    public class MessageThread
    {
        public delegate void StartStopDelegate();

        public delegate void MessageThreadDelegate(int id);

        private class Timer
        {
            public int Period, Id;
            public MessageThreadDelegate Callback;
            public DateTime Due;
        }

        private readonly string name;
        private readonly List<Timer> timers = new List<Timer>();
        private readonly List<WaitHandle> handles = new List<WaitHandle>();
        private readonly List<KeyValuePair<int, MessageThreadDelegate>> eventCallbacks = new List<KeyValuePair<int, MessageThreadDelegate>>();
        private readonly ManualResetEvent stopEvent = new ManualResetEvent(false);
        private Thread thread;

        public StartStopDelegate StartDelegate { get; set; }

        public StartStopDelegate StopDelegate { get; set; }

        public MessageThread(string name)
        {
            this.name = name;
            handles.Add(stopEvent);
        }

        public void AddTimer(int period, int id, MessageThreadDelegate callback, int priority)
        {
            timers.Add(new Timer() { Period = period, Id = id, Callback = callback });
        }

        public void AddEventCallback(WaitHandle waitHandle, int id, MessageThreadDelegate callback, int priority)
        {
            handles.Add(waitHandle);
            eventCallbacks.Add(new KeyValuePair<int, MessageThreadDelegate>(id, callback));
        }

        public void Start()
        {
            thread = new Thread(Run) { Name = name, IsBackground = true };
            thread.Start();
        }

        public void Stop()
        {
            stopEvent.Set();
            if (thread != null && thread != Thread.CurrentThread)
            {
                thread.Join();
            }
        }

        private void Run()
        {
            Call(() => StartDelegate?.Invoke());
            timers.ForEach(t => t.Due = DateTime.UtcNow.AddMilliseconds(t.Period));

            while (true)
            {
                TimeSpan wait = TimeSpan.FromSeconds(1);
                foreach (var timer in timers)
                {
                    TimeSpan left = timer.Due - DateTime.UtcNow;
                    wait = left < wait ? left : wait;
                }

                int signalled = WaitHandle.WaitAny(handles.ToArray(), wait < TimeSpan.Zero ? TimeSpan.Zero : wait);
                if (signalled == 0)
                {
                    break;
                }
                if (signalled != WaitHandle.WaitTimeout)
                {
                    var callback = eventCallbacks[signalled - 1];
                    Call(() => callback.Value(callback.Key));
                }

                foreach (var timer in timers)
                {
                    if (DateTime.UtcNow >= timer.Due)
                    {
                        timer.Due = DateTime.UtcNow.AddMilliseconds(timer.Period);
                        Call(() => timer.Callback(timer.Id));
                    }
                }
            }

            Call(() => StopDelegate?.Invoke());
        }

        private void Call(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.WriteLine(string.Format("{0}: {1}", name, e));
            }
        }
    }
}
