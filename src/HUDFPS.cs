using UnityEngine;
 
/// <summary>
/// Averages the per-frame FPS over updateInterval seconds and shows it coloured: red below 10,
/// yellow below 30, green otherwise.
/// </summary>
public class HUDFPS : MonoBehaviour
{
	private GuiLabel mCurLabel;
    public float updateInterval = 0.5f;
 
    private float	accum   = 0.0f; // FPS accumulated over the interval
    private int		frames  = 0; // Frames drawn over the interval
    private float	timeleft; // Left time for current interval
 
    // Use this for initialization
    void Start()
    {
        mCurLabel = this.GetComponent(typeof(GuiLabel)) as GuiLabel;
        if( mCurLabel == null)
        {
            Debug.Log("UtilityFramesPerSecond needs a GUIText component!");
            enabled = false;
            return;
        }
        timeleft = updateInterval;
    }
 
    // Update is called once per frame
    void Update()
    {
        timeleft -= Time.deltaTime;
        // A mean of per-frame rates, scaled by timeScale and zero while paused. Example: frames of
        // 0.02 s and 0.04 s give (50 + 25) / 2 = 37.5, not 33.3.
        accum += Time.timeScale/Time.deltaTime;
        ++frames;
 
        // Interval ended - update GUI text and start new interval
        if(timeleft <= 0.0)
        {
            float fps = accum/frames;
            // Rounded to a whole number.
            string format = System.String.Format("{0:F0}",fps);
            mCurLabel.mText = format;
             
            if(fps < 10)
            {
                mCurLabel.mTextStyle.normal.textColor = Color.red;
            }
            else if (fps < 30)
            {
                mCurLabel.mTextStyle.normal.textColor = Color.yellow;
            }
            else
            {
                mCurLabel.mTextStyle.normal.textColor = Color.green;
            }
            timeleft = updateInterval;
            accum = 0.0f;
            frames = 0;
        }
    }
}
