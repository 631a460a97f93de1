// Stand-in for the one member of HarmonyX that Lib.Harmony lacks: Harmony.CreateAndPatchAll(Type), as a static
// extension member that hands on to Lib.Harmony's own class processor.
using System;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Type type)
            {
                Harmony harmony = new Harmony(type.FullName);
                harmony.CreateClassProcessor(type).Patch();
                return harmony;
            }
        }
    }
}
