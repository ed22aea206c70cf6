/*
 * Base for behaviours that must sit beside a BaseTrialGame component. Awake caches that component
 * in baseModule and throws if it is missing, so overrides should call base.Awake().
 */
using System;
namespace QuateVia.ingame
{
    public abstract class BaseBehaviour : UnityEngine.MonoBehaviour
    {
        protected BaseTrialGame baseModule;

        protected virtual void Awake()
        {
            baseModule = GetComponent<BaseTrialGame>();

            if (baseModule == null)
            {
                throw new Exception("Behaviour script must be attached to a GameObject with a BaseTrialGame based GameModule");
            }
        }
    }
}
