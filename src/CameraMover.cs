/*
 * Pans a camera over the floor by mouse drag. Reset, called from Awake, casts a ray from the
 * screen centre onto the Floor layer and records the look point plus the horizontal direction and
 * distance from it to the camera. A drag turns the previous and current mouse positions into floor
 * points and shifts the look point by their difference. MoveTo bounds that target by mFloatZone
 * and sets mNextCamPosition, which Update eases toward. Hold turns dragging off.
 */
using System;
using UnityEngine;

public class CameraMover : MonoBehaviour
{
    /// <summary>
    /// Horizontal unit vector from the look point toward the camera; together with mDistance it
    /// places the camera.
    /// </summary>
    public Vector3 mLookTo;
    public float mDistance;
    public float mSpeed = 3f;

    public Vector3 mNextCamPosition;
    public Vector3 mLookPoint;
    private Vector3? mMousePrevPos;
    private Camera mCamera;

    /// <summary>
    /// Rectangle on the x/z plane; a zero-sized rectangle turns MoveTo into a no-op.
    /// </summary>
    public Rect mFloatZone;
    private bool mHold;

    public void MoveTo(Vector3 _toPoint)
    {
        if(mFloatZone.width != 0 || mFloatZone.height != 0)
        {
            // Bring _toPoint in range
            Vector3 correctToPoint = _toPoint;
            // Clamps x into [x, x + width]; with x 0 and width 10, a value of 12 becomes 10 and −3
            // becomes 0.
            correctToPoint.x = correctToPoint.x > mFloatZone.x + mFloatZone.width ? mFloatZone.x + mFloatZone.width : correctToPoint.x;
            correctToPoint.x = correctToPoint.x < mFloatZone.x ? mFloatZone.x : correctToPoint.x;

            correctToPoint.z = correctToPoint.z < mFloatZone.y + mFloatZone.height ? mFloatZone.y + mFloatZone.height : correctToPoint.z;
            correctToPoint.z = correctToPoint.z > mFloatZone.y ? mFloatZone.y : correctToPoint.z;

            mLookPoint = correctToPoint;
            // Keeps the camera's current height.
            mLookPoint.y = transform.position.y;
            mNextCamPosition = mLookPoint + mLookTo * mDistance;

        }
    }

    public void SetData(Rect _floatZone)
    {
        mFloatZone = _floatZone;
    }

    public void Awake()
    {
        mCamera = GetComponentInChildren<Camera>();
        Reset();
    }

    public void Hold(bool _hold)
    {
        mHold = _hold;
        mMousePrevPos = null;
    }

    public void Reset()
    {
        Vector3? point = GetGroundCollision(new Vector2(Screen.width/2, Screen.height/2));
        // If the centre ray misses the floor, the earlier values are kept.
        if(!point.HasValue)
        {
            return;
        }

        mLookPoint = point.Value;
        mLookTo = transform.position - mLookPoint;
        // y is zeroed so that only the horizontal offset sets the direction and distance.
        mLookTo.y = 0;
        mDistance = mLookTo.magnitude;
        mLookTo.Normalize();

        mNextCamPosition = transform.position;
    }

    private void Update()
    {
        if(transform.position != mNextCamPosition)
        {
            // The lerp fraction is deltaTime times speed; at 60 fps and speed 3 this covers about
            // 5% of the remaining gap each frame.
            transform.position = Vector3.Lerp(transform.position, mNextCamPosition, Time.deltaTime * mSpeed);
            
            // Snaps to the target within about 0.03 units, the square root of 0.001, so the check
            // above eventually turns false.
            if((transform.position - mNextCamPosition).sqrMagnitude <= 0.001)
            {
                transform.position = mNextCamPosition;
            }
            
        }
    }

    private Vector3? GetGroundCollision(Vector2 _pos)
    {
        Ray ray = mCamera.ScreenPointToRay(_pos);
        RaycastHit[] rayCast = Physics.RaycastAll(ray);
        foreach (RaycastHit hit in rayCast) {
            // Returns the first Floor hit in the array; RaycastAll does not sort its results by
            // distance.
            if(hit.collider.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                return hit.point;
            }
        }

        return null;
    }

    private void OnGUI()
    {
        if(Event.current.type == EventType.mouseDown && Event.current.button == 0 && !mHold)
        {
            mMousePrevPos = Input.mousePosition;
            
        }

        if(Event.current.type == EventType.mouseUp && Event.current.button == 0)
        {
            // Release clears the start point even while held.
            mMousePrevPos = null;
        }

        if(Event.current.type == EventType.mouseDrag && Event.current.button == 0 && !mHold)
        {
            if(mMousePrevPos != null)
            {
                Vector3? pCurPos = GetGroundCollision(Input.mousePosition);
                Vector3? pPrevPos = GetGroundCollision(mMousePrevPos.Value);
                if(pPrevPos != null && pCurPos != null)
                {
                    // For example, a previous floor point of (2,0,5) and a current one of (3,0,5)
                    // move the look point by −1 in x, so the floor follows the cursor.
                    MoveTo(mLookPoint + (pPrevPos.Value - pCurPos.Value));
                }

                // Updated even when a raycast missed, so the next drag step measures from here.
                mMousePrevPos = Input.mousePosition;
            }
        }
    }
}
