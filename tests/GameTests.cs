using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

// The stand-ins are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test a job of DESIGN.md, driven through the example's scenes and commands.</summary>
public class GameTests
{
    readonly string prefs = Path.GetTempFileName();

    /// <summary>A new run of the game on a device whose storage holds the given totals.</summary>
    void Start(string stored = "")
    {
        if (stored != null) File.WriteAllText(prefs, stored);
        GameJudgeScript.MyHitCount = GameJudgeScript.EnemyHitCount = GameStartScript.WinCount = GameStartScript.LoseCount = 0;
        GameStartScript.Password = "";
        GameStartScript.isPassword = false;
        PhotonNetwork.Disconnect();
        PhotonNetwork.Rooms.Clear();
        PhotonNetwork.Sent.Clear();
        AudioSource.Log.Clear();
        CrossPlatformInputManager.SetAxis("Horizontal", 0);
        CrossPlatformInputManager.SetAxis("Vertical", 0);
        Time.timeScale = 1;
        Host.Start(prefs);
    }

    static void Run(params string[] lines)
    {
        foreach (var line in lines) Assert.Equal("", Host.Run(line));
    }

    static GameObject Find(string name) => GameObject.Find(name);
    static Transform Mine => Host.Fighters().Single(f => f.GetComponent<PhotonView>().isMine).transform;
    static GameObject Shot => Engine.Objects.SingleOrDefault(o => o.name == "AttackEffect");
    static string Text(string name) => Find(name).GetComponent<Text>().text;
    static int Heard(string clip) => AudioSource.Log.Count(n => n == clip);

    /// <summary>A random match against the other player, past the countdown, this fighter on the ground.</summary>
    void Battle()
    {
        Start();
        Run("click GameStart", "wait 0.1", "other join", "wait 2.5");
        AudioSource.Log.Clear();
    }

    void End(int mine, int enemy)
    {
        GameJudgeScript.MyHitCount = mine;
        GameJudgeScript.EnemyHitCount = enemy;
        SceneManager.LoadScene("EndScene");
        Run("wait 0.05");
    }

    [Fact]
    public void T1_TitleTrackPlaysAndStoredTotalsShow()
    {
        Start("WinCount=2\nLoseCount=3");
        Assert.Matches("^TitleBGM[123]$", AudioSource.Log.Single());
        Assert.Equal(("2", "3"), (Text("WinCountText"), Text("LoseCountText")));
    }

    [Fact]
    public void T2_HowToPlayShowsScrollViewAndBackHidesIt()
    {
        Start();
        Run("click HowToPlay");
        Assert.NotNull(Find("ScrollView"));
        Run("click Back");
        Assert.Null(Find("ScrollView"));
    }

    [Fact]
    public void T3_GameStartPlaysYesAndMatchesAtRandom()
    {
        Start();
        Run("click GameStart", "wait 0.1");
        Assert.Equal("BattleScene", Engine.Scene);
        Assert.Equal(1, Heard("YesSound"));
        Assert.Equal(false, PhotonNetwork.room.Options.customRoomProperties["isLock"]);
    }

    [Fact]
    public void T4_PrivateMatchNeedsAName()
    {
        Start();
        Run("click FriendStartWindowOpen", "click FriendStart", "wait 0.1");
        Assert.Equal("TitleScene", Engine.Scene);
        Assert.NotNull(Find("WarningText"));
        Run("click FriendStartWindowClose");
        Assert.Null(Find("Panel"));
        Run("click FriendStartWindowOpen");
        Assert.Null(Find("WarningText"));
        Run("type room1", "click FriendStart", "wait 0.1");
        Assert.Equal(("BattleScene", "room1"), (Engine.Scene, PhotonNetwork.room.Name));
    }

    [Fact]
    public void B1_PrivateJoinsTheNamedRoomOrCreatesItLocked()
    {
        Start();
        Run("other room secret locked", "click FriendStartWindowOpen", "type secret", "click FriendStart", "wait 0.1");
        Assert.Equal(("secret", 2), (PhotonNetwork.room.Name, PhotonNetwork.room.PlayerCount));
        Start();
        Run("click FriendStartWindowOpen", "type mine", "click FriendStart", "wait 0.1");
        var options = PhotonNetwork.room.Options;
        Assert.Equal(("mine", 2, (object)true), (PhotonNetwork.room.Name, (int)options.MaxPlayers, options.customRoomProperties["isLock"]));
        Assert.Contains("isLock", options.customRoomPropertiesForLobby);
    }

