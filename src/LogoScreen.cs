/*
 * Shows one logo image that fades in, holds and fades out, then closes the screen. A click closes
 * it at once.
 */
using UnityEngine;

public class LogoScreen : BaseGameScreen
{
    public LogoScreen()
    {
        mPrefabId = "Prefabs/GUI/Screens/LogoScreen";
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens)
    {
        base.SetData(_data, _screens);
        mScreenData = new GameScreenData();
        // Forwards "number" from the incoming data, if present, to the next screen.
        mScreenData.TryAddData("number", Data.TryGetData<int>("number"));
    }

    public void Start()
    {
        base.Start();

        mPanel = mCurrentObject.GetComponent<GuiPanel>();
        
        string logoName = Data.TryGetData<string>("logoName");

        string logoPath = "GUI/LogoScreen/";
        Texture logo = null;
        
        // This logo has art for each aspect ratio. For example, 1920x1080 gives 1.78 and uses
        // 16-9, 960x640 gives 1.5 and uses 3-2, and 1024x768 gives 1.33 and uses 4-3.
        if(logoName == "Zalrizo" )
        {
            float aspect = (float)Screen.width/Screen.height;

            if(aspect > 1.7)
            {
                logoPath += "16-9/";
            }
            else if(aspect < 1.7 && aspect >= 1.5f)
            {
                logoPath += "3-2/";
            }
            else if(aspect < 1.5f)
            {
                logoPath += "4-3/";
            }

            logo = Resources.Load(logoPath+logoName) as Texture;

            // Screen size is divided by Core.YRate, so the panel covers the whole screen centred
            // on its origin in GUI units.
            int width = (int)(Screen.width/Core.YRate);
            int height = (int)(Screen.height/Core.YRate);

            mPanel.mGuiRect = new Rect(-width/2, -height/2, width, height);
        }
        else
        {
            logo = Resources.Load(logoPath+logoName) as Texture;
        }

        mPanel.mTexture = logo;
        // Alpha starts at zero so that the START state fades the logo in.
        mPanel.mColor.a = 0f;
    }

    // Update is called once per frame
    public void Update()
    {
        base.Update();

        // START raises alpha by deltaTime, so the fade-in takes about one second. MIDDLE waits
        // mPictureTime seconds of wall-clock time. END fades out the same way and closes the
        // screen.
        switch (mCurState)
        {
            case State.START:
                mPanel.mColor.a += Time.deltaTime;
                if (mPanel.mColor.a >= 1f)
                {
                    mPanel.mColor.a = 1f;
                    mCurState = State.MIDDLE;
                    // The hold end time uses the system clock, so it is not affected by
                    // Time.timeScale.
                    mHoldEndTime = System.DateTime.Now.AddSeconds(mPictureTime);
                }
                break;
            case State.MIDDLE:
                if (System.DateTime.Now > mHoldEndTime)
                    mCurState = State.END;
                break;
            case State.END:
                mPanel.mColor.a -= Time.deltaTime;
                if (mPanel.mColor.a <= 0f)
                {
                    mPanel.mColor.a = 0f;
                    CloseScreen();
                }
                break;
        }
    }

    public override bool OnClick(string _buttonId)
    {
        CloseScreen();
        return true;
    }

    private enum State
    {
        START,
        MIDDLE,
        END
    }

    private const double mPictureTime = 1d;
    private GuiPanel mPanel;
    private System.DateTime mHoldEndTime;
    private State mCurState;
}
