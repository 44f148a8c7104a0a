using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Player
{
    /// <summary>
    /// The user's touches as typed commands: tap, type, wait, scroll, send, screen, quit.
    /// </summary>
    public class Commands
    {
        private DateTime m_WaitUntil = DateTime.MinValue;

        public bool IsWaiting
        {
            get { return DateTime.Now < m_WaitUntil; }
        }

        /// <summary>
        /// Runs one command line; false means quit.
        /// </summary>
        public bool execute(string line)
        {
            string[] parts = line.Trim().Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
            {
                return true;
            }
            string rest = parts.Length > 1 ? parts[1] : string.Empty;
            switch (parts[0])
            {
                case "tap":
                    tap(rest);
                    break;
                case "type":
                    string[] input = rest.Split(' ', 2);
                    type(input[0], input.Length > 1 ? input[1] : string.Empty);
                    break;
                case "wait":
                    m_WaitUntil = DateTime.Now.AddSeconds(double.Parse(rest, System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "scroll":
                    string[] scroll = rest.Split(' ');
                    this.scroll(scroll[0], float.Parse(scroll[1], System.Globalization.CultureInfo.InvariantCulture));
                    break;
                case "send":
                    send(rest);
                    break;
                case "screen":
                    Console.Write(screen());
                    break;
                case "quit":
                    return false;
                default:
                    Console.WriteLine("[player] unknown command: " + line);
                    break;
            }
            return true;
        }

        /// <summary>
        /// Presses the first active button, topmost first, whose object's name or a Text under it is the name.
        /// </summary>
        public bool tap(string name)
        {
            foreach (Button button in active<Button>())
            {
                if (button.gameObject.name == name || texts(button.transform).Any(text => text.text == name))
                {
                    bool pressable = button.interactable;
                    Console.WriteLine("[tap] " + name + (pressable ? string.Empty : " (can't be pressed)"));
                    button.OnPointerClick(new PointerEventData(null));
                    return pressable;
                }
            }
            Console.WriteLine("[player] no button " + name);
            return false;
        }

        public bool type(string name, string text)
        {
            InputField field = active<InputField>().FirstOrDefault(input => input.gameObject.name == name);
            if (field == null || !field.interactable)
            {
                Console.WriteLine("[player] no input field to type in: " + name);
                return false;
            }
            field.text = text;
            return true;
        }

        public bool scroll(string name, float y)
        {
            ScrollRect scrollRect = active<ScrollRect>().FirstOrDefault(scroll => scroll.gameObject.name == name);
            if (scrollRect == null)
            {
                Console.WriteLine("[player] no scroll view " + name);
                return false;
            }
            scrollRect.content.anchoredPosition = new Vector2(scrollRect.content.anchoredPosition.x, y);
            scrollRect.onValueChanged.Invoke(new Vector2(0f, scrollRect.verticalNormalizedPosition));
            return true;
        }

        /// <summary>
        /// A message from the phone's native side, "OBJECT METHOD ARG": calls the method on each
        /// component of the object. The object's name may hold spaces ("Local Push Notification").
        /// </summary>
        public bool send(string words)
        {
            string[] parts = words.Split(' ');
            for (int i = parts.Length - 1; i > 0; i--)
            {
                string name = string.Join(" ", parts, 0, i);
                foreach (GameObject root in Host.Roots().ToList())
                {
                    Transform target = root.name == name ? root.transform : Scenes.find(root.transform, name);
                    if (target == null)
                    {
                        continue;
                    }
                    object[] argument = { i + 1 < parts.Length ? string.Join(" ", parts, i + 1, parts.Length - i - 1) : null };
                    bool sent = false;
                    foreach (MonoBehaviour script in target.GetComponents<MonoBehaviour>())
                    {
                        MethodInfo method = script.GetType().GetMethod(parts[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                        if (method != null)
                        {
                            method.Invoke(script, method.GetParameters().Length == 0 ? null : argument);
                            sent = true;
                        }
                    }
                    return sent;
                }
            }
            Console.WriteLine("[player] no object in: " + words);
            return false;
        }

        /// <summary>
        /// The loaded scenes: each active object's texts, inputs and buttons.
        /// </summary>
        public static string screen()
        {
            StringBuilder builder = new StringBuilder("== scenes: " + string.Join(", ", Host.LoadedScenes) + "\n");
            foreach (GameObject root in Host.Roots())
            {
                if (root.activeInHierarchy)
                {
                    builder.Append("[" + root.name + "]\n");
                    describe(root.transform, builder, "  ");
                }
            }
            return builder.ToString();
        }

        private static void describe(Transform parent, StringBuilder builder, string indent)
        {
            for (int i = 0; i < parent.childCount; i++)
            {
                GameObject go = parent.GetChild(i).gameObject;
                if (!go.activeSelf)
                {
                    continue;
                }
                Button button = go.GetComponent<Button>();
                InputField input = go.GetComponent<InputField>();
                Text text = go.GetComponent<Text>();
                if (button != null)
                {
                    builder.Append(indent + "button " + go.name + " \"" + string.Join(" ", texts(go.transform).Select(t => t.text)) + "\"" + (button.interactable ? string.Empty : " (can't be pressed)") + "\n");
                }
                else if (input != null)
                {
                    builder.Append(indent + "input " + go.name + ": " + input.text + (input.interactable ? string.Empty : " (locked)") + "\n");
                }
                else if (text != null && !string.IsNullOrEmpty(text.text) && go.name != "Text")
                {
                    builder.Append(indent + "text " + go.name + ": " + text.text + "\n");
                }
                describe(go.transform, builder, indent + "  ");
            }
        }

        private static IEnumerable<Text> texts(Transform parent)
        {
            List<Text> found = new List<Text>();
            collect(parent, found);
            return found;
        }

        private static void collect<T>(Transform parent, List<T> found) where T : Component
        {
            if (!parent.gameObject.activeSelf)
            {
                return;
            }
            T component = parent.GetComponent<T>();
            if (component != null)
            {
                found.Add(component);
            }
            for (int i = 0; i < parent.childCount; i++)
            {
                collect(parent.GetChild(i), found);
            }
        }

        /// <summary>
        /// Active components of a kind, the newest root (the top of the screen) first.
        /// </summary>
        private static List<T> active<T>() where T : Component
        {
            List<T> found = new List<T>();
            foreach (GameObject root in Host.Roots().Reverse().ToList())
            {
                collect(root.transform, found);
            }
            return found;
        }
    }
}
