/*
 * Exposes natively linked functions, imported from the player binary itself through the
 * "__Internal" library name, as static C# methods that pass each call straight through.
 */
using UnityEngine;
using System.Runtime.InteropServices;

public class CrystalSlimlineManager : MonoBehaviour
{
	/// <summary>
	/// "__Internal" resolves these symbols from code statically linked into the same executable
	/// rather than from a separate library file.
	/// </summary>
	[DllImport ("__Internal")]
	private static extern void closeCrystalSession();

	[DllImport ("__Internal")]
	private static extern void deactivateCrystalUI();

	[DllImport ("__Internal")]
	private static extern bool isCrystalUIActive();

	[DllImport ("__Internal")]
	private static extern void activateCrystalUI();

	public static void ActivateCrystalUI()
	{
		activateCrystalUI();
	}
	
	public static void DeactivateCrystalUI()
	{
		deactivateCrystalUI();
	}

	public static bool IsCrystallUIActive()
	{
		return isCrystalUIActive();
	}

}
