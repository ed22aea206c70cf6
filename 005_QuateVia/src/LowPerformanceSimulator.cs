/*
 * Declares a component with no fields or methods, so adding it has no effect.
 */
using System.Diagnostics;

using QuateVia.sound;

using UnityEngine;

using Stopwatch = System.Diagnostics.Stopwatch;

public class LowPerformanceSimulator : MonoBehaviour { }
