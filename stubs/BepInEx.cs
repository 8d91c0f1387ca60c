// Stand-in for the mod loader BepInEx, which no registry serves: the plug-in attribute, the plug-in base
// class and its log, which writes to the console under the plug-in's name.
using System;
using System.Reflection;

namespace BepInEx {
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
    }

    public abstract class BaseUnityPlugin : UnityEngine.MonoBehaviour {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin() {
            Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
        }
    }
}

namespace BepInEx.Logging {
    public class ManualLogSource {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{sourceName}] {data}");

        public void LogError(object data) => Console.WriteLine($"[Error  :{sourceName}] {data}");
    }
}
