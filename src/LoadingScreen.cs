/*
 * Shows a loading screen while the LevelManager from the incoming data loads a level. It passes
 * that manager to LoadingRenderer, keeps its object alive across scene loads and closes once
 * loading stops.
 */
using UnityEngine;

using Object = UnityEngine.Object;

public class LoadingScreen : BaseGameScreen
{
    public LoadingScreen()
    {
        mPrefabId = "Prefabs/GUI/Screens/LoadingScreen";
    }

    // Use this for initialization
    public void Start()
    {
        base.Start();
        InitData();

        mLoadingRenderer = mCurrentObject.GetComponent<LoadingRenderer>();
        mLoadingRenderer.SetLevelManager(mLevelManager);

        DontDestroyOnLoad(mCurrentObject);
    }

    public override void SetData(GameScreenData _data, GameObject[] _screens)
    {
        base.SetData(_data, _screens);

        // The incoming data is copied, and scene_id is passed on as well.
        mScreenData = new GameScreenData(_data);
        mScreenData.AddData("scene_id", Data.TryGetData<string>("scene_id"));
    }

    public void Update()
    {
        base.Update();

        // Checked every frame, so the screen closes on the first frame after loading finishes.
        if(!mLevelManager.IsInLoadProgress())
        {
            CloseScreen();
        }
    }

    private void InitData()
    {
        mLevelManager = Data.TryGetData<LevelManager>("level_manager");
    }

    private LevelManager mLevelManager;
    private LoadingRenderer mLoadingRenderer;
}
