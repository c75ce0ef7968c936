// The host's part, standing in for the Unity editor's assets and the player's device: it builds the
// three scenes and three prefabs, starts at TitleScene, reads typed commands, plays the other
// player's device through the server stand-in and prints what the screen and speakers would show.
// Art and sound are blank placeholders: an AudioClip is only a name.
using System;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityStandardAssets.CrossPlatformInput;

public static class Host
{
    /// <summary>
    /// The room the other player is in, as played by these commands; null while they are in none.
    /// It lives across calls, so a later "room" or "join" first takes them out of it.
    /// </summary>
    static Room otherRoom;
    /// <summary>
    /// The other player's fighter and newest projectile. Here checks they are still in the scene,
    /// because a scene load clears Engine.Objects and a destroy removes them, leaving these fields
    /// pointing at objects that are gone.
    /// </summary>
    static GameObject otherFighter, otherShot;

    /// <summary>
    /// The first argument, if any, names the storage file. Each line from standard input is run in
    /// turn until input ends.
    /// </summary>
    static void Main(string[] args)
    {
        Start(args.Length > 0 ? args[0] : "PlayerPrefs.txt");
        string line;
        while ((line = Console.ReadLine()) != null) Console.Write(Run(line));
    }

    /// <summary>Starts the game at TitleScene and draws its first frame; the PlayerPrefs file is the device's storage.</summary>
    public static void Start(string prefsFile)
    {
        // Commands are parsed with float.Parse, and Show formats with "0.00". The invariant
        // culture makes both use a dot on any machine.
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        PlayerPrefs.Use(prefsFile);
        BuildPrefabs();
        Engine.Scenes["TitleScene"] = TitleScene;
        Engine.Scenes["BattleScene"] = BattleScene;
        Engine.Scenes["EndScene"] = EndScene;
        // Load only builds TitleScene's objects. The Frame after it runs their Start and OnGUI, so
        // the first show already has labels.
        Engine.Load("TitleScene");
        Engine.Frame();
    }

