using UnityEngine;

/// <summary>
/// Copies the target's world position every frame; destroys its own object at Start when no target
/// is set.
/// </summary>
public class ShadowProjection : MonoBehaviour 
{
	public Transform m_Target;

	// Use this for initialization
	void Start () 
	{
		if(m_Target == null)
		{
			Destroy(gameObject);
		}
	}
	
	// Update is called once per frame
	void Update () 
	{
		// Destroy waits for the end of the frame, and a target can go later.
		if(m_Target == null)
		{
			return;
		}
		transform.position = m_Target.position;
	}
}
