/*
 * Captures the main camera's view into a readable texture in one of two ways. CreateTexture
 * renders the camera at once into a temporary render target, with the camera's Blur effect
 * switched on only for that render, and then copies the result out. OnPostRender serves the
 * one-shot callback stored in the static grabFunc: after this component's camera renders, it reads
 * the whole screen and passes the texture to that callback.
 */
namespace Quavarel
{
    using UnityEngine;

    public class CreateBlurredTexture : MonoBehaviour
    {
        public delegate void GrabScreenAsTextureFunc(Texture texture);

        public CreateBlurredTexture()
        {
        }

        public static Texture2D CreateTexture(int pixelDivide = 1)
        {
            // Integer division shrinks the capture, so 1920x1080 with pixelDivide 4 gives 480x270;
            // Max keeps each side at least 1 pixel.
            int width = Mathf.Max(1, Screen.width / pixelDivide);
            int height = Mathf.Max(1, Screen.height / pixelDivide);
            RenderTexture rt = new RenderTexture(width, height, 0x10);
            // ReadPixels below copies from the active render texture, so rt must stay active until
            // after that copy.
            RenderTexture.active = rt;
            Camera.main.targetTexture = rt;
            UnityStandardAssets.ImageEffects.Blur blur = Camera.main.gameObject.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
            if (blur != null)
            {
                // The blur is on only for this one Render call, so normal frames stay sharp.
                blur.enabled = true;
                Camera.main.Render();
                blur.enabled = false;
            }
            else
            {
                Camera.main.Render();
                Debug.LogError("Did not find UnityStandardAssets.ImageEffects.Blur on " + Camera.main.gameObject.name);
            }
            // Sends the camera back to the screen before the copy; rt still holds the frame.
            Camera.main.targetTexture = null;
            Texture2D texture = new Texture2D(width, height);
            texture.ReadPixels(new Rect(0f, 0f, width, height), 0, 0);
            Color[] pixels = texture.GetPixels();
            for (int i = 0; i < pixels.Length; i++)
            {
                // Forces every pixel opaque.
                pixels[i].a = 255f;
            }
            texture.SetPixels(pixels);
            texture.Apply();
            RenderTexture.active = null;
            // The temporary target is freed here, while the returned Texture2D belongs to the
            // caller.
            Destroy(rt);
            return texture;
        }

        public void Update()
        {
        }

        private void OnPostRender()
        {
            if (grabFunc != null)
            {
                Texture2D texture = new Texture2D(Screen.width, Screen.height);
                texture.ReadPixels(new Rect(0f, 0f, Screen.width, Screen.height), 0, 0);
                texture.Apply();
                grabFunc(texture);
                // Cleared after the call, so each assigned callback receives exactly one frame.
                grabFunc = null;
            }
        }

        /// <summary>
        /// Static, so it is shared by every instance; the first OnPostRender after it is assigned
        /// consumes it.
        /// </summary>
        public static GrabScreenAsTextureFunc grabFunc = null;
    }
}