    public static string Run(string line)
    {
        // Text after '#' is dropped, and the rest is split on spaces with empty entries removed.
        // For example, "wait  0.5 # settle" gives ["wait", "0.5"]. A blank or comment-only line
        // gives no words, so FirstOrDefault is null and nothing is printed.
        var w = line.Split('#')[0].Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (w.FirstOrDefault())
            {
                case null: return "";
                case "click": return Click(w[1]);
                // The first InputField in scene order receives the remaining words joined by
                // single spaces, so runs of spaces collapse. With no InputField, First throws, and
                // the catch reports it.
                case "type": Engine.Objects.Select(o => o.GetComponent<InputField>()).First(f => f != null).text = string.Join(" ", w.Skip(1)); return "";
                case "axis": CrossPlatformInputManager.SetAxis(w[1], float.Parse(w[2])); return "";
                case "press": CrossPlatformInputManager.SetButtonDown(w[1]); return "";
                case "release": CrossPlatformInputManager.SetButtonUp(w[1]); return "";
                case "wait":
                    // Seconds are turned into whole frames of Engine.Step. For example, "wait 0.5"
                    // gives Math.Round(0.5 × 60) = 30 frames. Anything under half a frame, or
                    // negative, runs none.
                    for (int i = (int)Math.Round(float.Parse(w[1]) / Engine.Step); i > 0; i--) Engine.Frame();
                    return "";
                case "other": return Other(w);
                case "lost": PhotonNetwork.Fail(); return "";
                case "show": return Show();
            }
            return "unknown command: " + line + "\n";
        }
        catch (Exception e)
        {
            // A missing word (index out of range) or a bad number becomes one "error:" line
            // instead of ending Main's loop. Exceptions thrown inside reflected calls arrive
            // wrapped, so the inner message is shown when there is one.
            return "error: " + (e.InnerException ?? e).Message + "\n";
        }
    }

    /// <summary>A UI button, wired to a public method of a behaviour in the scene.</summary>
    static string Click(string method)
    {
        // Type.EmptyTypes restricts the search to public methods taking no arguments. The first
        // enabled behaviour in scene order that has one gets the click.
        var b = Engine.Behaviours().FirstOrDefault(b => b.GetType().GetMethod(method, Type.EmptyTypes) != null);
        if (b == null) return "no button for " + method + "\n";
        Engine.Call(b, method);
        return "";
    }

    static bool Here(GameObject o) => Engine.Objects.Contains(o);

    /// <summary>The other player's device, through the server.</summary>
    static string Other(string[] w)
    {
        // This player's fighter, told apart by PhotonView.isMine. It is null outside a battle.
        var mine = Fighters().FirstOrDefault(f => f.GetComponent<PhotonView>().isMine);
        switch (w[1])
        {
            case "room":
            case "join":
                var r = PhotonNetwork.room;
                // "join" only succeeds into this player's current room, and only while it holds
                // fewer than two players.
                if (w[1] == "join" && (r == null || r.PlayerCount >= 2)) return "the other player finds no room to join\n";
                // They leave the room they were in, as their OnlineScript only ever holds one.
                if (otherRoom != null) PhotonNetwork.OtherLeaves(otherRoom);
                if (w[1] == "room")
                {
                    // The new room is open for two players. Its isLock is true only when the third
                    // word is "locked", and a missing third word throws. Listing isLock for the
                    // lobby lets JoinRandomRoom match on it.
                    var options = new RoomOptions { isOpen = true, MaxPlayers = 2, customRoomProperties = new() { { "isLock", w[3] == "locked" } } };
                    options.customRoomPropertiesForLobby = new[] { "isLock" };
                    PhotonNetwork.Rooms.Add(r = new Room { Name = w[2], Options = options });
                }
                (otherRoom = r).PlayerCount++;
                return "";
            case "leave":
                if (otherRoom == null) return "the other player is not in a room\n";
                // Their fighter and projectile are destroyed before they leave, as their device
                // would do.
                foreach (var o in new[] { otherFighter, otherShot }.Where(Here)) PhotonNetwork.Destroy(o);
                PhotonNetwork.OtherLeaves(otherRoom);
                otherRoom = null;
                return "";
            case "fighter":
                var x = float.Parse(w[2]);
                // An existing fighter is reused; otherwise one is spawned not owned by this
                // player, starting at height 2. Only x is set below, so y keeps whatever gravity
                // and landing gave it.
                if (!Here(otherFighter)) otherFighter = PhotonNetwork.Spawn("StickMan", new Vector3(x, 2, 0), Quaternion.identity, false);
                otherFighter.transform.position = new Vector3(x, otherFighter.transform.position.y, 0);
                // Faces this player's fighter.
                otherFighter.transform.rotation = Quaternion.Euler(0, mine != null && mine.transform.position.x < x ? 180 : 0, 0);
                return "";
        }
        // The remaining commands, "shoot" and a hit, act from their fighter.
        if (!Here(otherFighter)) return "the other player has no fighter\n";
        var f = otherFighter.transform;
        // The projectile appears one unit ahead along their facing and one unit up. A fighter at
        // (3, 0) facing right gives (4, 1).
        if (w[1] == "shoot")
            otherShot = PhotonNetwork.Spawn("AttackEffect", f.position + f.right + Vector3.up, f.rotation, false);
        else if (w.Length > 3 && !Here(otherShot))
            return "the other player has no projectile\n";
        else
        {
            // Their hit box, or their newest projectile, which their device then removes.
            var from = w.Length > 3 ? otherShot : f.children.Select(c => c.gameObject).First(c => c.GetComponent<RedHitBoxController>() != null);
            // The second word is the int passed to SendFunc. Receive queues it, so it runs at the
            // start of a later frame, not now.
            PhotonNetwork.Receive(from.GetComponent<PhotonView>(), "SendFunc", int.Parse(w[2]));
            // A fourth word means the hit came from the projectile. Its destroy is queued as well,
            // so it leaves at the end of a frame.
            if (w.Length > 3) PhotonNetwork.Destroy(otherShot);
        }
        return "";
    }

    /// <summary>
    /// Only active objects count, so a fighter that has been hidden is not listed.
    /// </summary>
    public static GameObject[] Fighters() =>
        Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<StickManController>() != null).ToArray();

    /// <summary>
    /// The sound log and sent-RPC list are cleared after printing, so each show reports only what
    /// happened since the previous show.
    /// </summary>
    public static string Show()
    {
        var s = new StringBuilder();
        s.AppendLine("scene: " + Engine.Scene);
        s.AppendLine("label: " + string.Join(" | ", GUILayout.Labels));
        var r = PhotonNetwork.room;
        if (r != null)
            s.AppendLine("room: " + r.Name + ", " + r.PlayerCount + " player(s), " + string.Join(", ", r.Options.customRoomProperties.Select(p => p.Key + "=" + p.Value)));
        // Disabled Text objects are skipped. Objects without Text pass, because the
        // null-conditional gives null, which is not false. An Image shows its fillAmount, for
        // example 0.5 as "[0.50]".
        s.AppendLine("objects: " + string.Join(", ", Engine.Objects.Where(o => o.activeInHierarchy && o.GetComponent<Text>()?.enabled != false).Select(o =>
            o.name + (o.GetComponent<Text>() is Text t ? " \"" + t.text + "\"" : o.GetComponent<Image>() is Image i ? " [" + i.fillAmount.ToString("0.00") + "]" : ""))));
        foreach (var f in Fighters())
            s.AppendLine($"fighter: x={f.transform.position.x:0.00} y={f.transform.position.y:0.00} facing {(f.transform.right.x < 0 ? "left" : "right")}, "
                + (f.GetComponent<PhotonView>().isMine ? "this player's" : "the other player's"));
        s.AppendLine($"hits: mine {GameJudgeScript.MyHitCount}, enemy {GameJudgeScript.EnemyHitCount}; stored: wins {PlayerPrefs.GetInt("WinCount", 0)}, losses {PlayerPrefs.GetInt("LoseCount", 0)}");
        // Repeated clip names are grouped, so three JumpSound entries print as "JumpSound x3".
        s.AppendLine("sounds: " + string.Join(", ", AudioSource.Log.GroupBy(n => n).Select(g => g.Count() > 1 ? g.Key + " x" + g.Count() : g.Key)));
        s.AppendLine("rpcs sent: " + string.Join(", ", PhotonNetwork.Sent));
        AudioSource.Log.Clear();
        PhotonNetwork.Sent.Clear();
        return s.ToString();
    }

    /// <summary>
    /// The GameObject constructor adds the object to Engine.Objects, so it belongs to the current
    /// scene until the next Load clears it. Passing active false builds a hidden object that a
    /// script can later show with SetActive.
    /// </summary>
    static GameObject Make(string name, Transform parent = null, bool active = true)
    {
        var o = new GameObject(name) { activeSelf = active };
        o.transform.SetParent(parent);
        return o;
    }

    static T Add<T>(string name, Transform parent = null, bool active = true) where T : Component, new() =>
        Make(name, parent, active).AddComponent<T>();

    static Text Label(string name, string text, Transform parent = null, bool active = true)
    {
        var t = Add<Text>(name, parent, active);
        t.text = text;
        return t;
    }

    static AudioClip Clip(string name) => new AudioClip(name);

    /// <summary>Made before the first scene loads, so they stay outside every scene.</summary>
    static void BuildPrefabs()
    {
        // One Effect prefab is shared by the projectile, the fighter and its hit box.
        var effect = Add<EffectScript>("Effect").gameObject;

        var shot = Add<AttackEffectController>("AttackEffect");
        shot.SkillAttackSound = Clip("SkillAttackSound");
        shot.Effect = effect;
        shot.gameObject.AddComponent<PhotonView>();
        shot.gameObject.AddComponent<AudioSource>();
        shot.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);

        var man = Add<StickManController>("StickMan");
        man.gameObject.tag = "Enemy";
        man.JumpSound = Clip("JumpSound");
        man.RunSound = Clip("RunSound");
        man.LandingSound = Clip("LandingSound");
        man.MaxRunSound = Clip("MaxRunSound");
        man.DamageSound = Clip("DamageSound");
        man.Effect = effect;
        man.gameObject.AddComponent<PhotonView>();
        man.gameObject.AddComponent<Rigidbody2D>();
        man.gameObject.AddComponent<AudioSource>();
        man.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(1, 2);
        // The "StickManAttack" state counts as current while the animator bool "Attack" is set.
        man.gameObject.AddComponent<Animator>().states["StickManAttack"] = "Attack";
        // The Itsyou child starts hidden, 1.5 units above the fighter's origin.
        man.Itsyou = Add<ItsYouScript>("Itsyou", man.transform, false).gameObject;
        man.Itsyou.transform.localPosition = new Vector3(0, 1.5f, 0);

        var hitBox = Add<RedHitBoxController>("RedHitBox", man.transform);
        hitBox.NormalSound = Clip("NormalSound");
        hitBox.Effect = effect;
        hitBox.gameObject.AddComponent<PhotonView>();
        hitBox.gameObject.AddComponent<AudioSource>();
        hitBox.collider = hitBox.gameObject.AddComponent<BoxCollider2D>();
        // The offset is turned with the fighter's rotation, so the box sits 0.75 in front of
        // whichever way it faces. It is disabled, so it touches nothing until a script enables it.
        hitBox.collider.offset = new Vector2(0.75f, 0);
        hitBox.collider.size = new Vector2(0.5f, 1);
        hitBox.collider.enabled = false;

        // Prefabs are registered by name for Spawn. Copies include their children, so each
        // StickMan copy brings its own RedHitBox and Itsyou.
        foreach (var p in new[] { effect, shot.gameObject, man.gameObject }) Engine.Prefabs[p.name] = p;
    }

    static void TitleScene()
    {
        var title = Add<GameStartScript>("GameStart");
        title.gameObject.AddComponent<AudioSource>();
        title.WinCountText = Label("WinCountText", "");
        title.LoseCountText = Label("LoseCountText", "");
        title.Clip = new[] { Clip("TitleBGM1"), Clip("TitleBGM2"), Clip("TitleBGM3") };
        title.YesSound = Clip("YesSound");
        // The how-to-play view and the room-name panel start hidden until the title script shows
        // them.
        title.ScrollView = Add<HowToPlayScript>("ScrollView", null, false).gameObject;
        title.Panel = Make("Panel", null, false);
        title.InputField = Add<InputField>("InputField", title.Panel.transform);
        title.WarningText = Label("WarningText", "Enter a room name", title.Panel.transform, false).gameObject;
    }

    static void BattleScene()
    {
        var online = Add<OnlineScript>("OnlineScript");
        online.Ready = Make("Ready", null, false);
        online.Go = Make("Go", null, false);
        online.ByeByeButton = Make("ByeByeButton");
        online.HowMany = Label("HowMany", "");
        online.HowManyCha = Label("HowManyCha", "players online");

        var judge = Add<GameJudgeScript>("GameJudge");
        judge.gameObject.AddComponent<AudioSource>();
        judge.MyHitCountText = Label("MyHitCountText", "0");
        judge.EnemyHitCountText = Label("EnemyHitCountText", "0");
        judge.NormalBGM = Clip("BattleBGM");
        judge.EndingBGM = Clip("EndingBGM");

        Add<Image>("TechBar");
        Add<Image>("NormalBar");
        // The ground has no Rigidbody2D, so physics treats it as static. Width 40 with offset −0.5
        // and height 1 puts its top at y = 0.
        var ground = Add<BoxCollider2D>("Plane");
        ground.gameObject.tag = "Plane";
        ground.size = new Vector2(40, 1);
        ground.offset = new Vector2(0, -0.5f);
    }

    static void EndScene()
    {
        var end = Add<EndSceneScript>("EndScene");
        end.gameObject.AddComponent<AudioSource>();
        end.YouWin = Make("YouWin", null, false);
        end.YouLose = Make("YouLose", null, false);
        end.WinBGM = Clip("WinBGM");
        end.LoseBGM = Clip("LoseBGM");
        end.YesSound = Clip("YesSound");
        end.NoSound = Clip("NoSound");
    }
}
