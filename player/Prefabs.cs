// The start: builds the prefabs that Unity would load from prefab files, from 001_backend/prefabs.json
// (for each prefab, the components on its root and the named children the code looks up, each with
// the components named in its value, separated by spaces).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;

namespace Player
{
    public static class Prefabs
    {
        public class Prefab
        {
            [JsonProperty("components")]
            public string[] Components = new string[0];

            [JsonProperty("children")]
            public Dictionary<string, string> Children = new Dictionary<string, string>();
        }

        public static Dictionary<string, GameObject> Load()
        {
            string file = Path.Combine(AppContext.BaseDirectory, "prefabs.json");
            return JsonConvert.DeserializeObject<Dictionary<string, Prefab>>(File.ReadAllText(file))
                .ToDictionary(p => p.Key, p => Build(p.Key, p.Value));
        }

        private static GameObject Build(string name, Prefab prefab)
        {
            // The children come first, so that the root's fields find the children named after them;
            // "parent/child" names a child of an earlier child.
            GameObject root = Engine.CreatePrefab(name);
            foreach (KeyValuePair<string, string> child in prefab.Children)
            {
                int slash = child.Key.LastIndexOf('/');
                GameObject go = new GameObject(child.Key.Substring(slash + 1));
                go.transform.SetParent(slash < 0 ? root.transform : root.transform.Find(child.Key.Substring(0, slash)), false);
                foreach (string component in child.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    go.AddComponent(Type(component));
                }
            }
            foreach (string component in prefab.Components)
            {
                root.AddComponent(Type(component));
            }
            return root;
        }

        // A project class, else a stand-in's by its full name, else a Unity one.
        private static Type Type(string name)
        {
            return typeof(Main).Assembly.GetType(name)
                ?? typeof(Camera).Assembly.GetType(name)
                ?? typeof(Camera).Assembly.GetType("UnityEngine." + name)
                ?? typeof(Camera).Assembly.GetType("UnityEngine.UI." + name, true);
        }
    }
}
