/*
 * Exception whose message reads "<assertion> Failed", followed by ": <message>" when a message is
 * given.
 */
using System;

namespace Common.Testing
{

    public class UnitTestException : Exception
    {

        public UnitTestException(string assertion, string message = null) : base(assertion + " Failed" + (message == null ? "" : (": " + message))) { }

    }

}