    [Fact]
    public void B1_RandomJoinsAnOpenRoomNeverALockedOne()
    {
        Start();
        Run("other room secret locked", "click GameStart", "wait 0.1");
        Assert.NotEqual("secret", PhotonNetwork.room.Name);
        Assert.Equal(1, PhotonNetwork.room.PlayerCount);
        Run("click ByeBye", "other room open1 open", "wait 0.1", "click GameStart", "wait 0.1");
        Assert.Equal(("open1", 2), (PhotonNetwork.room.Name, PhotonNetwork.room.PlayerCount));
    }

    [Fact]
    public void B2_FighterSpawnsAndFallsWithTheMarkerOnItOnly()
    {
        Start();
        Run("click GameStart", "wait 1");
        Assert.Contains(Mine.position.x, new[] { -2f, -1f, 0f, 1f });
        Assert.Equal(1, Mine.position.y, 2);
        Run("other fighter 3", "wait 0.1");
        var marker = Engine.Objects.Single(o => o.name == "Itsyou" && o.activeInHierarchy);
        Assert.Same(Mine, marker.transform.parent);
    }

    [Fact]
    public void B3_TwoPlayersStartTheCountdownOnce()
    {
        Start();
        Run("click GameStart", "wait 0.1");
        Assert.Equal("1", Text("HowMany"));
        Run("other join", "wait 0.05");
        Assert.Equal(0, Time.timeScale);
        Assert.NotNull(Find("Ready"));
        Assert.False(Find("HowMany").GetComponent<Text>().enabled || Find("HowManyCha").GetComponent<Text>().enabled);
        Assert.Null(Find("ByeByeButton"));
        Run("wait 1");
        Assert.Equal((null, 1f), (Find("Ready"), Time.timeScale));
        Assert.NotNull(Find("Go"));
        Run("wait 1");
        Assert.Null(Find("Go"));
        Run("wait 1");
        Assert.Equal((null, 1f), (Find("Ready"), Time.timeScale));
    }

    [Fact]
    public void B4_ByeByeLeavesForTheTitleAndForgetsTheName()
    {
        Start();
        Run("click FriendStartWindowOpen", "type r", "click FriendStart", "wait 0.1", "click ByeBye", "wait 0.05");
        Assert.Equal("TitleScene", Engine.Scene);
        Assert.Equal((ClientState.Disconnected, false, ""), (PhotonNetwork.connectionStateDetailed, GameStartScript.isPassword, GameStartScript.Password));
        Assert.Empty(PhotonNetwork.Rooms);
    }

    [Fact]
    public void B5_LabelFollowsTheConnectionState()
    {
        Start();
        Run("click GameStart", "wait 0.02");
        var seen = Enumerable.Range(0, 4).Select(_ => { Engine.Frame(); return GUILayout.Labels.Single(); }).ToArray();
        Assert.Equal(new[] { "ConnectingToMasterserver", "JoinedLobby", "Joining", "Joined" }, seen);
        Run("lost", "wait 0.02");
        Assert.Equal("Disconnected", GUILayout.Labels.Single());
    }

    [Fact]
    public void B6_OtherLeavingWinsAndLosingTheConnectionLoses()
    {
        Battle();
        Run("other leave", "wait 0.1");
        Assert.NotNull(Find("YouWin"));
        Run("click TryAgaing", "wait 0.2", "lost", "wait 0.1");
        Assert.NotNull(Find("YouLose"));
    }

    [Fact]
    public void F1_StickMovesAndTurnsTheFighterButNotWhileCrouchedOrAttacking()
    {
        Battle();
        var x = Mine.position.x;
        Run("axis Horizontal 1", "wait 0.5");
        Assert.Equal(x + 4, Mine.position.x, 2);
        Assert.Equal(1, Heard("MaxRunSound"));
        Run("axis Horizontal -1", "wait 0.25");
        Assert.Equal(x + 2, Mine.position.x, 2);
        Assert.Equal(-1, Mine.right.x, 2);
        Run("axis Horizontal 0", "axis Vertical -1", "wait 0.05", "axis Horizontal -1", "wait 0.25");
        Assert.Equal(x + 2, Mine.position.x, 2);
        Run("axis Vertical 0", "press Fire2", "wait 0.25");
        Assert.InRange(Mine.position.x, x + 1.8, x + 2.01);
    }

