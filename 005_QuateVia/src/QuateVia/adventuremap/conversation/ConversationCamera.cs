/*
 * Renders a character model into a render texture as a portrait. SetupRenderering records the
 * layer of every renderer under the model and enables the camera. During each render into a
 * texture, those renderers move to TargetLayer, the only layer the culling mask lets through, and
 * are moved back afterwards. StopRendering turns the camera off again.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adventuremap.conversation
{
    [RequireComponent(typeof(Camera))]
    public class ConversationCamera : MonoBehaviour
    {
        private Camera cam;

        public Material portraitMaterial;

        /// <summary>
        /// Writes straight to the camera, so Awake must have run first.
        /// </summary>
        public RenderTexture RT { set { cam.targetTexture = value; } }

        private int _targetLayer;
        public int TargetLayer
        {
            get
            {
                return _targetLayer;
            }
            set
            {
                _targetLayer = value;
                // The culling mask keeps only this one layer, so layer 8 gives mask 256.
                cam.cullingMask = (1 << value);
            }
        }



        private void Awake()
        {
            cam = GetComponent<Camera>();
            // The camera stays off until SetupRenderering is called.
            cam.enabled = false;
            Color bgcol = cam.backgroundColor;
            // Forcing alpha to 1 makes the background colour opaque in the texture.
            bgcol.a = 1f;
            cam.backgroundColor = bgcol;
            cam.useOcclusionCulling = false;
            cam.allowHDR = false;
            if (Game.IsMobile)
                cam.allowMSAA = false;
        }

        private void OnDestroy()
        {
            modelRenderers.Clear();
            modelRenderers = null;
        }

        List<Renderer> modelRenderers = new List<Renderer>();
        int[] origLayers;
        internal void SetupRenderering(GameObject obj)
        {
            obj.GetComponentsInChildren(true, modelRenderers);
            // origLayers is indexed in step with modelRenderers so RestoreLayers can return each
            // renderer to its own layer, and the true argument includes inactive children.
            origLayers = new int[modelRenderers.Count];
            for (int i = 0; i < modelRenderers.Count; ++i)
            {
                if (modelRenderers[i] != null)
                    origLayers[i] = modelRenderers[i].gameObject.layer;
            }
            cam.enabled = true;
        }

        internal void StopRendering()
        {
            cam.enabled = false;
        }

        #region PortraitMask hack
        private void SwitchLayers(int layer)
        {
            for (int i = 0; i < modelRenderers.Count; ++i)
                if (modelRenderers[i] != null)
                    modelRenderers[i].gameObject.layer = layer;
        }
        private void RestoreLayers()
        {
            for (int i = 0; i < modelRenderers.Count; ++i)
                if (modelRenderers[i] != null)
                    modelRenderers[i].gameObject.layer = origLayers[i];
        }
        void OnPreCull()
        {
            // The layers switch only for renders into a texture, and OnPostRender undoes the
            // switch straight after, so other cameras see the model on its usual layers.
            if (cam.targetTexture != null)
            {
                SwitchLayers(TargetLayer);
            }
        }

        void OnPostRender()
        {
            if (cam.targetTexture != null)
            {
                RestoreLayers();
            }
        }
        #endregion
    }
}
