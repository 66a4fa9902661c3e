/*
 * Lets any thread hand work to the game's main thread. Enqueue adds actions to a thread-safe
 * first-in, first-out queue, and ProcessQueue, called each frame from MainMod.OnUpdate, runs them
 * in order.
 */
using System;
using System.Collections.Concurrent;
using MelonLoader;

namespace VoiceMaster
{
    public static class MainThreadDispatcher
    {
        private static readonly ConcurrentQueue<Action> _queue = new ConcurrentQueue<Action>();

        public static void Enqueue(Action action)
        {
            if (action == null) return;
            _queue.Enqueue(action);
        }

        public static void ProcessQueue()
        {
            // Loops until the queue is empty, so actions enqueued during the drain also run in
            // this call; a throwing action is logged and the rest still run.
            while (_queue.TryDequeue(out Action action))
            {
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    MelonLogger.Warning("Error executing dispatcher action: " + ex.Message);
                }
            }
        }
    }
}
