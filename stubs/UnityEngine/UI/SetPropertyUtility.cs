// Stand-in for the UI package's SetPropertyUtility: sets a field and tells whether it changed.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public static class SetPropertyUtility
    {
        public static bool SetStruct<T>(ref T currentValue, T newValue) where T : struct
        {
            if (EqualityComparer<T>.Default.Equals(currentValue, newValue)) return false;
            currentValue = newValue;
            return true;
        }
    }
}
