// Stand-in for BepInEx, the plug-in loader, which no registry serves: the plug-in's base class and its logger,
// which writes to the console.
using System;
using System.Reflection;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string Name { get; }

        public BepInPlugin(string GUID, string Name, string Version) => this.Name = Name;
    }

    public class BaseUnityPlugin : MonoBehaviour
    {
        protected Logging.ManualLogSource Logger { get; }

        protected BaseUnityPlugin() => Logger = new Logging.ManualLogSource(GetType().GetCustomAttribute<BepInPlugin>().Name);
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string sourceName;

        public ManualLogSource(string sourceName) => this.sourceName = sourceName;

        public void LogInfo(object data) => Engine.Print($"[Info   :{sourceName}] {data}");

        public void LogDebug(object data) => Engine.Print($"[Debug  :{sourceName}] {data}");
    }
}
