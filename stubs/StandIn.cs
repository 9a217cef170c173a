// Stand-in for Unity (UnityEngine core module): the player loop (life-cycle messages, coroutines,
// time) and Application, Cursor and Screen. StandIn itself is not Unity's: it is the host's handle
// on the stand-in, through which the start runs frames, feeds the keyboard and mouse, and hears sounds.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine
{
    /// <summary>
    /// The player loop here sends only Awake, OnEnable, Start, Update, LateUpdate, OnDisable,
    /// OnDestroy and OnApplicationFocus; FixedUpdate, physics and trigger messages and OnGUI are
    /// never called, unlike in Unity.
    /// </summary>
    public static class StandIn
    {
        internal static readonly List<GameObject> objects = new();
        static readonly List<MonoBehaviour> behaviours = new();
        static readonly Dictionary<Type, Messages> messages = new();
        static int created;

        /// <summary>Every live GameObject, in creation order.</summary>
        public static IReadOnlyList<GameObject> Objects => objects;
        /// <summary>Set by Application.Quit: the host ends its loop.</summary>
        public static bool QuitRequested { get; internal set; }
        /// <summary>Raised when an AudioSource starts a clip (Play or PlayOneShot).</summary>
        public static event Action<AudioSource, AudioClip> Played;

        /// <summary>Forgets every object, the time, the input and the sounds, for a new scene.</summary>
        public static void Reset()
        {
            objects.Clear();
            behaviours.Clear();
            Played = null;
            QuitRequested = false;
            Time.Reset();
            Keyboard.current = new Keyboard();
            Mouse.current = new Mouse();
            EventSystem.current = null;
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        /// <summary>One frame: Start where due, Update, coroutines, LateUpdate.</summary>
        public static void Step(float deltaTime)
        {
            Time.Advance(deltaTime);
            Keyboard.current.BeginFrame();
            Mouse.current.BeginFrame();
            var frame = behaviours.ToArray();
            foreach (var b in frame)
                if (!b.started && b.awoken && b.isActiveAndEnabled) { b.started = true; Send(b, Of(b).start); }
            foreach (var b in frame)
                if (b.started && b.isActiveAndEnabled) Send(b, Of(b).update);
            foreach (var b in frame)
            {
                if (b.destroyed || !b.gameObject.activeInHierarchy) continue;
                foreach (var routine in b.routines.ToArray())
                    if (b.routines.Contains(routine) && Ready(routine) && !Advance(routine)) b.routines.Remove(routine);
            }
            foreach (var b in frame)
                if (b.started && b.isActiveAndEnabled) Send(b, Of(b).lateUpdate);
            Mouse.current.delta.value = Vector2.zero;
        }

        /// <summary>The host window gains or loses focus.</summary>
        public static void Focus(bool focus)
        {
            foreach (var b in behaviours.ToArray())
                if (b.isActiveAndEnabled) Send(b, Of(b).focus, focus);
        }

        public static void Press(ButtonControl control, bool down) => control.down = down;
        public static void PointMouse(Vector2 position) => Mouse.current.position.value = position;
        public static void MoveMouse(Vector2 delta) => Mouse.current.delta.value += delta;

        internal static void RaisePlayed(AudioSource source, AudioClip clip) => Played?.Invoke(source, clip);

        internal static void Register(MonoBehaviour b)
        {
            b.creation = created++;
            var order = Of(b).order;
            var at = behaviours.Count;
            while (at > 0 && Of(behaviours[at - 1]).order > order) at--;
            behaviours.Insert(at, b);
        }

        internal static void Sync(GameObject root)
        {
            var tree = new List<GameObject>();
            root.Gather(tree);
            foreach (var go in tree)
                foreach (var c in go.components.ToArray()) if (c is MonoBehaviour b) Sync(b);
        }

        /// <summary>Brings a behaviour's messages in line with its state: Awake and OnEnable when it
        /// is first active in the hierarchy, OnDisable when it is switched off or deactivated.</summary>
        internal static void Sync(MonoBehaviour b)
        {
            if (b.destroyed || b.gameObject is null) return;
            var live = b.gameObject.activeInHierarchy;
            if (live && !b.awoken)
            {
                b.awoken = true;
                Send(b, Of(b).awake);
                if (b.destroyed || !b.gameObject.activeInHierarchy) return;
            }
            if (!live) b.routines.Clear();
            var on = live && b.enabledField;
            if (on == b.enableSent) return;
            b.enableSent = on;
            Send(b, on ? Of(b).onEnable : Of(b).onDisable);
        }

        internal static void Retire(MonoBehaviour b, bool destroy)
        {
            if (b.enableSent)
            {
                b.enableSent = false;
                Send(b, Of(b).onDisable);
            }
            if (!destroy) return;
            if (b.awoken) Send(b, Of(b).onDestroy);
            b.routines.Clear();
            behaviours.Remove(b);
        }

        /// <summary>Runs a coroutine to its next yield; false once it has ended.</summary>
        internal static bool Advance(Coroutine c)
        {
            while (c.frames.Count > 0)
            {
                var e = c.frames.Peek();
                if (!e.MoveNext()) { c.frames.Pop(); continue; }
                if (e.Current is System.Collections.IEnumerator nested) { c.frames.Push(nested); continue; }
                c.waitingFor = e.Current;
                c.yieldedFrame = Time.frameCount;
                c.until = e.Current is WaitForSeconds w ? Time.time + w.seconds
                    : e.Current is WaitForSecondsRealtime r ? Time.unscaledTime + r.seconds : 0f;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Anything yielded other than the two timed waits resumes the next frame here, including
        /// another Coroutine, WaitForEndOfFrame or WaitForFixedUpdate; Unity instead waits for the
        /// other coroutine to finish or for that point in the frame.
        /// </summary>
        static bool Ready(Coroutine c) => Time.frameCount > c.yieldedFrame && c.waitingFor switch
        {
            WaitForSeconds => Time.time >= c.until,
            WaitForSecondsRealtime => Time.unscaledTime >= c.until,
            _ => true
        };

        sealed class Messages
        {
            internal MethodInfo awake, onEnable, start, update, lateUpdate, onDisable, onDestroy, focus;
            internal int order;
        }

        static Messages Of(MonoBehaviour b)
        {
            var type = b.GetType();
            if (messages.TryGetValue(type, out var m)) return m;
            MethodInfo Find(string name)
            {
                for (var t = type; t is not null && t != typeof(MonoBehaviour); t = t.BaseType)
                    foreach (var method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        if (method.Name == name) return method;
                return null;
            }
            m = new Messages
            {
                awake = Find("Awake"), onEnable = Find("OnEnable"), start = Find("Start"), update = Find("Update"),
                lateUpdate = Find("LateUpdate"), onDisable = Find("OnDisable"), onDestroy = Find("OnDestroy"),
                focus = Find("OnApplicationFocus"),
                order = type.GetCustomAttribute<DefaultExecutionOrder>()?.order ?? 0
            };
            messages[type] = m;
            return m;
        }

        static void Send(MonoBehaviour b, MethodInfo method, params object[] args)
        {
            if (method is null || b.destroyed) return;
            // Unity logs an exception thrown by a message and carries on with the other
            // behaviours; here it is rethrown with its own stack trace, which ends the frame at
            // that behaviour and reaches the host.
            try { method.Invoke(b, args.Length == 0 ? null : args); }
            catch (TargetInvocationException e) { ExceptionDispatchInfo.Capture(e.InnerException).Throw(); }
        }
    }

    public static class Time
    {
        static double now, unscaledNow;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time => (float)now;
        public static float unscaledTime => (float)unscaledNow;
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; private set; }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            // Unity caps deltaTime at Time.maximumDeltaTime; here any step, however long, passes
            // through whole, times timeScale.
            deltaTime = dt * timeScale;
            now += deltaTime;
            unscaledNow += dt;
        }

        internal static void Reset()
        {
            now = unscaledNow = 0;
            deltaTime = unscaledDeltaTime = 0f;
            timeScale = 1f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static void Quit() => StandIn.QuitRequested = true;
    }

    public enum CursorLockMode { None, Locked, Confined }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }
        public static bool visible { get; set; } = true;
    }

    public static class Screen
    {
        /// <summary>
        /// The size is fixed at 1920 by 1080 whatever the host window, whereas Unity reports the
        /// actual window size.
        /// </summary>
        public static int width => 1920;
        public static int height => 1080;
    }
}
