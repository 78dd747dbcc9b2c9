using System;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    [Fact]
    public void J01_StartUpShowsBothLogosThenLoadsTheMainMenu()
    {
        LogoScreen first = Current<LogoScreen>();
        Assert.NotNull(first);
        Click("Logo");
        RunUntil(() => CurrentScreen != first);
        // A click ends the first logo long before its fades would, and the second logo follows it.
        Assert.True(Time.time < 1f);
        Assert.NotNull(Current<LogoScreen>());
        RunUntil(() => Current<LoadingScreen>() != null);
        ToMainMenu();
        Assert.Equal("main_menu", Application.loadedLevelName);
        Assert.True(OnScreen("Play") && OnScreen("Options") && OnScreen("Credits"));
    }

    [Fact]
    public void J12_KickedRavelReachingTheKittenWinsAndALostOneResetsTheLevel()
    {
        // The level's kitten has a wake clip, and the ravel a thread.
        Animation kitten = null;
        Engine.SceneLoaded += _scene =>
        {
            if (!_scene.StartsWith("level_")) { return; }
            kitten = mLevel.mKitten.gameObject.AddComponent<Animation>();
            kitten.AddClip(new AnimationClip { length = 1f }, "sleep");
            kitten.AddClip(new AnimationClip { length = 2f }, "wake");
            mLevel.mKitten.gameObject.AddComponent<AnimationManager>().mAnimationDatas.AddRange(new[]
            {
                new AnimationManager.AnimationData { mId = "sleep", mState = AnimationManager.State.IDLE, mWeight = 1f },
                new AnimationManager.AnimationData { mId = "wake", mState = AnimationManager.State.ON_TRIGGER_ENTER, mWeight = 1f },
            });
            mLevel.mRavel.mThread = new GameObject("thread");
        };
        ToLevels();
        ToLevel();
        Kick();
        Assert.True(mLevel.mRavel.IsKicked);
        Assert.Equal(1, mLevel.mManager.UsedRavels);

        Frame();
        mLevel.mRavel.rigidbody.velocity = Vector3.zero;
        Frame(2);
        Assert.False(mLevel.mRavel.IsKicked);
        Assert.Equal(new Vector3(0f, 0.5f, 0f), mLevel.mRavel.transform.position);
        Assert.False(mLevel.mRavel.mThread.activeSelf);

        Kick();
        Assert.True(mLevel.mRavel.mThread.activeSelf);
        Catch();
        RunUntil(() => Current<LevelResultScreen>() != null);
        Assert.True(kitten["wake"].time >= kitten["wake"].length);
        Assert.Equal(2, ProfileManager.Instance.GetCurProfile().GetDoneLevels(0)[0].mRavelsCount);
    }
}
