/*
 * Normalises path separators, choosing forward or back slashes depending on the running platform.
 */
using UnityEngine;
using System;

namespace WelraNo.Extensions
{
  public static class WelraNoExtensions
  {

    public static bool isLinux()
    {
        int p = (int)System.Environment.OSVersion.Platform;
        // True only for platform ID values 4, 6 or 128; every other platform takes the backslash
        // branch in FixOSPath.
        return p == 4 || p == 6 || p == 128;
    }

    public static string FixOSPath(this string s)
    {
        if (isLinux())
        {
            return s.Replace("\\", "/");
        }
        else
        {
            s = s.Replace("/", "\\");
            // Collapses doubled separators in a single pass, so "C:/x//y" becomes "C:\x\y".
            return s.Replace("\\\\", "\\");
        }
    }

    public static string FixAssetsPath( this string s )
    {
		s = s.Replace("\\", "/");
		// Example: "a\\\\b" becomes "a//b" and then "a/b".
		return s.Replace("//", "/");
	}
  }
}
