namespace ZenneVex
{
    /// <summary>
    /// The area the camera beneath it (else the main camera) shows, at the artboard's depth. Every
    /// ArtboardElement beneath it is applied once a frame, after all Updates.
    /// </summary>
    public class Artboard : UnityEngine.MonoBehaviour
    {

        public UnityEngine.Bounds Bounds
        {
            get
            {
                var camera = GetComponentInChildren<UnityEngine.Camera>() ?? UnityEngine.Camera.main;
                var center = camera.transform.position;
                center.z = transform.position.z;
                // An orthographic view is 2 * orthographicSize high and aspect times as wide.
                var height = camera.orthographicSize;
                var width = height * camera.aspect;
                return new UnityEngine.Bounds(center, new UnityEngine.Vector3(2 * width, 2 * height, 0));
            }
        }

        public int Layer
        {
            get
            {
                return gameObject.layer;
            }
            set
            {
                foreach (var t in GetComponentsInChildren<UnityEngine.Transform>(true))
                {
                    t.gameObject.layer = value;
                }
            }
        }

        void LateUpdate()
        {
            foreach (var element in GetComponentsInChildren<ArtboardElement>())
            {
                element.Apply();
            }
        }
    }
}
