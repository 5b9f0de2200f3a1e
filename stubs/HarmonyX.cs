// Stand-in for HarmonyX's Harmony.CreateAndPatchAll(Assembly, string), which BepInEx ships and
// Lib.Harmony lacks: creates the Harmony instance, patches the assembly and returns it; and
// HarmonyX's UnpatchSelf, which removes every patch made under this instance's id.
using System.Reflection;

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        extension(Harmony)
        {
            public static Harmony CreateAndPatchAll(Assembly assembly, string harmonyInstanceId)
            {
                var harmony = new Harmony(harmonyInstanceId);
                harmony.PatchAll(assembly);
                return harmony;
            }
        }

        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
