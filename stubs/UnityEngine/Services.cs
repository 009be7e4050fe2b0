// Stand-in for the Unity engine, written for this project: time, application, screen, camera,
// console, input fed by the host, layers, saved prefs, JSON and resources.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization.Metadata;

namespace UnityEngine
{
    /// <summary>
    /// Time moves only through Advance, which clamps deltaTime to maximumDeltaTime and, unlike
    /// Unity, applies no timeScale; Input reports only what the host sets; PlayerPrefs, JsonUtility
    /// and Resources work on JSON text through System.Text.Json.
    /// </summary>
    public static class Time
    {
        public static float time { get; private set; }
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float maximumDeltaTime = 0.3333333f;
        public static float fixedDeltaTime = 0.02f;

        internal static void Advance(float seconds)
        {
            frameCount++;
            unscaledDeltaTime = seconds;
            deltaTime = Math.Min(seconds, maximumDeltaTime);
            time += deltaTime;
        }

        internal static void Reset()
        {
            time = deltaTime = unscaledDeltaTime = 0f;
            frameCount = 0;
        }
    }

    public static class Application
    {
        public static int targetFrameRate = -1;
        public static bool isPlaying = true;
    }

    public static class Screen
    {
        public static int width { get; private set; } = 1920;
        public static int height { get; private set; } = 1080;

        public static void SetResolution(int width, int height, bool fullscreen)
        {
            Screen.width = width;
            Screen.height = height;
        }
    }

    public sealed class Camera : Behaviour
    {
        public Rect rect = new Rect(0, 0, 1, 1);
    }

    public static class Debug
    {
        public static void Log(object message) { Console.WriteLine(message); }
        public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { Console.WriteLine("Error: " + message); }
        public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
    }

    public static class GUILayout
    {
        public static void Label(string text)
        {
            Console.WriteLine(text);
        }
    }

    public enum KeyCode
    {
        None = 0, A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    /// <summary>Reads the key state that the host sets before each frame.</summary>
    public static class Input
    {
        static readonly Dictionary<string, float> axes = new Dictionary<string, float>();
        static readonly HashSet<string> buttons = new HashSet<string>();
        static readonly HashSet<KeyCode> keysDown = new HashSet<KeyCode>();

        public static string inputString { get; private set; } = "";

        public static float GetAxisRaw(string axisName)
        {
            float value;
            axes.TryGetValue(axisName, out value);
            return value;
        }

        public static bool GetButton(string buttonName)
        {
            return buttons.Contains(buttonName);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return keysDown.Contains(key);
        }

        // The host's side: held axes and buttons last until changed; keys down and typed text last one frame.
        public static void SetAxis(string axisName, float value) { axes[axisName] = value; }
        public static void SetButton(string buttonName, bool held) { if (held) buttons.Add(buttonName); else buttons.Remove(buttonName); }
        public static void PressKey(KeyCode key) { keysDown.Add(key); }
        public static void Type(string text) { inputString = text; }

        internal static void EndFrame()
        {
            keysDown.Clear();
            inputString = "";
        }
    }

    public struct LayerMask
    {
        static readonly List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

        public int value;

        public static implicit operator int(LayerMask mask) { return mask.value; }
        public static implicit operator LayerMask(int value) { return new LayerMask { value = value }; }

        // The project's user layers are given out in order of first use, from layer 8.
        public static int NameToLayer(string layerName)
        {
            // Unlike Unity, where an unknown name gives -1, this stub adds any unknown name as a
            // new layer, so GetMask never skips a name; the eight built-in entries fill 0 to 7, so
            // the first new name gets 8.
            int layer = names.IndexOf(layerName);
            if (layer < 0)
            {
                names.Add(layerName);
                layer = names.Count - 1;
            }
            return layer;
        }

