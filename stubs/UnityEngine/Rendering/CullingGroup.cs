// Stand-in for Unity's UnityEngine.CullingGroup and CullingGroupEvent: spheres kept; with no renderer every sphere counts as
// visible at distance band 0, and no state-change events are sent.
using System;

namespace UnityEngine
{
    public struct CullingGroupEvent
    {
        public int index { get; internal set; }
        public bool isVisible { get; internal set; }
        public bool wasVisible { get; internal set; }
        public bool hasBecomeVisible => isVisible && !wasVisible;
        public bool hasBecomeInvisible => !isVisible && wasVisible;
        public int currentDistance { get; internal set; }
    }

    public class CullingGroup : IDisposable
    {
        public delegate void StateChanged(CullingGroupEvent sphere);
        BoundingSphere[] m_Spheres = new BoundingSphere[0];
        int m_Count;

        public StateChanged onStateChanged { get; set; }
        public bool enabled { get; set; } = true;
        public Camera targetCamera { get; set; }
        public void SetBoundingSpheres(BoundingSphere[] array) { m_Spheres = array ?? new BoundingSphere[0]; m_Count = m_Spheres.Length; }
        public void SetBoundingSphereCount(int count) => m_Count = Math.Min(count, m_Spheres.Length);
        public bool IsVisible(int index) => index >= 0 && index < m_Count;
        public void Dispose() { m_Spheres = new BoundingSphere[0]; m_Count = 0; }
    }
}
