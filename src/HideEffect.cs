/*
 * After HideBegin, fades a full-screen texture tinted black from opaque to clear over mDuration
 * seconds, then stops drawing.
 */
using UnityEngine;

public class HideEffect : MonoBehaviour
{
	public Texture mTexture;
	public float mDuration = 0.5f;

	private bool mActive;
	private float mStartTime;

	public void HideBegin()
	{
		mActive = true;
		mStartTime = Time.time;
	}

	public void OnGUI()
	{
		if( !mActive
		   || Event.current.type != EventType.Repaint )
		{
			return;
		}
		// For example, with mDuration 0.5, 0.25 s after HideBegin the alpha is 0.5.
		float alpha = 1f - Mathf.Clamp01( ( Time.time - mStartTime ) / mDuration );
		if( alpha <= 0f )
		{
			mActive = false;
			return;
		}
		Color color = GUI.color;
		GUI.color = new Color( 0f, 0f, 0f, alpha );
		GUI.DrawTexture( new Rect( 0f, 0f, Screen.width, Screen.height ), mTexture );
		GUI.color = color;
	}
}
