/*
 * Drives the game end to end through text commands and checks what each one leaves behind. Every
 * test first calls Start, which clears the shared static counters, network rooms, sent calls,
 * sound log and input axes, and only then starts Host on a temporary prefs file. Commands then go
 * one at a time to Host.Run. The test reads results back from scene objects, UI texts and fills,
 * the AudioSource log, PhotonNetwork.Sent and the prefs file. Battle and End are shortcuts into a
 * running match and into the result scene.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;
using Xunit;

// The stand-ins are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>One test for each thing the game does, driven through the example's scenes and commands.</summary>
public class GameTests
{
    /// <summary>
    /// Each test instance gets its own temporary file, so stored totals from one test never reach
    /// another unless a test restarts with Start(null).
    /// </summary>
    readonly string prefs = Path.GetTempFileName();

    /// <summary>A new run of the game; null keeps what the device stored.</summary>
    void Start(string stored = "")
    {
        // Null skips the write, so the file keeps whatever the last run saved; the default empty
        // string wipes it.
        if (stored != null) File.WriteAllText(prefs, stored);
        // These counters are static and outlive a test, so each run starts them from zero before
        // Host.Start reads the prefs.
        GameJudgeScript.MyHitCount = GameJudgeScript.EnemyHitCount = GameStartScript.WinCount = GameStartScript.LoseCount = 0;
        GameStartScript.isPassword = false;
        PhotonNetwork.Disconnect();
        PhotonNetwork.Rooms.Clear();
        PhotonNetwork.Sent.Clear();
        AudioSource.Log.Clear();
        CrossPlatformInputManager.SetAxis("Horizontal", 0);
        CrossPlatformInputManager.SetAxis("Vertical", 0);
        // Host.Start comes last so the game starts against the state reset above.
        Host.Start(prefs);
    }

    static void Run(params string[] lines)
    {
        // Host.Run answers with an empty string on success, so any other reply fails the test at
        // the command that caused it.
        foreach (var line in lines) Assert.Equal("", Host.Run(line));
    }

    static GameObject Find(string name) => GameObject.Find(name);
    /// <summary>
    /// Single throws unless exactly one fighter has a PhotonView that is mine, which catches a
    /// duplicate local spawn.
    /// </summary>
    static Transform Mine => Host.Fighters().Single(f => f.GetComponent<PhotonView>().isMine).transform;
    static float X => Mine.position.x;
    /// <summary>
    /// Null when no projectile exists; SingleOrDefault throws if two are alive at once.
    /// </summary>
    static GameObject Shot => Engine.Objects.SingleOrDefault(o => o.name == "AttackEffect");
    static string Text(string name) => Find(name).GetComponent<Text>().text;
    static float Fill(string name) => Find(name).GetComponent<Image>().fillAmount;
    static int Heard(string clip) => AudioSource.Log.Count(n => n == clip);
    static Room Room => PhotonNetwork.room;

    /// <summary>A random match against the other player, past the countdown, this fighter on the ground.</summary>
    void Battle()
    {
        Start();
        // The 2.5 seconds cover the one-second Ready and the one-second Go shown after the second
        // player joins, plus time to land.
        Run("click GameStart", "wait 0.1", "other join", "wait 2.5");
        // Clearing the log here lets later sound counts include only what the battle itself
        // played.
        AudioSource.Log.Clear();
    }

    static void End(int mine, int enemy)
    {
        // The counts are set directly rather than scored, so the result scene judges exactly these
        // numbers.
        GameJudgeScript.MyHitCount = mine;
        GameJudgeScript.EnemyHitCount = enemy;
        SceneManager.LoadScene("EndScene");
        // The short wait lets the loaded scene run its start-up before the test reads it.
        Run("wait 0.05");
    }

    [Fact]
    public void TitleTrackAndStoredTotals()
    {
        Start("WinCount=2\nLoseCount=3");
        // The title track is picked from three, so any one of them passes, but only one may play.
        Assert.Matches("^TitleBGM[123]$", AudioSource.Log.Single());
        Assert.Equal(("2", "3"), (Text("WinCountText"), Text("LoseCountText")));
    }

    [Fact]
    public void HowToPlayAndBack()
    {
        Start();
        Run("click HowToPlay");
        Assert.NotNull(Find("ScrollView"));
        Run("click Back");
        Assert.Null(Find("ScrollView"));
    }

    [Fact]
    public void GameStartMatchesAtRandom()
    {
        Start();
        Run("click GameStart", "wait 0.1");
        // A random match keeps isLock false, which is what keeps it joinable by other random
        // players.
        Assert.Equal(("BattleScene", 1, false), (Engine.Scene, Heard("YesSound"), Room.Options.customRoomProperties["isLock"]));
    }

    [Fact]
    public void PrivateMatchNeedsAName()
    {
        Start();
        // An empty name leaves the game on the title and shows the warning.
        Run("click FriendStartWindowOpen", "click FriendStart", "wait 0.1");
        Assert.Equal("TitleScene", Engine.Scene);
        Assert.NotNull(Find("WarningText"));
        // Closing and reopening the window must hide the warning again.
        Run("click FriendStartWindowClose", "click FriendStartWindowOpen");
        Assert.Null(Find("WarningText"));
        Run("type room1", "click FriendStart", "wait 0.1");
        Assert.Equal("room1", Room.Name);
    }

    [Fact]
    public void PrivateJoinsOrCreatesLockedRandomNeverJoinsLocked()
    {
        Start();
        // A locked room exists, yet GameStart skips it and creates a new one, so the count is 1.
        Run("other room secret locked", "click GameStart", "wait 0.1");
        Assert.Equal((1, false), (Room.PlayerCount, Room.Options.customRoomProperties["isLock"]));
        // Typing the locked room's name joins it, making two players.
        Run("click ByeBye", "wait 0.05", "click FriendStartWindowOpen", "type secret", "click FriendStart", "wait 0.1");
        Assert.Equal(("secret", 2), (Room.Name, Room.PlayerCount));
        Start();
        Run("click FriendStartWindowOpen", "type mine", "click FriendStart", "wait 0.1");
        // A named room that does not exist yet is created locked, with room for two.
        Assert.Equal(("mine", 2, (object)true), (Room.Name, (int)Room.Options.MaxPlayers, Room.Options.customRoomProperties["isLock"]));
        // Once an open room exists, GameStart joins it instead of creating one.
        Run("click ByeBye", "other room open1 open", "wait 0.05", "click GameStart", "wait 0.1");
        Assert.Equal(("open1", 2), (Room.Name, Room.PlayerCount));
    }

    [Fact]
    public void FighterSpawnsWithTheMarkerOnItOnly()
    {
        Start();
        Run("click GameStart", "wait 1", "other fighter 3", "wait 0.1");
        // The spawn x must be a whole number from -2 to 1, at height 1.
        Assert.Equal((true, 1f), (X >= -2 && X <= 1 && X % 1 == 0, Mine.position.y), Near);
        Assert.Same(Mine, Engine.Objects.Single(o => o.name == "Itsyou" && o.activeInHierarchy).transform.parent);
    }

    [Fact]
    public void CountdownWhenTheRoomHoldsTwo()
    {
        Start();
        Run("click GameStart", "wait 0.1");
        Assert.Equal("1", Text("HowMany"));
        Run("other join", "wait 0.05");
        // When the second player joins, time freezes, the player count hides and the leave button
        // goes.
        Assert.Equal((0f, false, null), (Time.timeScale, Find("HowMany").GetComponent<Text>().enabled, Find("ByeByeButton")));
        Assert.NotNull(Find("Ready"));
        Run("wait 1");
        Assert.Equal((1f, null), (Time.timeScale, Find("Ready")));
        Assert.NotNull(Find("Go"));
        Run("wait 1");
        Assert.Null(Find("Go"));
    }

    [Fact]
    public void ByeByeBackToTitle()
    {
        Start();
        Run("click FriendStartWindowOpen", "type r", "click FriendStart", "wait 0.1", "click ByeBye", "wait 0.05");
        Assert.Equal(("TitleScene", ClientState.Disconnected, false, 0), (Engine.Scene, PhotonNetwork.connectionStateDetailed, GameStartScript.isPassword, PhotonNetwork.Rooms.Count));
    }

    [Fact]
    public void LabelShowsTheConnectionState()
    {
        Start();
        Run("click GameStart", "wait 0.02");
        // Select is lazy, so each Engine.Frame runs while Assert.Equal walks the sequence, giving
        // one label per frame.
        var seen = Enumerable.Range(0, 4).Select(_ => { Engine.Frame(); return GUILayout.Labels.Single(); });
        Assert.Equal(new[] { "ConnectingToMasterserver", "JoinedLobby", "Joining", "Joined" }, seen);
        // Losing the connection changes the label to Disconnected.
        Run("lost", "wait 0.02");
        Assert.Equal("Disconnected", GUILayout.Labels.Single());
    }

    [Fact]
    public void OtherLeavingWinsConnectionFailingLoses()
    {
        Battle();
        Run("other leave", "wait 0.1");
        Assert.NotNull(Find("YouWin"));
        // After the retry, a lost connection counts as a defeat.
        Run("click TryAgaing", "wait 0.2", "lost", "wait 0.1");
        Assert.NotNull(Find("YouLose"));
    }

    [Fact]
    public void MoveAndTurnButNotCrouchedOrAttacking()
    {
        Battle();
        var x = X;
        Run("axis Horizontal 1", "wait 0.5");
        // Half a second at full right moves 4 units, 8 per second, and plays the run sound once.
        Assert.Equal((x + 4, 1), (X, Heard("MaxRunSound")), Near);
        Run("axis Horizontal -1", "wait 0.25");
        // A quarter second back left returns 2 units and turns the fighter to face left.
        Assert.Equal((x + 2, -1f), (X, Mine.right.x), Near);
        // Holding the stick down crouches, so the left input that follows must not move the
        // fighter.
        Run("axis Horizontal 0", "axis Vertical -1", "wait 0.05", "axis Horizontal -1", "wait 0.25");
        Run("axis Vertical 0", "press Fire2", "wait 0.25");
        // Holding Fire2 also blocks movement, so x stays at x + 2 to two decimal places.
        Assert.Equal(x + 2, X, 2);
    }

    [Fact]
    public void OneJumpUntilLandingCrouchEndsWhenTheStickRises()
    {
        Battle();
        var x = X;
        Run("axis Vertical 1", "axis Horizontal 1", "wait 0.25", "axis Vertical 0", "axis Horizontal 0");
        // A quarter second of running during the jump covers 1.7 to 1.8 units, less than the 2 on
        // the ground.
        Assert.InRange(X - x, 1.7, 1.8);
        Run("wait 2");
        Assert.Equal((1, 1, 1f), (Heard("JumpSound"), Heard("LandingSound"), Mine.position.y), Near);
        // After a short tap up, holding down keeps the fighter crouched after landing, so the
        // right input does not move it.
        Run("axis Vertical 1", "wait 0.05", "axis Vertical -1", "wait 2", "axis Horizontal 1", "wait 0.25");
        // Only one more jump sound plays, and x is still the 1.77 reached by the first jump.
        Assert.Equal((2, x + 1.77f), (Heard("JumpSound"), X), Near);
        Run("axis Vertical 0", "wait 0.25");
        // Letting the stick up ends the crouch, and the same input moves it again, to 3.6 to 3.7
        // in all.
        Assert.InRange(X - x, 3.6, 3.7);
    }

    [Fact]
    public void MarkerUprightWhileFacingLeft()
    {
        Battle();
        Run("axis Horizontal -1", "wait 0.1");
        // The fighter faces left, but the marker's right axis stays at +1, so its text is not
        // mirrored.
        Assert.Equal((-1f, 1f), (Mine.right.x, Engine.Objects.Single(o => o.name == "Itsyou").transform.right.x), Near);
    }

    [Fact]
    public void ProjectileAheadFliesAndRechargesOverTenSeconds()
    {
        Battle();
        Run("axis Horizontal -1", "wait 0.05", "axis Horizontal 0");
        var at = Mine.position;
        Run("press Fire1", "wait 0.02", "release Fire1");
        // The shot appears one unit ahead in the facing direction and one unit up, pointing the
        // same way.
        Assert.Equal((at.x - 1, at.y + 1, -1f), (Shot.transform.position.x, Shot.transform.position.y, Shot.transform.right.x), Near);
        Run("wait 0.5");
        // By about 0.52 s the shot has flown 4 more units, and the bar reads 0.05, about 0.52 of
        // ten seconds.
        Assert.Equal((at.x - 5, 0.05f), (Shot.transform.position.x, Fill("TechBar")), Near);
        Run("wait 1.4");
        // At about 1.9 s the shot still exists; by 2.1 s it has gone, and pressing again does not
        // fire while the bar is low.
        Assert.NotNull(Shot);
        Run("wait 0.15", "press Fire1", "wait 0.02");
        Assert.Null(Shot);
        // At about 10.2 s the bar is full, and the same press fires again.
        Run("wait 8.1", "press Fire1", "wait 0.02");
        Assert.Equal(1, Fill("TechBar"), 2);
        Assert.NotNull(Shot);
    }

    [Fact]
    public void OwnProjectileScoresTheOthersCopyDoesNot()
    {
        Battle();
        // The other player's shot, seen as a copy here, does not raise this side's score.
        Run($"other fighter {X + 2.5}", "wait 0.5", "other shoot", "wait 1");
        Assert.Equal(0, GameJudgeScript.MyHitCount);
        Run("wait 1.5", "press Fire1", "wait 0.5");
        // This side's own shot scores one, sends SendFunc(1) once and is removed on the hit.
        Assert.Equal((1, 1, "SendFunc(1)", null), (GameJudgeScript.MyHitCount, Heard("SkillAttackSound"), PhotonNetwork.Sent.Single(), Shot));
        Assert.NotNull(Find("Effect"));
    }

    [Fact]
    public void HitBoxWhileHeldThenCooldown()
    {
        Battle();
        var box = Mine.children.Single(c => c.gameObject.name == "RedHitBox").GetComponent<BoxCollider2D>();
        // The other fighter stands 1.4 units away, inside the reach of this fighter's hit box.
        Run($"other fighter {X + 1.4}", "wait 0.5", "press Fire2", "wait 0.1");
        // The other fighter's copy of the hit box stays off.
        Assert.Equal((true, 1, 1, "SendFunc(1)", 1), (box.enabled, GameJudgeScript.MyHitCount, Heard("NormalSound"), PhotonNetwork.Sent.Single(),
            Engine.Objects.Count(o => o.GetComponent<BoxCollider2D>()?.enabled == true && o.name == "RedHitBox")));
        Assert.NotNull(Find("Effect"));
        Run("wait 0.5", "release Fire2", "wait 0.1");
        // Releasing turns the box off and removes the effect; 0.1 s later the bar reads 0.08.
        Assert.Equal((null, false, 0.08f), (Find("Effect"), box.enabled, Fill("NormalBar")), Near);
        Run("press Fire2", "wait 0.1");
        // Pressing again before the bar refills leaves the box off.
        Assert.False(box.enabled);
        Run("release Fire2", "wait 1", "press Fire2", "wait 0.1");
        // After a second of refill, the press works again and scores a second hit.
        Assert.Equal((true, 2), (box.enabled, GameJudgeScript.MyHitCount));
    }

    [Fact]
    public void TheirTotalSetsEnemyHitCount()
    {
        Battle();
        // The other side sends its total, and that total replaces EnemyHitCount rather than adding
        // to it.
        Run("other fighter 4", "other hit 3", "wait 0.05");
        Assert.Equal((3, 1), (GameJudgeScript.EnemyHitCount, Heard("NormalSound")));
        // A hit by their shot plays the skill sound and removes the local copy of the shot.
        Run("other shoot", "other hit 4 shot", "wait 0.05");
        Assert.Equal((4, 1, null), (GameJudgeScript.EnemyHitCount, Heard("SkillAttackSound"), Shot));
    }

    [Fact]
    public void ScoresShowBattleTrackEndingTrackOnceAtFour()
    {
        Start();
        // Time is frozen beforehand to show that entering the battle restores it and plays its
        // track once.
        Time.timeScale = 0;
        Run("click GameStart", "wait 0.1");
        Assert.Equal((1f, 1), (Time.timeScale, Heard("BattleBGM")));
        GameJudgeScript.MyHitCount = 2;
        // The score set before the countdown still shows on the score text.
        Run("other join", "wait 2", "other fighter 4", "other hit 3", "wait 0.05");
        Assert.Equal(("2", "3", 0), (Text("MyHitCountText"), Text("EnemyHitCountText"), Heard("EndingBGM")));
        Run("other hit 4", "wait 0.5", "other hit 4", "wait 0.5");
        // Reaching four plays the ending track once, and a repeated total of four does not play it
        // again.
        Assert.Equal(1, Heard("EndingBGM"));
    }

    [Fact]
    public void FiveWithALeadEndsATieGoesOn()
    {
        Battle();
        // Five each is a tie, so the match goes on with time running.
        GameJudgeScript.MyHitCount = GameJudgeScript.EnemyHitCount = 5;
        Run("wait 2");
        Assert.Equal(("BattleScene", 1f), (Engine.Scene, Time.timeScale));
        // Six against five ends it: time stops at once, and a second later the result shows.
        Run("other fighter 4", "other hit 6", "wait 0.05");
        Assert.Equal(("BattleScene", 0f), (Engine.Scene, Time.timeScale));
        Run("wait 1");
        Assert.NotNull(Find("YouLose"));
    }

    [Fact]
    public void ResultShownStoredAtOnceCountsReset()
    {
        Start();
        End(3, 1);
        // A win is written to prefs as soon as the result appears, the score resets and the
        // connection closes.
        Assert.Equal((true, 1, "WinCount=1", 0, ClientState.Disconnected), (Find("YouWin") != null, Heard("WinBGM"), File.ReadAllText(prefs).Trim(), GameJudgeScript.MyHitCount, PhotonNetwork.connectionStateDetailed));
        End(1, 3);
        Assert.Equal((true, 1), (Find("YouLose") != null, Heard("LoseBGM")));
        End(2, 2);
        // A tie shows neither result and stores nothing, so only one win and one loss remain
        // saved.
        Assert.Equal((null, null, "WinCount=1\nLoseCount=1"), (Find("YouWin"), Find("YouLose"), File.ReadAllText(prefs).Trim()));
    }

    [Fact]
    public void TotalsSurviveARestart()
    {
        Start();
        End(5, 0);
        // Keeping the file across a restart lets a second win make the total 2.
        Start(null);
        End(5, 0);
        Start(null);
        Assert.Equal("2", Text("WinCountText"));
    }

    [Fact]
    public void TryAgainKeepsTheNameGameOverClearsIt()
    {
        Start();
        Run("click FriendStartWindowOpen", "type r9", "click FriendStart", "wait 0.1");
        End(5, 0);
        // Try again returns to the same named room.
        Run("click TryAgaing", "wait 0.1");
        Assert.Equal("r9", Room.Name);
        End(5, 0);
        // Game over clears the name, so the next GameStart makes an unlocked random room.
        Run("click GameOver", "wait 0.05", "click GameStart", "wait 0.1");
        Assert.Equal(false, Room.Options.customRoomProperties["isLock"]);
    }

    /// <summary>Equal, floats to two places.</summary>
    static bool Near<T>(T a, T b) where T : System.Runtime.CompilerServices.ITuple =>
        Enumerable.Range(0, a.Length).All(i => a[i] is float f ? System.Math.Abs(f - (float)b[i]) < 0.01 : Equals(a[i], b[i]));
}
