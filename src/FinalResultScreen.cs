/*
 * Shows the end-of-game result. SetData takes the total score from the current profile. Start
 * binds the score label, a label named ballResult and the next button from the prefab. Update then
 * counts the displayed score up from zero after a three-second wait. Pressing next passes the
 * profile score on as player_scores and closes the screen.
 */
using UnityEngine;

public class FinalResultScreen : BaseGameScreen {
    public    FinalResultScreen() {        
      mPrefabId   =   "Prefabs/GUI/Screens/FinalResult";
    }

    public   override   void        SetData(  GameScreenData _data,    GameObject[] _screens  ) {
      base.SetData(   _data    ,    _screens    );

      mScreenData   =    new    GameScreenData();

      // The counter counts up to the total score stored in the current profile.
      mCurScore = ProfileManager.Instance.GetCurProfile().CurScores;
    }

    public      void        Start() {
      base.Start   ();

      // Speed is a third of the total per second, so the count-up lasts about three seconds; e.g.
      // 900 points gives 300 per second.
      mSpeed =  mCurScore / 3.0f;

      GuiLabel[]    _labels   =   mCurrentObject.GetComponentsInChildren< GuiLabel >();

      foreach(    var   _l   in    _labels    ) {
        switch (    _l.name    ) {
          
          case   "ballResult"        :    mRavels    =   _l;    mRavels.mText = "100500";    break;
          case   "finalScore"         :    mScore      =   _l;    mScore.mText = Mathf.RoundToInt(mFinalScore).ToString();  break;
          default:
            break;
        }
      }     

      GuiButton[]    _buttons   =   mCurrentObject.GetComponentsInChildren< GuiButton >();

      foreach(    var   _b   in    _buttons    ) {
        switch (    _b.name    ) {          
          case   "next"        :    mNext =   _b;    break;
          default:
            break;
        }
      }
    }

    public   void     Update() {
      base.Update();

      // The count-up is held until the initial three-second delay has run down frame by frame.
      if ( mWaitTime > 0.0f ) {
        mWaitTime -= Time.deltaTime;
        return;
      }

      if (   mCurScore  >  0.0f  ) {

        float   _s    =    mSpeed * Time.deltaTime;

        // The last step is clipped to what remains, so the displayed total ends exactly on the
        // profile score instead of overshooting.
        if (   mCurScore - _s  <  0.0f  ) {
          _s = mCurScore;
        }

        mFinalScore +=   _s;
        mCurScore      -=   _s        ;

        mScore.mText = Mathf.RoundToInt(mFinalScore).ToString();

        // The next button is enabled only once the whole score has been counted.
        if (   mCurScore  <=   0.0f   ) {                    
            mNext.SetEnabled(true);          
        }
        
        mRavels.mText = "100500";
      }
    }

    public   override   bool   OnClick(   string   _buttonId   ) {
      switch (  _buttonId  ) {

        case   "next"   :    // continue
          // Passes CurScores read again from the profile, not the counted float value.
          mScreenData.AddData<   int  >( "player_scores",    ProfileManager.Instance.GetCurProfile().CurScores   );
          this.CloseScreen(    );
          break;
        
        default:
        return false;
      }
      return true;
    }

    private   float   mWaitTime  =  3.0f;

    // Data for gui
    private   GuiLabel    mScore  ;              // total score
    private   GuiLabel    mRavels  ;          // total ravels
    private   GuiButton   mNext     ;          // next level button

    private   float       mFinalScore  ;     // number
    private   float       mCurScore  ;         // current score
    private   float       mSpeed  ;               // speed of adding
}
