/*
 * Detects whether the platform's depth is inverted by rendering a prefab camera into a 16x16
 * temporary texture once and checking whether the bottom-left pixel comes out pure red. A single
 * instance is created on first access from the "DepthInvertedCheck" resource and kept across scene
 * loads. Callers subscribe with Add, start the check with Check and unsubscribe with Remove.
 * BeginCheck renders synchronously, Unity's OnPostRender calls EndCheck, and CompleteCheck stores
 * the state and hands the result to every subscriber.
 */
using System;
using UnityEngine;
using UnityEngine.Rendering;

namespace RalroRel
{
    public class DepthInvertedCheck : MonoBehaviour
    {
        /// <summary>
        /// Lazily created singleton, and a flag set on quit that stops it from being recreated.
        /// </summary>
        private static DepthInvertedCheck _Instance;
        private static bool _Quit;
        private event Action<bool> OnComplete;
        public static DepthInvertedCheck Instance
        {
            get
            {
                // After OnApplicationQuit the getter returns null instead of loading a new copy,
                // so Add, Check and Remove do nothing.
                if (!_Quit)
                {
                    if (!_Instance)
                    {
                        DepthInvertedCheck asset = Resources.Load("DepthInvertedCheck", typeof(DepthInvertedCheck)) as DepthInvertedCheck;
                        // The resource must carry a Camera, because BeginCheck reads it with
                        // GetComponent.
                        _Instance = Instantiate(asset, Vector3.up * 1000, Quaternion.Euler(Vector3.up * 180));
                        _Instance.name = "DepthInvertedCheck";
                        DontDestroyOnLoad(_Instance);
                    }
                    return _Instance;
                }
                else
                {
                    return null;
                }
            }
        }
        public static void Add(Action<bool> callback)
        {
            if (Instance)
            {
                Instance.OnComplete += callback;
            }
        }
        public static void Check()
        {
            if (Instance)
            {
                Instance.RunCheck();
            }
        }
        public static void Remove(Action<bool> callback)
        {
            if (Instance)
            {
                Instance.OnComplete -= callback;
            }
        }
        private Camera Camera { get; set; }
        private bool IsInverted { get; set; }
        private DepthInvertedCheckState State { get; set; }
        private RenderTexture Target { get; set; }
        private void OnApplicationQuit()
        {
            _Quit = true;
        }
        private void OnPreRender()
        {
        }
        private void OnPostRender()
        {
            EndCheck();
        }
        /// <summary>
        /// Starts the render only from None. Once Complete, it re-sends the cached result to the
        /// current subscribers without rendering again. While a check is in progress it does
        /// nothing.
        /// </summary>
        private void RunCheck()
        {
            if (State == DepthInvertedCheckState.None)
            {
                BeginCheck();
            }
            else if (State == DepthInvertedCheckState.Complete)
            {
                CompleteCheck();
            }
        }
        /// <summary>
        /// The target must be assigned to the camera before Render. EndCheck reads from
        /// RenderTexture.active, so the texture is also made active here.
        /// </summary>
        private void BeginCheck()
        {
            State = DepthInvertedCheckState.Begin;
            // init target
            Target = RenderTexture.GetTemporary(16, 16, 24, RenderTextureFormat.ARGB32);
            Target.Create();
            RenderTexture.active = Target;
            // set camera
            Camera = GetComponent<Camera>();
            Camera.targetTexture = Target;
            // render
            State = DepthInvertedCheckState.Render;
            Camera.Render();
        }
        private void EndCheck()
        {
            // Runs inside Camera.Render via OnPostRender, so the pixels are read while the target
            // is still active. Any colour other than exact Color.red at (0,0) counts as inverted.
            State = DepthInvertedCheckState.End;
            // read target
            Texture2D data = new Texture2D(Target.width, Target.height, TextureFormat.ARGB32, false);
            data.anisoLevel = 0;
            data.filterMode = FilterMode.Point;
            data.ReadPixels(new Rect(0, 0, Target.width, Target.height), 0, 0);
            data.Apply();
            IsInverted = data.GetPixel(0, 0) != Color.red;
            // clean up
            Destroy(data);
            data = null;
            // reset camera
            Camera.targetTexture = null;
            Camera = null;
            // clean up
            RenderTexture.active = null;
            // The temporary texture and the camera link are released, so a later check would need
            // fresh ones; State moves to Complete, so RunCheck does not run BeginCheck again.
            RenderTexture.ReleaseTemporary(Target);
            Target = null;
            // done
            CompleteCheck();
        }
        private void CompleteCheck()
        {
            State = DepthInvertedCheckState.Complete;
            if (OnComplete != null)
            {
                OnComplete(IsInverted);
            }
        }
    }
}
