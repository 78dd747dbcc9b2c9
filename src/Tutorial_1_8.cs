/*
 * Hides this tutorial object the first time the linked Switcher reports a click.
 */
using UnityEngine;

public class Tutorial_1_8 : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		mToManaged.mClicked += Clicked;
	}

	void Clicked()
	{
		mToManaged.mClicked -= Clicked;
		gameObject.SetActiveRecursively(false);
	}

	public Switcher mToManaged;
}
