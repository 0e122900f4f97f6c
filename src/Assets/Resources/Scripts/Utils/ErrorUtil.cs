/*
 * Throws a plain Exception with the caller's message appended when the given object is null;
 * otherwise it does nothing.
 */
using System;

namespace Assets.Resources.Scripts.Utils
{
    public class ErrorUtil
    {
        public static void isNotNull(object obj, string msg)
        {
            if (obj == null)
            {
                throw new Exception("Object is null, message: " + msg);
            }
        }
    }
}
