// Stand-in for Unity's built-in components and services: camera, physics, rendering, sound, input, screen, PlayerPrefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Component
    {
        // The active camera tagged MainCamera.
        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.CompareTag("MainCamera"));

        // A screen point is a world x, y; the ray runs along +z from the camera.
        public Ray ScreenPointToRay(Vector3 position)
        {
            return new Ray(new Vector3(position.x, position.y, transform.position.z));
        }
    }

    // Always along +z.
    public struct Ray
    {
        public Vector3 origin;

        public Ray(Vector3 origin)
        {
            this.origin = origin;
        }
    }

    public struct RaycastHit
    {
        public Collider collider;
    }

    public class Collider : Component
    {
    }

    public class BoxCollider : Collider
    {
    }

    public static class Physics
    {
        // The nearest active collider whose box (position +- half its scale) holds the ray's x, y.
        public static bool Raycast(Ray ray, out RaycastHit hit)
        {
            hit = new RaycastHit();
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                Vector3 p = collider.transform.position;
                Vector3 s = collider.transform.localScale;
                // The box comes from the transform's position and localScale alone, where Unity
                // uses the BoxCollider's own size and centre and the full transform.
                if (Math.Abs(ray.origin.x - p.x) <= s.x / 2 && Math.Abs(ray.origin.y - p.y) <= s.y / 2 && p.z >= ray.origin.z
                    && (hit.collider == null || p.z < hit.collider.transform.position.z))
                {
                    hit.collider = collider;
                }
            }
            return hit.collider != null;
        }
    }

    public class Material : Object
    {
        public Color color = Color.white;

        public Material(string name, Color color)
        {
            this.name = name;
            this.color = color;
        }
    }

    public class Renderer : Component
    {
        private Material current;
        private bool own;

        // The first get makes this renderer's own copy, as in Unity.
        public Material material
        {
            get
            {
                if (!own && current != null)
                {
                    current = new Material(current.name, current.color);
                    own = true;
                }
                return current;
            }
            set
            {
                current = value;
                own = false;
            }
        }

        internal Material sharedMaterial => current;

        internal override Component Copy()
        {
            Renderer copy = (Renderer)base.Copy();
            copy.own = false;
            return copy;
        }
    }

    public class TextMesh : Component
    {
        public string text = "";
        public Color color = Color.white;
    }

    public class Sprite : Object
    {
        public Sprite(string name)
        {
            this.name = name;
        }
    }

    public class AudioSource : Component
    {
        public bool mute;
        /// <summary>
        /// Always false, unlike Unity, where it stays true while a clip plays.
        /// </summary>
        public bool isPlaying => false;

        public void Play()
        {
            if (!mute)
            {
                Console.WriteLine("sound: " + gameObject.name);
            }
        }
    }

    public enum PrimitiveType
    {
        Cube
    }

    public enum TouchPhase
    {
        Began,
        Moved,
        Stationary,
        Ended
    }

    public struct Touch
    {
        public Vector2 position;
        public Vector2 deltaPosition;
        public TouchPhase phase;
        public int tapCount;
    }

    // The touches of this frame, set by the player from typed taps.
    public static class Input
    {
        internal static Touch[] touches = new Touch[0];
        public static int touchCount => touches.Length;

        public static Touch GetTouch(int index)
        {
            return touches[index];
        }
    }

    public enum ScreenOrientation
    {
        Portrait
    }

    public static class Screen
    {
        public static ScreenOrientation orientation;
    }

    // In memory; with the setting PLAYERPREFS (a file's path) also saved there and read at start.
    public static class PlayerPrefs
    {
        private static readonly string path = Environment.GetEnvironmentVariable("PLAYERPREFS");
        private static readonly Dictionary<string, string> values = Load();

        public static int GetInt(string key, int defaultValue = 0)
        {
            return values.TryGetValue(key, out string value) && int.TryParse(value, out int number) ? number : defaultValue;
        }

        public static string GetString(string key, string defaultValue = "")
        {
            return values.TryGetValue(key, out string value) ? value : defaultValue;
        }

        public static void SetInt(string key, int value)
        {
            SetString(key, value.ToString());
        }

        public static void SetString(string key, string value)
        {
            values[key] = value;
            // Each set writes the file at once, whereas Unity writes PlayerPrefs to disk on
            // PlayerPrefs.Save or when the application quits.
            Save();
        }

        public static void DeleteKey(string key)
        {
            values.Remove(key);
            Save();
        }

        private static Dictionary<string, string> Load()
        {
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                return new Dictionary<string, string>();
            }
            return File.ReadAllLines(path).Select(l => l.Split('\t', 2)).ToDictionary(p => p[0], p => p[1]);
        }

        private static void Save()
        {
            if (!string.IsNullOrEmpty(path))
            {
                File.WriteAllLines(path, values.Select(p => p.Key + "\t" + p.Value));
            }
        }
    }
}
