using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace AwesomeRitualDaggerRework
{
    // This attribute is required, and lists metadata for your plugin.
    [BepInPlugin("renvera.awesomeritualdaggerrework", "AwesomeRitualDaggerRework", "0.1.0")]

    // This is the main declaration of our plugin class.
    // BepInEx searches for all classes inheriting from BaseUnityPlugin to initialize on startup.
    // BaseUnityPlugin itself inherits from MonoBehaviour,
    // so you can use this as a reference for what you can declare and use in your plugin class: https://docs.unity3d.com/ScriptReference/MonoBehaviour.html
    public partial class Plugin : BaseUnityPlugin
    {
        internal static ManualLogSource Log { get; private set; } = null!;

        // The Awake() method is run at the very start when the game is initialized.
        private void Awake()
        {
            Log = this.Logger;
            Log.LogInfo("AwesomeRitualDaggerRework starting...");

            ApplyPatch(typeof(RitualDaggerPatch), "Ritual Dagger Rework");

            DaggerNetwork.Initialize();

            Log.LogInfo("AwesomeRitualDaggerRework loaded!");
        }

        private void OnDestroy()
        {
            DaggerNetwork.Shutdown();
        }

        /// <summary>
        /// Helper function to patch a class and log its success/failure.
        /// The name is used in the log to identify each patch separately.
        /// </summary>
        private static void ApplyPatch(System.Type patchType, string name)
        {
            try
            {
                Harmony.CreateAndPatchAll(patchType);
                Log.LogInfo($"[PATCH OK] {name}");
            }
            catch (System.Exception e)
            {
                Log.LogError($"[PATCH FAILED] {name}");
                Log.LogError(e);
            }
        }
    }
}
