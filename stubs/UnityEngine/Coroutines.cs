// Stand-in for Unity: coroutines and what they can wait for (WaitForSeconds, WaitForSecondsRealtime, AsyncOperation).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class WaitForSecondsRealtime : YieldInstruction
    {
        public float waitTime { get; set; }

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }
    }

    /// A scene loading in the background (SceneManager.LoadSceneAsync); Engine.Step drives it.
    public class AsyncOperation : YieldInstruction
    {
        internal string sceneName;

        public bool isDone { get; internal set; }

        public float progress { get; internal set; }

        public bool allowSceneActivation { get; set; } = true;
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        internal readonly IEnumerator routine;
        /// Nested IEnumerators run inside the coroutine that yielded them: the top one is running.
        private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        private object waitingFor;
        private int waitFrame;
        private double resumeAt;
        /// Finished or stopped; a coroutine that waits on this one goes on either way.
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
            stack.Push(routine);
        }

        internal void Stop()
        {
            done = true;
            stack.Clear();
        }

        /// Waits set this frame are looked at from the next frame on, except a Coroutine that ends later.
        internal bool Ready()
        {
            if (done)
            {
                return false;
            }

            switch (waitingFor)
            {
                case Coroutine other:
                    return other.done;
                case WaitForSeconds _:
                    return Time.frameCount > waitFrame && Time.timeD >= resumeAt - 1e-6;
                case WaitForSecondsRealtime _:
                    return Time.frameCount > waitFrame && Time.unscaledTimeD >= resumeAt - 1e-6;
                case AsyncOperation operation:
                    return Time.frameCount > waitFrame && operation.isDone;
                default:
                    return Time.frameCount > waitFrame;
            }
        }

        /// Runs the routine until it yields something to wait for, or ends.
        internal void Advance()
        {
            while (!done)
            {
                IEnumerator top = stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception exception)
                {
                    Debug.LogException(exception);
                    Stop();
                    return;
                }

                if (done)
                {
                    return;
                }

                if (!moved)
                {
                    stack.Pop();
                    if (stack.Count == 0)
                    {
                        done = true;
                        return;
                    }

                    continue;
                }

                object yielded = top.Current;
                if (yielded is IEnumerator nested)
                {
                    stack.Push(nested);
                    continue;
                }

                // A coroutine that has already ended is waited on as a plain next-frame yield.
                waitingFor = yielded is Coroutine other && other.done ? null : yielded;
                waitFrame = Time.frameCount;
                if (yielded is WaitForSeconds seconds)
                {
                    resumeAt = Time.timeD + seconds.seconds;
                }
                else if (yielded is WaitForSecondsRealtime realtime)
                {
                    resumeAt = Time.unscaledTimeD + realtime.waitTime;
                }

                return;
            }
        }
    }
}
