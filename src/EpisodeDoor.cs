/*
 * Holds data only: an episode number, a star count and an object, all set from outside.
 */
using UnityEngine;

public class EpisodeDoor : MonoBehaviour
{
	public int mCurEpisode;
	public int mStarsNeed;
	public GameObject mClosed;
}
