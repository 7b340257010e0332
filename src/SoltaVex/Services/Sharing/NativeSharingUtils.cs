/*
 * Captures the screen into a texture and shares it or plain text through Android intents via
 * Unity's Java bridge. TakeScreenshot starts a coroutine that deletes old screenshot files, runs a
 * before-callback, reads the framebuffer at end of frame, stores the texture, runs an
 * after-callback and, one frame later, raises OnScreenshotTaken. OpenNativeShareDialog needs that
 * stored texture; it writes it as a PNG and opens the system chooser. _isTakingScreenshot stops
 * captures from overlapping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using SoltaVex.ThirdParty.TaskManager;
using UnityEngine;
using SoltaVex.Services.Debugging;

namespace SoltaVex.Services.Sharing
{
	public class NativeSharingUtils
	{
        /// <summary>
        /// Base file name; PNG files whose names contain it are deleted by ClearSavedScreenshots.
        /// </summary>
        private static string _screenshotFileName = "game_screenshot_nativeshare";
        public static System.Action<Texture2D> OnScreenshotTaken;

        private static string _mainActivityName = "com.unity3d.player.UnityPlayer"; //If a team already has their own Main Activity name under override script, 
                                                                                    //call NativeSharingUtils.SetMainActivityName with this name
        public NativeSharingUtils() {}
		private static Texture2D _screenshot;
		private static bool _isTakingScreenshot;

        public static Texture2D screenshot
        {
            get { return _screenshot; }
        }

        public static void SetScreenshotFileName(string fileName)
        {
            // Files under the old name are deleted before the switch, since later clears match
            // only the new name.
            ClearSavedScreenshots();
            _screenshotFileName = fileName;
        }

        public static void SetMainActivityName(string activityName)
        {
             _mainActivityName = activityName;
        }

		public static void TakeScreenshot(Action OnBeforeScreenshot, Action OnAfterScreenshot)
		{
			// A call during a capture is ignored and neither callback runs.
			if (_isTakingScreenshot)
				return;

			new Task(GetScreenshot(OnBeforeScreenshot, OnAfterScreenshot), true);
		}

		private static IEnumerator GetScreenshot(Action OnBeforeScreenshot, Action OnAfterScreenshot)
		{
			_isTakingScreenshot = true;
			// Clearing the stored texture makes OpenNativeShareDialog return early until this
			// capture finishes.
			ClearSavedScreenshots();

			if(OnBeforeScreenshot != null)
                OnBeforeScreenshot();
                
            // ReadPixels must run once the frame has finished rendering to read the full image.
            yield return new WaitForEndOfFrame();

            int width = Screen.width;
            int height = Screen.height;

            // Full-screen RGB24 texture with no alpha channel and no mipmaps.
            Texture2D screenshotTexture = new Texture2D(width, height, TextureFormat.RGB24, false);
            screenshotTexture.ReadPixels(new Rect(0, 0, width, height), 0, 0, false);
            // Apply uploads the read pixels to the texture.
            screenshotTexture.Apply();
			_screenshot = screenshotTexture;
			
			if(OnAfterScreenshot != null)
                OnAfterScreenshot();
			
			// One more frame passes after the after-callback before the flag clears and
			// subscribers are told.
			yield return new WaitForEndOfFrame();
			
			_isTakingScreenshot = false;

            if(OnScreenshotTaken != null)
                OnScreenshotTaken(screenshotTexture);
		}


        /// <summary>
        /// Substring match: a base name of "shot" would also delete "screenshot.png" in the
        /// persistent data folder.
        /// </summary>
        private static void ClearSavedScreenshots()
        {
            _screenshot = null;

            string path = string.Empty;
            path = Application.persistentDataPath;
            DirectoryInfo folderContents = new DirectoryInfo(path);
            FileInfo[] folderFiles = folderContents.GetFiles("*.png");

            foreach(FileInfo file in folderFiles)
            {
               if(file.Name.Contains(_screenshotFileName))
                {
                    File.Delete(file.FullName);
                }
            }
        }

        public static void OpenNativeShareDialog(string shareText)
        {
            if(_screenshot == null)
            {
                return;
            }

            // Same path every time, so each share overwrites the previous PNG.
            string imagePath = Application.persistentDataPath + "/" + _screenshotFileName + ".png";
            File.WriteAllBytes(imagePath, _screenshot.EncodeToPNG());

            AndroidJavaClass intentClass = new AndroidJavaClass("android.content.Intent");
            AndroidJavaObject intentObject = new AndroidJavaObject("android.content.Intent");
            intentObject.Call<AndroidJavaObject>("setAction", intentClass.GetStatic<string>("ACTION_SEND"));

            AndroidJavaClass uriClass = new AndroidJavaClass("android.net.Uri");
            // The image is passed as a file URI built from the absolute path.
            AndroidJavaObject uriObject = uriClass.CallStatic<AndroidJavaObject>("parse", "file://" + imagePath);
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_STREAM"), uriObject);
            intentObject.Call<AndroidJavaObject>("setType", "image/png");
            intentObject.Call<AndroidJavaObject>("putExtra", intentClass.GetStatic<string>("EXTRA_TEXT"), shareText);

            // The activity class comes from _mainActivityName; its static currentActivity starts
            // the chooser.
            AndroidJavaClass unity = new AndroidJavaClass(_mainActivityName);
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            // The chooser is titled "Share" and lists apps that accept the PNG with the share
            // text.
            AndroidJavaObject chooser = intentClass.CallStatic<AndroidJavaObject>("createChooser", intentObject, "Share");
            currentActivity.Call("startActivity", chooser);
        }

        public static void CopyToClipboard(string message)
        {
            // An empty message leaves the clipboard unchanged.
            if(message == string.Empty)
            {
                return;
            }

            AndroidJavaClass unity = new AndroidJavaClass(_mainActivityName);
            AndroidJavaObject currentActivity = unity.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaClass contextClass = new AndroidJavaClass("android.content.Context");
            AndroidJavaObject clipBoard = currentActivity.Call<AndroidJavaObject>("getSystemService", contextClass.GetStatic<string>("CLIPBOARD_SERVICE"));
            AndroidJavaClass clipBoardClass = new AndroidJavaClass("android.content.ClipData");
            // Stored as plain text under the label "Label".
            AndroidJavaObject clipObject = clipBoardClass.CallStatic<AndroidJavaObject>("newPlainText", "Label", message);
            clipBoard.Call("setPrimaryClip", clipObject);
        }
    }
}
