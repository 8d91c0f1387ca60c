// Stand-in for MonoMod's HookEndpointManager, which no registry serves, on Harmony. The hook added last
// runs first; its orig runs the hook added before it, or the method itself.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen {
    public static class HookEndpointManager {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        [ThreadStatic] private static bool callingOriginal;

        public static void Add(MethodBase method, Delegate hook) {
            if (!hooks.ContainsKey(method)) {
                hooks[method] = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.NonPublic | BindingFlags.Static)));
            }
            hooks[method].Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

        private static bool Prefix(MethodBase __originalMethod, object __instance) {
            if (callingOriginal || hooks[__originalMethod].Count == 0) {
                callingOriginal = false;
                return true;
            }
            Call(__originalMethod, __instance, hooks[__originalMethod].Count - 1);
            return false;
        }

        private static void Call(MethodBase method, object instance, int index) {
            if (index < 0) {
                callingOriginal = true;
                // This stub can only run methods that take no arguments, because the method is
                // invoked with none; MonoMod's hooks take any signature.
                method.Invoke(instance, null);
                return;
            }
            var hook = hooks[method][index];
            Action<object> next = self => Call(method, self, index - 1);
            var orig = Delegate.CreateDelegate(hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType, next.Target, next.Method);
            hook.DynamicInvoke(orig, instance);
        }
    }
}
