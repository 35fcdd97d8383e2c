/*
 * Holds the constant identity strings used by BepInPlugin, the Harmony id and the load message.
 */
namespace BilgeTideSystem {
    public static class MyPluginInfo {
        public const string PLUGIN_GUID = "RallaRix.BilgeTideSystem";
        public const string PLUGIN_NAME = "BilgeTideSystem";
        public const string PLUGIN_VERSION = "1.0.0";
    }
}
