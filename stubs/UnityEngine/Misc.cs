// Stand-in for the Unity engine (UnityEngine): logging, blank resources, saved preferences, the
// platform, and plain renderer, camera and audio components that keep what they are given.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);

        public static void LogException(Exception exception) => Console.Error.WriteLine(exception);
    }

    public static class Resources
    {
        /// <summary>No art or sound ships: a blank asset named by its path.</summary>
        public static T Load<T>(string path) where T : Object, new() => new T { name = path };
    }

    /// <summary>Kept in memory and saved to a file, by default playerprefs.txt in the working folder.</summary>
    public static class PlayerPrefs
    {
        private static string filePath = "playerprefs.txt";
        private static Dictionary<string, string> values;

        /// <summary>The stand-in's own setting: where the preferences are read and saved.</summary>
        public static string FilePath
        {
            get => filePath;
            set
            {
                filePath = value;
                values = null;
            }
        }

        private static Dictionary<string, string> Values => values ??= File.Exists(filePath)
            ? File.ReadAllLines(filePath).Select(line => line.Split('\t', 2)).ToDictionary(p => p[0], p => p[1])
            : new Dictionary<string, string>();

        public static int GetInt(string key, int defaultValue = 0) =>
            Values.TryGetValue(key, out var value) && int.TryParse(value, out var number) ? number : defaultValue;

        public static void SetInt(string key, int value) => Values[key] = value.ToString();

        public static string GetString(string key, string defaultValue = "") =>
            Values.TryGetValue(key, out var value) ? value : defaultValue;

        public static void SetString(string key, string value) => Values[key] = value;

        public static bool HasKey(string key) => Values.ContainsKey(key);

        public static void DeleteKey(string key) => Values.Remove(key);

        public static void Save() => File.WriteAllLines(filePath, Values.Select(p => p.Key + "\t" + p.Value));
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android,
        IPhonePlayer,
    }

    public static class Application
    {
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
    }

    public static class Input
    {
        public static bool backButtonLeavesApp { get; set; }
    }

    public class Camera : Behaviour
    {
        public float aspect { get; set; } = 9f / 16f;
        public float orthographicSize { get; set; }
    }

    public class AudioClip : Object
    {
    }

    public class AudioSource : Behaviour
    {
        /// <summary>The stand-in's own record of every clip played.</summary>
        public readonly List<AudioClip> Played = new List<AudioClip>();

        public bool mute { get; set; }
        public float pitch { get; set; } = 1;
        public bool isPlaying { get; private set; }

        public void Pause() => isPlaying = false;

        public void PlayOneShot(AudioClip clip)
        {
            Played.Add(clip);
            isPlaying = true;
        }
    }

    public class Sprite : Object
    {
    }

    public class SpriteRenderer : Behaviour
    {
        public Sprite sprite { get; set; }
    }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public class ParticleSystem : Component
    {
        /// <summary>Nothing is drawn, so a blank particle system is never playing.</summary>
        public bool isPlaying => false;
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RequireComponent : Attribute
    {
        public readonly Type type;
        public RequireComponent(Type type) { this.type = type; }
    }

    public class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string tooltip) { }
    }

    public class ExecuteInEditMode : Attribute
    {
    }
}
