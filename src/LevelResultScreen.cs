/*
 * Shows one level's results. SetData reads the level, ravel count, time, bonuses, score, record
 * flag and level and star totals from the incoming data. Start fills the labels and finds the
 * star, progress and record panels. Update counts the score up over about two seconds, widening
 * the progress bar and revealing each star as its threshold is passed, then shows the new-record
 * panel if set. On the first Update the screen also checks whether every level is done or
 * perfected and shows a one-time message.
 */
using System;
using UnityEngine;

public class LevelResultScreen : BaseGameScreen {

    public LevelResultScreen() {
        mPrefabId = "Prefabs/GUI/Screens/LevelResult";
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens) {
        base.SetData(_data, _screens);

        mScreenData = new GameScreenData();

        // Each value comes through TryGetData from the previous screen's data.
        mCurLevel     =   Data.TryGetData<string>(   "curLevel"   );

        mRavelsCount  =   Data.TryGetData<int>(   "ravelsCount"   );
        mLevelTime       =   Data.TryGetData<TimeSpan>(  "time"       );

        mBallScore    =   Data.TryGetData<int>(  "ballBonus"   );
        mTimeScore    =   Data.TryGetData<int>(  "timeBonus"   );

        mCurScore     =    Data.TryGetData<int>(  "score"       );

        mNewRecord    =    Data.TryGetData<bool>(  "newRecord"  );

        mLevelsCount  =    Data.TryGetData<int>(  "levelsCount"  );
        mStarsCount     =    Data.TryGetData<int>(  "starsCount"     );
    }

    public void Start() {
        base.Start();
        
        // Half the score per second, so the count-up lasts about two seconds.
        mSpeed =  mCurScore / 2.0f;

        GuiNumbers[]    _labels   =   mCurrentObject.GetComponentsInChildren< GuiNumbers >();

        foreach(    var   _l   in    _labels    ) {
          switch (    _l.name    ) {
            
            case   "ballResult"        :    _l.mText = "" + mRavelsCount;    break;
            case   "levelNumber"       :    _l.mText = mCurLevel;            break;

            case   "resultScore"       :    mScore = _l;                     break;

            // The label's own text is the format: {0} whole minutes, {1} seconds within the
            // minute, {2} total seconds; e.g. 125 seconds gives 2, 5 and 125.
            case   "resultTime"        :    _l.mText =  string.Format(  _l.mText, (int)mLevelTime.TotalMinutes,  mLevelTime.Seconds,  (int)mLevelTime.TotalSeconds   );      break;
            case   "ballScore"         :    _l.mText = "" + mBallScore;      break;
            case   "timeScore"         :    _l.mText = "" + mTimeScore;      break;
            
            default:
              break;
          }
          
          // Every numbers label is resized, including ones not matched above.
          _l.Resize();
        }

        GuiPanel[]    _panels   =   mCurrentObject.GetComponentsInChildren<GuiPanel>();

        foreach(    var   _p   in    _panels    ) {
          switch (    _p.name    ) {            
            case   "star1"    :    mStarPanel1  =    _p;          break;
            case   "star2"    :    mStarPanel2  =    _p;          break;
            case   "star3"    :    mStarPanel3  =    _p;          break;
            case   "Progress"   :    mProgressPanel  =   _p;       break;

            case   "newRecord"   :     mNewRecordPanel = _p;    break;

            default:
              break;
          }
        }

        // Bar widths: the three star segments cover 0 to 108, 118 to 226 and 236 to 346, with a
        // gap of ten between them.
        mMaxProgress =  346;

        mStar1ProgressBegin  =  0;      mStar1ProgressEnd  =   108;
        mStar2ProgressBegin  =  118;    mStar2ProgressEnd  =   226;
        mStar3ProgressBegin  =  236;    mStar3ProgressEnd  =   mMaxProgress;

        // The bar's cap is scaled to the score rounded down to hundreds over the third star
        // threshold; e.g. a score of 1550 with a threshold of 3000 gives 15 / 30, capping the bar
        // at 173. Scores at or above the threshold keep the full 346.
        mMaxProgress *= (   mCurScore >= Core.mStarScores3     ?    1.0f     :     (Mathf.Floor(mCurScore / 100.0f)   /   (Core.mStarScores3 / 100.0f))   );

        // Stars and the record panel start hidden; Update activates them as the count passes each
        // threshold.
        mStarPanel1.gameObject.active = false;
        mStarPanel2.gameObject.active = false;
        mStarPanel3.gameObject.active = false;

        mNewRecordPanel.gameObject.active = false;

        mOkDialog = mCurrentObject.GetComponentInChildren<OkDialog>();

        mNeedCheck = true;

        mGameManager = FindObjectOfType( typeof(GameManager) ) as GameManager;

        if( mGameManager == null) {
            Debug.LogError( "No GameManager in level" );
            return;
        }
    }

