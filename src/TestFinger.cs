using UnityEngine;

/// <summary>
/// Draws a two-point line from m_Ravel to m_Target, refreshed every frame.
/// </summary>
public class TestFinger : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
	}
	
	// Update is called once per frame
	void Update () 
	{
		m_lineRenderer.SetPosition(0, m_Ravel.position);
		m_lineRenderer.SetPosition(1, m_Target.position);
	}

	public Transform m_Target;
	public Transform m_Ravel;
	public LineRenderer m_lineRenderer;
}
