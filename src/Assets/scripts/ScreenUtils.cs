/*
 * Switches the game between fullscreen at desktop resolution and a window one size step below the
 * desktop width, keeping the desktop aspect ratio with a 720-pixel minimum height.
 */
using UnityEngine;


public class ScreenUtils
{
	public static float MIN_SCREEN_WIDTH = 1024.0f;
	public static float MIN_SCREEN_HEIGHT = 720.0f;

	public static void setFullscreen()
	{
		Screen.SetResolution(Screen.currentResolution.width, Screen.currentResolution.height, true);
	}

	public static void setWindowed()
	{
		float ratio = (float)Screen.currentResolution.width / (float)Screen.currentResolution.height;

		float width = MIN_SCREEN_WIDTH;

		if (Screen.currentResolution.width >= 2560)
			width = 1920.0f;
		else if (Screen.currentResolution.width >= 1920)
			width = 1680.0f;
		else if (Screen.currentResolution.width >= 1680)
			width = 1440.0f;
		else if (Screen.currentResolution.width >= 1440)
			width = 1280.0f;
		else
			width = MIN_SCREEN_WIDTH;

		// Height follows the desktop aspect ratio: on a 1920x1080 desktop the width is 1680, so
		// the height is 1680 / 1.778 = 945.
		float height = width / ratio;

		if (height < MIN_SCREEN_HEIGHT)
			height = MIN_SCREEN_HEIGHT;

		Screen.SetResolution((int)width, (int)height, false);
	}
}
