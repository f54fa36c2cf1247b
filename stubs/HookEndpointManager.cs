// Replacement for MonoMod's HookEndpointManager: real detours through Lib.Harmony, for hooks of the form (orig, self).
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen
{
    public static class HookEndpointManager
    {
        private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
        private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
        [ThreadStatic]
        private static bool runningOriginal;

        public static void Add(MethodBase method, Delegate hook)
        {
            if (!hooks.ContainsKey(method))
            {
                hooks[method] = new List<Delegate>();
                harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
            }
            hooks[method].Add(hook);
        }

        public static void Remove(MethodBase method, Delegate hook)
        {
            if (hooks.TryGetValue(method, out List<Delegate> methodHooks))
            {
                methodHooks.Remove(hook);
            }
        }

        private static bool Prefix(MethodBase __originalMethod, object __instance)
        {
            if (runningOriginal || hooks[__originalMethod].Count == 0)
            {
                runningOriginal = false;
                return true;
            }
            Call(__originalMethod, hooks[__originalMethod].Count - 1, __instance);
            return false;
        }

        private static void Call(MethodBase method, int index, object self)
        {
            if (index < 0)
            {
                runningOriginal = true;
                // Unlike MonoMod, which passes the method's arguments and return value through
                // each hook, this stub invokes the original with no arguments and drops its
                // result, so it only fits parameterless void methods.
                method.Invoke(self, null);
                return;
            }
            Delegate hook = hooks[method][index];
            Action<object> next = target => Call(method, index - 1, target);
            Type origType = hook.GetType().GetMethod("Invoke").GetParameters()[0].ParameterType;
            hook.DynamicInvoke(Delegate.CreateDelegate(origType, next.Target, next.Method), self);
        }
    }
}
