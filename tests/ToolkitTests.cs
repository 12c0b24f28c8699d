/*
 * Exercises an entity toolkit from the outside: a registry of entities by class, type and name,
 * box and pixel-mask collision, swept movement, rope physics, camera shake, parallax tiling, a
 * fog-of-war mesh, visibility activation and a nested dictionary. The static helpers at the top
 * build the fixtures. One places a DPEntity with a hitbox and type, one fills a texture from
 * listed pixels, one wakes a masked object with its texture in place, and one lays out a rope of
 * DFMass children. Tests rely on WorldTest members (Make, Frames, Set, Get, Logged) to create
 * objects, run frames, reach members by name and read the log.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Cinemachine;
using UnityEngine;
using Xunit;

public class ToolkitTests : WorldTest
{
    /// <summary>
    /// Places a DPEntity at (x, y, 0) with a w by h hitbox. A null type skips the assignment and
    /// leaves whatever type the entity starts with.
    /// </summary>
    static DPEntity Ent(string name, float x, float y, string type, int w = 10, int h = 10)
    {
        var e = Make<DPEntity>(name);
        e.transform.position = new Vector3(x, y, 0);
        e.SetHitbox(w, h);
        if (type != null) e.type = type;
        return e;
    }

    /// <summary>
    /// Builds a size by size texture whose pixels are all default Color32, fully transparent,
    /// except the listed ones, which are white with the given alpha. Index p.y * size + p.x puts
    /// (3,3) of a 4-wide texture at entry 15.
    /// </summary>
    static Texture2D Tex(int size, params (int x, int y, byte a)[] px)
    {
        var t = new Texture2D(size, size);
        var c = new Color32[size * size];
        foreach (var p in px) c[p.y * size + p.x] = new Color32(255, 255, 255, p.a);
        t.SetPixels32(c);
        return t;
    }

    // As in a scene: the texture is set before the object wakes.
    static DPEntity Masked(string name, float x, float y, Texture2D tex, string type)
    {
        var go = new GameObject(name);
        // Keeping the object inactive while the mask texture and _type are filled in means it only
        // wakes, at SetActive(true), with both already set.
        go.SetActive(false);
        go.AddComponent<ImageMask>().maskTexture = tex;
        // Relies on adding ImageMask also giving the object a DPEntity; the hitbox then matches
        // the texture, so a 4-pixel texture gives a 4 by 4 box.
        var e = go.GetComponent<DPEntity>();
        e._type = type;
        e.SetHitbox(tex.width, tex.height);
        go.transform.position = new Vector3(x, y, 0);
        go.SetActive(true);
        return e;
    }

    static DFRopeSimulation Rope(int n)
    {
        var rope = new GameObject("Rope");
        // Masses sit 10 units apart along x under one parent, so n masses span 10 * (n - 1) units.
        // The simulation is added only after every mass exists.
        for (int i = 0; i < n; i++)
        {
            var m = Make<DFMass>("M" + i, rope.transform);
            m.mass = 10;
            m.transform.localPosition = new Vector3(10 * i, 0, 0);
        }
        return rope.AddComponent<DFRopeSimulation>();
    }

    [Fact]
    public void EntityRegistry_CollidesAndMoves()
    {
        var a = Ent("A", 0, 0, "solid");
        var b = Ent("B", 20, 0, "solid");
        var p = Ent("P", -30, 0, "hero");
        var w = Ent("W", 0, 5, "wall");
        // All four entities count for the class whatever their type. TypeFirst gives B, the newer
        // solid, so each type list is led by its newest member.
        Assert.Equal(4u, DPEngine.ClassCount(typeof(DPEntity)));
        Assert.Equal(2u, DPEngine.TypeCount("solid"));
        Assert.Same(b, DPEngine.TypeFirst("solid"));
        Assert.Same(a, DPEngine.GetInstance("A"));
        // Collide takes an absolute position, not an offset. P is tested as if at (5, 0), where
        // its box overlaps A's 0..10, yet P's own x stays -30 throughout.
        Assert.Same(a, p.Collide("solid", 5, 0));
        Assert.Same(b, p.CollideTypes(new[] { "none", "solid" }, 15, 0));
        Assert.Same(a, p.CollideWith(a, -5, 0));
        var hits = new List<DPEntity>();
        p.CollideInto("solid", 5, 0, hits);
        Assert.Equal(new[] { a }, hits);
        var arr = new DPEntity[4];
        Assert.Equal(1, p.CollideIntoArray("solid", 15, 0, arr, 4));
        Assert.Same(b, arr[0]);
        // At (0,0) A matches for solid and W at (0,5) matches for wall, giving two entries in type
        // order. B at 20 is out of reach.
        Assert.Equal(2, p.CollideTypesIntoArray(new[] { "solid", "wall" }, 0, 0, arr, 4));   // each type appended
        Assert.Equal(new[] { a, w }, arr.Take(2));
        // At x -9 P overlaps only the left sliver of A, and the normal points toward P's side.
        Assert.Same(a, p.CollideNormal("solid", -9, 0, out Vector3 n));
        Assert.Equal(new Vector3(-1, 0, 0), n);
        Assert.Equal(-30f, p.x);

        var events = new List<string>();
        // The handler gets the hit entity and the step sign, and setting stop ends the move.
        // Moving 100 from -30 halts at -10, where P's right edge meets A's left edge, recording
        // one event, A1.
        p.onMoveCollideX += (DPEntity e, int s, out bool stop) => { events.Add(e.name + s); stop = true; };
        p.MoveBy(100, 0, new[] { "solid" }, true);
        Assert.Equal(-10f, p.x);
        Assert.Equal(new[] { "A1" }, events);
        // MoveTo takes an absolute target. Rising from y 0 to 30 beside A meets nothing, so P
        // arrives.
        p.MoveTo(-10, 30, new[] { "solid" });
        Assert.Equal(30f, p.y);

        // Destroy is deferred by the engine, so the counts are read after a frame. The entity then
        // leaves the class count, its type list and the name lookup together.
        Object.Destroy(a.gameObject);
        Frames(1);
        Assert.Equal(1u, DPEngine.TypeCount("solid"));
        Assert.Null(DPEngine.GetInstance("A"));
        Assert.Equal(3u, DPEngine.ClassCount(typeof(DPEntity)));
        b.MoveByBraseham2(3, 0);                      // no solid types: moved directly
        Assert.Equal(23f, b.x);
        // A type change moves the entity between lists at once, with no frame between. B now leads
        // wall although W joined it first.
        b.type = "wall";
        Assert.Equal(0u, DPEngine.TypeCount("solid"));
        Assert.Null(DPEngine.TypeFirst("solid"));
        Assert.Same(b, DPEngine.TypeFirst("wall"));
    }

    [Fact]
    public void Engine_TypeListsAndNamesFollowAddChangeAndRemoval()
    {
        var e1 = Ent("E1", 0, 0, "t");
        var e2 = Ent("E2", 20, 0, "t");
        var e3 = Ent("E3", 40, 0, "t");
        // P has no type, so it only probes and is never found by these type queries.
        var p = Ent("P", 100, 100, null);
        Assert.Equal(3u, DPEngine.TypeCount("t"));
        Assert.Same(e3, DPEngine.TypeFirst("t"));
        e2.enabled = false;                           // middle link removed, list still walks on
        Assert.Equal(2u, DPEngine.TypeCount("t"));
        // With E2 disabled, probing at its spot (20,0) finds nothing, while E1 is still reached
        // past the removed link.
        Assert.Same(e1, p.Collide("t", 0, 0));
        Assert.Null(p.Collide("t", 20, 0));
        e3.type = "u";                                // head leaves: the next one leads
        Assert.Same(e1, DPEngine.TypeFirst("t"));
        Assert.Equal(1u, DPEngine.TypeCount("u"));
        // Re-enabling puts E2 back at the head, not at its old place.
        e2.enabled = true;
        Assert.Same(e2, DPEngine.TypeFirst("t"));
        Assert.Equal(2u, DPEngine.TypeCount("t"));
        // A _type set while the object is inactive still registers when it activates.
        var go = new GameObject("Late");
        go.SetActive(false);
        go.AddComponent<DPEntity>()._type = "t";
        go.SetActive(true);
        Assert.Equal(3u, DPEngine.TypeCount("t"));
        // Disabling the component and deactivating the object both remove entries. With all three
        // gone, the count is 0 and there is no head.
        e1.enabled = e2.enabled = false;
        go.SetActive(false);
        Assert.Equal(0u, DPEngine.TypeCount("t"));
        Assert.Null(DPEngine.TypeFirst("t"));

        // When names clash the lookup returns the newer entity, and disabling the older leaves
        // that answer in place.
        var t1 = Ent("Twin", 0, 0, null);
        var t2 = Ent("Twin", 0, 0, null);
        Assert.Same(t2, DPEngine.GetInstance("Twin"));
        t1.enabled = false;
        Assert.Same(t2, DPEngine.GetInstance("Twin"));
        t2.enabled = false;
        Assert.Null(DPEngine.GetInstance("Twin"));
    }

    [Fact]
    public void Collide_EdgesOriginsExclusionsAndLimits()
    {
        var a = Ent("A", 0, 0, "solid");
        var p = Ent("P", 50, 50, null);
        // Boxes that only share an edge do not collide: at 10 units in any direction P touches A,
        // while at 9.5 they overlap by half a unit.
        foreach (var (x, y) in new[] { (10f, 0f), (-10f, 0f), (0f, 10f), (0f, -10f) })
            Assert.Null(p.Collide("solid", x, y));
        Assert.Same(a, p.Collide("solid", 9.5f, 0));
        // The extra 5, 5 shifts the box to span position minus 5 to plus 5. At x 15 it starts at
        // 10 and only touches A; at 14 it overlaps.
        p.SetHitbox(10, 10, 5, 5);
        Assert.Null(p.Collide("solid", 15, 5));
        Assert.Same(a, p.Collide("solid", 14, 5));
        // An entity with collidable false is skipped even while overlapping.
        a.collidable = false;
        Assert.Null(p.Collide("solid", 5, 5));
        a.collidable = true;
        var b = Ent("B", 2, 0, "solid");
        // The last argument excludes an entity: B, newest and so first in the list, is skipped and
        // A returned.
        Assert.Same(a, p.Collide("solid", 5, 5, b));
        var arr = new DPEntity[2];
        // The limit of 1 caps the results although A and B both overlap, and the second slot stays
        // null.
        Assert.Equal(1, p.CollideIntoArray("solid", 5, 5, arr, 1));
        Assert.Null(arr[1]);
        var list = new List<DPEntity>();
        // CollideInto appends without clearing, so two calls over A and B leave four entries.
        p.CollideInto("solid", 5, 5, list);
        p.CollideInto("solid", 5, 5, list);
        Assert.Equal(4, list.Count);
        Assert.Equal(new Vector3(50, 50, 0), p.transform.position);
    }

    [Fact]
    public void MoveBy_SweepStopsAtSolidsAndEventsDecide()
    {
        // A wall 1 unit wide, spanning x 20..21, lies across P's path.
        Ent("Wall", 20, 0, "solid", 1, 10);
        var p = Ent("P", 0, 0, null);
        var solid = new[] { "solid" };
        p.MoveBy(40, 0, solid);                       // clear destination: jumps through the thin wall
        Assert.Equal(40f, p.x);
        p.x = 0;
        // A target of 15 would overlap the wall, so P halts at 10 with its right edge at the
        // wall's left edge, 20.
        p.MoveBy(15, 0, solid);                       // blocked destination: steps and stops touching
        Assert.Equal(10f, p.x);
        p.x = 0;
        // With the fourth argument true the sweep runs even toward a clear target, so the thin
        // wall stops P at 10 instead of 40.
        p.MoveBy(40, 0, solid, true);
        Assert.Equal(10f, p.x);

        Ent("Floor", 0, -20, "solid", 10, 1);
        int calls = 0;
        p.x = 0;
        // The floor spans y -20..-19. Each position from y -20 down to -29 overlaps it, giving ten
        // downward calls worth 1 each; any other sign would add 100.
        p.onMoveCollideY += (DPEntity e, int s, out bool stop) => { calls += s == -1 ? 1 : 100; stop = false; };
        p.MoveBy(0, -30, solid, true);                // the handler lets it pass through the floor
        Assert.Equal(-30f, p.y);
        Assert.Equal(10, calls);

        // Fractional moves accumulate: a total of 0.4 leaves x at 0, and 0.6 gives 1.
        for (int i = 0; i < 2; i++) p.MoveBy(0.2f, 0);
        Assert.Equal(0f, p.x);
        p.MoveBy(0.2f, 0);
        Assert.Equal(1f, p.x);
    }

    [Fact]
    public void CollideNormal_FlagsPickTheTouchedFace()
    {
        var a = Ent("A", 0, 0, "solid");
        var p = Ent("P", 50, 50, null);
        // P sits 9 units off A's origin on each side in turn, and the normal points from A toward
        // that side.
        foreach (var (x, y, nx, ny) in new[] { (-9f, 0f, -1f, 0f), (9f, 0f, 1f, 0f), (0f, 9f, 0f, 1f), (0f, -9f, 0f, -1f) })
        {
            Assert.Same(a, p.CollideNormal("solid", x, y, out Vector3 n));
            Assert.Equal(new Vector3(nx, ny, 0), n);
        }
        // On a miss the out normal is zero.
        Assert.Null(p.CollideNormal("solid", 30, 0, out Vector3 miss));
        Assert.Equal(Vector3.zero, miss);
        // A handler on the hit entity replaces the computed normal.
        a.onGetCustonNormal += (out Vector3 c) => c = new Vector3(0, 0, 1);
        p.CollideNormal("solid", -9, 0, out Vector3 custom);
        Assert.Equal(new Vector3(0, 0, 1), custom);
    }

    [Fact]
    public void ImageMask_CollidesOnlyOnOpaquePixels()
    {
        // A 4 by 4 mask opaque only at pixel (3,3), probed by a 1 by 1 box.
        var m = Masked("M", 0, 0, Tex(4, (3, 3, 255)), "masked");
        var b = Ent("B", 20, 20, "box", 1, 1);
        Assert.IsType<PixelMask>(m.mask);
        // B at (3,3) covers just the opaque pixel; (0,0) and (2,3) are transparent. From the
        // mask's side, M at (17,17) puts that pixel on B at (20,20), while (18,17) moves it to
        // (21,20), which only touches B.
        Assert.Null(b.Collide("masked", 0, 0));
        Assert.Null(b.Collide("masked", 2, 3));
        Assert.Same(m, b.Collide("masked", 3, 3));
        Assert.Same(b, m.Collide("box", 17, 17));
        Assert.Null(m.Collide("box", 18, 17));
    }

    [Fact]
    public void PixelMask_ThresholdsAgainstBoxPointCircleAndMask()
    {
        // Pixel (0,0) is fully opaque and (5,5) has alpha 1, equal to the threshold the first
        // checks use.
        var m = Masked("M", 0, 0, Tex(8, (0, 0, 255), (5, 5, 1)), "masked");
        var pm = (PixelMask)m.mask;
        var b = Ent("B", 50, 50, null, 1, 1);
        Assert.Same(m, b.Collide("masked", 5, 5));    // box: alpha equal to the threshold counts
        Assert.False(pm.CollidePoint(new Vector2(5, 5)));   // point: alpha must exceed it
        Assert.True(pm.CollidePoint(new Vector2(0, 0)));
        // Raising the threshold to 2 drops the alpha-1 pixel from box checks.
        pm.threshold = 2;
        Assert.Null(b.Collide("masked", 5, 5));
        pm.threshold = 1;

        var c = Ent("C", 50, 50, null, 4, 4);
        c.mask = new Circle(2);
        var h = Ent("H", 50, 50, null, 4, 4);
        h.mask = new Hitbox(4, 4);
        Assert.Same(m, h.Collide("masked", 0, 0));    // the square covers pixel (0,0)
        Assert.Null(c.Collide("masked", 0, 0));       // the round shape does not reach its corner
        Assert.Same(m, c.Collide("masked", -2, -2));

        // N is a second mask, opaque only at its (0,0). At offsets (0,0) and (5,5) that pixel
        // meets M's opaque and alpha-1 pixels; at (1,1) and (4,4) it meets transparent ones.
        var n = Masked("N", 50, 50, Tex(4, (0, 0, 255)), null);
        Assert.Same(m, n.Collide("masked", 0, 0));
        Assert.Null(n.Collide("masked", 1, 1));
        Assert.Null(n.Collide("masked", 4, 4));
        Assert.Same(m, n.Collide("masked", 5, 5));
        pm.threshold = 2;                             // each mask keeps its own cutoff
        Assert.Null(n.Collide("masked", 5, 5));
    }

    [Fact]
    public void Rope_WakesNearPlayerSwingsPinned()
    {
        // The player stands 150 units from the pinned mass, close enough for the rope to run.
        var player = Ent("Player", 150, 0, "player");
        var rope = Rope(4);
        Frames(180);                                  // a 30-unit rope held level swings down past the bottom
        var m = rope.masses;
        Assert.Equal(4, m.Length);
        // The first mass stays at the origin with zero velocity, so it is the fixed end.
        Assert.Equal((Vector3.zero, Vector3.zero), (m[0].transform.position, m[0].Velocity));
        var end = m[3].transform.position;
        Assert.True(end.x < 0 && end.y < -25, "end mass: " + end);
        // Each link stays within 9 to 11 units of its starting spacing of 10.
        for (int i = 0; i < 3; i++)
            Assert.InRange(Vector3.Distance(m[i].transform.position, m[i + 1].transform.position), 9f, 11f);

        // At 300 the player is out of range; once a frame has passed the end mass stops moving.
        player.transform.position = new Vector3(300, 0, 0);
        Frames(1);
        var frozen = m[3].transform.position;
        Frames(10);
        Assert.Equal(frozen, m[3].transform.position);
        Assert.False(Logged("Exception"));
    }

    [Fact]
    public void Rope_WakesOnlyWithin200UnitsOfAPlayer()
    {
        // Both players are beyond 200 units, so the rope stays idle and mass 1 keeps its start.
        var p1 = Ent("Player", 250, 0, null);
        var p2 = Ent("Player2", 1000, 0, null);
        var rope = Rope(2);
        Frames(2);
        Assert.False(Get<bool>(rope, "Active"));
        Assert.Equal(new Vector3(10, 0, 0), rope.masses[1].transform.position);
        // (199, -199) lies about 281 units away yet wakes the rope, while (0, 200) does not, so
        // the limit holds per axis and excludes exactly 200.
        p1.transform.position = new Vector3(199, -199, 0);
        Frames(1);
        Assert.True(Get<bool>(rope, "Active"));
        p1.transform.position = new Vector3(0, 200, 0);
        Frames(1);
        Assert.False(Get<bool>(rope, "Active"));
        p2.transform.position = new Vector3(-150, 0, 0);
        Frames(1);
        Assert.True(Get<bool>(rope, "Active"));
    }

    [Fact]
    public void Simulation_ResetsOnlyOffToOnAndMassClampsEachAxis()
    {
        var rope = Rope(4);                           // no player: only the calls below switch it
        Frames(1);
        // Turning on from off resets the rope; after 30 frames the end mass has left (30,0,0).
        rope.SetSimulationActive(true);
        Frames(30);
        var end = rope.masses[3];
        var moved = end.transform.position;
        Assert.NotEqual(new Vector3(30, 0, 0), moved);
        // A second call while already on does not reset, and while off the masses hold still.
        rope.SetSimulationActive(true);
        Assert.Equal(moved, end.transform.position);
        rope.SetSimulationActive(false);
        Frames(5);
        Assert.Equal(moved, end.transform.position);
        // Off to on returns the end mass to (30,0,0) with zero velocity.
        rope.SetSimulationActive(true);
        Assert.Equal(new Vector3(30, 0, 0), end.transform.position);
        Assert.Equal(Vector3.zero, end.Velocity);

        end.Init();
        // After Init the force is clamped per axis to plus or minus 5000 on the sum: 8000 becomes
        // 5000 and 1000 stays. Adding (-12000,-7000,3) gives (-7000,-6000,3), clamped to
        // (-5000,-5000,3).
        end.AddForce(new Vector3(8000, 1000, 0));
        Assert.Equal(new Vector3(5000, 1000, 0), end.Force);
        end.AddForce(new Vector3(-12000, -7000, 3));
        Assert.Equal(new Vector3(-5000, -5000, 3), end.Force);
    }

    [Fact]
    public void CameraShake_ByIndexNameAndVelocity()
    {
        var root = new GameObject("Shaker");
        var small = Make<CinemachineImpulseSource>("Small", root.transform);
        var big = Make<CinemachineImpulseSource>("Big", root.transform);
        var shake = root.AddComponent<DPCameraShake>();
        // Adding the component sets the static Instance.
        Assert.Same(shake, DPCameraShake.Instance);
        // Index 1 picks Big, the second child. With no velocity given, the impulse is
        // Vector3.down.
        shake.ShakeCamera(1);
        Assert.Equal((1, Vector3.down), (big.ImpulseCount, big.LastImpulse));
        shake.ShakeCamera("Small");
        shake.ShakeCamera(new Vector3(1, 2, 0), "Big");
        Assert.Equal((2, new Vector3(1, 2, 0)), (big.ImpulseCount, big.LastImpulse));
        // A velocity alone goes to index 0, Small, now at two impulses with the earlier call by
        // name.
        shake.ShakeCamera(new Vector3(3, 0, 0));
        Assert.Equal((2, new Vector3(3, 0, 0)), (small.ImpulseCount, small.LastImpulse));
        // Bad indexes and unknown names each log an error and fire nothing, so both counts stay at
        // 2.
        shake.ShakeCamera(2);
        shake.ShakeCamera(new Vector3(1, 0, 0), -1);
        shake.ShakeCamera("Nope");
        shake.ShakeCamera(Vector3.up, "Gone");
        Assert.True(Logged("Error: Invalid Impulse Source: 2"));
        Assert.True(Logged("Error: Invalid Impulse Source: -1"));
        Assert.True(Logged("Error: Invalid Impulse Source: Nope"));
        Assert.True(Logged("Error: Invalid Impulse Source: Gone"));
        Assert.Equal((2, 2), (small.ImpulseCount, big.ImpulseCount));
    }

    [Fact]
    public void Parallax_SpawnsTilesAndWrapsWithParent()
    {
        var cam = new GameObject("Cam");
        var layer = Make<DPParallaxElement>("Layer", cam.transform);
        var sprite = Sprite.Create(new Texture2D(320, 180), new Rect(0, 0, 320, 180), new Vector2(0.5f, 0.5f));
        Set(layer, "Image", sprite);
        Set(layer, "UseDoubleSize", true);
        Set(layer, "scrollSpeedX", 0.5f);
        Set(layer, "sortingOrder", 3);
        var spawn = typeof(DPParallaxElement).GetMethod("SpawnChildren", BindingFlags.Instance | BindingFlags.NonPublic);
        spawn.Invoke(layer, null);
        spawn.Invoke(layer, null);                    // a second press rebuilds, not stacks
        var tiles = layer.transform.Cast<Transform>().ToDictionary(t => t.name, t => t.localPosition.x);
        // With UseDoubleSize there are five tiles, spaced by the 320-pixel texture width, from
        // -640 to 640. Each copies the sprite and sorting order.
        Assert.Equal(new Dictionary<string, float> { ["Center"] = 0, ["Left"] = -320, ["Right"] = 320, ["Left2"] = -640, ["Right2"] = 640 }, tiles);
        var sr = layer.transform.Find("Left2").GetComponent<SpriteRenderer>();
        Assert.Equal((sprite, 3), (sr.sprite, sr.sortingOrder));

        // The layer's local x stays inside one tile width as the camera moves, and its y cancels
        // the camera's y of 10.
        cam.transform.position = new Vector3(700, 10, 0);
        Frames(1);
        Assert.Equal(new Vector3(290, -10, 0), layer.transform.localPosition);
        cam.transform.position = new Vector3(100, 0, 0);
        Frames(1);
        Assert.Equal(new Vector3(270, 0, 0), layer.transform.localPosition);
    }

    [Fact]
    public void FogOfWar_FansAroundAndCutsAtBoxes()
    {
        // A 2 by 20 box at x 5 puts its near face at x 4, inside the view radius of 10. The mask
        // selects only layer 8.
        var wall = new GameObject("Wall") { layer = 8 };
        wall.transform.position = new Vector3(5, 0, 0);
        wall.AddComponent<BoxCollider2D>().size = new Vector2(2, 20);
        var fog = Make<DPFogOfWar2D>("Fog");
        fog.viewRadius = 10;
        Set(fog, "obstacleMask", (LayerMask)(1 << 8));
        Set(fog, "FadeColor", true);
        Frames(1);
        var mesh = fog.GetComponent<MeshFilter>().mesh;
        var v = mesh.vertices;
        var tri = mesh.triangles;
        // Counting stops at the first triangle whose middle index is 0. Every triangle before it
        // fans from vertex 0 as (0, k+1, k+2).
        int fans = 0;
        while (tri[fans * 3 + 1] != 0) fans++;
        int points = fans + 1;
        // Rays every 2 degrees around 360 give 181 points, so a larger count means edge points
        // were inserted.
        Assert.True(points > 181, "edge points added: " + points);
        for (int k = 0; k < fans; k++) Assert.Equal((0, k + 1, k + 2), (tri[k * 3], tri[k * 3 + 1], tri[k * 3 + 2]));
        Assert.Equal(Vector3.zero, v[0]);
        // The first rim point lies straight down at full radius.
        Assert.True(Vector3.Distance(v[1], new Vector3(0, -10, 0)) < 1e-3f);
        // The ray along +x stops at the face (4,0,0), and no vertex passes x 4 or radius 10.
        Assert.Contains(v.Take(points + 1), p => Vector3.Distance(p, new Vector3(4, 0, 0)) < 1e-3f);
        Assert.All(v.Take(points + 1), p => Assert.True(p.x <= 4.001f && p.magnitude <= 10.001f, p.ToString()));
        // the edge at 23.58 degrees is resolved between the rays at 22 and 24 degrees
        float rad = 23.5f * Mathf.Deg2Rad;
        // The face x = 4 meets radius 10 where sin θ = 0.4. At 23.5 degrees, 10 · sin θ ≈ 3.99, so
        // that rim point stays just clear of the face.
        Assert.Contains(v.Take(points + 1), p => Vector3.Distance(p, new Vector3(Mathf.Sin(rad), Mathf.Cos(rad), 0) * 10) < 1e-3f);

        var heard = new List<float>();
        fog.OnFOVRadiusChange += heard.Add;
        // A negative request is reported as 0, so the radius is clamped at zero before the event
        // fires.
        fog.ChangeRadius(-5);
        fog.ChangeRadius(6);
        Assert.Equal(new[] { 0f, 6f }, heard);
        Frames(1, 1f);                                 // the drawn radius eases at 1 unit a second
        // After one second the drawn radius has eased from 10 toward 6 by one unit, to 9.
        Assert.True(Mathf.Abs(fog.GetComponent<MeshFilter>().mesh.vertices[1].magnitude - 9) < 1e-3f);
        Assert.All(fog.GetComponent<MeshFilter>().mesh.colors.Take(points + 1), c => Assert.InRange(c.r, -1e-4f, 1f));   // faded over the drawn radius
        Assert.False(Logged("Error"));
    }

    [Fact]
    public void ActivateObjectWhenVisible_FollowsVisibility()
    {
        // An orthographic camera at its default size sees the sprite at (0,0) and (0,4) but not at
        // (20,0). IsAlive follows after each frame.
        var cam = Make<Camera>("Cam");
        cam.orthographic = true;
        var v = Make<ActivateObjectWhenVisible>("Enemy");
        v.IsAlive = false;
        v.gameObject.AddComponent<SpriteRenderer>();
        Frames(1);
        Assert.True(v.IsAlive);
        v.transform.position = new Vector3(20, 0, 0);
        Frames(1);
        Assert.False(v.IsAlive);
        v.transform.position = new Vector3(0, 4, 0);
        Frames(1);
        Assert.True(v.IsAlive);
    }

    [Fact]
    public void MultiKeyDictionary_AddsInnerMapsOnRead()
    {
        var d = new MultiKeyDictionary<string, int, string>();
        // ContainsKey adds nothing, but reading d["a"] creates and stores an empty inner map, so
        // the outer count becomes one.
        Assert.False(d.ContainsKey("a", 1));
        Assert.Empty(d);
        Assert.Empty(d["a"]);
        Assert.Single(d);
        d["a"][1] = "x";
        Assert.True(d.ContainsKey("a", 1));
        Assert.False(d.ContainsKey("a", 2));
        Assert.Equal("x", d["a"][1]);
    }
}
