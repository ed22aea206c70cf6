// Stand-in for Unity's UnityEngine.Camera: settings kept, nothing rendered; Camera.main is the
// enabled camera tagged MainCamera; screen/viewport/world conversions computed for real from the screen size.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public static Camera main
        {
            get
            {
                foreach (GameObject go in GameObject.FindGameObjectsWithTag("MainCamera"))
                {
                    var cam = go.GetComponent<Camera>();
                    if (cam != null && cam.enabled) return cam;
                }
                return null;
            }
        }
        /// <summary>
        /// This is simply Camera.main here; in Unity it is the camera now rendering.
        /// </summary>
        public static Camera current => main;
        public static Camera[] allCameras
        {
            get
            {
                var l = new List<Camera>();
                foreach (Camera c in FindObjectsOfType<Camera>()) if (c.enabled) l.Add(c);
                return l.ToArray();
            }
        }

        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public int cullingMask { get; set; } = -1;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public Rect rect { get; set; } = new Rect(0f, 0f, 1f, 1f);
        public RenderTexture targetTexture { get; set; }
        public bool allowHDR { get; set; }
        public bool allowMSAA { get; set; }
        public bool useOcclusionCulling { get; set; } = true;
        public Rect pixelRect { get => new Rect(rect.x * Screen.width, rect.y * Screen.height, pixelWidth, pixelHeight); set => rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
        public int pixelWidth => (int)(rect.width * (targetTexture != null ? targetTexture.width : Screen.width));
        public int pixelHeight => (int)(rect.height * (targetTexture != null ? targetTexture.height : Screen.height));
        /// <summary>
        /// Assignments are dropped, so aspect always comes from the pixel size, while Unity lets a
        /// set aspect override it.
        /// </summary>
        public float aspect { get => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; set { } }
        /// <summary>
        /// Nothing is rendered here, unlike Unity, which renders the camera on the spot.
        /// </summary>
        public void Render() { }

        Vector3 ViewportToCamera(Vector3 v)
        {
            // camera space, looking down +z (Unity's view convention flipped to the transform's forward)
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * v.z;
            float halfW = halfH * aspect;
            return new Vector3((v.x * 2f - 1f) * halfW, (v.y * 2f - 1f) * halfH, v.z);
        }
        Vector3 CameraToViewport(Vector3 c)
        {
            float halfH = orthographic ? orthographicSize : Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad) * c.z;
            float halfW = halfH * aspect;
            if (halfH == 0f) return new Vector3(0.5f, 0.5f, c.z);
            return new Vector3(c.x / halfW * 0.5f + 0.5f, c.y / halfH * 0.5f + 0.5f, c.z);
        }
        Vector3 CamToWorld(Vector3 c) => transform.position + transform.rotation * c;
        Vector3 WorldToCam(Vector3 w) => Quaternion.Inverse(transform.rotation) * (w - transform.position);

        public Vector3 ViewportToWorldPoint(Vector3 position) => CamToWorld(ViewportToCamera(position));
        public Vector3 WorldToViewportPoint(Vector3 position) => CameraToViewport(WorldToCam(position));
        public Vector3 ScreenToViewportPoint(Vector3 position) => new Vector3((position.x - pixelRect.x) / pixelWidth, (position.y - pixelRect.y) / pixelHeight, position.z);
        public Vector3 ViewportToScreenPoint(Vector3 position) => new Vector3(position.x * pixelWidth + pixelRect.x, position.y * pixelHeight + pixelRect.y, position.z);
        public Vector3 ScreenToWorldPoint(Vector3 position) => ViewportToWorldPoint(ScreenToViewportPoint(position));
        public Vector3 WorldToScreenPoint(Vector3 position) => ViewportToScreenPoint(WorldToViewportPoint(position));
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 near = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 far = ViewportToWorldPoint(new Vector3(position.x, position.y, farClipPlane));
            return new Ray(near, far - near);
        }
        public Ray ScreenPointToRay(Vector3 position) => ViewportPointToRay(ScreenToViewportPoint(position));
    }
}
