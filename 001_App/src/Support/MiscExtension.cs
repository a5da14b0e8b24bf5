/*
 * Extension helpers that send delegate calls through Execution's safe-run methods, passing the
 * optional exception callback along. It also adds a camera visibility check for components.
 */
using System;
using App;
using Common;
using Common.DI;
using Common.Unity;

namespace App.Support
{
    public static class MiscExtension
    {
        public static void InvokeSafe(this Action action, Action<Exception> onThrown = null)
        {
            Execution.RunSafe(action, onThrown);
        }

        public static void InvokeSafe<T>(this Action<T> action, T argument, Action<Exception> onThrown = null)
        {
            // The wrapping lambda lets a one-argument action go through the parameterless RunSafe.
            // A null action does nothing.
            Execution.RunSafe(() =>
            {
                action?.Invoke(argument);
            }, onThrown);
        }

        public static T ApplySafe<T>(this Func<T> action, Func<Exception, T> onThrown)
        {
            return Execution.ApplySafe(action, onThrown);
        }

        public static bool InCameraView(this AbstractComponent component, UnityEngine.Vector2 bias = default)
        {
            // A fixed (0.15, 0.15) vector is passed as the check's third argument, and false is
            // the fallback value given to Apply.
            return Deps.Camera.Apply(cam => Common.Ext.Utils.InCameraView(cam, (UnityEngine.Vector2)component.Transform.position, new UnityEngine.Vector2(0.15f, 0.15f)), false);
        }
    }
}
