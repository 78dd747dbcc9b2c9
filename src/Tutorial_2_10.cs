/*
 * Keeps the hand hint looping by restarting it whenever it stops. The first tap while the game
 * runs at normal speed hides the tutorial.
 */
using UnityEngine;

public class Tutorial_2_10 : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
    {
        if (mHandAnimation != null)
        {
            mHandAnimation.Play();
        }
	}

    public void OnGUI()
    {
        if (Time.timeScale < 0.5f)
        {
            return;
        }

        // Calling Start again restarts the animation that has stopped.
        if (mHandAnimation != null && !mHandAnimation.isPlaying)
            Start();


        if (Event.current.type == EventType.MouseDown && mHandAnimation != null)
        {	
        	gameObject.SetActiveRecursively(false);
        }
    }
	public Animation mHandAnimation;
}
