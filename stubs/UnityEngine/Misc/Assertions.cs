// Stand-in for Unity's UnityEngine.Assertions.Assert: checks that throw AssertionException, as in a development build.
using System;
using System.Collections.Generic;

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(userMessage == null ? message : message + "\n" + userMessage) { }
    }

    /// <summary>
    /// Unity marks these checks Conditional on UNITY_ASSERTIONS, so it strips the calls from builds
    /// without assertions. This stub has no such attribute, so every call here always runs its
    /// check.
    /// </summary>
    public static class Assert
    {
        public static bool raiseExceptions = true;
        static void Fail(string message, string userMessage)
        {
            if (raiseExceptions) throw new AssertionException(message, userMessage);
            Debug.LogAssertion(message + (userMessage == null ? "" : "\n" + userMessage));
        }
        public static void IsTrue(bool condition) => IsTrue(condition, null);
        public static void IsTrue(bool condition, string message) { if (!condition) Fail("Value was False", message); }
        public static void IsFalse(bool condition) => IsFalse(condition, null);
        public static void IsFalse(bool condition, string message) { if (condition) Fail("Value was True", message); }
        public static void IsNull(object value) => IsNull(value, null);
        public static void IsNull(object value, string message) { if (!(value == null || value is Object o && o == null)) Fail("Value was not Null", message); }
        public static void IsNotNull(object value) => IsNotNull(value, null);
        public static void IsNotNull(object value, string message) { if (value == null || value is Object o && o == null) Fail("Value was Null", message); }
        public static void AreEqual<T>(T expected, T actual) => AreEqual(expected, actual, null);
        public static void AreEqual<T>(T expected, T actual, string message)
        {
            if (!EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are not equal.\nExpected: " + expected + " == " + actual, message);
        }
        public static void AreNotEqual<T>(T expected, T actual) => AreNotEqual(expected, actual, null);
        public static void AreNotEqual<T>(T expected, T actual, string message)
        {
            if (EqualityComparer<T>.Default.Equals(actual, expected)) Fail("Values are equal.\nExpected: " + expected + " != " + actual, message);
        }
        public static void AreApproximatelyEqual(float expected, float actual) => AreApproximatelyEqual(expected, actual, 1E-05f, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance) => AreApproximatelyEqual(expected, actual, tolerance, null);
        public static void AreApproximatelyEqual(float expected, float actual, float tolerance, string message)
        {
            if (Math.Abs(actual - expected) > tolerance) Fail("Values are not close enough.\nExpected: " + expected + " == " + actual, message);
        }
    }
}
