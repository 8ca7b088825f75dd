/*
 * Limits how many coroutines run at once. Run starts a coroutine at once through the supplied
 * starter while a slot is free, and otherwise queues it. Each started coroutine runs inside Wrap,
 * which waits for it to end, frees its slot and starts the next queued one. Clear empties the
 * queue, zeroes the count and bumps a generation number, so wrappers started before the clear
 * leave the new count alone.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Scripts.Common.Services.Base
{
    /// <summary>
    /// Runs at most maxActive coroutines at once; the rest wait in order.
    /// </summary>
    public class CoroutineQueue
    {
        /// <summary>
        /// With a value of zero or less, the check in Run is never true, so every coroutine is
        /// queued and none ever starts.
        /// </summary>
        private readonly int maxActive;
        private readonly Func<IEnumerator, Coroutine> coroutineStarter;
        private readonly Queue<IEnumerator> queue = new Queue<IEnumerator>();
        private int generation;

        public int ActiveCoroutines { get; private set; }

        public CoroutineQueue(int maxActive, Func<IEnumerator, Coroutine> coroutineStarter)
        {
            this.maxActive = maxActive;
            this.coroutineStarter = coroutineStarter;
        }

        public void Run(IEnumerator coroutine)
        {
            if (ActiveCoroutines < maxActive)
            {
                ActiveCoroutines++;
                // The wrapper is started, not the coroutine itself, so the slot is freed when the
                // coroutine ends.
                coroutineStarter(Wrap(coroutine, generation));
            }
            else
            {
                queue.Enqueue(coroutine);
            }
        }

        /// <summary>
        /// Drops the waiting coroutines and resets the count; the running ones finish on their own.
        /// </summary>
        public void Clear()
        {
            queue.Clear();
            ActiveCoroutines = 0;
            generation++;
        }

        private IEnumerator Wrap(IEnumerator coroutine, int startedIn)
        {
            yield return coroutineStarter(coroutine);

            // This wrapper began before a Clear, whose reset already dropped its slot. Example:
            // two run, Clear sets 0, two new ones start (count 2); without this check the two old
            // ones would end and bring the count to 0, letting four run at once.
            if (startedIn != generation)
            {
                yield break;
            }
            ActiveCoroutines--;
            if (queue.Count > 0)
            {
                // Run checks the limit again; the slot just freed lets it start at once.
                Run(queue.Dequeue());
            }
        }
    }
}
