// Stand-in for the engine's services around the loop (UnityEngine): Debug to the console, PlayerPrefs
// kept in a file under Application.persistentDataPath, Application, scene loading, and the blank
// Texture, Texture2D and Sprite assets.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine.Events;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.WriteLine(message);
        public static void Log(object message, Object context) => Console.WriteLine(message);
        public static void LogFormat(string format, params object[] args) => Console.WriteLine(format, args);
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + message);
        public static void LogWarning(object message, Object context) => LogWarning(message);
        public static void LogError(object message) => Console.WriteLine("Error: " + message);
        public static void LogError(object message, Object context) => LogError(message);
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        /// <summary>
        /// Draws nothing in this stub, unlike Unity, which draws the ray as a line in the Scene
        /// view.
        /// </summary>
        public static void DrawRay(Vector3 start, Vector3 dir, Color color) { }
    }

    public static class Application
    {
        /// <summary>
        /// Always true in this stub, unlike Unity, where it is false in the Editor outside Play
        /// mode.
        /// </summary>
        public static bool isPlaying => true;
        public static string persistentDataPath => Host.PersistentDataPath;
    }

    /// Preferences held in memory and written to PlayerPrefs.json by Save.
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values =>
            s_Values ??= File.Exists(FilePath)
                ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath))
                : new Dictionary<string, object>();

        internal static void Unload() => s_Values = null;

        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static float GetFloat(string key) => Values.TryGetValue(key, out var v) ? Convert.ToSingle(v) : 0f;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static string GetString(string key, string defaultValue = "") => Values.TryGetValue(key, out var v) ? v.ToString() : defaultValue;
        public static void SetString(string key, string value) => Values[key] = value;

        public static void Save()
        {
            Directory.CreateDirectory(Application.persistentDataPath);
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values, Formatting.Indented));
        }
    }

    public class Texture : Object { }

    public class Texture2D : Texture
    {
        /// <summary>
        /// The width and height are ignored in this stub, unlike Unity, where the new texture takes
        /// that size.
        /// </summary>
        public Texture2D(int width, int height) { }
    }

    public class Sprite : Object { }
}

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public struct Scene
    {
        public Scene(string name) { this.name = name; }
        public string name { get; }
    }

    public static class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        /// Loads at the end of the frame when called from a script, and at once from the host.
        public static void LoadScene(string sceneName) => Host.LoadScene(sceneName);

        internal static void RaiseLoaded(Scene scene) => sceneLoaded?.Invoke(scene, LoadSceneMode.Single);
    }
}
