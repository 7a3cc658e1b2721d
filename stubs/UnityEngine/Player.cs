// Stand-in for the Unity player: runs the scenes' objects frame by frame (messages, coroutines,
// destroys, scene loads), takes typed commands for input and prints the screen as text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class UnityPlayer
    {
        /// <summary>
        /// Each frame advances a fixed 1/30 second in this stub, unlike Unity, where frame time
        /// follows the device's real frame rate.
        /// </summary>
        internal const float FrameTime = 1f / 30;
        internal static readonly List<GameObject> roots = new List<GameObject>();
        internal static readonly List<Object> toDestroy = new List<Object>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();
        internal static int frameCount;
        static bool loading;

        // Takes a scene object out of the scene: a prefab to be instantiated, never shown or run.
        public static void Prefab(GameObject go)
        {
            go.prefab = true;
            roots.Remove(go);
        }

        public static void Run(TextReader commands, TextWriter screen)
        {
            LoadScene(0);
            Frames(1, null);
            Print(screen);
            string line;
            while (!Application.quit && (line = commands.ReadLine()) != null)
            {
                string[] words = line.Trim().Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0) continue;
                if (words[0] == "wait" && words.Length == 2 && float.TryParse(words[1], NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds))
                    Frames(seconds, null);
                else
                    Frames(1, () => Command(words, screen));
                if (!Application.quit) Print(screen);
            }
        }

        static void Frames(float seconds, Action command)
        {
            for (int i = 0; i < Math.Round(seconds / FrameTime) && !Application.quit; i++)
            {
                Frame(command);
                command = null;
            }
        }

        static void Frame(Action command)
        {
            frameCount++;
            foreach (var b in Behaviours().Where(b => b.awoken && !b.started && b.enabled))
            {
                b.started = true;
                if (Call(b, "Start") is IEnumerator routine) b.StartCoroutine(routine);
            }
            Catch(command);
            foreach (var b in Behaviours())
                if (b.started && b.enabled && !b.destroyed && b.gameObject.activeInHierarchy) Call(b, "Update");
            // Only a WaitWhile holds a coroutine back here; any other yielded value, a nested
            // IEnumerator included, lets it resume on the next frame, unlike Unity, which runs a
            // nested routine to its end before resuming the outer one.
            foreach (var c in coroutines.ToList())
            {
                if (c.frame == frameCount) continue;
                if (c.owner.destroyed || !c.owner.gameObject.activeInHierarchy) coroutines.Remove(c);
                else if (c.routine.Current is WaitWhile w && Catch(() => w.predicate()) != false) continue;
                else if (!Step(c)) coroutines.Remove(c);
            }
            keysDown.Clear();
            FlushDestroys();
            if (SceneManager.pending >= 0) LoadScene(SceneManager.pending);
        }

        static void LoadScene(int index)
        {
            SceneManager.pending = -1;
            foreach (var root in roots.Where(r => !r.keep).ToList()) Kill(root);
            loading = true;
            SceneManager.active = index;
            SceneManager.scenes[index]();
            loading = false;
            foreach (var root in roots.ToList()) Awaken(root);
            FlushDestroys();
        }

        static void FlushDestroys()
        {
            var list = toDestroy.ToList();
            toDestroy.Clear();
            foreach (var obj in list)
                if (obj is GameObject go) Kill(go);
                else if (obj is Component c) { c.destroyed = true; c.gameObject.components.Remove(c); }
        }

        static void Kill(GameObject go)
        {
            if (go.destroyed) return;
            if (go.transform.parent is null) roots.Remove(go); else go.transform.parent.children.Remove(go.transform);
            MarkDestroyed(go);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.destroyed = true;
            foreach (var c in go.components) c.destroyed = true;
            foreach (var child in go.transform.children) MarkDestroyed(child.gameObject);
        }

        // Awake for each behaviour of an active scene object that has not had it yet.
        internal static void Awaken(GameObject go)
        {
            if (loading || !go.activeInHierarchy || !InScene(go)) return;
            foreach (var b in go.components.OfType<MonoBehaviour>().ToList())
                if (!b.awoken) { b.awoken = true; Call(b, "Awake"); }
            foreach (var child in go.transform.children.ToList()) Awaken(child.gameObject);
        }

        static bool InScene(GameObject go)
        {
            var root = go.transform;
            while (root.parent is not null) root = root.parent;
            return !go.destroyed && roots.Contains(root.gameObject);
        }

        internal static bool Step(Coroutine c)
        {
            c.frame = frameCount;
            return Catch(() => c.routine.MoveNext()) == true;
        }

        static object Call(MonoBehaviour b, string message)
        {
            for (var t = b.GetType(); t != typeof(MonoBehaviour); t = t.BaseType)
            {
                var m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, Type.EmptyTypes);
                if (m != null) return Catch(() => m.Invoke(b, null));
            }
            return null;
        }

        // An exception is logged with its stack and the loop goes on, as in Unity.
        internal static T Catch<T>(Func<T> f)
        {
            try { return f(); }
            catch (Exception e) { Debug.Log(e is TargetInvocationException t ? t.InnerException : e); return default; }
        }

        static void Catch(Action a) { if (a != null) Catch(() => { a(); return 0; }); }

        static IEnumerable<(GameObject go, int depth)> Walk(GameObject go, int depth)
        {
            if (!go.activeSelf) yield break;
            yield return (go, depth);
            foreach (var child in go.transform.children.ToList())
                foreach (var item in Walk(child.gameObject, depth + 1)) yield return item;
        }

        static IEnumerable<(GameObject go, int depth)> Screen() => roots.ToList().SelectMany(r => Walk(r, 0)).Where(x => !x.go.destroyed);

        internal static IEnumerable<GameObject> SceneObjects() => Screen().Select(x => x.go);

        static List<MonoBehaviour> Behaviours() => SceneObjects().SelectMany(g => g.components.OfType<MonoBehaviour>()).ToList();

        static bool Pressable(Button b) => b.gameObject.activeInHierarchy && b.enabled && b.interactable;

        static void Print(TextWriter screen)
        {
            if (UnityEngine.Screen.resolution != null) screen.WriteLine(UnityEngine.Screen.resolution);
            foreach (var (go, depth) in Screen())
            {
                var shown = new List<string>();
                foreach (var c in go.components)
                    switch (c)
                    {
                        case Text t: shown.Add(t.text.Replace("\n", " / ")); break;
                        case TextMeshProUGUI t: shown.Add(t.text.Replace("\n", " / ")); break;
                        case InputField f: shown.Add("[" + f.text + "]" + (InputField.selected == f ? " (selected)" : "")); break;
                        case Button b: shown.Add(Pressable(b) ? "(button)" : "(button, can't press)"); break;
                        case Slider s: shown.Add(FormattableString.Invariant($"slider {s.value} ({s.minValue}..{s.maxValue})")); break;
                        case Image i: shown.Add("image " + (i.sprite is null ? "" : i.sprite.name + " ") + i.color); break;
                    }
                float turned = go.transform.localEulerAngles.z;
                if (turned != 0) shown.Add(FormattableString.Invariant($"turned {turned:0}"));
                if (shown.Count > 0) screen.WriteLine(new string(' ', 2 * depth) + go.name + ": " + string.Join(" ", shown));
            }
            screen.WriteLine();
            screen.Flush();
        }

        // NAME is an object's name or a path suffix (Parent/Name); NAME#2 takes the second match.
        static GameObject Find(string name)
        {
            int nth = 1, hash = name.LastIndexOf('#');
            if (hash > 0 && int.TryParse(name.Substring(hash + 1), out nth)) name = name.Substring(0, hash);
            string[] path = name.Split('/');
            return SceneObjects().Where(go =>
            {
                var t = go.transform;
                for (int i = path.Length - 1; i >= 0; i--, t = t.parent)
                    if (t is null || t.gameObject.name != path[i]) return false;
                return true;
            }).Skip(nth - 1).FirstOrDefault();
        }

        static void Command(string[] words, TextWriter screen)
        {
            if (words[0] == "key" && words.Length == 2 && Enum.TryParse(words[1], out KeyCode key)) { keysDown.Add(key); return; }
            if (words.Length < 2 || words[0] is not ("click" or "type" or "slide")) { screen.WriteLine("unknown command: " + string.Join(" ", words)); return; }
            var go = Find(words[1]);
            if (go is null) { screen.WriteLine("not on screen: " + words[1]); return; }
            switch (words[0])
            {
                case "click" when go.GetComponent<Button>() is Button b:
                    if (Pressable(b)) b.onClick.Invoke(); else screen.WriteLine(words[1] + " can't be pressed");
                    break;
                case "click" when go.GetComponent<InputField>() is InputField f:
                    f.Select();
                    break;
                case "type" when go.GetComponent<InputField>() is InputField f:
                    f.text = words.Length > 2 ? words[2] : "";
                    break;
                case "slide" when go.GetComponent<Slider>() is Slider s && words.Length > 2 && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out float v):
                    s.value = v;
                    break;
                default:
                    screen.WriteLine(words[1] + " can't take " + string.Join(" ", words));
                    break;
            }
        }
    }
}