    public void Update() {
        base.Update();

        if (   mNeedCheck   ) {
            mNeedCheck = false;

            // Perfect means the star total equals three per level; e.g. 20 levels need 60 stars.
            if (  !ProfileManager.Instance.PerfectWasDone  &&   mStarsCount == (mLevelsCount * 3)   ) {
                ProfileManager.Instance.GameDone();
                ProfileManager.Instance.PerfectDone();

                mOkDialog.SetData("You have perfected every level! There are more levels coming soon, so keep an eye out for them!");
                mOkDialog.SetActive(true);
            }
            
            if (  !ProfileManager.Instance.GameWasDone  &&   ProfileManager.Instance.GetCurProfile().GetDoneLevelsCount() >= mLevelsCount   ) {
                ProfileManager.Instance.GameDone();
                
                mOkDialog.SetData("You have completed all the available levels! Why not revisit them and try to get three stars in each one?");
                mOkDialog.SetActive(true);
            }
        }        

        // ScoresSound is started whenever none is playing, so it keeps sounding for as long as the
        // count-up runs.
        if (  mCurScore  >  0.0f  ) {
            
            if (  !SoundSystem.Instance.IsPlaying("ScoresSound")  ) {
                SoundSystem.Instance.PlaySound("ScoresSound");
            }
            
            float   _s   =   mSpeed * Time.deltaTime;

            if (   mCurScore - _s  <  0.0f  ) {
                _s = mCurScore;
            }

            mFinalScore +=   _s;
            mCurScore      -=   _s        ;

            // The last step lands on the whole score, so float drift can't leave it under a star.
            if (   mCurScore  <=  0.0f  ) {
                mFinalScore = Data.TryGetData<int>(  "score"  );
            }

            mScore.mText = Mathf.RoundToInt(mFinalScore).ToString();
            mScore.Resize();

            // The width is interpolated inside the segment of the next star; e.g. halfway between
            // the first and second thresholds gives 118 + 0.5 * 108 = 172. At or above the third
            // threshold no branch applies and the width stays as it was.
            if (      mFinalScore < Core.mStarScores1  ) {
                mProgressPanel.mGuiRect.width = mFinalScore / Core.mStarScores1  *   (mStar1ProgressEnd - mStar1ProgressBegin);
            }
            else if (   mFinalScore >= Core.mStarScores1   &&   mFinalScore < Core.mStarScores2           ) {
                mProgressPanel.mGuiRect.width = mStar2ProgressBegin  +   (mFinalScore - Core.mStarScores1)    /    (Core.mStarScores2 - Core.mStarScores1)   *   (mStar2ProgressEnd - mStar2ProgressBegin);
            }
            else if (   mFinalScore >= Core.mStarScores2   &&   mFinalScore < Core.mStarScores3           ) {
                mProgressPanel.mGuiRect.width = mStar3ProgressBegin  +   (mFinalScore - Core.mStarScores2)    /    (Core.mStarScores3 - Core.mStarScores2)   *   (mStar3ProgressEnd - mStar3ProgressBegin);
            }
            
            // Caps the width at the limit computed in Start from the final score.
            if(  mProgressPanel.mGuiRect.width  > mMaxProgress   ) {
                mProgressPanel.mGuiRect.width = mMaxProgress;    
            }

            // Each star is activated once, with its sound and animation, the first frame the count
            // reaches its threshold; the active check keeps them from replaying.
            bool _state = mFinalScore >= Core.mStarScores1;
            if (   _state  &&  !mStarPanel1.gameObject.active  ) {
                SoundSystem.Instance.PlaySound("Star", false);
                mStarPanel1.gameObject.active = _state;
                mStarPanel1.gameObject.animation.Play();
            }
            
            _state = mFinalScore >= Core.mStarScores2;
            if (  _state  &&  !mStarPanel2.gameObject.active  ) {
                SoundSystem.Instance.PlaySound("Star", false);
                mStarPanel2.gameObject.active = _state;
                mStarPanel2.gameObject.animation.Play();
            }

            _state = mFinalScore >= Core.mStarScores3;
            if (  _state  &&  !mStarPanel3.gameObject.active  ) {
                SoundSystem.Instance.PlaySound("Star", false);
                mStarPanel3.gameObject.active = _state;
                mStarPanel3.gameObject.animation.Play();
            }
        }
        else {
            // The record panel and its sound appear only after the count-up has finished.
            if (  mNewRecord   &&   !mNewRecordPanel.gameObject.active   ) {
                mNewRecordPanel.gameObject.active = true;
                SoundSystem.Instance.PlaySound("HiScores");
            }
        }
    }

