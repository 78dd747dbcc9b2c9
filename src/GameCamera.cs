/*
 * Moves the camera to follow the ravel inside a rectangular zone and calls mOnLossRavel when the
 * kicked ravel leaves the view. SetData supplies the ravel, the start position and the zone. Reset
 * puts the camera back at the start and recomputes the view planes and the floor point it tracks,
 * and every move through SetPos does the same. Init, called from Core, only adjusts the camera
 * height for the aspect ratio.
 */
using UnityEngine;

public class GameCamera : MonoBehaviour
{
    public delegate void OnLossRavel();
    /// <summary>
    /// Raised at most once between Reset calls.
    /// </summary>
    public OnLossRavel mOnLossRavel = null;

    private Camera    mCamera             = null;
    private Ravel     mRavel              = null;
    private Vector3   mStartPos           = Vector3.zero;
    private Rect      mFloatZone;
    /// <summary>
    /// Recomputed only in Reset and SetPos, so Update's visibility test uses the camera's last
    /// position.
    /// </summary>
    private Plane[]   mFrustumPlanes      = null;
    /// <summary>
    /// Floor point under the screen centre; following compares the ravel position against it.
    /// </summary>
    private Vector3   mLookPoint          = Vector3.zero;
    private bool      mRavelLosted        = false;
    private HideEffect mHideEffect        = null;
    private CameraMover mMover            = null;

    /// <summary>
    /// SmoothDamp smoothing time in seconds; mVelocity carries the damping speed between frames.
    /// </summary>
    private float mSmoothTime = 0.1f;
    private Vector3 mVelocity = Vector3.zero;

    /// <summary>
    /// A CameraMover is optional and null-checked before each use.
    /// </summary>
    public void Awake()
    {
        DontDestroyOnLoad(gameObject);
        mCamera = gameObject.GetComponentInChildren<Camera>();
        mHideEffect = GetComponentInChildren<HideEffect>();
        mMover = GetComponentInChildren<CameraMover>();
    }

    public void Update()
    {
        if (mRavel == null) { return; }
        // No following or loss check happens until a ravel is set and it has been kicked or
        // caught.
        if (!mRavel.IsKicked && !mRavel.IsCatched)  { return; }

        // A zero-size zone turns following off, but the loss check below still runs.
        if (mFloatZone.width != 0.0f || mFloatZone.height != 0.0f)
        {
            Vector3 cur_pos = transform.position;
            Vector3 pos = mRavel.transform.position;

            if (pos.x > mLookPoint.x)
            {
                cur_pos.x = pos.x;
            }
            else if (pos.x < mLookPoint.x)
            {
                cur_pos.x = pos.x;
            }
            if (pos.z < mLookPoint.z)
            {
                cur_pos.z = pos.z;
            }
            else if (pos.z > mLookPoint.z)
            {
                cur_pos.z = pos.z;
            }

            // Keeps x between the zone's x and x + width.
            cur_pos.x = cur_pos.x > mFloatZone.x + mFloatZone.width ? mFloatZone.x + mFloatZone.width : cur_pos.x;
            cur_pos.x = cur_pos.x < mFloatZone.x ? mFloatZone.x : cur_pos.x;

            cur_pos.z = cur_pos.z < mFloatZone.y + mFloatZone.height ? mFloatZone.y + mFloatZone.height : cur_pos.z;
            cur_pos.z = cur_pos.z > mFloatZone.y ? mFloatZone.y : cur_pos.z;

            SetPos(cur_pos);
        }

        // Loss is only detected while the ravel is kicked; mRavelLosted blocks repeat calls.
        if (mRavel.IsKicked && !GeometryUtility.TestPlanesAABB(mFrustumPlanes, mRavel.collider.bounds) && !mRavelLosted)
        {
            mRavelLosted = true;
            if (mOnLossRavel != null)
            {
                mOnLossRavel();
            }
        }
    }

    public void Init()
    {
        // Aspects narrower than 3:2, e.g. 4:3 at about 1.33, raise the camera to local height
        // 25.5; wider screens keep the scene value.
        if (mCamera.aspect < 1.5f)
        {
            Vector3 pos = mCamera.gameObject.transform.localPosition;
            pos.y = 25.5f;
            mCamera.gameObject.transform.localPosition = pos;
        }
    }

    /// <summary>
    /// A null ravel is logged and the previous values are kept. Call this before Reset, because
    /// Reset moves the camera to mStartPos.
    /// </summary>
    public void SetData(Ravel _ravel, Vector3 _startPos, Rect _floatZone)
    {
        if (_ravel == null)
        {
            Debug.LogError("Try to set null ravel to GameCamera");
            return;
        }
        mRavel              = _ravel;
        mStartPos           = _startPos;
        mFloatZone          = _floatZone;
    }

    public void Reset()
    {
        mRavelLosted        = false;
        transform.position  = mStartPos;
        mFrustumPlanes      = GeometryUtility.CalculateFrustumPlanes(mCamera);
        InitLookPoint();
        mHideEffect.HideBegin();

        if (mMover != null)
        {
            mMover.Reset();
        }
    }

    /// <summary>
    /// SmoothDamp covers only part of the distance per call, so Update moves the camera gradually,
    /// refreshing the frustum and look point after each step.
    /// </summary>
    private void SetPos(Vector3 _newPos)
    {
        if (transform.position == _newPos)
        {
            return;
        }

        Vector3 newPos = Vector3.SmoothDamp(transform.position, _newPos, ref mVelocity, mSmoothTime);
        transform.position = newPos;
        mFrustumPlanes = GeometryUtility.CalculateFrustumPlanes(mCamera);
        InitLookPoint();

        if (mMover != null)
        {
            mMover.Reset();
        }
    }

    /// <summary>
    /// Casts a ray through the viewport centre up to 1024 units and takes the first hit in the
    /// array that is on the Floor layer; with no floor hit, mLookPoint keeps its previous value.
    /// </summary>
    private void InitLookPoint()
    {
        Ray ray = mCamera.ViewportPointToRay(new Vector3(0.5f, 0.5f, 0));
        RaycastHit[] hits = Physics.RaycastAll(ray, 1024.0f);

        foreach (RaycastHit raycast in hits)
        {
            if (raycast.collider.gameObject.layer == LayerMask.NameToLayer("Floor"))
            {
                mLookPoint = raycast.point;
                break;
            }
        }
    }
}
