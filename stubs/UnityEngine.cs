// Stand-in for UnityEngine, the engine of the game's Unity player: plain objects and components with only the
// members the project calls. GUI writes what is drawn to the console (each distinct line once).
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        public static void Destroy(Object obj)
        {
            if (obj is Component component) component.gameObject?.Components.Remove(component);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
    }

    public class MonoBehaviour : Component { }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> Components = new List<Component>();

        public GameObject(string name) { this.name = name; }

        public string name { get; set; }

        public Component AddComponent(Type componentType)
        {
            var component = (Component)Activator.CreateInstance(componentType, true);
            component.gameObject = this;
            Components.Add(component);
            return component;
        }

        public T GetComponent<T>() where T : class => Components.Find(c => c is T) as T;

        /// <summary>Calls the named method on every component that has it, as the engine calls Awake, Update and OnGUI.</summary>
        public void SendMessage(string methodName)
        {
            foreach (var component in Components.ToArray())
                component.GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, Type.EmptyTypes, null)?.Invoke(component, null);
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }

    public struct Quaternion
    {
        public float x, y, z, w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity => new Quaternion(0f, 0f, 0f, 1f);
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public static class Screen
    {
        public static int width => 1920;
        public static int height => 1080;
    }

    public static class GUI
    {
        private static readonly HashSet<string> Written = new HashSet<string>();

        /// <summary>Labels of buttons that count as clicked the next time they are drawn.</summary>
        public static readonly HashSet<string> Clicks = new HashSet<string>();

        public static void Box(Rect position, string text) => Draw("Box", text);
        public static void Label(Rect position, string text) => Draw("Label", text);

        public static bool Button(Rect position, string text)
        {
            Draw("Button", text);
            return Clicks.Remove(text);
        }

        private static void Draw(string kind, string text)
        {
            if (Written.Add(kind + ": " + text)) Console.WriteLine("[GUI] " + kind + ": " + text);
        }
    }
}
