// Stand-in for MonoMod's HookEndpointManager on methods with no arguments or result, through Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen {
    public static class HookEndpointManager {
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new();
        [ThreadStatic] private static bool runOwnBody;

        // A call runs the last hook; its orig runs the hook before it, or the method's own body.
        public static void Add(MethodBase method, Delegate hook) {
            if (hooks.TryAdd(method, new()))
                new Harmony(nameof(HookEndpointManager)).Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            hooks[method].Add(hook);
        }

        /// <summary>
        /// Unlike MonoMod, which undoes the detour, this stub only drops the hook from its list.
        /// The Harmony prefix stays and, with no hooks left, lets the method's own body run.
        /// </summary>
        public static void Remove(MethodBase method, Delegate hook) => hooks[method].Remove(hook);

        private static bool Prefix(object __instance, MethodBase __originalMethod) {
            bool ownBody = runOwnBody || hooks[__originalMethod].Count == 0;
            runOwnBody = false;
            if (!ownBody)
                Run(__originalMethod, hooks[__originalMethod].Count - 1, __instance);
            return ownBody;
        }

        private static void Run(MethodBase method, int index, object self) {
            if (index < 0) {
                runOwnBody = true;
                method.Invoke(self, BindingFlags.DoNotWrapExceptions, null, null, null);
                return;
            }
            Delegate hook = hooks[method][index];
            Action<object> orig = instance => Run(method, index - 1, instance);
            hook.Method.Invoke(hook.Target, BindingFlags.DoNotWrapExceptions, null, new[] { orig, self }, null);
        }
    }
}
