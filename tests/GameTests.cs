/*
 * Drives the game scene end to end under xUnit. Build assembles the engine, phone input, an
 * optional OSC server, the cameras, a floor and the spawner with its inactive mole template, and
 * Mole copies that template the way the spawner does. Tests feed phone readings in one of two
 * ways: by calling DPPhoneInputManager directly, or by sending OSC over loopback UDP. They then
 * advance time with UnityHost.Run or Frames and check animator states, positions, camera and log
 * lines. The fields hold what Build made, so Build must run before Mole and before any assert that
 * reads them; the platform and input tests at the end set up their own smaller scenes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Cinemachine;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class GameTests : WorldTest
{
    ToupeiraSpawner spawner;
    GameObject template;
    CinemachineVirtualCamera vcam;
    Text round;
    CanvasGroup title;
    DPPhoneInputManager phone;

    // The game scene: engine, task container, phone input, optional OSC server, cameras, spawner with the mole
    // template (a 16x16 "player" whose position is the middle of its feet), and a floor of `floor` tiles, top at y 0.
    void Build(int port = 0, bool rounds = true, string floor = "level", int depth = 64)
    {
        Make<DPEngine>("DPEngine");
        Make<TaskContainer>("TaskContainer");
        phone = Make<DPPhoneInputManager>("DPPhoneInputManager");
        // The OSC object is kept inactive while inPort and the server link are set, so activation
        // at the end of this block wakes its components with both already in place. With port 0 no
        // server exists and input only comes from direct calls.
        if (port > 0)
        {
            var go = new GameObject("OSC");
            go.SetActive(false);
            var osc = go.AddComponent<OSC>();
            osc.inPort = port;
            go.AddComponent<DPOscServer2>().server = osc;
            go.SetActive(true);
        }
        var cam = Make<Camera>("Main Camera");
        cam.gameObject.tag = "MainCamera";
        cam.orthographic = true;
        vcam = Make<CinemachineVirtualCamera>("CM vcam");
        // 180 is the resting zoom; the repair test expects it to drop to 90 during the fix and
        // return, and the win test expects 120.
        vcam.m_Lens.OrthographicSize = 180;
        round = Make<Text>("RoundNumber");
        var titleText = Make<Text>("StartGameText");
        title = titleText.gameObject.AddComponent<CanvasGroup>();
        // With depth 0 the floor is left out so a test can lay its own tiles. With floor "level"
        // the top tile is depth thick. Any other type makes it only 8 thick and adds a solid level
        // floor whose top is at -40, so "OneWayPlatform" leaves an 8-unit one-way layer over a
        // 32-unit gap.
        if (depth > 0)
        {
            Tile(-600, 0, 2400, floor == "level" ? depth : 8, floor);
        }
        if (floor != "level")
        {
            Tile(-600, -40, 2400, 64, "level");
        }

        // Under this inactive parent the template and its children never run; only copies made
        // from it start.
        var prefabs = new GameObject("Prefabs");
        prefabs.SetActive(false);
        template = Obj("Toupeira", prefabs.transform, 0, 0);
        Ent(template, 16, 16, 8, 0)._type = "player";
        var hit = Obj("Hitboxes", template.transform, 0, 0).transform;
        Ent(Obj("GroundDetector", hit, 0, 0), 14, 2, 7, 0);
        Ent(Obj("GrabHitBoxL", hit, -8, 8), 4, 8, 4, 0);
        Ent(Obj("GrabHitBoxR", hit, 8, 8), 4, 8, 0, 0);
        Ent(Obj("GrabRopeHitBox", hit, 0, 8), 16, 8, 8, 0);
        // As in Tile, an oy equal to the height hangs this box below the feet, 16 deep, while the
        // body box above sits on them; the state machine gets it below.
        var digger = Ent(Obj("CavarDetector", hit, 0, 0), 16, 16, 8, 16);
        template.AddComponent<PlatformController>().useYMovement = false;
        template.AddComponent<Animator>();
        var sprite = Obj("Sprite", template.transform, 0, 8);
        sprite.AddComponent<SpriteRenderer>();
        Obj("Trail", sprite.transform, 0, 0).AddComponent<TrailRenderer>();
        template.AddComponent<PlayerStateMachine>().cavarDetecttor = digger;

        spawner = Make<ToupeiraSpawner>("ToupeiraSpawner");
        // The spawn point is the world origin, on the floor top, so spawned moles start at (0, 0).
        spawner.spawnPoint = Obj("SpawnPoint", null, 0, 0).transform;
        spawner.camera = vcam;
        Set(spawner, "ToupeiraSpawn", template);
        Set(spawner, "roundNumber", round);
        Set(spawner, "StartGameText", titleText);
        Set(spawner, "StartGameTextCG", title);
        // With rounds false the spawner never runs its round cycle, and tests make their moles
        // through Mole.
        spawner.enabled = rounds;
    }

    static GameObject Obj(string name, Transform parent, float x, float y)
    {
        var go = new GameObject(name);
        if (parent != null)
        {
            // Parenting without keeping the world position, then setting localPosition, makes (x,
            // y) relative to the parent, or world coordinates when parent is null.
            go.transform.SetParent(parent, false);
        }
        go.transform.localPosition = new Vector3(x, y, 0);
        return go;
    }

    static DPEntity Ent(GameObject go, int w, int h, int ox, int oy)
    {
        var e = go.AddComponent<DPEntity>();
        e.SetHitbox(w, h, ox, oy);
        return e;
    }

    // A tile whose top-left corner is (x, top).
    static DPEntity Tile(float x, float top, int w, int h, string type)
    {
        // Passing oy equal to h is what puts the object's position on the top edge; for example
        // Tile(-600, -40, 2400, 64, "level") spans y -40 down to -104.
        var e = Ent(Obj(type, null, x, top), w, h, 0, h);
        e.type = type;
        return e;
    }

    // A copy of the template as the spawner makes it, then its spawn intro until it runs (about 4 s).
    PlayerStateMachine Mole(float x = 0, float y = 0, bool run = true)
    {
        // Instantiate with no parent puts the copy at the scene root, so it is active although the
        // template's parent is not, and it begins its spawn intro.
        var go = UnityEngine.Object.Instantiate(template);
        go.transform.position = new Vector3(x, y, 0);
        var psm = go.GetComponent<PlayerStateMachine>();
        psm.spawner = spawner;
        // With run false the mole is handed back at the very start of its intro, so a test can
        // time each stage.
        if (run)
        {
            UnityHost.Run(4f);
        }
        return psm;
    }

    /// <summary>
    /// Only layer 0 is read, and during a crossfade the current state is still the one being left.
    /// </summary>
    static bool Plays(PlayerStateMachine p, string state) => p.Animator.GetCurrentAnimatorStateInfo(0).IsName(state);

    static int Count(string text)
    {
        // Counts lines, not occurrences: a line holding text twice counts once. The lock on
        // UnityHost.Logs is held for the whole enumeration.
        lock (UnityHost.Logs)
        {
            return UnityHost.Logs.Count(l => l.Contains(text));
        }
    }

    static Sprite Pic(string name)
    {
        // A blank 32x32 texture at one pixel per unit, pivot at bottom centre; only the name tells
        // broken from normal.
        var s = Sprite.Create(new Texture2D(32, 32), new Rect(0, 0, 32, 32), new Vector2(0.5f, 0f), 1);
        s.name = name;
        return s;
    }

    /// <summary>
    /// SingleOrDefault gives null when no mole is active and throws if two are, so callers also
    /// assert there is at most one live mole. The inactive template is filtered out.
    /// </summary>
    static PlayerStateMachine ActiveMole() => UnityEngine.Object.FindObjectsOfType<PlayerStateMachine>().SingleOrDefault(p => p.gameObject.activeInHierarchy);

    /// <summary>
    /// Fails the test if any log line matched "Exception" or "Error: ", so each test also proves
    /// the scene logged no errors.
    /// </summary>
    static void Clean() => Assert.False(Logged("Exception") || Logged("Error: "));

    static int FreePort()
    {
        // Binding port 0 lets the OS pick a free loopback port; the socket closes when the using
        // block ends, so the OSC server can bind that number next.
        using (var u = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
        {
            return ((IPEndPoint)u.Client.LocalEndPoint).Port;
        }
    }

    // Steps frames (with a little real time for the UDP thread when waiting on the network) until the condition holds.
    static bool Until(Func<bool> done, int frames = 300, int sleepMs = 0)
    {
        // The condition is checked before each step, so one already true costs no frame. Until(f,
        // 300, 2) steps at most 300 frames with a 2 ms sleep before each, then returns a final
        // check; with sleepMs 0 the sleep still yields once per frame.
        for (int i = 0; i < frames && !done(); i++)
        {
            Thread.Sleep(sleepMs);
            Frames(1);
        }
        return done();
    }

    [Fact]
    public void Rounds_TitleFadesRoundOneSpawnsMoleCameraFollows()
    {
        Build();
        // Timeline from scene start. By 1.3 s the title is part way through fading in. By 3.5 s it
        // is fully shown and the camera follows the spawn point. By 5.5 s round "1" is shown, the
        // title is fading out and no active mole exists yet. By 6.5 s a mole stands at the spawn
        // point, the camera follows it and the title is gone.
        UnityHost.Run(1.3f);
        Assert.InRange(title.alpha, 0.05f, 0.9f);
        UnityHost.Run(2.2f);
        Assert.Equal(1f, title.alpha, 3);
        Assert.Equal(spawner.spawnPoint, vcam.Follow);
        UnityHost.Run(2f);
        Assert.Equal("1", round.text);
        Assert.InRange(title.alpha, 0.01f, 0.99f);
        Assert.Empty(UnityEngine.Object.FindObjectsOfType<PlayerStateMachine>().Where(p => p.gameObject.activeInHierarchy));
        UnityHost.Run(1f);
        var mole = UnityEngine.Object.FindObjectsOfType<PlayerStateMachine>().Single(p => p.gameObject.activeInHierarchy);
        // The live mole must be a copy, not the template, and must carry the spawner link.
        Assert.NotSame(template, mole.gameObject);
        Assert.Equal(spawner, mole.spawner);
        Assert.Equal(spawner.spawnPoint.position, mole.transform.position);
        Assert.Equal(mole.transform, vcam.Follow);
        Assert.Equal(0f, title.alpha, 3);
        Clean();
    }

    [Fact]
    public void SpawnIntro_FadesInPlaysSpawnJumpWalkAndRunsRight()
    {
        Build(rounds: false);
        var m = Mole(run: false);
        // Stages at 0.5, 1.5, 2.1 and 2.4 s: first black and held by Trava, then the Spawn, Jump
        // and Walk animations. At Walk, Trava is released, but horizontal input is still 0 and x
        // is still 0.
        UnityHost.Run(0.5f);
        Assert.Equal(Color.black, m.SpriterRenderer.color);
        Assert.True(m.PlatformController.Trava);
        UnityHost.Run(1f);
        Assert.True(Plays(m, "Spawn"));
        UnityHost.Run(0.6f);
        Assert.True(Plays(m, "Jump"));
        UnityHost.Run(0.3f);
        Assert.True(Plays(m, "Walk"));
        Assert.False(m.PlatformController.Trava);
        Assert.Equal(0, m.PlatformController.ExternalInputHorizontal);
        Assert.Equal(0f, m.transform.position.x);
        // At 4.0 s the colour is white and input is 1, which is why Mole waits about 4 s. The next
        // half second must carry the mole more than 20 units right while staying grounded at y 0.
        UnityHost.Run(1.6f);
        Assert.Equal(Color.white, m.SpriterRenderer.color);
        Assert.Equal(1, m.PlatformController.ExternalInputHorizontal);
        float x = m.transform.position.x;
        UnityHost.Run(0.5f);
        Assert.True(m.transform.position.x > x + 20);
        Assert.Equal(0f, m.transform.position.y);
        Assert.True(m.PlatformController.OnGround);
        Clean();
    }

    [Fact]
    public void PhoneSteering_OscTwistTurnsLiftJumpsOnce()
    {
        int port = FreePort();
        Build(port, rounds: false);
        var m = Mole();
        var pc = m.PlatformController;
        // gyros and lifts count raw events, so the test knows a packet arrived even when it
        // changed nothing. Until sleeps 2 ms a frame to give the receive thread real time.
        int gyros = 0, lifts = 0, jumps = 0;
        phone.OnPhoneInputGyroscope += (x, y, z) => gyros++;
        phone.OnPhoneInputLinearAccelerationSensor += (x, y, z) => lifts++;
        pc.OnJumpAction += () => jumps++;
        using (var client = new OscJack.OscClient("127.0.0.1", port))
        {
            // Gyroscope z 5 is expected to steer right (1) and z 10 left (-1); the left turn is
            // confirmed by more than 10 units of travel in 0.3 s.
            client.Send("/P1_Gyroscope", 0f, 0f, 5f);
            Assert.True(Until(() => gyros == 1, 300, 2));
            Assert.Equal(1, pc.ExternalInputHorizontal);
            client.Send("/P1_Gyroscope", 0f, 0f, 10f);
            Assert.True(Until(() => pc.ExternalInputHorizontal == -1, 300, 2));
            float x = m.transform.position.x;
            UnityHost.Run(0.3f);
            Assert.True(m.transform.position.x < x - 10);
            client.Send("/P1_LinearAccelerationSensor", 0f, 0f, -5f);
            Assert.True(Until(() => jumps == 1, 300, 2));
            // This lift arrives while the mole is airborne. Waiting for lifts to reach 2 proves it
            // was handled, so jumps still being 1 shows that a lift in mid-air does not jump.
            client.Send("/P1_LinearAccelerationSensor", 0f, 0f, -5f);
            Assert.True(Until(() => lifts == 2, 300, 2));
            UnityHost.Run(0.1f);
            Assert.True(m.transform.position.y > 10);
            Assert.True(Plays(m, "Jump"));
            Assert.Equal(1, jumps);
            UnityHost.Run(1.5f);
        }
        // About 1.6 s after the jump the mole is expected back on the floor at y 0 and walking.
        Assert.Equal(0f, m.transform.position.y);
        Assert.True(Plays(m, "Walk"));
        Clean();
    }

    [Fact]
    public void Dig_ShakeDigsThroughOneWayToFreeSpotAndRunsOn()
    {
        Build(rounds: false, floor: "OneWayPlatform");
        var m = Mole();
        // A resting reading near 1 g on y must not dig. The 15 on x must enter PlayerStateCavar at
        // once, with no frame stepped, and lock movement through Trava.
        phone.PhoneInputAccelerometer(0f, 9.8f, 0f);
        Assert.False(Logged("State PlayerStateCavar"));
        phone.PhoneInputAccelerometer(15f, 0f, 0f);
        Assert.True(Logged("State PlayerStateCavar"));
        Assert.True(m.PlatformController.Trava);
        Frames(2);
        // The logged 24 is pinned for this floor layout. Ten frames later the mole is part way
        // down, between -1 and -23.
        Assert.True(Logged("PODE CAVAR! 24"));
        Assert.True(Plays(m, "Cavando"));
        Assert.Contains("event:/cavar", FMODUnity.RuntimeManager.Played);
        Frames(10);
        Assert.InRange(m.transform.position.y, -23f, -1f);
        float x = m.transform.position.x;
        UnityHost.Run(0.5f);
        // By 0.5 s it stands on the solid floor top at -40 and walks on. The two locomotion
        // entries are the one after the intro and the one after the dig.
        Assert.Equal(2, Count("State PlayerStateLocomotion"));
        Assert.True(Plays(m, "Walk"));
        Assert.False(m.PlatformController.Trava);
        Assert.Equal(-40f, m.transform.position.y);
        Assert.True(m.transform.position.x > x + 10);
        phone.PhoneInputLinearAccelerationSensor(0f, 0f, -5f);
        Frames(3);
        Assert.Equal(1, Count("Jump anim"));          // the first run's handlers left with it
        Clean();
    }

    [Fact]
    public void Cavar_DigsOnlyWithinReach_ElseRefusesFacingRight()
    {
        // With depth 0 the default floor is dropped. The first tile leaves the mole on ground 48
        // deep above a floor at -80; past x 100 the ground is only 47 deep. The test expects the
        // first to be out of dig reach and the second within it.
        Build(rounds: false, depth: 0);
        Tile(-600, 0, 700, 48, "level");
        Tile(100, 0, 1700, 47, "level");
        Tile(-600, -80, 2400, 64, "level");
        var m = Mole();
        var pc = m.PlatformController;
        // Gyroscope z 10 first turns the mole west, so that the refusal turning it back east can
        // be seen.
        phone.PhoneInputGyroscope(0f, 0f, 10f);
        Frames(3);
        Assert.Equal(PlatformController.FACING_WEST, pc.FACING_DIR);
        phone.PhoneInputAccelerometer(15f, 0f, 0f);
        Frames(2);
        Assert.True(Logged("NÃO PODE CAVAR!"));
        Assert.True(Plays(m, "NaoCava"));
        Assert.Equal(PlatformController.FACING_EAST, pc.FACING_DIR);
        Assert.Equal(0f, m.transform.position.y);
        UnityHost.Run(0.5f);
        Assert.True(Plays(m, "Walk"));
        Assert.False(pc.Trava);
        // Waits up to 200 frames for the mole to pass x 120, onto the 47-deep tile. The dig there
        // must log 63 and land on the floor at -80.
        Assert.True(Until(() => m.transform.position.x > 120, 200));
        phone.PhoneInputAccelerometer(15f, 0f, 0f);
        UnityHost.Run(1.6f);
        Assert.True(Logged("PODE CAVAR! 63"));
        Assert.Equal(-80f, m.transform.position.y);
        Clean();
    }

    [Fact]
    public void Locomotion_NoJumpOrDigInAir_OneJumpPerLift()
    {
        Build(rounds: false);
        var m = Mole();
        int jumps = 0;
        m.PlatformController.OnJumpAction += () => jumps++;
        // Reads the state machine's private currentState, then that state's jumped flag.
        Func<bool> jumped = () => Get<bool>(Get<IPlayerState>(m, "currentState"), "jumped");
        // The lift sets jumped at once, with no frame stepped, and OnJumpAction fires within the
        // next three frames.
        phone.PhoneInputLinearAccelerationSensor(0f, 0f, -5f);
        Assert.True(jumped());
        Frames(3);
        Assert.Equal(1, jumps);
        // A shake just after the jump must start no dig; 0.35 s later the mole is still airborne
        // and jumped has been cleared.
        phone.PhoneInputAccelerometer(15f, 0f, 0f);
        UnityHost.Run(0.35f);
        Assert.False(jumped());
        Assert.False(m.PlatformController.OnGround);
        // A lift, a rest and a shake are all sent in mid-air; none may set jumped or enter
        // PlayerStateCavar.
        phone.PhoneInputLinearAccelerationSensor(0f, 0f, -5f);
        phone.PhoneInputAccelerometer(0f, 9.8f, 0f);
        phone.PhoneInputAccelerometer(15f, 0f, 0f);
        Assert.False(jumped());
        Assert.False(Logged("State PlayerStateCavar"));
        UnityHost.Run(1.5f);
        Assert.True(m.PlatformController.OnGround);
        Assert.Equal(1, jumps);                       // the release ends the lift: no second jump on landing
        // Once grounded, a fresh lift jumps again.
        phone.PhoneInputLinearAccelerationSensor(0f, 0f, -5f);
        Frames(3);
        Assert.Equal(2, jumps);
        Clean();
    }

    [Fact]
    public void Repair_MoleFixesObjectBarrierFadesAndRunsAgain()
    {
        Build(rounds: false);
        // ObjectToFix stands 150 units right of the spawn, in the running path. Barreira is a
        // solid level wall 300 units behind, which the repair is expected to open. The sign starts
        // at y scale 0. ps keeps the four systems in field order, so ps[2] is psWater and ps[3] is
        // psPlaca.
        var fix = Obj("ObjectToFix", null, 150, 0);
        Ent(fix, 32, 32, 16, 0);
        var sp = Obj("Sprite", fix.transform, 0, 16).AddComponent<SpriteRenderer>();
        Sprite broken = Pic("Broken"), normal = Pic("Normal");
        sp.sprite = broken;
        var sign = Obj("Placa", fix.transform, 0, 40).transform;
        sign.localScale = new Vector3(1, 0, 1);
        var barrier = Obj("Barreira", null, -300, 0);
        var wall = Ent(barrier, 16, 64, 8, 0);
        wall.type = "level";
        var wallSprite = barrier.AddComponent<SpriteRenderer>();
        Obj("Particles", barrier.transform, 0, 32).AddComponent<ParticleSystem>();
        var o = fix.AddComponent<ObjectToFix>();
        o.PlayerSFX = "event:/conserta";
        var ps = new ParticleSystem[4];
        int k = 0;
        foreach (var f in new[] { "psBack", "psFront", "psWater", "psPlaca" })
        {
            Set(o, f, ps[k++] = Obj(f, fix.transform, 0, 0).AddComponent<ParticleSystem>());
        }
        Set(o, "normal", normal);
        Set(o, "broken", broken);
        Set(o, "sp", sp);
        Set(o, "placa", sign);
        Set(o, "barreira", barrier.transform);
        var m = Mole();
        Assert.Equal(broken, sp.sprite);
        Assert.True(Until(() => Logged("State PlayerStateConserta")));
        // Timeline after PlayerStateConserta begins. At 0.6 s Fix plays, the lens is at 90,
        // movement is locked, x is frozen and the sound has played. At 1.6 s the sprite is normal
        // and water stops. At 2.3 s the colour is white. At 3.6 s the sign is full height, psPlaca
        // emits, and the wall stops colliding, loses its type and fades. At 5.6 s the zoom is back
        // to 180 and the mole walks.
        float x = m.transform.position.x;
        UnityHost.Run(0.6f);
        Assert.True(Plays(m, "Fix"));
        Assert.Equal(90f, vcam.m_Lens.OrthographicSize, 2);
        Assert.True(m.PlatformController.Trava);
        Assert.Equal(x, m.transform.position.x);
        Assert.Contains("event:/conserta", FMODUnity.RuntimeManager.Played);
        UnityHost.Run(1f);
        Assert.Equal(normal, sp.sprite);
        Assert.False(ps[2].emission.enabled);
        UnityHost.Run(0.7f);
        Assert.Equal(Color.white, sp.color);
        UnityHost.Run(1.3f);
        Assert.Equal(1f, sign.localScale.y, 3);
        Assert.True(ps[3].emission.enabled);
        Assert.False(wall.collidable);
        Assert.Equal("", wall.type);
        Assert.InRange(wallSprite.color.a, 0.01f, 0.99f);
        UnityHost.Run(2f);
        Assert.Equal(180f, vcam.m_Lens.OrthographicSize, 2);
        Assert.True(Plays(m, "Walk"));
        Assert.False(m.PlatformController.Trava);
        UnityHost.Run(0.5f);
        Assert.True(m.transform.position.x > x + 20);
        Assert.Equal(0f, wallSprite.color.a, 3);
        // A single entry shows the fixed object does not start a second repair.
        Assert.Equal(1, Count("State PlayerStateConserta"));
        Clean();
    }

    [Fact]
    public void Death_MoleDiesOnceBlinksAndNextRoundSpawns()
    {
        Build();
        // KillPlayer stands 100 units right of the spawn, in the round-one mole's path; its sprite
        // is the one expected to blink.
        var kill = Obj("KillPlayer", null, 100, 0);
        Ent(kill, 16, 32, 8, 0);
        var sp = Obj("Sprite", kill.transform, 0, 16).AddComponent<SpriteRenderer>();
        var killer = kill.AddComponent<KillPlayer>();
        Set(killer, "sp", sp);
        // By 6.1 s the round-one mole has spawned and is running toward the killer.
        UnityHost.Run(6.1f);
        var first = ActiveMole();
        Assert.True(Until(() => Plays(first, "Death"), 400));
        Assert.True(first.PlatformController.Trava);
        var colors = new List<Color>();
        // Samples the killer sprite's colour for 30 frames; both black and white must show up.
        for (int i = 0; i < 30; i++)
        {
            Frames(1);
            colors.Add(sp.color);
        }
        Assert.Contains(Color.black, colors);
        Assert.Contains(Color.white, colors);
        UnityHost.Run(0.6f);
        // A destroyed Unity object compares equal to null, so this proves the first mole was
        // removed.
        Assert.True(first == null);
        Assert.Equal("2", round.text);
        UnityHost.Run(1.3f);
        var second = ActiveMole();
        Assert.NotNull(second);
        Assert.Equal(spawner.spawnPoint.position, second.transform.position);
        Assert.Equal(second.transform, vcam.Follow);
        // "Next round" is logged once per round, so rounds one and two give two.
        Assert.Equal(2, Count("Next round"));
        Assert.Equal(Color.white, sp.color);
        Clean();
    }

    [Fact]
    public void EndGame_WinZoomFadeAndMainMenuLoadWithProgress()
    {
        Build();
        bool menu = false;
        // Loading "MainMenu" only sets menu, so the test sees when the load completes.
        UnityHost.RegisterScene("MainMenu", () => menu = true);
        var end = Obj("EndGame", null, 100, 0);
        Ent(end, 16, 64, 8, 0);
        end.AddComponent<EndGame>();
        var lsm = Make<LoadSceneManager>("LoadingUI");
        var text = Make<TextMeshProUGUI>("LoadingText");
        var bar = Make<Image>("LoadingBar");
        var group = Make<CanvasGroup>("LoadingGroup");
        Set(lsm, "textLoadingPercentage", text);
        Set(lsm, "sliderProgress", bar);
        Set(lsm, "loadingGroup", group);
        // By 6.1 s the mole has spawned and runs into EndGame; during Win the loading group stays
        // hidden.
        UnityHost.Run(6.1f);
        var m = ActiveMole();
        Assert.True(Until(() => Plays(m, "Win"), 400));
        Assert.True(m.PlatformController.Trava);
        Assert.Equal(0f, group.alpha);
        UnityHost.Run(1.6f);
        Assert.Equal(120f, vcam.m_Lens.OrthographicSize, 2);
        Assert.True(Plays(m, "Win"));
        UnityHost.Run(2.5f);
        var fade = UnityEngine.Object.FindObjectOfType<UnityEngine.Rendering.PostProcessing.PostProcessVolume>().profile.GetSetting<DPTransition>();
        Assert.InRange(fade.Fade.value, 0.05f, 0.95f);
        Assert.Equal(Color.black, fade.Color.value);
        Assert.False(menu);
        var shown = new HashSet<string>();
        // Records each loading text shown until MainMenu loads. Both "Loading: 100" and at least
        // one value other than 0 and 100 must appear, so progress is shown in steps.
        Assert.True(Until(() => { shown.Add(text.text); return menu; }, 400));
        Assert.Contains("Loading: 100", shown);
        Assert.Contains(shown, t => t != "Loading: 0" && t != "Loading: 100");
        Assert.Equal(1f, bar.fillAmount, 3);
        Assert.True(m == null);
        Clean();
    }

    [Fact]
    public void CollapsingPlatform_CollapsesAfterWaitAndRespawns()
    {
        // Only the engine is needed. With oy equal to the height 8, the platform's top is at y 0,
        // as with Tile.
        Make<DPEngine>("DPEngine");
        var plat = Obj("Platform", null, 0, 0);
        Ent(plat, 64, 8, 0, 8);
        var sr = Obj("Sprite", plat.transform, 32, -4).AddComponent<SpriteRenderer>();
        var pc = plat.AddComponent<PlatformCollapsing>();
        pc.WaitTime = 0.5f;
        pc.Respawntime = 0.7f;
        var ev = new List<string>();
        pc.OnPlayerEnter += () => ev.Add("enter");
        pc.OnPlayerExit += () => ev.Add("exit");
        pc.OnStartCollapsing += t => ev.Add("collapsing " + t);
        pc.OnDoCollapse += () => ev.Add("collapse");
        pc.OnStartRespawn += t => ev.Add("respawn " + t);
        pc.OnEndRespawn += () => ev.Add("back");
        // The player starts at y -4, overlapping the platform rather than standing on it, so five
        // frames raise nothing. Setting y to 0 puts its feet on top.
        var p = Ent(Obj("Player", null, 32, -4), 16, 16, 8, 0);
        p.type = "player";
        Frames(5);
        Assert.Empty(ev);
        p.y = 0;
        Frames(1);
        Assert.Equal(new[] { "enter", "collapsing 0.5" }, ev);
        UnityHost.Run(0.45f);
        // Collide probes one unit below the feet. At 0.45 s, before WaitTime 0.5 ends, the
        // platform still answers as a OneWayPlatform.
        Assert.Equal(plat.GetComponent<DPEntity>(), p.Collide("OneWayPlatform", p.x, p.y - 1));
        UnityHost.Run(0.1f);
        // By 0.55 s it has collapsed: sprite hidden, no collision, and exit follows because
        // nothing is underfoot.
        Assert.False(sr.enabled);
        Assert.Null(p.Collide("OneWayPlatform", p.x, p.y - 1));
        Assert.Equal(new[] { "enter", "collapsing 0.5", "collapse", "respawn 0.7", "exit" }, ev);
        UnityHost.Run(0.7f);
        Assert.True(sr.enabled);
        Assert.Equal(plat.GetComponent<DPEntity>(), p.Collide("OneWayPlatform", p.x, p.y - 1));
        // After Respawntime 0.7 it returns. The player is still there, so enter and a new
        // countdown follow at once.
        Assert.Equal(new[] { "enter", "collapsing 0.5", "collapse", "respawn 0.7", "exit", "back", "enter", "collapsing 0.5" }, ev);
        Clean();
    }

    [Fact]
    public void CoilPlatform_StompFiresEventSquashesAndReturns()
    {
        var coil = Make<PlatformCoil>("Coil");
        int fired = 0;
        coil.OnCoilActivate += () => fired++;
        coil.ActivateStomp();
        Assert.Equal(1, fired);
        Frames(2);
        var s = coil.transform.localScale;
        // Two frames after the stomp the scale is equal in x and y, between 1.01 and 1.5, with z
        // untouched; by 0.2 s it is back to one.
        Assert.True(s.x > 1.01f && s.x <= 1.5f && s.y == s.x && s.z == 1);
        UnityHost.Run(0.2f);
        Assert.Equal(Vector3.one, coil.transform.localScale);
        Clean();
    }

    [Fact]
    public void OscServer_EachSensorReachesItsEventOnMainThread()
    {
        int port = FreePort();
        Build(port, rounds: false, depth: 0);
        // With no floor and no spawner running, only the input path is left; the frame lets the
        // OSC server start before packets go out.
        Frames(1);
        int main = Environment.CurrentManagedThreadId;
        var got = new Dictionary<string, string>();
        // Stores each reading under its sensor name and appends " off-main" when the handler runs
        // on another thread, so the string checks below also prove delivery on the main thread.
        Action<string, string> rec = (n, v) => got[n] = v + (Environment.CurrentManagedThreadId == main ? "" : " off-main");
        phone.OnPhoneInputGyroscope += (x, y, z) => rec("Gyroscope", x + " " + y + " " + z);
        phone.OnPhoneInputAccelerometer += (x, y, z) => rec("Accelerometer", x + " " + y + " " + z);
        phone.OnPhoneInputGravitySensor += (x, y, z) => rec("GravitySensor", x + " " + y + " " + z);
        phone.OnPhoneInputAttitudeSensor += (x, y, z) => rec("AttitudeSensor", x + " " + y + " " + z);
        phone.OnPhoneInputLinearAccelerationSensor += (x, y, z) => rec("LinearAccelerationSensor", x + " " + y + " " + z);
        phone.OnPhoneInputMagneticFieldSensor += (x, y, z) => rec("MagneticFieldSensor", x + " " + y + " " + z);
        phone.OnPhoneInputLightSensor += x => rec("LightSensor", x + "");
        phone.OnPhoneInputPressureSensor += x => rec("PressureSensor", x + "");
        phone.OnPhoneInputProximitySensor += x => rec("ProximitySensor", x + "");
        phone.OnPhoneInputHumiditySensor += x => rec("HumiditySensor", x + "");
        phone.OnPhoneInputAmbientTemperatureSensor += x => rec("AmbientTemperatureSensor", x + "");
        phone.OnPhoneInputStepCounter += x => rec("StepCounter", x + "");
        string[] three = { "Gyroscope", "Accelerometer", "GravitySensor", "AttitudeSensor", "LinearAccelerationSensor", "MagneticFieldSensor" };
        string[] one = { "LightSensor", "PressureSensor", "ProximitySensor", "HumiditySensor", "AmbientTemperatureSensor", "StepCounter" };
        using (var client = new OscJack.OscClient("127.0.0.1", port))
        {
            for (int i = 0; i < 6; i++)
            {
                // For i 1, "/P1_Accelerometer" carries 2, 2.5, -1.25 and "/P1_PressureSensor"
                // carries 11; that accelerometer reading is also the log line checked at the end.
                client.Send("/P1_" + three[i], i + 1f, i + 1.5f, -i - 0.25f);
                client.Send("/P1_" + one[i], i + 10f);
            }
            // A P2 message follows the P1 ones; the asserts expect P1's gyroscope value, "1 1.5
            // -0.25", to remain.
            client.Send("/P2_Gyroscope", 9f, 9f, 9f);
            Assert.True(Until(() => got.Count == 12, 300, 2));
        }
        for (int i = 0; i < 6; i++)
        {
            Assert.Equal((i + 1f) + " " + (i + 1.5f) + " " + (-i - 0.25f), got[three[i]]);
            Assert.Equal((i + 10f) + "", got[one[i]]);
        }
        Assert.True(Logged("P1_Accelerometer(2, 2.5, -1.25)"));
        Clean();
    }

    [Fact]
    public void PhoneInput_GyroDrivesBodyRotationStateResetAndShake()
    {
        Make<DPPhoneInputManager>("DPPhoneInputManager");
        var body = Make<Rigidbody>("Body");
        var pi = new GameObject("PhoneInput").AddComponent<PhoneInput>();
        Set(pi, "obj", body.transform);
        Frames(1);
        var phone = DPPhoneInputManager.Instance;
        // The gyroscope z reading is expected to become the body's angular velocity and to log
        // state 1 with vel 3.
        phone.PhoneInputGyroscope(0f, 0f, 3f);
        Assert.Equal(new Vector3(0, 0, 3), body.angularVelocity);
        Assert.True(Logged("Change state to 1 vel= 3"));
        // Tilted to 90 degrees by hand. A reading 0.5 s later and a wait of 0.2 s must not log "go
        // back", and the tilt must stay.
        pi.transform.localRotation = Quaternion.Euler(0, 0, 90);
        UnityHost.Run(0.5f);
        phone.PhoneInputGyroscope(0f, 0f, 1f);
        UnityHost.Run(0.2f);
        Assert.False(Logged("go back"));
        Assert.Equal(90f, pi.transform.localEulerAngles.z, 2);
        Assert.NotEqual(Quaternion.identity, body.transform.rotation);
        UnityHost.Run(0.4f);
        // After 0.4 s more, this reading logs "go back", yet it still sets the angular velocity to
        // 1.
        phone.PhoneInputGyroscope(0f, 0f, 1f);
        Assert.Equal(new Vector3(0, 0, 1), body.angularVelocity);
        Assert.True(Logged("go back"));
        Frames(1);
        // One frame is expected to turn back by 400/60, about 6.67 degrees, leaving about 83.33;
        // by 0.3 s later the rotation is back at identity.
        Assert.Equal(90f - 400f / 60f, pi.transform.localEulerAngles.z, 1);
        UnityHost.Run(0.3f);
        Assert.Equal(Quaternion.identity, pi.transform.localRotation);
        // A reading of exactly 9.80665 logs nothing. 14 logs "Shake: 4.19", which is 14 - 9.80665
        // = 4.19335 rounded. Going back to 9.80665 logs no second shake.
        phone.PhoneInputAccelerometer(0f, 9.80665f, 0f);
        Assert.False(Logged("Shake"));
        phone.PhoneInputAccelerometer(0f, 14f, 0f);
        Assert.True(Logged("Shake: 4.19"));
        phone.PhoneInputAccelerometer(0f, 9.80665f, 0f);
        Assert.Equal(1, Count("Shake"));
        Clean();
    }
}
