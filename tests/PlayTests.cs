using System;
using UnityEngine;
using Xunit;

public class PlayTests : GameTest
{
    [Fact]
    public void J01_StartUpShowsBothLogosThenLoadsTheMainMenu()
    {
        Assert.NotNull(Current<LogoScreen>());
        RunUntil(() => Current<LoadingScreen>() != null);
        ToMainMenu();
        Assert.Equal("main_menu", Application.loadedLevelName);
        Assert.True(OnScreen("Play") && OnScreen("Options") && OnScreen("Credits"));
    }

    [Fact]
    public void J12_KickedRavelReachingTheKittenWinsAndALostOneResetsTheLevel()
    {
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

        Kick();
        Catch();
        RunUntil(() => Current<LevelResultScreen>() != null);
        Assert.Equal(2, ProfileManager.Instance.GetCurProfile().GetDoneLevels(0)[0].mRavelsCount);
    }
}
