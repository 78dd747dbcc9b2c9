/*
 * Pins the object's world position and/or rotation to the values read in Awake, reapplying them in
 * LateUpdate after other scripts have moved it.
 */
using UnityEngine;

public class Freezer : MonoBehaviour
{
    public bool mLockPos;
    public bool mLockRot;

    private Vector3 mPos;
    private Vector3 mRot;

    public void Awake()
    {
        mPos = transform.position;
        mRot = transform.eulerAngles;
    }

    public void LateUpdate()
    {
        if(mLockPos)
        {
            transform.position = mPos;
        }
        if(mLockRot)
        {
            transform.eulerAngles = mRot;
        }
    }
}
