using UnityEngine;

public class DebugPanel : MonoBehaviour
{
	/// <summary>
	/// Average frame time in seconds, over the last frames
	/// </summary>
	public static float avgFrameTime = 0.0f;

	void Update()
	{
		avgFrameTime = avgFrameTime * 0.9f + Time.deltaTime * 0.1f;
	}
}
