using BepInEx;
using BepInEx.Logging;

namespace CreakStalker
{
    //the class the loader creates; holds the log source the AI writes to
    [BepInPlugin(pluginGuid, pluginName, pluginVersion)]
    public class Plugin : BaseUnityPlugin
    {
        const string pluginGuid = "CreakStalker";
        const string pluginName = "CreakStalker";
        const string pluginVersion = "1.0.0";

        internal static new ManualLogSource Logger;

        private void Awake()
        {
            Logger = base.Logger;
            Logger.LogInfo($"Plugin {pluginGuid} is loaded!");
        }
    }
}
