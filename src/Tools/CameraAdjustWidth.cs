/*
 * Sets the orthographic camera size once, at Start, so the visible width equals frustumWidth. The
 * size is half the height, and the height is the width divided by the aspect ratio.
 */
using UnityEngine;

namespace Assets.Scripts.Tools
{
    public class CameraAdjustWidth : MonoBehaviour
    {
        public float frustumWidth = 7.1964f;

        void Start()
        {
            Camera camera = GetComponent<Camera>();
            // For an aspect of 0.5625, 7.1964 / 0.5625 = 12.7936 units tall, which gives a size of
            // 6.3968.
            var cameraHeight = frustumWidth / camera.aspect;
            var cameraSize = cameraHeight / 2;
            camera.orthographicSize = cameraSize;
        }
    } 
}
