using UnityEngine;

public class OpenDirectoryHelper {
	// Shows the folder in the system's file browser
	public static void openDirectory(string path){
		// The path is appended unescaped, so it must be absolute.
		Application.OpenURL("file://" + path);
	}
}
