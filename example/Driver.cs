// Does Unity's part for the game: runs the scene's frames at a fixed step, turns command lines into
// keyboard and mouse input, and tells what the screen shows: the enabled camera and every text
// visible on it, and the sounds started.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.InputSystem.Controls;
using UnityEngine.UI;

namespace IxriNo.Prototype.Example
{
    public sealed class Driver
    {
        public const float FrameTime = 1f / 60f;
        public const string Commands = "press KEY | hold KEY SECONDS | face NAME | point NAME | click NAME | drag NAME to NAME | button NAME | wait SECONDS  (keys: space e escape w a s d)";
        public readonly Workshop Scene;
        readonly List<string> heard = new();

        public Driver()
        {
            Scene = Workshop.Build();
            StandIn.Played += (source, clip) => heard.Add(source.name + ": " + clip.name);
            Frames(1);
        }

        public bool Quit => StandIn.QuitRequested;

        /// <summary>Plays one command line and returns the screen after it.</summary>
        public string Run(string line)
        {
            heard.Clear();
            var words = line.Trim().Split(' ', 2);
            var rest = words.Length > 1 ? words[1].Trim() : "";
            try
            {
                switch (words[0])
                {
                    case "press": Hold(Key(rest), 0f); break;
                    case "hold": Hold(Key(rest.Split(' ')[0]), Seconds(rest.Split(' ').Last())); break;
                    case "face": Face(Find(rest)); break;
                    case "point": Point(Find(rest)); break;
                    case "click": Click(Find(rest)); break;
                    case "drag": Drag(rest.Split(" to ").Select(Find).ToArray()); break;
                    case "button": Press(rest); break;
                    case "wait": Frames((int)MathF.Ceiling(Seconds(rest) / FrameTime)); break;
                    default: return "unknown command; the commands are: " + Commands + "\n";
                }
            }
            catch (ArgumentException e) { return e.Message + "\n"; }
            return Screen();
        }

        public string Screen()
        {
            var camera = ActiveCamera();
            var screen = new StringBuilder($"[{(camera ? camera.name : "no camera")}]\n");
            foreach (var go in StandIn.Objects)
            {
                var label = go.GetComponent<TMP_Text>();
                if (!label || !label.isActiveAndEnabled || !OnScreen(label, camera)) continue;
                label.ForceMeshUpdate();
                var shown = label.textInfo.characterInfo.Take(Math.Min(label.textInfo.characterCount, label.maxVisibleCharacters));
                var text = new string(shown.Select(c => c.character).ToArray()).Trim();
                if (text.Length > 0) screen.Append("  ").Append(text.Replace("\n", "\n  ")).Append('\n');
            }
            if (heard.Count > 0)
                screen.Append("  sounds: ").Append(string.Join(", ", heard.GroupBy(h => h).Select(g => g.Count() > 1 ? $"{g.Key} x{g.Count()}" : g.Key))).Append('\n');
            return screen.ToString();
        }

        static bool OnScreen(TMP_Text label, Camera camera)
        {
            var canvas = label.GetComponentInParent<Canvas>();
            if (canvas && canvas.renderMode != RenderMode.WorldSpace) return true;
            if (!camera) return false;
            var point = camera.WorldToScreenPoint(label.transform.position);
            return point.z > 0f && point.x >= 0f && point.x <= UnityEngine.Screen.width && point.y >= 0f && point.y <= UnityEngine.Screen.height;
        }

        static Camera ActiveCamera() => StandIn.Objects.Select(go => go.GetComponent<Camera>()).FirstOrDefault(c => c && c.isActiveAndEnabled);

        void Frames(int count)
        {
            for (var i = 0; i < count && !Quit; i++) StandIn.Step(FrameTime);
        }

        void Hold(ButtonControl key, float seconds)
        {
            StandIn.Press(key, true);
            Frames(Math.Max(1, (int)MathF.Ceiling(seconds / FrameTime)));
            StandIn.Press(key, false);
            Frames(1);
        }

        /// <summary>Turns the view with the mouse, as a player would, to look at the object's middle.</summary>
        void Face(GameObject target)
        {
            var view = Scene.Player.ViewCamera.transform;
            Vector3 toward = (Middle(target) - view.position).normalized, forward = view.forward;
            float Yaw(Vector3 v) => MathF.Atan2(v.x, v.z) * Mathf.Rad2Deg;
            float Pitch(Vector3 v) => -MathF.Asin(Math.Clamp(v.y, -1f, 1f)) * Mathf.Rad2Deg;
            var yaw = ((Yaw(toward) - Yaw(forward)) % 360f + 540f) % 360f - 180f;
            StandIn.MoveMouse(new Vector2(yaw, Pitch(forward) - Pitch(toward)) * (1f / Workshop.LookSensitivity));
            Frames(1);
        }

        /// <summary>Puts the mouse on the object as the enabled camera sees it, following it for a few
        /// frames while the view settles.</summary>
        void Point(GameObject target)
        {
            for (var i = 0; i < 8; i++) Aim(target);
        }

        void Aim(GameObject target)
        {
            var camera = ActiveCamera();
            if (camera) StandIn.PointMouse(camera.WorldToScreenPoint(Middle(target)));
            Frames(1);
        }

        void Click(GameObject target)
        {
            Point(target);
            StandIn.Press(Mouse.current.leftButton, true);
            Aim(target);
            StandIn.Press(Mouse.current.leftButton, false);
            Aim(target);
        }

        void Drag(GameObject[] ends)
        {
            if (ends.Length != 2) throw new ArgumentException("drag takes: drag NAME to NAME");
            Point(ends[0]);
            StandIn.Press(Mouse.current.leftButton, true);
            Frames(1);
            var from = Mouse.current.position.ReadValue();
            for (var i = 1; i <= 12; i++)
            {
                var to = ActiveCamera().WorldToScreenPoint(Middle(ends[1]));
                StandIn.PointMouse(from + ((Vector2)to - from) * (i / 12f));
                Frames(1);
            }
            StandIn.Press(Mouse.current.leftButton, false);
            Frames(1);
        }

        /// <summary>Sends a click to a UI button; the button itself decides whether it takes it.</summary>
        void Press(string name)
        {
            var button = StandIn.Objects.Where(go => go.name == name).Select(go => go.GetComponent<Button>()).FirstOrDefault(b => b)
                ?? throw new ArgumentException("no button named " + name);
            button.OnPointerClick(new PointerEventData(EventSystem.current));
            Frames(1);
        }

        static GameObject Find(string name) =>
            StandIn.Objects.Where(go => go.name == name.Trim()).OrderByDescending(go => go.activeInHierarchy).FirstOrDefault()
            ?? throw new ArgumentException("nothing named " + name.Trim());

        static Vector3 Middle(GameObject target)
        {
            var collider = target.GetComponentsInChildren<Collider>().FirstOrDefault(c => c.enabled);
            if (collider) return collider.bounds.center;
            var renderer = target.GetComponentInChildren<Renderer>();
            return renderer ? renderer.bounds.center : target.transform.position;
        }

        static ButtonControl Key(string name) =>
            typeof(Keyboard).GetProperty(name + "Key")?.GetValue(Keyboard.current) as ButtonControl
            ?? throw new ArgumentException("no key " + name + "; the keys are space e escape w a s d");

        static float Seconds(string text) =>
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var seconds) ? seconds : throw new ArgumentException("not a number of seconds: " + text);
    }
}
