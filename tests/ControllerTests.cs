/*
 * Drives PlatformController and its companion components through UnityHost and checks exact
 * outcomes: each test lays out DPEntity boxes as level geometry, builds a player from hitbox
 * children, holds, taps and releases keys, steps 0.02 s frames with Ticks, and asserts positions,
 * events, flags and stamina. The Frames, Set, Get, Make and Logged helpers are inherited from
 * WorldTest. Player registers default cInput bindings for every action it reads, and tests that
 * build more than one world call UnityHost.Reset between them. The expected numbers encode
 * per-tick speeds, so a changed speed or timing shows up as an exact mismatch.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class ControllerTests : WorldTest
{
    // Frames of 0.02 s: one physics tick (FixedUpdate) per frame.
    static void Ticks(int n) => Frames(n, 0.02f);

    /// <summary>
    /// Creates a named object carrying a w×h DPEntity hitbox offset by (ox, oy). With a parent it
    /// attaches first with worldPositionStays false and then sets localPosition, so x and y are
    /// relative to that parent; a null type leaves DPEntity's own default.
    /// </summary>
    static DPEntity Ent(string name, Transform parent, float x, float y, int w, int h, int ox, int oy, string type = null)
    {
        var go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent, false);
        go.transform.localPosition = new Vector3(x, y, 0);
        var e = go.AddComponent<DPEntity>();
        e.SetHitbox(w, h, ox, oy);
        if (type != null) e.type = type;
        return e;
    }

    /// <summary>
    /// Level pieces have no origin offset, and the tests treat (x, y) as the lower-left corner:
    /// Box("level", -200, -16, 600, 16) spans x -200..400 with its top at y 0, where a standing
    /// player rests.
    /// </summary>
    static DPEntity Box(string type, float x, float y, int w, int h) => Ent(type, null, x, y, w, h, 0, 0, type);

    // A 16x16 player whose position is the middle of its feet, as the game's mole.
    static PlatformController Player(float x, float y, bool sideView = true, string name = "Player")
    {
        // SetKey leaves an action that is already bound untouched, so bindings made earlier, as by
        // Controls(), win and these only fill gaps; Keys.None as the secondary binds nothing.
        foreach (var k in new[] { ("Up", Keys.UpArrow), ("Down", Keys.DownArrow), ("Left", Keys.LeftArrow), ("Right", Keys.RightArrow), ("Jump", Keys.Space), ("Dash", Keys.X), ("Run", Keys.LeftShift) })
            cInput.SetKey(k.Item1, k.Item2, Keys.None);
        // Under the corner rule, ox 8 centres the 16-wide body on x: it spans x-8..x+8 and
        // y..y+16.
        var p = Ent(name, null, x, y, 16, 16, 8, 0).transform;
        var hb = new GameObject("Hitboxes").transform;
        hb.SetParent(p, false);
        // Locally, the ground detector spans x -7..7, y 0..2; the grab boxes sit just outside the
        // body at x -12..-8 and 8..12, heights 8..16; the rope box covers the body's upper half.
        Ent("GroundDetector", hb, 0, 0, 14, 2, 7, 0);
        Ent("GrabHitBoxL", hb, -8, 8, 4, 8, 4, 0);
        Ent("GrabHitBoxR", hb, 8, 8, 4, 8, 0, 0);
        Ent("GrabRopeHitBox", hb, 0, 8, 16, 8, 8, 0);
        var pc = p.gameObject.AddComponent<PlatformController>();
        pc.useYMovement = !sideView;
        return pc;
    }

    static Vector3 Pos(Component c) => c.transform.position;

    /// <summary>
    /// Presses once through UnityHost.Press, whereas Hold keeps a key down until Release.
    /// </summary>
    static void Tap(KeyCode k) => UnityHost.Press(k);

    // ---- side view
    [Fact]
    public void SideViewMovement_WalksRunsJumpsAndLands()
    {
        Box("level", -200, -16, 600, 16);
        var pc = Player(0, 0);
        int jumps = 0, hits = 0;
        pc.OnJumpAction += () => jumps++;
        pc.OnHitGround += () => hits++;
        UnityHost.Hold(KeyCode.RightArrow);
        // Ten ticks first so any speed-up is over; then 5 ticks must add exactly 10, which is 2
        // per tick (100 per second at 0.02 s).
        Ticks(10);
        float x = Pos(pc).x;
        Ticks(5);
        Assert.Equal(x + 10, Pos(pc).x);
        UnityHost.Hold(KeyCode.LeftShift);
        // Running doubles that: 5 ticks add 20, 4 per tick.
        Ticks(5);
        x = Pos(pc).x;
        Ticks(5);
        Assert.Equal(x + 20, Pos(pc).x);
        Assert.True(pc.IsRunning());
        UnityHost.Release(KeyCode.LeftShift);
        // Earlier landings are dropped, so hits counts only the landing of this jump.
        hits = 0;
        UnityHost.Hold(KeyCode.Space);
        float top = 0;
        // Space stays held for all 40 ticks (0.8 s); jumps staying at 1 means a held key does not
        // jump again after landing.
        for (int i = 0; i < 40; i++) { Ticks(1); top = Math.Max(top, Pos(pc).y); }
        Assert.Equal((1, 1), (jumps, hits));
        Assert.True(top > 20, "peak " + top);
        // The landing must end exactly on the floor's top, y 0.
        Assert.Equal(0, Pos(pc).y);
        Assert.True(pc.OnGround);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void JumpHeight_FollowsHowLongJumpIsHeld()
    {
        Box("level", -200, -16, 600, 16);
        var pc = Player(0, 0);
        // Two ticks let the player settle on the floor before the first jump.
        Ticks(2);
        // Holds Space for the given number of ticks, then tracks the highest y over 40 more; the
        // OnGround check makes sure the next call starts from the floor.
        float Peak(int held)
        {
            UnityHost.Hold(KeyCode.Space);
            Ticks(held);
            UnityHost.Release(KeyCode.Space);
            float top = 0;
            for (int i = 0; i < 40; i++) { Ticks(1); top = Math.Max(top, Pos(pc).y); }
            Assert.True(pc.OnGround);
            return top;
        }
        float tap = Peak(1), hold = Peak(12);
        // A 1-tick press must peak at least 5 below a 12-tick hold (0.24 s), so releasing early
        // cuts the jump short.
        Assert.True(tap < hold - 5, tap + " vs " + hold);
    }

    [Fact]
    public void CoyoteTimeAndJumpTolerance_LateJumpsStillCount()
    {
        // Each call starts a fresh world with a floor ending at x 0. It waits the given number of
        // ticks, taps Space, and counts jumps in the next tick.
        int Jumps(float x, float y, bool walk, int wait)
        {
            UnityHost.Reset();
            Box("level", -200, -16, 200, 16);
            var pc = Player(x, y);
            int n = 0;
            pc.OnJumpAction += () => n++;
            if (walk) UnityHost.Hold(KeyCode.RightArrow);
            Ticks(wait);
            Tap(KeyCode.Space);
            Ticks(1);
            return n;
        }
        // walking right from -20 the player leaves the edge on tick 15
        Assert.Equal(1, Jumps(-20, 0, true, 17));
        Assert.Equal(0, Jumps(-20, 0, true, 24));
        // in the air: 1 pixel above ground snaps down and jumps, 2 pixels does not
        Assert.Equal(1, Jumps(-50, 1, false, 0));
        Assert.Equal(0, Jumps(-50, 2, false, 0));
    }

    [Fact]
    public void AirJumps_UpToMaxJumps()
    {
        Box("level", -200, -16, 600, 16);
        var pc = Player(0, 0);
        // MaxJumps 2 allows one jump in the air after the ground jump.
        pc.MaxJumps = 2;
        int air = 0;
        pc.OnAirJumpAction += () => air++;
        Ticks(3); // past the landing tick: a jump right on it also counts as an air jump
        // The first tap jumps from the ground, the second is the air jump and the third is
        // refused; taps 4 ticks apart keep the player airborne throughout.
        for (int k = 0; k < 3; k++) { Tap(KeyCode.Space); Ticks(4); }
        Assert.Equal(1, air);
        Assert.False(pc.OnGround);
    }

    [Fact]
    public void WallSlideAndWallJump()
    {
        // A wall only, x 8..40 and y -100..200, with no floor: the player at x 0 has its right
        // side on the wall's left face and falls beside it.
        Box("level", 8, -100, 32, 300);
        var pc = Player(0, 60);
        var slides = new List<int>();
        var wj = new List<int>();
        pc.OnSliding += d => slides.Add(d);
        pc.OnWallJumpAction += d => wj.Add(d);
        // Ten ticks of free fall give the speed to compare against.
        Ticks(10);
        float vFree = pc.VelocityY;
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        // Pressing into the wall reports slide direction 1 and a slower fall, with VelocityY above
        // the free-fall value.
        Assert.Contains(1, slides);
        Assert.True(pc.VelocityY > vFree, pc.VelocityY + " vs " + vFree);
        float x = Pos(pc).x, y = Pos(pc).y;
        Tap(KeyCode.Space);
        Ticks(5);
        // The wall jump reports 1, the wall's side, while the player moves left, away from the
        // wall, and up.
        Assert.Equal(new List<int> { 1 }, wj);
        Assert.True(Pos(pc).x < x && Pos(pc).y > y, Pos(pc).ToString());
    }

    [Fact]
    public void Slopes_ClimbsStepsUpToMaxHeight()
    {
        // Two steps: the box at x 20 rises to y 2, the one at x 50 to y 5.
        Box("level", -200, -16, 600, 16);
        Box("level", 20, -16, 200, 18);
        Box("level", 50, -16, 200, 21);
        var pc = Player(0, 0);
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(40);
        // The 2-pixel step is climbed and the 5-pixel one is not: the player stops at x 42, its
        // right side (x+8) against the step at 50, so the maximum climb lies between 2 and 5.
        Assert.Equal(2, Pos(pc).y);
        Assert.Equal(42, Pos(pc).x);
    }

    [Fact]
    public void OneWayPlatform_JumpsThroughAndLandsOnIt()
    {
        Box("level", -200, -16, 600, 16);
        // A one-way platform at x -20..20, y 14..18, right above the player.
        Box("OneWayPlatform", -20, 14, 40, 4);
        var pc = Player(0, 0);
        int hits = 0;
        pc.OnHitGround += () => hits++;
        Ticks(2);
        // Drops the landings from settling, so hits counts only the jump.
        hits = 0;
        UnityHost.Hold(KeyCode.Space);
        Ticks(40);
        // The jump passes up through the platform and lands on its top at y 18; there is only one
        // landing, so the player never came back down to the floor.
        Assert.Equal(18, Pos(pc).y);
        Assert.True(pc.OnGround);
        Assert.Equal(1, hits);
    }

    // ---- dash
    [Fact]
    public void Dash_SpendsStaminaDashesThenCoolsDown()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        // 0.2 s is 10 ticks; with no stamina recovery, the stamina shows exactly what each dash
        // spent.
        pc.dashTime = 0.2f;
        pc.staminaRecoverRate = 0;
        int starts = 0, ends = 0, fails = 0;
        float wait = 0;
        pc.OnDashStart += d => starts++;
        pc.OnDashEnd += () => ends++;
        pc.OnDashFail += () => fails++;
        pc.OnDashStartWait += w => wait = w;
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        Tap(KeyCode.X);
        Ticks(3);
        Assert.True(pc.IsOnDash());
        // One dash costs 0.2 of the full 1.
        Assert.Equal(0.8f, pc.staminaCurrent, 4);
        float x = Pos(pc).x;
        Ticks(5);
        // 5 per tick during the dash, against 2 for walking.
        Assert.Equal(x + 25, Pos(pc).x);
        Ticks(4);
        // 3 + 5 + 4 = 12 ticks have passed since the tap, beyond the 10-tick dash.
        Assert.Equal((1, 1), (starts, ends));
        Assert.False(pc.IsOnDash());
        // OnDashStartWait reported a 0.5 s wait, which is 25 ticks.
        Assert.Equal(0.5f, wait);
        // Pressed at once, inside the wait: the dash fails even though 0.8 stamina is left.
        Tap(KeyCode.X);
        Ticks(2);
        Assert.Equal((1, 1), (starts, fails));
        // 27 ticks after the failed press, past the 25-tick wait, the dash starts again.
        Ticks(25);
        Tap(KeyCode.X);
        Ticks(2);
        Assert.Equal((2, 1), (starts, fails));
    }

    [Fact]
    public void DoubleTap_DashesTowardHeldKey_DashKeyAloneDashesBackward()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        // A 0.1 s dash, 5 ticks.
        pc.dashTime = 0.1f;
        var dirs = new List<int>();
        pc.OnDashStart += d => dirs.Add(d);
        Ticks(2);
        // A tap followed by holding the same key 2 ticks later counts as a double tap and dashes
        // toward it, direction 1.
        Tap(KeyCode.RightArrow);
        Ticks(2);
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(2);
        Assert.True(pc.IsOnDash());
        Assert.Equal(new List<int> { 1 }, dirs);
        UnityHost.Release(KeyCode.RightArrow);
        // 40 ticks (0.8 s) let the dash and its wait pass.
        Ticks(40);
        float x = Pos(pc).x;
        // The dash key with no direction held reports 0 and carries the player more than 10 pixels
        // left, backward, while it still faces east.
        Tap(KeyCode.X);
        Ticks(5);
        Assert.Equal(new List<int> { 1, 0 }, dirs);
        Assert.Equal(PlatformController.FACING_EAST, pc.FACING_DIR);
        Assert.True(Pos(pc).x < x - 10, x + " -> " + Pos(pc).x);
    }

    [Fact]
    public void DashStamina_CheckedStrictlyDeductedByUsageSpentOnlyOnADash()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        int failed = 0, starts = 0;
        pc.OnStaminaFailed += () => failed++;
        pc.OnDashStart += d => starts++;
        pc.staminaCurrent = 0.2f;
        // The check is strict: stamina equal to the cost is refused, fires OnStaminaFailed, and
        // leaves the stamina at 0.2.
        Assert.False(pc.StaminaCanPerformAction(0.2f));
        Assert.Equal((0.2f, 1), (pc.staminaCurrent, failed));
        pc.staminaCurrent = 1;
        pc.staminaUsagePerc = 0.5f;
        // With staminaUsagePerc 0.5 the deduction is 0.2 × 0.5 = 0.1, leaving 0.9.
        Assert.True(pc.StaminaCanPerformAction(0.2f));
        Assert.Equal(0.9f, pc.staminaCurrent, 5);
        pc.staminaRecoverRate = 0;
        pc.staminaUsagePerc = 1;
        pc.staminaCurrent = 0.2f;
        // A dash press with 0.2 left, against a cost of 0.2 at full usage, starts nothing and
        // spends nothing.
        Ticks(2);
        Tap(KeyCode.X);
        Ticks(2);
        Assert.Equal((0, 0.2f), (starts, pc.staminaCurrent));
        pc.staminaCurrent = 1;
        // Lifted to y 200 and falling: the press starts no dash and leaves the full stamina
        // untouched.
        pc.transform.position = new Vector3(0, 200, 0);
        Ticks(10);
        Tap(KeyCode.X);
        Ticks(2);
        Assert.Equal((0, 1f), (starts, pc.staminaCurrent));
    }

    // ---- ledge grab: a wall from x 16 to 48 with its top at 32, the grab marker above its corner
    PlatformController Ledge(out List<string> ev)
    {
        // The player at (8, 24) has its right side on the wall at x 16, and its right grab box, x
        // 16..20 at heights 32..40, overlaps the marker at x 16..20, y 32..36.
        Box("level", -200, -16, 600, 16);
        Box("level", 16, -16, 32, 48);
        Box("levelGrab", 16, 32, 4, 4);
        var pc = Player(8, 24);
        var e = ev = new List<string>();
        pc.OnGrab += d => e.Add("grab" + d);
        pc.OnGrabStartUp += d => e.Add("up" + d);
        pc.OnGrabEndUp += d => e.Add("endup" + d);
        pc.OnGrabDown += d => e.Add("down" + d);
        return pc;
    }

    [Fact]
    public void LedgeGrab_GrabsAndClimbsOntoTheLedge()
    {
        var pc = Ledge(out var ev);
        Ticks(1);
        Assert.True(pc.IsGrabbing());
        // The grab snaps y to 16, where the 16-high body's top meets the ledge at 32, and holds it
        // there.
        Assert.Equal(new Vector3(8, 16, 0), Pos(pc));
        Ticks(5);
        Assert.Equal(new Vector3(8, 16, 0), Pos(pc));
        UnityHost.Hold(KeyCode.UpArrow);
        Ticks(5);
        Assert.Equal(new List<string> { "grab1", "up1", "endup1" }, ev);
        // Climbing ends standing on the wall's top, y 32, at x 9, with the body's span 1..17
        // overlapping the wall by one pixel; all three events carry direction 1.
        Assert.Equal(new Vector3(9, 32, 0), Pos(pc));
        Assert.False(pc.IsGrabbing());
        Assert.True(pc.OnGround);
    }

    [Fact]
    public void LedgeGrab_DownOrNoStaminaLetsGo()
    {
        var pc = Ledge(out var ev);
        Ticks(3);
        // Holding Down lets go (event down1), and the player falls to the floor.
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(30);
        UnityHost.Release(KeyCode.DownArrow);
        Assert.Equal(new List<string> { "grab1", "down1" }, ev);
        Assert.Equal(0, Pos(pc).y);
        // Second round: with staminaGrabLost 10 and no recovery, stamina drains while hanging, and
        // with Down released the second let-go comes from that drain.
        pc.staminaRecoverRate = 0;
        pc.staminaGrabLost = 10;
        pc.transform.position = new Vector3(8, 24, 0);
        Ticks(2);
        Assert.True(pc.IsGrabbing());
        Assert.True(pc.staminaCurrent < 1);
        Ticks(30);
        Assert.Equal(new List<string> { "grab1", "down1", "grab1", "down1" }, ev);
        Assert.Equal(0, Pos(pc).y);
    }

    // ---- rope, controller half: six masses 10 apart hanging from (0, 100)
    [Fact]
    public void Rope_GrabsSwingsClimbsAndJumpsOffWithTheRopesSpeed()
    {
        DFMass[] ms = null;
        PlatformController pc = null;
        var ev = new List<string>();
        // Builds a fresh rope on each call, with masses at world y 100, 90 … 50 on x 0, each a 4×4
        // "rope" hitbox. The player at y 70 has its rope box at y 78..86, which overlaps mass 2 (y
        // 80..84).
        float Swing(KeyCode key)
        {
            UnityHost.Reset();
            var rope = new GameObject("Rope");
            rope.transform.position = new Vector3(0, 100, 0);
            var sim = rope.AddComponent<DFRopeSimulation>();
            sim.SpringConstant = 1000;
            ms = new DFMass[6];
            for (int i = 0; i < ms.Length; i++)
            {
                ms[i] = Ent("Mass" + i, rope.transform, 0, -10 * i, 4, 4, 2, 0, "rope").gameObject.AddComponent<DFMass>();
                ms[i].mass = 1;
            }
            pc = Player(0, 70);
            ev.Clear();
            pc.OnGrabRope += d => ev.Add("grab");
            pc.OnGrabRopeMoveDown += () => ev.Add("down");
            pc.OnGrabRopeMoveUp += () => ev.Add("up");
            pc.OnRopeJumpAction += () => ev.Add("jump");
            sim.OnPlayerAttach += () => ev.Add("attach");
            sim.OnPlayerDetatch += () => ev.Add("detach");
            Ticks(1);
            // The grab snaps the player 12 below mass 2 (80 - 12 = 68), the same offset checked
            // after climbing down.
            Assert.Equal(new Vector3(0, 68, 0), Pos(pc));
            UnityHost.Hold(key);
            Ticks(30);
            // After 30 ticks of pushing, the player's x is the rounded x of the mass it holds.
            Assert.Equal(Mathf.Round(ms[2].transform.position.x), Pos(pc).x);
            return Pos(pc).x;
        }
        float left = Swing(KeyCode.LeftArrow), right = Swing(KeyCode.RightArrow);
        // Pushing left must leave the player at least 4 pixels left of where pushing right does;
        // the rest of the test continues on the right-pushed rope.
        Assert.True(left < right - 4, left + " vs " + right);
        Tap(KeyCode.DownArrow);
        Ticks(8);
        // Climbing down moves the hold to mass 3, whose mass rises to 2 while mass 2 returns to 1,
        // so the held mass carries one extra unit.
        Assert.Equal((1f, 2f), (ms[2].mass, ms[3].mass));
        Assert.Equal(Mathf.Round(ms[3].transform.position.y) - 12, Pos(pc).y);
        Tap(KeyCode.UpArrow);
        Ticks(8);
        Assert.Equal((2f, 1f), (ms[2].mass, ms[3].mass));
        Tap(KeyCode.Space);
        Ticks(1);
        var v = ms[2].Velocity.x;
        Assert.Equal(new List<string> { "grab", "attach", "down", "up", "detach", "jump" }, ev);
        // The jump speed is 4 × sign(v) × clamp01(|v| / 100) across and 8 up, taken from mass 2's
        // velocity: v = 50 gives (2, 8), and any |v| ≥ 100 gives (±4, 8).
        Assert.Equal(new Vector2(4 * Mathf.Sign(v) * Mathf.Clamp01(Mathf.Abs(v) / 100), 8), pc.Velocity);
        Assert.NotEqual(0, pc.VelocityX);
        Ticks(3);
        Assert.False(pc.IsGrabbing());
        Assert.False(Logged("Exception"));
    }

    // ---- ladders: a stair from y 0 to 64 centred on x 0, a one-way platform on its top
    PlatformController Ladder(float x, float y, List<string> ev)
    {
        // The stair spans x -8..8 and y 0..64; the one-way platform, x -40..40 and y 60..64, has
        // its top level with the stair's.
        Box("level", -200, -16, 600, 16);
        Ent("Stair", null, 0, 0, 16, 64, 8, 0, "Stair");
        Box("OneWayPlatform", -40, 60, 80, 4);
        var pc = Player(x, y);
        pc.OnEnterLadder += () => ev.Add("enter");
        pc.OnExitLadder += () => ev.Add("exit");
        // Three ticks let the player settle before each test starts.
        Ticks(3);
        return pc;
    }

    [Fact]
    public void Ladder_UpEntersCentresClimbsAndLeavesAtTheTop()
    {
        var ev = new List<string>();
        var pc = Ladder(5, 0, ev);
        UnityHost.Hold(KeyCode.UpArrow);
        Ticks(10);
        Assert.True(pc.IsOnStair());
        // Entering centres the player on the stair's x 0, though it started at 5.
        Assert.Equal(0, Pos(pc).x);
        float y = Pos(pc).y;
        Ticks(10);
        // Climbing runs at 1 per tick, 10 in 10 ticks.
        Assert.Equal(y + 10, Pos(pc).y);
        Ticks(60);
        Assert.Equal(new List<string> { "enter", "exit" }, ev);
        Assert.False(pc.IsOnStair());
        // The player leaves at the top, standing at y 64 on the platform.
        Assert.Equal(64, Pos(pc).y);
    }

    [Fact]
    public void Ladder_DownFromTheTopToTheBottom_JumpLeaves()
    {
        var ev = new List<string>();
        var pc = Ladder(0, 64, ev);
        // Down from the platform's top enters the stair through the one-way platform.
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(5);
        Assert.True(pc.IsOnStair());
        Ticks(80);
        Assert.Equal(new List<string> { "enter", "exit" }, ev);
        // 80 ticks reach the bottom, y 0, where the stair is left.
        Assert.Equal(0, Pos(pc).y);
        UnityHost.Release(KeyCode.DownArrow);
        UnityHost.Hold(KeyCode.UpArrow);
        Ticks(20);
        float y = Pos(pc).y;
        UnityHost.Release(KeyCode.UpArrow);
        // A jump from the middle of the stair leaves it (the second exit) and rises more than 5.
        Tap(KeyCode.Space);
        Ticks(5);
        Assert.Equal(new List<string> { "enter", "exit", "enter", "exit" }, ev);
        Assert.False(pc.IsOnStair());
        Assert.True(Pos(pc).y > y + 5, y + " -> " + Pos(pc).y);
    }

    // ---- crouch
    [Fact]
    public void Crouch_ShrinksLowersSlowsAndRestoresExactly()
    {
        Box("level", -200, -16, 600, 16);
        var pc = Player(0, 0);
        var body = pc.GetComponent<DPEntity>();
        var sprite = new GameObject("Sprite").transform;
        sprite.SetParent(pc.transform, false);
        sprite.localPosition = new Vector3(0, 8, 0);
        var crouch = pc.gameObject.AddComponent<PlayerCrouch>();
        // Set writes PlayerCrouch's hitboxes field: the body loses 6 of its 16 height, and the
        // sprite transform is moved along with it.
        Set(crouch, "hitboxes", new[] { new PlayerCrouch.HitBoxValues { name = "body", offsetY = 0, heightReduction = 6, hitboxes = new[] { body }, otherTransforms = new[] { sprite } } });
        Ticks(3);
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(2);
        Assert.True(pc.IsCrouched());
        // Crouched, the body is 10 high with origin 0 and the feet stay at y 0; the sprite drops
        // 6, from 8 to 2.
        Assert.Equal((10, 0, 0f), (body.height, body.originY, Pos(pc).y));
        Assert.Equal(2, sprite.localPosition.y);
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        float x = Pos(pc).x;
        Ticks(10);
        // Crouch walking is 1 per tick, half of the normal 2.
        Assert.Equal(x + 10, Pos(pc).x);
        UnityHost.Release(KeyCode.DownArrow);
        Ticks(2);
        Assert.False(pc.IsCrouched());
        Assert.Equal((16, 0), (body.height, body.originY));
        // Standing restores the original 16 and 8 exactly.
        Assert.Equal(8, sprite.localPosition.y);
    }

    [Fact]
    public void Crouched_EventsOnlyOnAChange_UncrouchesInTheAir()
    {
        Box("level", -200, -16, 600, 16);
        var pc = Player(0, 0);
        int down = 0, up = 0;
        pc.OnCrouch += () => down++;
        pc.OnUnCrouch += () => up++;
        pc.Crouched = true;
        // Repeated values fire nothing: four sets give one crouch event and one uncrouch event.
        pc.Crouched = true;
        pc.Crouched = false;
        pc.Crouched = false;
        Assert.Equal((1, 1), (down, up));
        pc.Crouched = true;
        // In the air the crouch is undone within 10 ticks, firing OnUnCrouch a second time.
        pc.transform.position = new Vector3(0, 100, 0);
        Ticks(10);
        Assert.Equal((2, 2), (down, up));
        Assert.False(pc.IsCrouched());
    }

    // ---- knockback
    [Fact]
    public void Knockback_PushesForItsTimeAndForceEndingADash()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        int ends = 0;
        pc.OnDashEnd += () => ends++;
        Ticks(3);
        Tap(KeyCode.X);
        Ticks(2);
        Assert.True(pc.IsOnDash());
        // Knockback lasts 0.1 s (5 ticks) at 5 across and 3 up per tick; it ends the running dash,
        // so OnDashEnd fires once, on the next tick.
        pc.DoKnockback(false, 0.1f, 5, 3);
        var p = Pos(pc);
        Ticks(1);
        Assert.Equal((false, 1), (pc.IsOnDash(), ends));
        Assert.Equal(p + new Vector3(5, 3, 0), Pos(pc));
        Ticks(4);
        // 5 ticks give 5 × (5, 3) = (25, 15).
        Assert.Equal(p + new Vector3(25, 15, 0), Pos(pc));
        Ticks(40);
        // Afterwards x stays at +25 and the player falls back to y 0.
        Assert.Equal(p.x + 25, Pos(pc).x);
        Assert.Equal(0, Pos(pc).y);
    }

    // ---- top-down
    static PlatformController TopDown()
    {
        // sideView false sets useYMovement; with gravity off, only input moves the player.
        var pc = Player(0, 0, false);
        pc.isTopDown = true;
        pc.useGravity = false;
        return pc;
    }

    static Vector3 Moved(PlatformController pc, int n)
    {
        var p = Pos(pc);
        Ticks(n);
        return Pos(pc) - p;
    }

    [Fact]
    public void TopDown_FreeEightDirectionMovesWithFacing()
    {
        var pc = TopDown();
        pc.is8Direction = true;
        UnityHost.Hold(KeyCode.RightArrow);
        UnityHost.Hold(KeyCode.UpArrow);
        Ticks(10);
        Assert.Equal(PlatformController.FACING_NORTHEAST, pc.FACING_DIR);
        // Diagonal input moves 2 per tick across and 4 up, 10 and 20 over 5 ticks, and faces
        // north-east.
        Assert.Equal(new Vector3(10, 20, 0), Moved(pc, 5));
        UnityHost.Release(KeyCode.UpArrow);
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(10);
        Assert.Equal(PlatformController.FACING_SOUTHEAST, pc.FACING_DIR);
        Assert.Equal(new Vector3(10, -20, 0), Moved(pc, 5));
        UnityHost.Release(KeyCode.RightArrow);
        Ticks(10);
        Assert.Equal(PlatformController.FACING_SOUTH, pc.FACING_DIR);
        Assert.Equal(new Vector3(0, -20, 0), Moved(pc, 5));
        UnityHost.Release(KeyCode.DownArrow);
        Ticks(2);
        // With no key held the player stops within 2 ticks, and while facing south
        // DirectionToVector gives down.
        Assert.Equal(Vector3.zero, Moved(pc, 5));
        Assert.Equal(Vector3.down, pc.DirectionToVector());
    }

    [Fact]
    public void Grid_MovesOneCellAtATimeBlockedByLevel()
    {
        var pc = TopDown();
        pc.isTopDownGrid = true;
        // A block at x 50..70, y -8..8.
        Box("level", 50, -8, 20, 16);
        var ends = new List<int>();
        pc.OnGridMoveEnd += d => ends.Add(d);
        UnityHost.Hold(KeyCode.RightArrow);
        // Holding Right for 5 ticks starts one move; 10 ticks after release it is still under way.
        Ticks(5);
        UnityHost.Release(KeyCode.RightArrow);
        Ticks(10);
        Assert.True(pc.IsGridMoving2());
        Ticks(20);
        // One cell across is 24; the left move below takes the player from 24 back to 0.
        Assert.Equal(new Vector3(24, 0, 0), Pos(pc));
        Tap(KeyCode.RightArrow);
        Ticks(30);
        // Another cell would put the body at x 40..56, into the block at 50, so the move is
        // refused and fires no end event.
        Assert.Equal(new Vector3(24, 0, 0), Pos(pc));
        Tap(KeyCode.UpArrow);
        Ticks(30);
        // A vertical cell is 12.
        Assert.Equal(new Vector3(24, 12, 0), Pos(pc));
        Tap(KeyCode.LeftArrow);
        Ticks(30);
        Assert.Equal(new Vector3(0, 12, 0), Pos(pc));
        // End events give 1 for right, 0 for up and -1 for left; the refused move adds none.
        Assert.Equal(new List<int> { 1, 0, -1 }, ends);
    }

    [Fact]
    public void ZeldaFacing_KeepsTheFirstDirectionAndSlowsTheOtherAxis()
    {
        var pc = TopDown();
        pc.ZeldaStyleFacingDir = true;
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(2);
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        Assert.Equal(PlatformController.FACING_SOUTH, pc.FACING_DIR);
        // Facing stays on the first direction, south; the added axis moves 1 per tick, half its
        // normal 2, while down keeps 4.
        Assert.Equal(new Vector3(5, -20, 0), Moved(pc, 5));
        UnityHost.Release(KeyCode.DownArrow);
        Ticks(3);
        // Releasing the first key hands facing to the key still held within 3 ticks, and that axis
        // returns to full speed.
        Assert.Equal(PlatformController.FACING_EAST, pc.FACING_DIR);
        Assert.Equal(new Vector3(10, 0, 0), Moved(pc, 5));
    }

    [Fact]
    public void DiagonalMode_TurnsAxesIntoDiagonals()
    {
        var pc = TopDown();
        pc.IsDiagonalMovement = true;
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        // Right alone moves (10, 20) in 5 ticks, which is up-right; adding Up moves straight up,
        // (0, 20), and Up alone moves up-left, (-10, 20).
        Assert.Equal(new Vector3(10, 20, 0), Moved(pc, 5));
        UnityHost.Hold(KeyCode.UpArrow);
        Ticks(10);
        Assert.Equal(new Vector3(0, 20, 0), Moved(pc, 5));
        UnityHost.Release(KeyCode.RightArrow);
        Ticks(10);
        Assert.Equal(new Vector3(-10, 20, 0), Moved(pc, 5));
        // A fresh world, so each grid variant starts at the origin.
        UnityHost.Reset();
        pc = TopDown();
        pc.IsDiagonalMovement = pc.isTopDownGrid = pc.GridAllowDiagonals = true;
        Tap(KeyCode.RightArrow);
        Ticks(40);
        // With diagonals allowed, one tap moves one diagonal cell, 24 across and 12 up.
        Assert.Equal(new Vector3(24, 12, 0), Pos(pc));
        UnityHost.Reset();
        pc = TopDown();
        pc.IsDiagonalMovement = pc.isTopDownGrid = true;
        Tap(KeyCode.RightArrow);                      // (1, 1) without diagonals keeps Y: one cell up, where the wall check looked
        Ticks(40);
        Assert.Equal(new Vector3(0, 12, 0), Pos(pc));
    }

    // ---- locks
    [Fact]
    public void Locks_TravaStopsTheTickBloqueiaOnlyTheInput()
    {
        Box("level", -400, -16, 1000, 16);
        // At y 200, high above the floor, so a frozen tick shows as no fall at all.
        var pc = Player(0, 200);
        pc.TravaControle();
        pc.TravaControle();
        UnityHost.Hold(KeyCode.RightArrow);
        // After two TravaControle calls nothing moves, not even the fall.
        Assert.Equal(Vector3.zero, Moved(pc, 10));
        pc.DestravaControle();
        // Locks are counted: one DestravaControle still leaves one lock.
        Assert.Equal(Vector3.zero, Moved(pc, 5));
        pc.DestravaControle();
        var d = Moved(pc, 5);
        Assert.True(d.x > 0 && d.y < 0, d.ToString());
        pc.BloqueiaControle();
        pc.BloqueiaControle();
        Ticks(1);
        d = Moved(pc, 5);
        // After two BloqueiaControle calls the tick still runs, so the player keeps falling, but
        // Right moves nothing.
        Assert.True(d.x == 0 && d.y < 0, d.ToString());
        pc.DesbloqueiaControle();
        // These are counted too: one unlock is not enough.
        Assert.Equal(0, Moved(pc, 5).x);
        pc.DesbloqueiaControle();
        Assert.True(Moved(pc, 5).x > 0);
    }

    [Fact]
    public void LockCounts_ResetAndUnderflow_BlockKeepsACrouch()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        pc.TravaControle();
        pc.TravaControle();
        pc.TravaControle(true);
        // TravaControle(true) sets the count to one lock, so a single unlock clears the two taken
        // before it.
        pc.DestravaControle();
        Assert.False(pc.Trava);
        pc.DestravaControle();
        // The extra unlock is kept: this lock only brings the count back to zero.
        pc.TravaControle();
        Assert.False(pc.Trava);
        pc.TravaControle();
        pc.TravaControle();
        Assert.True(pc.Trava);
        pc.DestravaControle(true);                    // unlocks nested locks at once
        Assert.False(pc.Trava);
        // After the full unlock the count is at zero, so a single lock holds again.
        pc.TravaControle();
        Assert.True(pc.Trava);
        pc.DestravaControle();
        Ticks(3);
        UnityHost.Hold(KeyCode.DownArrow);
        Ticks(2);
        // Blocked while crouched: releasing Down and tapping Space change nothing, and the player
        // stays crouched at y 0.
        pc.BloqueiaControle();
        UnityHost.Release(KeyCode.DownArrow);
        Tap(KeyCode.Space);
        Ticks(3);
        Assert.True(pc.IsCrouched());
        Assert.Equal(0, Pos(pc).y);
        pc.DesbloqueiaControle();
        Ticks(1);
        // Unblocking reads the released Down and stands the player up on the next tick.
        Assert.False(pc.IsCrouched());
    }

    // ---- save and load, controls set-up, debug keys
    static readonly string[,] Actions = { { "Up", "UpArrow", "W" }, { "Down", "DownArrow", "S" }, { "Left", "LeftArrow", "A" }, { "Right", "RightArrow", "D" },
        { "Jump", "Space", "Z" }, { "Dash", "X", "LeftControl" }, { "Run", "LeftShift", "C" }, { "Extra", "NoSuchKey", "Alpha1" } };

    /// <summary>
    /// Builds the controls asset from Actions (name, key1, key2); "NoSuchKey" in Extra is no
    /// KeyCode, and the set-up is expected to bind it as Keys.None. The object is inactive while
    /// InitControl is added, so its start-up callbacks wait for SetActive(true), after Set has
    /// written actionList.
    /// </summary>
    static InitControl Controls()
    {
        var list = ScriptableObject.CreateInstance<DPControlsAction>();
        list.ActionList = new DPActionData[Actions.GetLength(0)];
        for (int i = 0; i < list.ActionList.Length; i++)
            list.ActionList[i] = new DPActionData { ActionName = Actions[i, 0], DisplayLabel = Actions[i, 0], key1 = Actions[i, 1], key2 = Actions[i, 2] };
        var go = new GameObject("InitControl");
        go.SetActive(false);
        var ic = go.AddComponent<InitControl>();
        Set(ic, "actionList", list);
        go.SetActive(true);
        return ic;
    }

    [Fact]
    public void SaveAndLoad_F10SavesF9RestoresEachController()
    {
        Box("level", -400, -16, 1000, 16);
        Controls();
        var pc = Player(0, 0);
        // Player2 reads actions U2, D2 and so on that no binding defines, so no key moves it.
        var p2 = Player(-100, 0, true, "Player2");
        p2.SetControls(new PlayerControlsConfig("U2", "D2", "L2", "R2", "J2", "Da2", "Ru2"));
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(10);
        // F10 saves both controllers after 10 ticks of walking right.
        Tap(KeyCode.F10);
        Ticks(1);
        var saved = (Pos(pc), pc.FACING_DIR, pc.lastPosition);
        // lastPosition trails by one tick's walk, 2 pixels.
        Assert.Equal(Pos(pc) - new Vector3(2, 0, 0), pc.lastPosition);
        UnityHost.Release(KeyCode.RightArrow);
        UnityHost.Hold(KeyCode.LeftArrow);
        Ticks(10);
        UnityHost.Release(KeyCode.LeftArrow);
        p2.transform.position = new Vector3(-150, 0, 0);
        p2.FACING_DIR = PlatformController.FACING_WEST;
        // F9 restores pc's position, facing and lastPosition, and puts Player2 back at (-100, 0)
        // facing east.
        Tap(KeyCode.F9);
        Ticks(1);
        Assert.Equal(saved, (Pos(pc), pc.FACING_DIR, pc.lastPosition));
        Assert.Equal((new Vector3(-100, 0, 0), PlatformController.FACING_EAST), (Pos(p2), p2.FACING_DIR));
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void ControlsSetUp_BindsEveryActionAxesAndMenuKeys()
    {
        Controls();
        // Each action reads back as the keys in its table row, except the unknown NoSuchKey, which
        // reads as Keys.None.
        for (int i = 0; i < Actions.GetLength(0); i++)
            Assert.Equal((Actions[i, 1] == "NoSuchKey" ? Keys.None : Actions[i, 1], Actions[i, 2]), (cInput.GetText(Actions[i, 0], 1), cInput.GetText(Actions[i, 0], 2)));
        Assert.True(cInput.IsAxisDefined("Horizontal") && cInput.IsAxisDefined("Vertical"));
        // The set-up also binds menu actions to keyboard keys, with joystick buttons as the
        // secondaries.
        Assert.Equal(("Return", Keys.XboxA), (cInput.GetText("Submit", 1), cInput.GetText("Submit", 2)));
        Assert.Equal(("Backspace", Keys.XboxB), (cInput.GetText("Cancel", 1), cInput.GetText("Cancel", 2)));
        Assert.Equal(("Escape", Keys.XboxStart), (cInput.GetText("PauseMenu", 1), cInput.GetText("PauseMenu", 2)));
        Assert.Equal(new Color(0.09f, 0.77f, 1f, 1f), cGUI.bgColor);
        Assert.Equal(new Vector2(1024, 1024), cGUI.windowMaxSize);
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        UnityHost.Hold(KeyCode.D);
        // D, the secondary binding of Right, moves the player.
        Assert.True(Moved(pc, 10).x > 10);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void ControlsSetUp_KeepsSavedBindingsAndRunsOnce()
    {
        // A saved binding in the form cInput.LoadExternal reads: Jump with primary J, an empty
        // secondary slot, and no axes.
        PlayerPrefs.SetString("SETTINGS-CINPUT", "Jump=J|");
        Controls();
        Assert.True(Logged("Loading input settings from PlayerPrefs"));
        // The saved J stays and the empty slot gets the default Z; Up, absent from the save, gets
        // both defaults.
        Assert.Equal(("J", "Z"), (cInput.GetText("Jump", 1), cInput.GetText("Jump", 2)));
        Assert.Equal(("UpArrow", "W"), (cInput.GetText("Up", 1), cInput.GetText("Up", 2)));
        PlayerPrefs.SetString("SETTINGS-CINPUT", "Jump=K|");
        Controls();
        // A second set-up only logs and keeps the first bindings, ignoring the changed save.
        Assert.True(Logged("cInput already initialized!"));
        Assert.Equal("J", cInput.GetText("Jump", 1));
    }

    [Fact]
    public void DebugKeys_GuiShakeFadeFlashAndAdditiveScene()
    {
        Controls();
        var shake = new GameObject("Shake");
        var src = new Cinemachine.CinemachineImpulseSource[3];
        // Three impulse sources under the object that carries DPCameraShake.
        for (int i = 0; i < 3; i++) src[i] = Make<Cinemachine.CinemachineImpulseSource>("Impulse" + i, shake.transform);
        shake.AddComponent<DPCameraShake>();
        GameObject thing = null;
        UnityHost.RegisterScene("TestAdditive", () => thing = new GameObject("AdditiveThing"));
        Tap(KeyCode.F1);
        Ticks(1);
        Assert.True(cGUI.showingGUI);
        Tap(KeyCode.F1);
        Ticks(1);
        Assert.False(cGUI.showingGUI);
        // F2, F3 and F4 each fire a different source exactly once.
        foreach (var k in new[] { KeyCode.F2, KeyCode.F3, KeyCode.F4 }) { Tap(k); Ticks(2); }
        Assert.All(src, s => Assert.Equal(1, s.ImpulseCount));
        Func<float> fade = () => Get<DPTransition>(DPTransitionManager.Instance, "transition").Fade.value;
        Tap(KeyCode.F6);
        Ticks(50);
        // F6 fades in over more than 1 s (50 ticks) and is complete by 2.2 s; F5 then fades back
        // out.
        Assert.InRange(fade(), 0.1f, 0.9f);
        Ticks(60);
        Assert.Equal(1, fade());
        Tap(KeyCode.F5);
        Ticks(110);
        Assert.Equal(0, fade());
        foreach (var k in new[] { KeyCode.F7, KeyCode.F8 })
        {
            Tap(k);
            Ticks(5);
            // F7 and F8 flash: above 0.5 after 5 ticks, back to 0 by 15.
            Assert.True(fade() > 0.5f, k + " " + fade());
            Ticks(10);
            Assert.Equal(0, fade());
        }
        // F11 loads the registered TestAdditive scene, whose builder creates AdditiveThing; F12
        // unloads it again.
        Tap(KeyCode.F11);
        Ticks(20);
        Assert.NotNull(thing);
        Assert.True(Logged("Finished load scene additive"));
        Tap(KeyCode.F12);
        Ticks(20);
        // Compared with == rather than Assert.Null: under Object's ==, a destroyed
        // UnityEngine.Object equals null while the reference itself is not null.
        Assert.True(thing == null);
        Assert.False(Logged("Exception"));
    }

    // ---- facing sprite, jump metrics
    [Fact]
    public void FacingSprite_FlipsUnlessFacingEast()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        var sr = Make<SpriteRenderer>("Sprite", pc.transform);
        // Set gives PlayerInvertSprite its renderer through the sp field.
        Set(sr.gameObject.AddComponent<PlayerInvertSprite>(), "sp", sr);
        Ticks(2);
        Assert.False(sr.flipX);
        UnityHost.Hold(KeyCode.LeftArrow);
        Ticks(2);
        Assert.True(sr.flipX);
        UnityHost.Release(KeyCode.LeftArrow);
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(2);
        Assert.False(sr.flipX);
        UnityHost.Release(KeyCode.RightArrow);
        Ticks(1);
        pc.FACING_DIR = PlatformController.FACING_NORTH;
        Ticks(1);
        // Every facing but east flips the sprite, north included.
        Assert.True(sr.flipX);
    }

    [Fact]
    public void JumpMetrics_OverlayShowsHeightAndDistance()
    {
        Box("level", -400, -16, 1000, 16);
        var pc = Player(0, 0);
        var anim = pc.gameObject.AddComponent<Animator>();
        // Set gives PlayerMetricsCalc the Animator through its anim field; after anim.Play("Jump")
        // the label is expected to show Anim: Jump.
        Set(pc.gameObject.AddComponent<PlayerMetricsCalc>(), "anim", anim);
        anim.Play("Jump");
        Ticks(3);
        float x0 = 0, x1 = 0, top = 0;
        pc.OnJumpAction += () => x0 = Pos(pc).x;
        pc.OnHitGround += () => x1 = Pos(pc).x;
        UnityHost.Hold(KeyCode.RightArrow);
        Ticks(5);
        UnityHost.Hold(KeyCode.Space);
        for (int i = 0; i < 40; i++) { Ticks(1); top = Math.Max(top, Pos(pc).y); }
        // Reads the text of the last GUILayout label from that class's private static lastLabel
        // field.
        Func<string> label = () => (string)typeof(GUILayout).GetField("lastLabel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null);
        // H is the jump's peak height and D the distance from take-off to landing, formatted as
        // the test's own string concatenation formats the floats.
        Assert.Contains("Status: \nH:" + top + "\nD:" + (x1 - x0) + "\nAnim: Jump", label());
        Assert.True(top > 20 && x1 - x0 > 50, label());
        UnityHost.Release(KeyCode.RightArrow);
        // A drop from y 100 with no jump must leave H and D as they were.
        pc.transform.position = new Vector3(x1, 100, 0);
        Ticks(40);
        Assert.Equal(0, Pos(pc).y);
        Assert.Contains("\nH:" + top + "\nD:" + (x1 - x0) + "\n", label());
    }
}
