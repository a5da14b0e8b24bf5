using System;
using System.Collections.Generic;
using UnityEngine;

namespace Common.Testing
{
    public abstract class UnitTest
    {
        /// <summary>
        /// A mismatch is logged and then thrown as an exception, so the launcher does not report the
        /// method as OK.
        /// </summary>
        public void AssertEqual<T>(T expected, T actual, string message = null)
        {
            if (!EqualityComparer<T>.Default.Equals(expected, actual))
            {
                string text = "AssertEqual(" + typeof(T).Name + ") " +
                               string.Format("expected is '{0}' but actual is {1}",
                                   expected, actual == null ? "NULL" : (object)actual) + (message == null ? "" : ", " + message);
                Debug.LogError(text);
                throw new Exception(text);
            }
        }

        public virtual void Before()
        {

        }

        public virtual void After()
        {

        }
    }
}
