/*
 * Runs one test class. It creates an instance through the parameterless constructor, calls Before
 * once, invokes each qualifying method, then calls After once. A qualifying method is public,
 * non-static and parameterless, whether declared or inherited. Each call is wrapped in
 * Execution.RunSafe: its body logs OK after a normal return, and its failure callback logs an
 * error. Methods with parameters are logged and skipped.
 */
using System;
using System.Reflection;

using UnityEngine;

namespace Common.Testing
{
    public class UnitTestLauncher
    {

        public static void Launch<T>() where T : UnitTest
        {
            var unitTest = (T)Activator.CreateInstance(typeof(T));

            var methods = typeof(T).GetRuntimeMethods();

            Debug.Log("Invoke unit test " + typeof(T).FullName);

            unitTest.Before();
            foreach (var method in methods)
            {
                // Leaves out object's own members and the Assert, Equals, Before and After methods
                // by name, so these are never run as tests.
                if (method.IsPublic && !method.IsAbstract && !method.IsStatic &&
                    !method.Name.Equals("GetHashCode") && !method.Name.Equals("GetType") && !method.Name.Equals("ToString") &&
                    !method.Name.StartsWith("Assert") && !method.Name.StartsWith("Equals") && !method.Name.Equals("Before") && !method.Name.Equals("After"))
                {
                    if (method.GetParameters().Length == 0)
                    {
                        Execution.RunSafe(() => {
                            method.Invoke(unitTest, new object[] {});

                            Debug.Log("Invoke unit test method " + typeof(T).FullName + "." + method.Name + "() is OK!");
                        }, (exception) => {
                            Debug.LogError("Failed to run unit test method " + typeof(T).FullName + "." + method.Name + "()");
                        });
                    }
                    else
                    {

                        Debug.Log("Ignore method " + typeof(T).FullName + "." + method.Name + "(), because it has parameters.");
                    }
                }
            }
            unitTest.After();
        }

    }

}