    /// <summary>
    /// Every button sets both replay and levels, so the next screen finds both keys whichever exit
    /// was taken.
    /// </summary>
    public override bool OnClick(string _buttonId) {
        switch (_buttonId) {

            case "next":    // continue
                mScreenData.AddData<bool>( "replay",  false );
                mScreenData.AddData<bool>( "levels",  false );
                CloseScreen();
                break;

            case "replay":    // restart
                mScreenData.AddData<bool>(  "replay",  true  );
                mScreenData.AddData<bool>( "levels",  false );  
                // Replay also tells the GameManager and its listeners to replay before closing.
                if( mGameManager != null ) {
                    mGameManager.BroadcastMessage( "OnLevelReplay", SendMessageOptions.DontRequireReceiver);
                    mGameManager.Replay();
                }
                CloseScreen();
                break;

            case "levelsSelect":    // levels select
                mScreenData.AddData<bool>( "replay",  false );
                mScreenData.AddData<bool>( "levels",  true );
                CloseScreen();
                break;
            
            default:
            return false;
        }

        return true;
    }

    

    // Gui Data
    private  GuiNumbers    mScore;

    private  float     mFinalScore            ;

    private  float     mCurScore              ;
    private  float     mSpeed                 ;

    private  int       mRavelsCount           ;

    private  string    mCurLevel              ;

    private  int       mTimeScore             ;
    private  int       mBallScore             ;

    private  bool      mNewRecord             ;

    private  TimeSpan  mLevelTime             ;

    private  GuiPanel  mProgressPanel         ;

    private  GuiPanel  mStarPanel1            ;
    private  GuiPanel  mStarPanel2            ;
    private  GuiPanel  mStarPanel3            ;

    private  GuiPanel  mNewRecordPanel  ;

    private  OkDialog  mOkDialog              ;


    /// <summary>
    /// Progress bar limits in GUI width units, set in Start.
    /// </summary>
    private  float    mMaxProgress         ;
    private  float    mStar1ProgressBegin  ;
    private  float    mStar1ProgressEnd    ;
    private  float    mStar2ProgressBegin  ;
    private  float    mStar2ProgressEnd    ;
    private  float    mStar3ProgressBegin  ;
    private  float    mStar3ProgressEnd    ;

    private  int      mLevelsCount  ;
    private  int      mStarsCount    ;

    /// <summary>
    /// Set in Start so the completion checks run only on the first Update.
    /// </summary>
    private  bool     mNeedCheck   ;

    private GameManager   mGameManager  ;
}
