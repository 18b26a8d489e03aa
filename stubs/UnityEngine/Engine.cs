// Stand-in for the Unity player loop: frames in simulated time, coroutines, end-of-frame destroys and scene loads.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    internal static class Engine
    {
        internal static readonly List<GameObject> objects = new List<GameObject>();
        internal static readonly List<GameObject> destroyQueue = new List<GameObject>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static int frameCount;
        internal static double time;
        internal static string sceneToLoad;

        // Start on new scripts, Update on active ones, then coroutines, then the end of the frame.
        internal static void Frame()
        {
            foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>().Where(s => !s.started))
            {
                script.started = true;
                script.Call("Start");
            }
            foreach (MonoBehaviour script in Object.FindObjectsOfType<MonoBehaviour>().Where(s => s.started))
            {
                if (script && script.gameObject.activeInHierarchy)
                {
                    script.Call("Update");
                }
            }
            foreach (Coroutine coroutine in coroutines.ToList())
            {
                if (coroutine.owner && !coroutine.done && coroutine.Ready())
                {
                    coroutine.Step();
                }
            }
            coroutines.RemoveAll(c => c.done || !c.owner);
            destroyQueue.ToList().ForEach(o => o.DestroyNow());
            destroyQueue.Clear();
            if (sceneToLoad != null)
            {
                LoadScene(sceneToLoad);
            }
            frameCount++;
            time += Time.deltaTime;
        }

        // Destroys every object and builds the scene again.
        internal static void LoadScene(string name)
        {
            sceneToLoad = null;
            objects.ToList().ForEach(o => o.DestroyNow());
            coroutines.Clear();
            destroyQueue.Clear();
            SceneManager.builders[name]();
        }

        // As Unity logs it; the loop goes on.
        internal static void Report(Exception e)
        {
            Console.WriteLine("exception: " + e);
        }
    }

    public class YieldInstruction
    {
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour owner;
        private readonly IEnumerator routine;
        private object wait;
        private int waitFrame;
        private double resumeAt;
        internal bool done;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            this.owner = owner;
            this.routine = routine;
        }

        // Runs to the next yield.
        internal void Step()
        {
            try
            {
                done = !routine.MoveNext();
                wait = done ? null : routine.Current;
            }
            catch (Exception e)
            {
                Engine.Report(e);
                done = true;
            }
            waitFrame = Engine.frameCount;
            if (wait is WaitForSeconds seconds)
            {
                resumeAt = Engine.time + seconds.seconds - 1e-6;
            }
        }

        // Whether what it yielded is over; never in the frame it yielded.
        internal bool Ready()
        {
            if (Engine.frameCount <= waitFrame)
            {
                return false;
            }
            switch (wait)
            {
                case WaitForSeconds _:
                    return Engine.time >= resumeAt;
                case WaitUntil until:
                    return until.predicate();
                case Coroutine other:
                    return other.done || !other.owner;
                default:
                    // Here null and WaitForEndOfFrame both resume in the next frame, whereas Unity
                    // resumes WaitForEndOfFrame at the end of the frame in which it was yielded.
                    return true;
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public sealed class WaitUntil : YieldInstruction
    {
        internal readonly Func<bool> predicate;

        public WaitUntil(Func<bool> predicate)
        {
            this.predicate = predicate;
        }
    }

    public static class Time
    {
        /// <summary>
        /// Fixed at 0.02 per frame, so a WaitForSeconds of one second takes 50 frames; in Unity,
        /// deltaTime varies from frame to frame.
        /// </summary>
        public static float deltaTime => 0.02f;
    }
}
