/*
 * Two end-to-end play tests. The first clicks through both start-up logos into the main menu. The
 * second kicks the ravel in a level and stops it so the level resets it, then kicks again and
 * catches to finish the level and check the saved result.
 */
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
        // The callback runs as a scene whose name begins with level_ loads, so the kitten's clips
        // and the ravel's thread exist before the level starts.
        OnLoad("level_", () =>
        {
            kitten = Anim(mLevel.mKitten.gameObject, "sleep", "wake:2");
            Cat(mLevel.mKitten.gameObject, AchievementManager.CatPosition.GAME, null,
                Clip("sleep", AnimationManager.State.IDLE), Clip("wake", AnimationManager.State.ON_TRIGGER_ENTER));
            mLevel.mRavel.mThread = new GameObject("thread");
        });
        ToLevels();
        ToLevel();
        Kick();
        Assert.True(mLevel.mRavel.IsKicked);
        Assert.Equal(1, mLevel.mManager.UsedRavels);

        Frame();
        // Zeroing the velocity brings the ravel to rest. The next frames treat that as a lost
        // kick: the ravel returns to its start point and its thread is hidden.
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
        // Two kicks were used before the catch, so the saved record for episode 0, level 0 counts
        // two ravels.
        Assert.Equal(2, ProfileManager.Instance.GetCurProfile().GetDoneLevels(0)[0].mRavelsCount);
    }
}