        public static string LayerToName(int layer)
        {
            return layer >= 0 && layer < names.Count ? names[layer] : "";
        }

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string layerName in layerNames)
                mask |= 1 << NameToLayer(layerName);
            return mask;
        }
    }

    /// <summary>Saved settings, kept as JSON in the file at path (the working directory by default).</summary>
    public static class PlayerPrefs
    {
        public static string path = "PlayerPrefs.json";
        static Dictionary<string, JsonElement> values;
        static string loadedPath;

        static Dictionary<string, JsonElement> Values()
        {
            if (values == null || loadedPath != path)
            {
                loadedPath = path;
                values = File.Exists(path)
                    ? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(path))
                    : new Dictionary<string, JsonElement>();
            }
            return values;
        }

        static void Set(string key, object value)
        {
            Values()[key] = JsonSerializer.SerializeToElement(value);
            // Every Set rewrites the whole file at once, unlike Unity, which keeps changes in
            // memory until PlayerPrefs.Save or quitting.
            File.WriteAllText(path, JsonSerializer.Serialize(values));
        }

        public static string GetString(string key)
        {
            return GetString(key, "");
        }

        public static string GetString(string key, string defaultValue)
        {
            JsonElement e;
            return Values().TryGetValue(key, out e) && e.ValueKind == JsonValueKind.String ? e.GetString() : defaultValue;
        }

        public static float GetFloat(string key, float defaultValue)
        {
            JsonElement e;
            return Values().TryGetValue(key, out e) && e.ValueKind == JsonValueKind.Number ? e.GetSingle() : defaultValue;
        }

        public static void SetString(string key, string value) { Set(key, value); }
        public static void SetFloat(string key, float value) { Set(key, value); }
    }

    /// <summary>Public fields of [Serializable] classes, enums as numbers, engine object references left out.</summary>
    public static class JsonUtility
    {
        static readonly JsonSerializerOptions options = new JsonSerializerOptions
        {
            IncludeFields = true,
            TypeInfoResolver = new DefaultJsonTypeInfoResolver { Modifiers = { LeaveOutProperties } },
        };

        static void LeaveOutProperties(JsonTypeInfo info)
        {
            if (info.Kind != JsonTypeInfoKind.Object)
                return;
            for (int i = info.Properties.Count - 1; i >= 0; i--)
            {
                JsonPropertyInfo p = info.Properties[i];
                if (!(p.AttributeProvider is FieldInfo) || typeof(Object).IsAssignableFrom(p.PropertyType))
                    info.Properties.RemoveAt(i);
            }
        }

        public static string ToJson(object obj)
        {
            return JsonSerializer.Serialize(obj, obj.GetType(), options);
        }

        public static T FromJson<T>(string json)
        {
            object obj = Activator.CreateInstance(typeof(T), true);
            FromJsonOverwrite(json, obj);
            return (T)obj;
        }

        // Sets the fields that the JSON names and leaves the others as they are.
        public static void FromJsonOverwrite(string json, object objectToOverwrite)
        {
            using (JsonDocument doc = JsonDocument.Parse(json))
            {
                foreach (JsonProperty p in doc.RootElement.EnumerateObject())
                {
                    // Only public instance fields are matched, unlike Unity, which also fills
                    // private fields marked SerializeField; engine object fields are skipped
                    // rather than read as references.
                    FieldInfo f = objectToOverwrite.GetType().GetField(p.Name, BindingFlags.Instance | BindingFlags.Public);
                    if (f != null && !typeof(Object).IsAssignableFrom(f.FieldType))
                        f.SetValue(objectToOverwrite, p.Value.Deserialize(f.FieldType, options));
                }
            }
        }
    }

    public static class Resources
    {
        /// <summary>Reads Resources/path.json beside the built game; null when there is no such file.</summary>
        public static T Load<T>(string path) where T : Object
        {
            string file = Path.Combine(AppContext.BaseDirectory, "Resources", path + ".json");
            if (!File.Exists(file))
                return null;
            T asset = (T)Activator.CreateInstance(typeof(T), true);
            JsonUtility.FromJsonOverwrite(File.ReadAllText(file), asset);
            asset.name = Path.GetFileName(path);
            return asset;
        }
    }
}