    [Fact]
    public void F2_OneJumpUntilLandingAndCrouchEndsWhenTheStickRises()
    {
        Battle();
        var x = Mine.position.x;
        Run("axis Vertical 1", "axis Horizontal 1", "wait 0.25");
        Assert.InRange(Mine.position.x - x, 1.7, 1.8);
        Assert.True(Mine.position.y > 2);
        Run("axis Horizontal 0", "axis Vertical 0", "wait 2");
        Assert.Equal((1, 1), (Heard("JumpSound"), Heard("LandingSound")));
        Assert.Equal(1, Mine.position.y, 2);
        Run("axis Vertical 1", "wait 0.05");
        Assert.Equal(2, Heard("JumpSound"));
        Run("axis Vertical -1", "wait 2", "axis Horizontal 1", "wait 0.25");
        Assert.InRange(Mine.position.x - x, 1.7, 1.8);
        Run("axis Vertical 0", "wait 0.25");
        Assert.InRange(Mine.position.x - x, 3.6, 3.7);
    }

    [Fact]
    public void F3_MarkerStaysUprightWhileFacingLeft()
    {
        Battle();
        Run("axis Horizontal -1", "wait 0.1");
        var marker = Engine.Objects.Single(o => o.name == "Itsyou" && o.activeInHierarchy).transform;
        Assert.Equal(-1, Mine.right.x, 2);
        Assert.Equal(1, marker.right.x, 2);
    }

    [Fact]
    public void P1_ProjectileSpawnsAheadFliesAndRechargesOverTenSeconds()
    {
        Battle();
        Run("axis Horizontal -1", "wait 0.05", "axis Horizontal 0");
        var at = Mine.position;
        Run("press Fire1", "wait 0.02", "release Fire1");
        Assert.Equal(at.x - 1, Shot.transform.position.x, 2);
        Assert.Equal(at.y + 1, Shot.transform.position.y, 2);
        Assert.Equal(-1, Shot.transform.right.x, 2);
        Run("wait 0.5");
        Assert.InRange(Shot.transform.position.x, at.x - 5.2, at.x - 4.9);
        Assert.InRange(Find("TechBar").GetComponent<Image>().fillAmount, 0.04, 0.06);
        Run("wait 1.4");
        Assert.NotNull(Shot);
        Run("wait 0.15");
        Assert.Null(Shot);
        Run("press Fire1", "wait 0.02");
        Assert.Null(Shot);
        Run("wait 8.1");
        Assert.Equal(1, Find("TechBar").GetComponent<Image>().fillAmount, 2);
        Run("press Fire1", "wait 0.02");
        Assert.NotNull(Shot);
    }

    [Fact]
    public void P2_OwnProjectileScoresAndTheOthersCopyDoesNot()
    {
        Battle();
        Run($"other fighter {Mine.position.x + 2.5}", "wait 0.5", "other shoot", "wait 1");
        Assert.Equal(0, GameJudgeScript.MyHitCount);
        Run("wait 1.5", "press Fire1", "wait 0.5");
        Assert.Equal((1, 1), (GameJudgeScript.MyHitCount, Heard("SkillAttackSound")));
        Assert.Equal("SendFunc(1)", PhotonNetwork.Sent.Single());
        Assert.Null(Shot);
    }

    [Fact]
    public void M1_HitBoxOnlyWhileHeldThenOneSecondCooldown()
    {
        Battle();
        var box = Mine.children.Single(c => c.gameObject.name == "RedHitBox").GetComponent<BoxCollider2D>();
        Run($"other fighter {Mine.position.x + 1.4}", "wait 0.5", "press Fire2", "wait 0.1");
        Assert.True(box.enabled);
        Assert.Equal((1, 1, "SendFunc(1)"), (GameJudgeScript.MyHitCount, Heard("NormalSound"), PhotonNetwork.Sent.Single()));
        Assert.NotNull(Find("Effect"));
        Run("wait 0.5");
        Assert.Null(Find("Effect"));
        Run("release Fire2", "wait 0.1");
        Assert.False(box.enabled);
        Assert.InRange(Find("NormalBar").GetComponent<Image>().fillAmount, 0.05, 0.15);
        Run("press Fire2", "wait 0.1");
        Assert.False(box.enabled);
        Run("release Fire2", "wait 1", "press Fire2", "wait 0.1");
        Assert.Equal((true, 2), (box.enabled, GameJudgeScript.MyHitCount));
    }

