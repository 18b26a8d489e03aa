// Stand-in for the Unity player on a device: loads scene "Main" and plays it from typed commands.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine.UI;

namespace UnityEngine
{
    public static class Player
    {
        // One command a line, until the end of the input.
        public static void Run(TextReader input)
        {
            Engine.LoadScene("Main");
            Engine.Frame();
            string line;
            while ((line = input.ReadLine()) != null)
            {
                string[] words = line.Split(' ');
                try
                {
                    Execute(words[0], words.Skip(1).ToArray());
                }
                catch (Exception e) when (e is FormatException || e is IndexOutOfRangeException)
                {
                    Console.WriteLine("usage: " + line);
                }
            }
        }

        private static void Execute(string command, string[] args)
        {
            switch (command)
            {
                case "click":
                    Button button = Find(args[0])?.GetComponent<Button>();
                    if (!button || !button.interactable)
                    {
                        Console.WriteLine("no active, interactable button " + args[0]);
                        return;
                    }
                    Safely(button.onClick.Invoke);
                    Engine.Frame();
                    break;
                case "type":
                    InputField field = Find(args[0])?.GetComponent<InputField>();
                    if (!field)
                    {
                        Console.WriteLine("no active input field " + args[0]);
                        return;
                    }
                    string text = string.Join(" ", args.Skip(1));
                    Safely(() => field.text = text);
                    Safely(() => field.onEndEdit.Invoke(text));
                    break;
                case "tap":
                    Vector2 at = new Vector2(Number(args[0]), Number(args[1]));
                    Touch(at, default, TouchPhase.Began, 1);
                    Touch(at, default, TouchPhase.Ended, args.Length > 2 ? int.Parse(args[2]) : 1);
                    break;
                case "drag":
                    Vector2 from = new Vector2(Number(args[0]), Number(args[1]));
                    Vector2 delta = new Vector2(Number(args[2]), Number(args[3]));
                    Vector2 to = new Vector2(from.x + delta.x, from.y + delta.y);
                    Touch(from, default, TouchPhase.Began, 1);
                    Touch(to, delta, TouchPhase.Moved, 1);
                    Touch(to, default, TouchPhase.Ended, 1);
                    break;
                case "wait":
                    for (int frames = (int)Math.Round(Number(args[0]) / Time.deltaTime); frames > 0; frames--)
                    {
                        Engine.Frame();
                    }
                    break;
                case "show":
                    GameObject root = args.Length > 0 ? Find(args[0]) : null;
                    if (args.Length > 0 && root == null)
                    {
                        Console.WriteLine("no active object " + args[0]);
                        return;
                    }
                    foreach (GameObject o in root != null ? new[] { root } : Engine.objects.Where(o => o.transform.parent == null).ToArray())
                    {
                        Show(o, 0);
                    }
                    break;
                default:
                    Console.WriteLine("unknown command: " + command);
                    break;
            }
        }

        // One finger for one frame.
        private static void Touch(Vector2 position, Vector2 delta, TouchPhase phase, int tapCount)
        {
            Input.touches = new[] { new Touch { position = position, deltaPosition = delta, phase = phase, tapCount = tapCount } };
            Engine.Frame();
            Input.touches = new Touch[0];
        }

        private static void Safely(Action action)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Engine.Report(e);
            }
        }

        private static float Number(string word)
        {
            return float.Parse(word, CultureInfo.InvariantCulture);
        }

        private static GameObject Find(string name)
        {
            return Engine.objects.FirstOrDefault(o => o.name == name && o.activeInHierarchy);
        }

        // The object as a person sees it, then its active children, indented.
        private static void Show(GameObject o, int depth)
        {
            if (!o.activeSelf)
            {
                return;
            }
            string line = new string(' ', 2 * depth) + o.name;
            if (o.tag != "Untagged")
            {
                line += " #" + o.tag;
            }
            if (o.GetComponent<Collider>() || o.GetComponent<Camera>())
            {
                line += " @" + Format(o.transform.position);
            }
            Vector3 angles = o.transform.eulerAngles;
            if (angles.x != 0 || angles.y != 0 || angles.z != 0)
            {
                line += " rot=" + Format(angles);
            }
            Text label = o.GetComponent<Text>();
            string text = label && label.alpha > 0 ? label.text : o.GetComponent<TextMesh>()?.text ?? o.GetComponent<InputField>()?.text;
            if (text != null)
            {
                line += " text=\"" + text.Replace("\n", "\\n") + "\"";
            }
            Material material = o.GetComponent<Renderer>()?.sharedMaterial;
            if (material != null)
            {
                line += " mat=" + material.name + " color=" + Format(material.color);
            }
            Image image = o.GetComponent<Image>();
            if (image)
            {
                line += (image.sprite ? " sprite=" + image.sprite.name : "") + " color=" + Format(image.color);
            }
            if (o.GetComponent<Button>() is Button button && !button.interactable)
            {
                line += " disabled";
            }
            Console.WriteLine(line);
            foreach (Transform child in o.transform)
            {
                Show(child.gameObject, depth + 1);
            }
        }

        private static string Format(float value)
        {
            return (Math.Round(value, 2) + 0.0).ToString(CultureInfo.InvariantCulture);
        }

        private static string Format(Vector3 v)
        {
            return Format(v.x) + "," + Format(v.y) + "," + Format(v.z);
        }

        private static string Format(Color c)
        {
            string[] names = { "red", "green", "white", "black", "grey" };
            Color[] colors = { Color.red, Color.green, Color.white, Color.black, Color.grey };
            int i = Array.IndexOf(colors, c);
            return i >= 0 ? names[i] : Format(c.r) + "," + Format(c.g) + "," + Format(c.b) + "," + Format(c.a);
        }
    }
}
