/*
 * Turns taps on a collider into toggles of the Switchable on the same object. Each frame, unless
 * timeScale is 0.5 or less, every touch that began is raycast from the main camera against the
 * touch collider and then against the extra colliders.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

#pragma warning disable 108

[AddComponentMenu("Functionl Items/Switchable Items/Item Manager")]
[RequireComponent(typeof(Switchable))]
public class Switcher : MonoBehaviour
{
    public event Action mClicked;
    
    private Switchable mTargetObject = null;
    public Collider mTouchCollider = null;
    public List<Collider> mAdditionalCollider = null;
    
    public void Start() {
        mTargetObject = gameObject.GetComponent<Switchable>();
        if (mTouchCollider == null) {
            // Falls back to this object's own collider when none is assigned in the inspector.
            mTouchCollider = gameObject.collider;
        }
    }
    
    private void CheckTouch() {
        foreach (Touch t in Input.touches) {
            if (t.phase == TouchPhase.Began) {
                TouchDown(t.position);
            }
        }
    }
    
    private void TouchDown(Vector3 _position) {
        if (mTouchCollider == null) {
            return;
        }
        
        Ray screen_point = Camera.main.ScreenPointToRay(_position);
        // Stops at the first collider hit, so one touch toggles at most once even when several
        // colliders lie under it.
        if (CheckRayTouch(mTouchCollider, screen_point)) {
            return;
        }
        if (mAdditionalCollider != null) {
            foreach (Collider cur_collider in mAdditionalCollider) {
                if (CheckRayTouch(cur_collider, screen_point)) {
                    return;
                }
            }
        }
    }
    
    private bool CheckRayTouch(Collider _collider, Ray _ray) {
        RaycastHit hit;
        // Hits farther than 1000 units along the ray do not count.
        if (_collider.Raycast(_ray, out hit, 1000f)) {
            if (mClicked != null) {
                mClicked();
            }
            mTargetObject.Switch(!mTargetObject.mCurState);
            mTargetObject.PlayAnimation("Click");
            return true;
        }
        
        return false;
    }
    
    public void Update () {
        // At a timeScale of 0 or exactly 0.5, touches are ignored.
        if (Time.timeScale > 0.5f) {
            CheckTouch();
        }
    }
    
    public bool State() {
        if (mTargetObject == null) {
            return false;
        }
        return mTargetObject.mCurState;
    }
}
