/*
 * On start, finds every EyeFollower in the scene and points its lookAt at this object's transform,
 * replacing any earlier target.
 */
using UnityEngine;

namespace QuateVia.avatar
{
    public class LookAtMe : MonoBehaviour
    {
        public EyeFollower[] eyes;
        
        private void Start()
        {
            eyes = FindObjectsOfType<EyeFollower>();
            foreach(EyeFollower eye in eyes)
            {
                eye.lookAt = transform;
            }
        }
    }
}
