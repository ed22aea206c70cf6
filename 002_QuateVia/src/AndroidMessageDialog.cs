/*
 * An empty native message hook whose calls compile away unless UNITY_ANDROID is defined.
 */
using System.Diagnostics;
using QuateVia;
using UnityEngine;

public static class AndroidMessageDialog
{
    [Conditional("UNITY_ANDROID")]
    public static void NativeMessage(string message, string title, string buttonText, DefaultDelegate buttonCallback = null)
    {
    }
}
