// Stands in for Unity's UnityEngine and UnityEngine.UI (Unity does not run here): only what the
// launcher's scripts call, and the frame loop that Unity runs them in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using UnityEngine.Networking;

namespace UnityEngine
{
    public class MonoBehaviour
    {
        /// <summary>
        /// Unity's StartCoroutine returns a Coroutine; this one returns nothing, though like Unity
        /// it runs the routine up to its first yield at once.
        /// </summary>
        public void StartCoroutine(IEnumerator routine) => FrameLoop.Step(routine);
    }

    public class GameObject
    {
        readonly List<MonoBehaviour> components = new List<MonoBehaviour>();
        public bool activeSelf { get; private set; } = true;

        /// <summary>
        /// In Unity, deactivating a GameObject also stops its components' updates and coroutines;
        /// here only the flag changes.
        /// </summary>
        public void SetActive(bool value) => activeSelf = value;

        public T GetComponent<T>() => components.OfType<T>().FirstOrDefault();

        public T AddComponent<T>() where T : MonoBehaviour, new()
        {
            var component = new T();
            components.Add(component);
            FrameLoop.ToStart.Enqueue(component);
            return component;
        }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    public class WaitForSeconds
    {
        internal readonly float Seconds;
        public WaitForSeconds(float seconds) => Seconds = seconds;
    }

    public static class Screen
    {
        public static int width, height;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public static class Application
    {
        public static void Quit() => FrameLoop.Quitting = true;

        // There is no browser here: the address is written out.
        public static void OpenURL(string url) => Console.WriteLine(url);
    }

    // Unity's part: Start on each component in the order they were added, then the coroutines frame by
    // frame, until Application.Quit or nothing is left to run. An exception ends only the part that threw it.
    public static class FrameLoop
    {
        internal static readonly Queue<MonoBehaviour> ToStart = new Queue<MonoBehaviour>();
        internal static bool Quitting;
        static readonly List<KeyValuePair<IEnumerator, Func<bool>>> routines = new List<KeyValuePair<IEnumerator, Func<bool>>>();

        public static void Run()
        {
            Quitting = false;
            do
            {
                while (ToStart.Count > 0)
                {
                    var component = ToStart.Dequeue();
                    var start = component.GetType().GetMethod("Start", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                    Report(() => { start?.Invoke(component, null); return false; });
                }
                foreach (var routine in routines.ToArray())
                    if (routine.Value())
                    {
                        routines.Remove(routine);
                        Step(routine.Key);
                    }
                Thread.Sleep(10);
            } while (!Quitting && routines.Count > 0);
            routines.Clear();
        }

        internal static void Step(IEnumerator routine)
        {
            if (Report(routine.MoveNext))
                routines.Add(new KeyValuePair<IEnumerator, Func<bool>>(routine, Until(routine.Current)));
        }

        static Func<bool> Until(object instruction)
        {
            if (instruction is WaitForSeconds wait)
            {
                // Unity's WaitForSeconds counts scaled game time; here the wait is measured on the
                // wall clock.
                var end = DateTime.Now.AddSeconds(wait.Seconds);
                return () => DateTime.Now >= end;
            }
            if (instruction is UnityWebRequestAsyncOperation operation)
                return () => operation.webRequest.isDone;
            return () => true;
        }

        static bool Report(Func<bool> part)
        {
            try
            {
                return part();
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e is TargetInvocationException ? e.InnerException : e);
                return false;
            }
        }
    }
}

namespace UnityEngine.UI
{
    public class Text
    {
        public string text;
    }

    public class Slider
    {
        public float value, maxValue = 1;
    }
}
