/*
 * Sets the target material's texture tiling from this object's local scale times the weights, then
 * removes this component.
 */
using UnityEngine;

public class UvCorrection : MonoBehaviour 
{
	// Use this for initialization
	void Start () 
	{
		if( m_Target != null)
		{
			m_Target.material.mainTextureScale = new Vector2(transform.localScale.x*m_WeightX, transform.localScale.y*m_WeightY) ;
		}

		Destroy(this);
	}

	public MeshRenderer m_Target;
	public float m_WeightX = 1f;
	public float m_WeightY = 1f;

}
