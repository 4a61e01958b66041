/*
 * Other threads hand work to the instance that Awake recorded. Each Enqueue adds under the queue's
 * lock, and Update removes items one at a time under that lock and starts them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MiraTra
{
    /// <summary>
    /// Runs work queued from any thread on the main thread, in order, at the next Update; an
    /// IEnumerator runs as a coroutine of this object.
    /// </summary>
    public class UnityMainThreadDispatcher : MonoBehaviour
    {
        private static UnityMainThreadDispatcher _instance;
        private readonly Queue<IEnumerator> _queue = new Queue<IEnumerator>();

        public static UnityMainThreadDispatcher Instance()
        {
            if (_instance == null) throw new InvalidOperationException("UnityMainThreadDispatcher is not on the app object");
            return _instance;
        }

        void Awake()
        {
            // A later Awake replaces the recorded instance, so Instance returns the newest one.
            _instance = this;
        }

        public void Update()
        {
            while (true) {
                IEnumerator next;
                lock (_queue) {
                    if (_queue.Count == 0) return;
                    next = _queue.Dequeue();
                }
                // The coroutine starts outside the lock, so enqueuing threads never wait on the
                // work. Its first step runs here at once, and anything that step enqueues is
                // started in this same loop.
                StartCoroutine(next);
            }
        }

        public void Enqueue(IEnumerator action)
        {
            lock (_queue) {
                _queue.Enqueue(action);
            }
        }

        public void Enqueue(Action action)
        {
            Enqueue(Run(action));
        }

        private static IEnumerator Run(Action action)
        {
            action();
            yield return null;
        }
    }
}
