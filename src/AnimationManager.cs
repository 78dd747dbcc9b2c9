/*
 * Chooses and cross-fades animation clips for an object, grouped by state, using a weighted random
 * pick. Init must be called first. It finds the Animation component and groups the serialized
 * mAnimationDatas by state, sending play-on-click entries to FOR_CLICK. While doing so it sets
 * each clip's layer, blend mode and wrap mode. PlayAnimation(State) sets the state and plays a
 * picked clip. In IDLE, Update restarts an idle clip whenever the current one stops and, when
 * enabled, lays additive blend clips over it after a delay. After a touch it plays a click clip
 * instead. A touch on mTouchCollider also reports a push to AchievementManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class AnimationManager : MonoBehaviour
{
    /// <summary>
    /// Receives the mWithHeadRotation flag of each clip that PlayAnimation starts.
    /// </summary>
    public delegate void OnChangeAnimation(bool _headRotate);

    [Serializable]
    public class AnimationData
    {
        public string mId;

        public State mState;

        /// <summary>
        /// Used only against other candidates of the same group, as GenerateAnimation shows.
        /// </summary>
        public float mWeight;
        public float mCrossfadeLenght;
        /// <summary>
        /// Seconds IDLE waits after a blend clip ends before choosing another; it is read from the
        /// current idle clip.
        /// </summary>
        public float mBlendDelay;

        public bool mWithBlendAnimations;
        public bool mWithHeadRotation;
        /// <summary>
        /// When set, this clip is not picked twice in a row within its group.
        /// </summary>
        public bool mDontPlayTwice;
        /// <summary>
        /// Sends the clip to the FOR_CLICK group instead of its own state's group.
        /// </summary>
        public bool mPlayOnClick;
    }

    [Serializable]
    public enum State
    {
        NONE = 0,
        IDLE = 1,
        ON_TRIGGER_ENTER = 2,
        ON_TRIGGER_EXIT = 3,
        FOR_BLEND = 4,
        FOR_CLICK = 5,
    }

    public List<AnimationData> mAnimationDatas;

    private Animation mAnimation;

    /// <summary>
    /// Built by InitAnimations; FOR_CLICK always has a list, possibly empty, while other states
    /// have one only if some entry uses them.
    /// </summary>
    private Dictionary<State, List<AnimationData>> mAnimationDatasMap;

    private State mCurState;
    private AnimationData mCurAnimationData;
    /// <summary>
    /// Additive clip currently running over the idle clip; null between blends.
    /// </summary>
    private AnimationData mCurBlendAnimationData;

    /// <summary>
    /// Last pick of each group, used for mDontPlayTwice; the three groups are tracked separately.
    /// </summary>
    private string mLastBlendAnimationId;
    private string mLastClickAnimationId;
    private string mLastAnimationId;

    /// <summary>
    /// Time.time when the last blend ended; TouchDown sets it to 0 so the delay check passes on the
    /// next frame.
    /// </summary>
    private float mBlendAnimDoneTime;

    public Collider mTouchCollider;

    public AchievementManager.CatPosition mCatLocation;

    /// <summary>
    /// Set by a touch, so the next blend slot plays a click clip instead of a blend clip.
    /// </summary>
    private bool mClickAnimation;

    public OnChangeAnimation mOnChangeAnimation;

    public void Init()
    {
        mAnimation = GetComponentInChildren<Animation>();
        if(mAnimation == null)
        {
            Debug.LogError("No Animation component for object : " + name);
            // Returns before the map is built when there is no Animation component.
            return;
        }

        mAnimationDatasMap = new Dictionary<State, List<AnimationData>>();
        InitAnimations();
    }

    public void Update()
    {
        // Touches are ignored while the time scale is 0.5 or lower, for example 0 when paused.
        if(Time.timeScale > 0.5f && mTouchCollider != null)
        {
            CheckTouch();
        }

        // Nothing runs until PlayAnimation(State) has set a state.
        if(mCurState == State.NONE)
        {
            return;
        }

        // Only IDLE keeps itself going; the other states rely on their wrap modes.
        if(mCurAnimationData != null && mCurState == State.IDLE)
        {
            if(!mAnimation.IsPlaying(mCurAnimationData.mId))
            {
                // Picks a fresh idle clip whenever the current clip stops, for example after a
                // click clip that PlayAnimation made current has finished.
                PlayAnimation(mCurState);
            }

            if(mCurAnimationData.mWithBlendAnimations)
            {
                if(mCurBlendAnimationData == null)
                {
                    // For example, with mBlendDelay 3 and a blend that ended at 10 s, the next
                    // pick comes after 13 s.
                    if(Time.time - mBlendAnimDoneTime > mCurAnimationData.mBlendDelay)
                    {
                        if(!mClickAnimation)
                        {
                            mCurBlendAnimationData = GenerateAnimation(State.FOR_BLEND);     
                            if(mCurBlendAnimationData != null)
                            {
                                mAnimation.CrossFade(mCurBlendAnimationData.mId, mCurBlendAnimationData.mCrossfadeLenght);
                            }
                        }
                        else
                        {
                            mCurBlendAnimationData = GenerateAnimation(State.FOR_CLICK);
                            mClickAnimation = false;
                            // Playing through PlayAnimation makes the click clip current and fires
                            // mOnChangeAnimation; an empty FOR_CLICK group gives null, which
                            // PlayAnimation ignores.
                            PlayAnimation(mCurBlendAnimationData);
                        }
                    }
                }
                else
                {
                    // When the blend clip stops, records the time so that the delay starts
                    // counting again.
                    mCurBlendAnimationData = mAnimation.IsPlaying(mCurBlendAnimationData.mId) ? mCurBlendAnimationData : null;
                    if(mCurBlendAnimationData == null)
                    {
                        mBlendAnimDoneTime = Time.time;
                    }
                }
            }
        }
    }

    private void CheckTouch()
    {
        foreach(Touch curTouch in Input.touches)
        {
            if(curTouch.phase == TouchPhase.Began)
            {
                TouchDown(curTouch.position);
            }
        }
    }

    private void TouchDown(Vector3 _position)
    {
        if((mTouchCollider == null) || (Camera.main == null))
        {
            return;
        }
        Ray cameraRay = Camera.main.ScreenPointToRay(_position);
        RaycastHit hit = new RaycastHit();
        // A touch counts only if the ray from the main camera through the touch point hits this
        // collider within 1000 units.
        if(mTouchCollider.Raycast(cameraRay, out hit, 1000.0f))
        {
            AchievementManager.Instance.PushTheCat(mCatLocation);
            mBlendAnimDoneTime = 0;
            mClickAnimation = true;
        }
    }

    public void PlayAnimation(State _state)
    {
        mCurState = _state;
        // mCurState is set even when no clip is found, so Update still acts on the state.
        PlayAnimation(GenerateAnimation(_state));
    }

    public void PlayAnimation(AnimationData _animData)
    {
        // Null data from an empty group leaves the current clip playing.
        if(mAnimation == null || _animData == null)
        {
            return;
        }

        mCurAnimationData = _animData;

        if(mOnChangeAnimation != null)
        {
            mOnChangeAnimation(mCurAnimationData.mWithHeadRotation);
        }

        mAnimation.CrossFade(_animData.mId, _animData.mCrossfadeLenght);
    }

    /// <summary>
    /// Determines whether this instance is playing.
    /// </summary>
    /// <returns><c>true</c> if this instance is playing; otherwise, <c>false</c>.</returns>
    public bool IsPlaying()
    {
        if(mCurAnimationData == null)
        {
            return false;
        }

        AnimationState curAnimationState = mAnimation[mCurAnimationData.mId];
        return curAnimationState.time < curAnimationState.length;
    }

    private AnimationData GenerateAnimation(State _state)
    {
        List<AnimationData> stateAnimations;
        if(mAnimationDatasMap.TryGetValue(_state, out stateAnimations))
        {
            List<AnimationData> possibleAnims = new List<AnimationData>();

            foreach(AnimationData curAnimData in stateAnimations)
            {
                // Clips without mDontPlayTwice are always candidates; the others are excluded only
                // if they were the group's last pick.
                if(!curAnimData.mDontPlayTwice)
                {
                    possibleAnims.Add(curAnimData);
                }
                else if(_state == State.FOR_BLEND)
                {
                    if(curAnimData.mId != mLastBlendAnimationId)
                    {
                        possibleAnims.Add(curAnimData);
                    }
                }
                else if(_state == State.FOR_CLICK)
                {
                    if(curAnimData.mId != mLastClickAnimationId)
                    {
                        possibleAnims.Add(curAnimData);
                    }
                }
                else
                {
                    if(curAnimData.mId != mLastAnimationId)
                    {
                        possibleAnims.Add(curAnimData);
                    }
                }
            }

            // The leading 0 keeps Max from throwing on an empty candidate list.
            float maxWeigth = (new float[] { 0 }.Concat(possibleAnims.Select(anim => anim.mWeight))).Max();
            // The float Random.Range is inclusive at both ends. For example, with weights 1, 2 and
            // 4, a threshold of 3 leaves only the weight-4 clip, while 0.5 leaves all three, so
            // heavier clips win more often.
            float curWeight = UnityEngine.Random.Range(0, maxWeigth);
            List<AnimationData> heavyEnoughAnims = possibleAnims.Where(anim => anim.mWeight >= curWeight).ToList();

            if(heavyEnoughAnims.Count > 0)
            {
                // The integer Random.Range excludes its maximum, so the index is always in range.
                AnimationData anim = heavyEnoughAnims[(UnityEngine.Random.Range(0, heavyEnoughAnims.Count))];

                if(_state == State.FOR_BLEND)
                {
                    mLastBlendAnimationId = anim.mId;
                }
                else if(_state == State.FOR_CLICK)
                {
                    mLastClickAnimationId = anim.mId;
                }
                else
                {
                    mLastAnimationId = anim.mId;
                }
                return anim;
            }

            return null;
        }
        else
        {
            // Reached for states that no entry uses; FOR_CLICK never reaches this because
            // InitAnimations always adds it.
            Debug.LogError("Can't find animations for state : " + _state + " for object : " + name);
            return null;
        }


    }

    // for each state we generate list of animations
    private void InitAnimations()
    {
        // FOR_CLICK gets a list even when there are no click clips, so GenerateAnimation returns
        // null for it instead of logging an error.
        if(!mAnimationDatasMap.ContainsKey(State.FOR_CLICK))
        {
            mAnimationDatasMap.Add(State.FOR_CLICK, new List<AnimationData>());
        }

        foreach(AnimationData curAnimData in mAnimationDatas)
        {
            // The key is created before the clip check, so a state whose clips are all missing
            // still has an empty list.
            if(!mAnimationDatasMap.ContainsKey(curAnimData.mState))
            {
                mAnimationDatasMap.Add(curAnimData.mState, new List<AnimationData>());
            }

            if(mAnimation.GetClip(curAnimData.mId) == null)
            {
                Debug.LogError("There is no animations with id : " + curAnimData.mId + " for object " + name);
                continue;
            }

            AnimationState curAnimState = mAnimation[curAnimData.mId];
            // Blend clips go additive on layer 1, over the base clips on layer 0, so the base clips
            // can't take all the weight and they add motion on top of them.
            curAnimState.layer = curAnimData.mState == State.FOR_BLEND ? 1 : 0; // algo for Blend animation mixing
            curAnimState.blendMode = curAnimData.mState == State.FOR_BLEND ? AnimationBlendMode.Additive : curAnimState.blendMode;

            // Trigger clips hold their last frame; all other clips loop.
            if(curAnimData.mState == State.ON_TRIGGER_ENTER || curAnimData.mState == State.ON_TRIGGER_EXIT)
            {
                curAnimState.wrapMode = WrapMode.ClampForever;
            }
            else
            {
                curAnimState.wrapMode = WrapMode.Loop;
            }

            if(curAnimData.mPlayOnClick)
            {
                // Click clips go only into FOR_CLICK, but keep the layer and blend mode set from
                // their own state above.
                mAnimationDatasMap[State.FOR_CLICK].Add(curAnimData);
            }
            else
            {
                mAnimationDatasMap[curAnimData.mState].Add(curAnimData);
            }
        }
    }


}
