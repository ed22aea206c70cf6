/*
 * Holds one screenshot of the screen for the feedback form: MenuManager takes it before showing
 * the menu, FeedbackScreen and FeedbackSender load it, and leaving the menus frees it.
 */
using UnityEngine;

namespace QuateVia.camera
{
	public static class ScreenShotTaker
	{
		private static Texture2D screenshot;

		public static void TakeScreenShot()
		{
			FreeScreenShot();
			screenshot = ScreenCapture.CaptureScreenshotAsTexture();
		}

		/// <summary>
		/// The last screenshot taken, or null when none is held.
		/// </summary>
		public static Texture2D LoadScreenshot()
		{
			return screenshot;
		}

		public static void FreeScreenShot()
		{
			if (screenshot != null)
				Object.Destroy(screenshot);
			screenshot = null;
		}
	}
}
