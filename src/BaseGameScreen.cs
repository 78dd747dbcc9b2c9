/*
 * Screens build their GUI by instantiating a Resources prefab and pass results onward through a
 * string-keyed bag of values. SetData must run before Start: it stores the incoming data, creates
 * the prefab instance and hands this screen to each GuiElement found in it. Start then scans that
 * instance for elements with start and end animations. Closing plays the end animations, and
 * Update polls one tracked element each frame; once that element stops, Update calls every
 * registered done handler with mScreenData. The start and close phases share that one tracked
 * element.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

#pragma warning disable 108

public class GameScreenData {
    private readonly Dictionary<string, System.Object> mData = new Dictionary<string, System.Object>();

    public GameScreenData() {
    }

    /// <summary>
    /// Copies the entries into a new dictionary, so adding to either bag later does not affect the
    /// other. The stored objects themselves are shared.
    /// </summary>
    public GameScreenData(GameScreenData _data) {
        mData = new Dictionary<string, System.Object>(_data.mData);
    }

    /// <summary>
    /// Returns default(T) and logs on an empty id, a missing key or a value of another type. For
    /// example, an int 3 stored under "curEpisode" and read as string gives null.
    /// </summary>
    public T TryGetData<T>(string _id) {
        if (string.IsNullOrEmpty(_id)) {
            Debug.LogError("Try to get data with bad id");
            return default(T);
        }
        System.Object obj;
        if (!mData.TryGetValue(_id, out obj)) {
            Debug.LogWarning("Data not exist for id: " + _id);
            return default(T);
        }
        if (obj is T) {
            return (T)obj;
        }
        Debug.LogError("Try to get data for id: " + _id + " with bad type : " + typeof(T));
        return default(T);
    }

    /// <summary>
    /// Only the key is checked; T plays no part.
    /// </summary>
    public bool HasData<T>(string _id) {
        if (string.IsNullOrEmpty(_id)) {
            Debug.LogError("Try to get data with bad id");
            return false;
        }
        if (mData.ContainsKey(_id)) {
            return true;
        }
        return false;
    }

    /// <summary>
    /// Unlike AddData, this refuses to overwrite an existing key.
    /// </summary>
    public bool TryAddData<T>(string _id, T _data) {
        if (mData.ContainsKey(_id)) {
            Debug.LogError("Try to add data with already existing key : " + _id);
            return false;
        }
        return AddData(_id, _data);
    }
    
    public bool AddData<T>(string _id, T _data) {
        if (string.IsNullOrEmpty(_id)) {
            Debug.LogError("Try to add data with bad id");
            return false;
        }
        mData[_id] = _data;
        return true;
    }
}

public class BaseGameScreen : MonoBehaviour {
    public delegate void OnScreenDone(GameScreenData _screenData);

    protected string mPrefabId;
    
    protected UnityEngine.Object mCurrentPrefab;
    protected GameObject mCurrentObject;
    
    private GameScreenData mData = null;
    protected GameScreenData Data {
        get { return mData; }
    }

    protected GameScreenData mScreenData = null;

    protected List<GuiElement> mToCloseAnimation = null;
    protected List<GuiElement> mToStartAnimation = null;
    
    protected bool mAnimationClosePlaying = false;
    protected bool mAnimationStartPlaying = false;
    
    private OnScreenDone mOnScreenDone = null;
    private GuiElement mToAnimationCheck = null;
    
    public void Start() {
        mToCloseAnimation = new List<GuiElement>();
        mToStartAnimation = new List<GuiElement>();
        // mCurrentObject comes from SetData, so this needs SetData to have instantiated a prefab.
        GuiElement[] all_elements = mCurrentObject.GetComponentsInChildren<GuiElement>();
        foreach (GuiElement cur_elem in all_elements) {
            if (!string.IsNullOrEmpty(cur_elem.mEndAnimation)) {
                mToCloseAnimation.Add(cur_elem);
            }
            if (!string.IsNullOrEmpty(cur_elem.mStartAnimation)) {
                mToStartAnimation.Add(cur_elem);
            }
        }
        PlayStartAnimation();
    }
    
    public void Update() {
        if (mAnimationClosePlaying) {
            // With no tracked element, the phase ends on the next frame.
            if (mToAnimationCheck == null || !mToAnimationCheck.AnimationPlaying) {
                OnCloseAnimationDone();
            }
        }
        if (mAnimationStartPlaying) {
            if (mToAnimationCheck == null || !mToAnimationCheck.AnimationPlaying) {
                OnStartAnimationDone();
            }
        }
    }
    
    public virtual void OnStartAnimationDone() {
        mAnimationStartPlaying = false;
    }
    
    public virtual void OnCloseAnimationDone() {
        mAnimationClosePlaying = false;
        if (mOnScreenDone != null) {
            mOnScreenDone(mScreenData);
        }
    }
    
    public void ClearHandlers() {
        mOnScreenDone = null;
    }
    
    public void AddScreenDoneHandler(OnScreenDone _handler) {
        mOnScreenDone += _handler;
    }
    
    protected virtual void CloseScreen() {
        PlayCloseAnimation();
    }

    /// <summary>
    /// Each active element plays its end animation, but only the last active one in list order is
    /// tracked, so completion is judged by that element alone.
    /// </summary>
    private void PlayCloseAnimation() {
        mAnimationClosePlaying = true;
        mToAnimationCheck = null;
        foreach (GuiElement cur_elem in mToCloseAnimation) {
            if (cur_elem.gameObject.active){
                mToAnimationCheck = cur_elem;
                cur_elem.PlayAnimation(cur_elem.mEndAnimation);
            }
        }
    }
    
    /// <summary>
    /// Tracks the last active element that has a start animation. Update reports the start phase
    /// done when that element stops, or at once when there is none.
    /// </summary>
    private void PlayStartAnimation() {
        mAnimationStartPlaying = true;
        mToAnimationCheck = null;
        foreach (GuiElement cur_elem in mToStartAnimation) {
            if (cur_elem.gameObject.active){
                mToAnimationCheck = cur_elem;
            }
        }
    }
    
    /// <summary>
    /// Stores _data for Data even when no prefab id is set; _screens is not used here.
    /// </summary>
    public virtual void SetData(GameScreenData _data, GameObject[] _screens) {
        mData = _data;
        if (string.IsNullOrEmpty(mPrefabId)) {
            return;
        }
        mCurrentPrefab = Resources.Load(mPrefabId);
        mCurrentObject = Instantiate(mCurrentPrefab) as GameObject;
        GuiElement[] res = mCurrentObject.GetComponentsInChildren<GuiElement>();
        foreach (GuiElement cur_element in res) {
            cur_element.SetData(this);
        }
    }
    
    /// <summary>
    /// Destroys only the instance; the handlers and data stay set.
    /// </summary>
    public virtual void UninitScreen() {
        if (mCurrentObject != null) {
            Destroy(mCurrentObject);
        }
        mCurrentPrefab = null;
        mCurrentObject = null;
    }
    
    public virtual bool OnClick(string _buttonId) {
        return false;
    }
    
    public virtual bool OnClickBegin(string _buttonId) {
        return false;
    }
    
    public virtual void OnChecked(string _buttonId, bool _checked) {
        
    }
    
    public virtual void OnChecked(string _buttonId, int _index) {
        
    }
}