    [Fact]
    public void H1_TheOthersTotalOverwritesEnemyHitCount()
    {
        Battle();
        Run("other fighter 4", "other hit 3", "wait 0.05");
        Assert.Equal((3, 1), (GameJudgeScript.EnemyHitCount, Heard("NormalSound")));
        Run("other shoot", "other hit 4 shot", "wait 0.05");
        Assert.Equal((4, 1), (GameJudgeScript.EnemyHitCount, Heard("SkillAttackSound")));
        Assert.Null(Shot);
    }

    [Fact]
    public void J1_ScoresShowBattleTrackPlaysEndingTrackOnceAtFour()
    {
        Start();
        Time.timeScale = 0;
        Run("click GameStart", "wait 0.1");
        Assert.Equal((1f, 1), (Time.timeScale, Heard("BattleBGM")));
        Run("other join", "wait 2", "other fighter 4", "other hit 3", "wait 0.05");
        GameJudgeScript.MyHitCount = 2;
        Run("wait 0.02");
        Assert.Equal(("2", "3", 0), (Text("MyHitCountText"), Text("EnemyHitCountText"), Heard("EndingBGM")));
        Run("other hit 4", "wait 0.5", "other hit 4", "wait 0.5");
        Assert.Equal(1, Heard("EndingBGM"));
    }

    [Fact]
    public void J2_FiveWithALeadEndsTheMatchATieGoesOn()
    {
        Battle();
        GameJudgeScript.MyHitCount = GameJudgeScript.EnemyHitCount = 5;
        Run("wait 2");
        Assert.Equal(("BattleScene", 1f), (Engine.Scene, Time.timeScale));
        Run("other fighter 4", "other hit 6", "wait 0.05");
        Assert.Equal(("BattleScene", 0f), (Engine.Scene, Time.timeScale));
        Run("wait 1");
        Assert.NotNull(Find("YouLose"));
    }

    [Fact]
    public void E1_ResultIsShownStoredAtOnceAndCountsReset()
    {
        Start();
        End(3, 1);
        Assert.Equal((true, 1, "WinCount=1"), (Find("YouWin") != null, Heard("WinBGM"), File.ReadAllText(prefs).Trim()));
        Assert.Equal((0, 0, ClientState.Disconnected), (GameJudgeScript.MyHitCount, GameJudgeScript.EnemyHitCount, PhotonNetwork.connectionStateDetailed));
        End(1, 3);
        Assert.Equal((true, 1), (Find("YouLose") != null, Heard("LoseBGM")));
        End(2, 2);
        Assert.Equal((null, null), (Find("YouWin"), Find("YouLose")));
        Assert.Equal("WinCount=1\nLoseCount=1", File.ReadAllText(prefs).Trim().Replace("\r", ""));
    }

    [Fact]
    public void E2_TotalsSurviveARestart()
    {
        Start();
        End(5, 0);
        Start(null);
        Assert.Equal("1", Text("WinCountText"));
        End(5, 0);
        Start(null);
        Assert.Equal("2", Text("WinCountText"));
    }

    [Fact]
    public void E3_TryAgainKeepsTheNameGameOverClearsIt()
    {
        Start();
        Run("click FriendStartWindowOpen", "type r9", "click FriendStart", "wait 0.1");
        End(5, 0);
        Run("click TryAgaing", "wait 0.1");
        Assert.Equal(("BattleScene", "r9"), (Engine.Scene, PhotonNetwork.room.Name));
        End(5, 0);
        Run("click GameOver", "wait 0.05", "click GameStart", "wait 0.1");
        Assert.Equal(false, PhotonNetwork.room.Options.customRoomProperties["isLock"]);
        Assert.False(GameStartScript.isPassword);
    }
}
