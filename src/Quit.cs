/*
 * Draws an immediate-mode Quit button that exits the application when pressed.
 */
using UnityEngine;

public class Quit : MonoBehaviour
{
	void OnGUI()
	{
		if (GUILayout.Button("Quit", GUILayout.MinWidth(40f), GUILayout.MinHeight(40f)))
		{
			Application.Quit();
		}
	}
}
