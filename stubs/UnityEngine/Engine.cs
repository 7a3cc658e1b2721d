// Stand-in for Unity's small engine types and services that src/ calls (maths, time, input,
// screen, resources, logging, PlayerPrefs, audio, JsonUtility), as the text player runs them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x, y, z;
        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
        public static Vector3 one => new Vector3(1, 1, 1);
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }
        public static Color green => new Color(0, 1, 0);
        public static Color red => new Color(1, 0, 0);
        /// <summary>
        /// Gives hex such as #FFCC00FF for (1, 0.8, 0), unlike Unity's Color.ToString, which prints
        /// RGBA with the four values.
        /// </summary>
        public override string ToString() => "#" + string.Concat(new[] { r, g, b, a }.Select(v => ((int)Math.Round(v * 255)).ToString("X2")));
    }

    public static class Mathf
    {
        public static int Clamp(int value, int min, int max) => value < min ? min : value > max ? max : value;
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();
        public static int Range(int min, int max) => min >= max ? min : random.Next(min, max);
    }

    public static class Time
    {
        public static float deltaTime => UnityPlayer.FrameTime;
    }

    public enum KeyCode { Escape, Tab }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key) => UnityPlayer.keysDown.Contains(key);
    }

    public static class Screen
    {
        internal static string resolution;
        /// <summary>
        /// Only records the size as text; Unity resizes the window.
        /// </summary>
        public static void SetResolution(int width, int height, bool fullscreen) => resolution = $"window {width}x{height}";
    }

    public static class Application
    {
        internal static bool quit;
        /// <summary>
        /// Only sets a flag, while Unity's Application.Quit closes the player.
        /// </summary>
        public static void Quit() => quit = true;
    }

    public class Sprite : Object { }

    public static class Resources
    {
        // Resources/PATH.png beside the program; null when absent.
        public static T Load<T>(string path) where T : Object, new()
            => File.Exists(Path.Combine(AppContext.BaseDirectory, "Resources", path + ".png")) ? new T { name = Path.GetFileName(path) } : null;
    }

    public static class Debug
    {
        public static void Log(object message) => Console.Error.WriteLine("log: " + message);
    }

    public static class PlayerPrefs
    {
        const string File_ = "PlayerPrefs.json";
        static Dictionary<string, int> Read() => File.Exists(File_) ? JsonConvert.DeserializeObject<Dictionary<string, int>>(File.ReadAllText(File_)) : new Dictionary<string, int>();
        public static bool HasKey(string key) => Read().ContainsKey(key);
        public static int GetInt(string key) => Read().TryGetValue(key, out int v) ? v : 0;
        /// <summary>
        /// Each SetInt rewrites the file at once and only ints are kept, whereas Unity holds
        /// changes until PlayerPrefs.Save or quitting and also stores floats and strings.
        /// </summary>
        public static void SetInt(string key, int value)
        {
            var prefs = Read();
            prefs[key] = value;
            File.WriteAllText(File_, JsonConvert.SerializeObject(prefs));
        }
    }

    public static class AudioListener
    {
        public static float volume = 1;
    }

    public class AudioSource : Behaviour
    {
        public float volume = 1;
        /// <summary>
        /// Play does nothing here; Unity's plays the source's clip.
        /// </summary>
        public void Play() { }
    }

    public class WaitWhile
    {
        internal readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
    }

    public class HeaderAttribute : Attribute
    {
        public HeaderAttribute(string header) { }
    }

    // Unity's rules: public fields of [Serializable] classes, lists and arrays of them; no
    // properties, and no DateTime.
    public static class JsonUtility
    {
        class UnityRules : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type type)
                => type.GetFields(BindingFlags.Instance | BindingFlags.Public).Where(f => !f.IsDefined(typeof(NonSerializedAttribute), false) && Serializable(f.FieldType)).Cast<MemberInfo>().ToList();

            static bool Serializable(Type t)
            {
                if (t.IsArray) return Serializable(t.GetElementType());
                if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) return Serializable(t.GetGenericArguments()[0]);
                return t.IsPrimitive || t.IsEnum || t == typeof(string) || (Attribute.IsDefined(t, typeof(SerializableAttribute)) && t.IsClass && !typeof(Object).IsAssignableFrom(t));
            }
        }

        static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new UnityRules(), DateParseHandling = DateParseHandling.None };

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint) => JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, settings);
        public static T FromJson<T>(string json) => JsonConvert.DeserializeObject<T>(json, settings);
    }
}
