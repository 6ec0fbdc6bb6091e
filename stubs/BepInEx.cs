// Stand-in for the BepInEx mod loader: the plugin attribute, the plugin base class and its logger.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx {
    public class BepInPlugin : Attribute {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
    }

    public class BaseUnityPlugin : MonoBehaviour {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin() => Logger = new(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource(string sourceName) {
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}
