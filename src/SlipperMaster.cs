/*
 * Plays the default clip of its Animation, if it has one.
 */
using UnityEngine;

public class SlipperMaster : MonoBehaviour
{
	public void PlayAnimation()
	{
		if( animation != null )
		{
			animation.Play();
		}
	}
}
