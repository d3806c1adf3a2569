// Engine stand-in: the value types, input, camera, prefs, application and UI types that the scripts call.
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y) {
            this.x = x;
            this.y = y;
        }

        public static Vector2 zero => new Vector2(0, 0);

        public static implicit operator Vector3(Vector2 v) => new Vector3(v.x, v.y, 0);
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z) {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float magnitude => (float)System.Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static Vector3 operator *(Vector3 a, float f) => new Vector3(a.x * f, a.y * f, a.z * f);

        public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color { }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => System.Math.Clamp(value, min, max);
    }

    public static class Random
    {
        static System.Random generator = new System.Random();

        public static int Range(int min, int max) => generator.Next(min, max);

        public static float Range(float min, float max) => min + (float)generator.NextDouble() * (max - min);
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine(message);
    }

    public class WaitForSeconds
    {
        public float seconds;

        public WaitForSeconds(float seconds) {
            this.seconds = seconds;
        }
    }

    public static class Input
    {
        public static Vector3 mousePosition;
        public static bool mouseHeld;
        internal static bool wasHeld;

        /// <summary>
        /// Any button number reads the one held flag, unlike Unity, which tracks each mouse button
        /// separately.
        /// </summary>
        public static bool GetMouseButtonDown(int button) => mouseHeld && !wasHeld;

        public static bool GetMouseButton(int button) => mouseHeld;
    }

    public class Camera : Component
    {
        public static Camera main;
        public float pixelWidth, pixelHeight;

        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z);
    }

    public static class PlayerPrefs
    {
        public static string path = "player.prefs";

        public static int GetInt(string key, int defaultValue) {
            string line = File.Exists(path) ? File.ReadAllLines(path).FirstOrDefault(l => l.StartsWith(key + "=")) : null;
            return line == null ? defaultValue : int.Parse(line.Substring(key.Length + 1));
        }

        /// <summary>
        /// Rewrites the file on every call, whereas Unity keeps prefs in memory until
        /// PlayerPrefs.Save or quit.
        /// </summary>
        public static void SetInt(string key, int value) {
            List<string> lines = File.Exists(path) ? File.ReadAllLines(path).Where(l => !l.StartsWith(key + "=")).ToList() : new List<string>();
            lines.Add(key + "=" + value);
            File.WriteAllLines(path, lines);
        }
    }

    public static class Application
    {
        public static string identifier;
        public static bool quitRequested;

        /// <summary>
        /// Only sets a flag that the host loops check; Unity's Quit closes the player.
        /// </summary>
        public static void Quit() {
            quitRequested = true;
        }
    }

    public class Material : Object
    {
        public Material(string name) {
            this.name = name;
        }
    }

    public class MeshRenderer : Component
    {
        public Material material;
    }
}

namespace UnityEngine.UI
{
    public class Image : Component { }

    public class Text : Component
    {
        public string text;
    }
}

namespace UnityEngine.SceneManagement { }
