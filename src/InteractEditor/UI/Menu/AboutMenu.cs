/*
 * Shows a fixed-size utility window with a background image, banner, version label, changelog link
 * and credit line. Display opens, centers and sizes the window, and OnGUI redraws its contents on
 * each GUI event. Both scale every pixel size by the same factor derived from the screen DPI.
 */
using UnityEditor;



using UnityEngine;



namespace InteractEditor.UI.Menu

{
	internal class AboutMenu : EditorWindow

	{



		/// <summary>
		/// Shown after the version caption in the bold label drawn by OnGUI.
		/// </summary>
		static string s_version = "2025.03.02";

		/// <summary>
		/// Reference DPI for scaling: at 96 dpi the factor is 1, and at 192 dpi it is 0.5.
		/// </summary>
		const float BASE_SCALE = 96f;



		public static void Display()

		{

			// Inverse of the DPI ratio, e.g. 144 dpi gives 1/(144/96) ≈ 0.667, so every size below
			// shrinks on higher-DPI screens.
			float scale = 1.0f / (Screen.dpi / BASE_SCALE);



			// Passing true makes it a utility window, and GetWindow returns the already open
			// instance if there is one.
			var window = (AboutMenu)GetWindow(typeof(AboutMenu), true, "About INTERACT");



			// Centers the window on the monitor resolution using the window's size before this
			// assignment, then sets a 430 by 200 size scaled by the same factor.
			window.position = new Rect(

				((Screen.currentResolution.width - window.position.width) / 2) * scale,

				((Screen.currentResolution.height - window.position.height) / 2) * scale,

				430 * scale,

				200f * scale);



			// Equal max and min sizes, both read back from the new position, keep the window from
			// being resized.
			window.maxSize = new Vector2(

				window.position.width,

				window.position.height);



			window.minSize = new Vector2(

				window.position.width,

				window.position.height);



			window.Show();

		}



		void OnGUI()

		{

			// Recomputed on every draw so it matches the factor used by Display.
			float scale = 1.0f / (Screen.dpi / BASE_SCALE);



			var image = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/INTERACT_Bkg.png");

			GUI.DrawTexture(new Rect(0, 0, 1000 * scale, 500 * scale), image);



			// Inside OnGUI, Screen.width and Screen.height give the window's area, e.g. a
			// 430-pixel-wide window at factor 1 gives a 410-pixel banner.
			int bannerWidth = (int)((Screen.width - 20) * scale);

			int bannerHeight = (int)(Screen.height * 0.2f * scale);

			var style = new GUIStyle(EditorStyles.label) { alignment = TextAnchor.MiddleCenter };



			var bannerImage = AssetDatabase.LoadAssetAtPath<Texture2D>("Assets/INTERACT/00_CORE/MenuIcons/INTERACT_Banner.png");

			GUI.Label(new Rect(-50 * scale, -10 * scale, bannerWidth, bannerHeight + 50), bannerImage, style);



			var boldLabelStyle = new GUIStyle(EditorStyles.boldLabel) { alignment = TextAnchor.UpperCenter, fontSize = 14 };

			// Stays in effect for the later GUI calls in this OnGUI, tinting the version text,
			// link and credit line.
			GUI.contentColor = Color.black;

			GUI.Label(new Rect(0, (Screen.height - 80) * scale, Screen.width * scale, 20 * scale), "INTERACT version: " + s_version, boldLabelStyle);



			var buttonStyle = new GUIStyle() { alignment = TextAnchor.UpperCenter, fontSize = 14 };

			// Subtracts half of its unscaled 80-pixel width from the horizontal center.
			var linkRect = new Rect((Screen.width / 2 - 40) * scale, (Screen.height - 65) * scale, 80, 20 * scale);

			EditorGUIUtility.AddCursorRect(linkRect, MouseCursor.Link);



			// GUI.Button returns true on the click event, and only then is the changelog page
			// opened.
			if (GUI.Button(linkRect, "<a>Changelog</a>", buttonStyle))

			{

				Application.OpenURL("https://documentation.northwind.example/interact/changelog/");

			}



			var studioItalicStyle = new GUIStyle() { fontStyle = FontStyle.Italic, alignment = TextAnchor.MiddleCenter, fontSize = 12, wordWrap = true };

			GUI.Label(new Rect(0, (Screen.height - 25) * scale, Screen.width * scale, 25 * scale), "INTERACT is edited by Northwind Studio", studioItalicStyle);

		}

	}

}
