/*
 * Saves the image in a camera's render texture as a PNG and reports the saved path. TakeScreenshot
 * reads the pixels, writes the file, plays the optional flash and raises ScreenshotSaved. The
 * camera must have a targetTexture, because CameraToTexture takes the size and pixels from it.
 */
using System;
using System.IO;
using UnityEngine;

namespace Interact.RuntimeTools
{
    public class Screener
    {
        private string m_folderPath;
        
        public event Action<string> ScreenshotSaved = default;

        public string FolderPath
        {
            get => m_folderPath;
            // A path that is not fully qualified, such as "shots", is ignored without error and
            // the folder stays as it was.
            set
            {
                if (Path.IsPathFullyQualified(value))
                {
                    m_folderPath = value;
                }
            }  
        }

        public Screener()
        {
            m_folderPath = Path.Combine(Application.dataPath, "Screenshots");
        }

        public void TakeScreenshot(Camera p_camera, CameraFlash p_flash = null, string p_name = "")
        {
            Texture2D l_image = CameraToTexture(p_camera);
            // A given p_name is used as the whole file path; it is not combined with FolderPath.
            string l_fileName = string.IsNullOrEmpty(p_name) ? GenerateDefaultFileName() : p_name;
            SaveAsPng(l_image, l_fileName);        
            if(p_flash != null)
                p_flash.Flash();
            ScreenshotSaved?.Invoke(l_fileName);
        }

        private string GenerateDefaultFileName()
        {
            // Second-resolution timestamps mean two shots in the same second overwrite each other.
            // The folder need not exist yet: SaveAsPng creates it.
            return Path.Combine(m_folderPath, "screenshot_" + DateTime.Now.ToString("yyyyMMdd_HHmmss")) + ".png";
        }

        private Texture2D CameraToTexture(Camera p_camera)
        {
            if (Camera.main != null)
            {
                // Copies the main camera's layers so the shot shows the same objects; the change
                // stays on p_camera afterwards.
                p_camera.cullingMask = Camera.main.cullingMask;
            }

            RenderTexture l_renderTexture = p_camera.targetTexture;
            // ReadPixels reads from the active render texture, which is reset to null once the
            // pixels are copied.
            RenderTexture.active = l_renderTexture;
            Texture2D l_image = new Texture2D(l_renderTexture.width, l_renderTexture.height, TextureFormat.RGBA32, false);
            l_image.ReadPixels(new Rect(0, 0, l_renderTexture.width, l_renderTexture.height), 0, 0);
            l_image.Apply();
            RenderTexture.active = null;
            return l_image;
        }

        private void SaveAsPng(Texture2D p_texture, string p_path)
        {
            byte[] l_bytes = p_texture.EncodeToPNG();
            // CreateDirectory does nothing when the folder already exists.
            Directory.CreateDirectory(Path.GetDirectoryName(p_path));
            File.WriteAllBytes(p_path, l_bytes);
        }
    }
}
