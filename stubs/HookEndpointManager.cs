// Stand-in for MonoMod's HookEndpointManager: hooks on instance methods with no other arguments and
// no result, with the detouring handed on to Lib.Harmony.
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen {
    public static class HookEndpointManager {
        private static readonly Harmony harmony = new("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new();
        [ThreadStatic] private static bool runOwnBody;

        // Every call of the method runs the hook, given a delegate that runs the method's own body (or
        // the hook added before), then the instance.
        public static void Add(MethodBase method, Delegate hook) {
            if (!hooks.TryGetValue(method, out List<Delegate> methodHooks)) {
                hooks[method] = methodHooks = new();
                harmony.Patch(method, prefix: new HarmonyMethod(typeof(HookEndpointManager).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic)));
            }
            methodHooks.Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook) {
            if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
                methodHooks.Remove(hook);
        }

        // Returns true to run the method's own body.
        private static bool Prefix(object __instance, MethodBase __originalMethod) {
            List<Delegate> methodHooks = hooks[__originalMethod];
            if (runOwnBody || methodHooks.Count == 0) {
                runOwnBody = false;
                return true;
            }
            Run(__originalMethod, methodHooks.Count - 1, __instance);
            return false;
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
