/*
 * Runs each enemy kind in a small built scene beside a real player, then checks only what can be
 * seen frame by frame: positions, health, state and animation names, collider and renderer
 * switches, and a few private fields read or set by name. Every test starts with Place, which
 * builds ground, optional terrain, the player and the enemy in one Engine.Build and caches the
 * player for later asserts. StepUntil and SwingWhenInReach advance frames with Step or Hold until
 * a condition holds or a frame budget runs out, and every test ends by asserting the engine
 * recorded no exceptions.
 */
using System;
using StandIn;
using UnityEngine;
using Xunit;

/// <summary>
/// Enemies placed beside the player, run through their own Update: patrol, sight, chase, skills, fleeing and death.
/// </summary>
public class EnemyTests : EngineTest
{
    /// <summary>
    /// Set on every call to Place, so helpers and asserts that read them only work after Place has
    /// run.
    /// </summary>
    private GameObject _player;
    private EntityController _playerEntity;

    /// <summary>Ground from x -20 to 40 with its top at y 0, the player at x 0, more terrain, then the enemy.</summary>
    private GameObject Place(Func<GameObject> enemy, Action terrain = null)
    {
        // Assigned inside the build callback, because the enemy can only be made once the build
        // runs.
        GameObject built = null;
        Engine.Build(() =>
        {
            // Ground takes left x, top y, width and height, so this spans x -20 to 40 with its top
            // at 0 and its bottom at -2.
            Scenes.Ground(-20f, 0f, 60f, 2f);
            // A null terrain is skipped, so the plain ground is all there is.
            terrain?.Invoke();
            _player = Scenes.Player(Vector2.zero);
            // The enemy comes last, so the ground, the terrain and the player already exist when
            // it is created in the same build.
            built = enemy();
        });
        _playerEntity = _player.GetComponent<EntityController>();
        // NormalAttack reads its box only as a shape for OverlapBox; left enabled, the trigger would set off trigger
        // areas on its own (an NPCFlip area would flip twice as the sword and then the body enter).
        _player.GetComponentInChildren<NormalAttack>().GetComponent<BoxCollider2D>().enabled = false;
        return built;
    }

    /// <summary>A cave ceiling 4.5 above the ground, where flyers keep low.</summary>
    private static void Ceiling() => Scenes.Ground(-20f, 6.5f, 60f, 2f);

    /// <summary>
    /// The condition is checked before each step, so one already true costs no frames; the final
    /// check also counts a condition met on the last allowed step, so at most frames steps are
    /// taken.
    /// </summary>
    private static bool StepUntil(Func<bool> condition, int frames)
    {
        for (int i = 0; i < frames && !condition(); i++) Step();
        return condition();
    }

    /// <summary>The player swings its sword whenever the target's body is within the sword's box; true once hit.</summary>
    private bool SwingWhenInReach(EntityController target, int frames)
    {
        // The sword's box bounds stand for the attack's reach; the target's body box is what the
        // hit must overlap.
        BoxCollider2D sword = _player.GetComponentInChildren<NormalAttack>().GetComponent<BoxCollider2D>();
        BoxCollider2D body = target.GetComponent<BoxCollider2D>();
        int health = target.GetCurrentHp();
        // The loop ends on the first frame the target's health drops, so only one hit is ever
        // landed.
        for (int i = 0; i < frames && target.GetCurrentHp() == health; i++)
        {
            Bounds a = sword.bounds, b = body.bounds;
            // Axis-aligned overlap with strict comparisons, so boxes that only touch at an edge do
            // not count as in reach.
            bool inReach = a.min.x < b.max.x && b.min.x < a.max.x && a.min.y < b.max.y && b.min.y < a.max.y;
            // Each pass either holds Attack or steps once, so the player never swings at empty
            // air.
            if (inReach) Hold("Attack");
            else Step();
        }
        // True only if the health fell below its value at the start.
        return target.GetCurrentHp() < health;
    }

    /// <summary>
    /// Distance between the two transforms in the x-y plane, with z dropped by the Vector2
    /// conversion.
    /// </summary>
    private float DistanceToPlayer(GameObject enemy) => Vector2.Distance(enemy.transform.position, _player.transform.position);

    [Fact]
    public void APatrollerTurnsAtAWallAndAtALedgeWithoutFalling()
    {
        // A platform from x 10 to 18 (top at y 3) with a wall from x 16 to 17 standing on it.
        GameObject beetle = Place(() => Enemies.BasicBeetle(new Vector2(12f, 3f)), () =>
        {
            // Platform from x 10 to 18 with its top at y 3; the wall box spans y 3 to 5, so it
            // stands on the platform.
            Scenes.Ground(10f, 3f, 8f, 1f);
            Scenes.Ground(16f, 5f, 1f, 2f);
        });
        // Extremes are kept over all 200 frames, so a single frame past a limit fails the test.
        float minX = float.MaxValue, maxX = float.MinValue, lowest = float.MaxValue;
        for (int i = 0; i < 200; i++)
        {
            Step();
            minX = Mathf.Min(minX, beetle.transform.position.x);
            maxX = Mathf.Max(maxX, beetle.transform.position.x);
            lowest = Mathf.Min(lowest, beetle.transform.position.y);
        }

        // The wall's left face is at x 16, so a top x of at most 15.1 means the beetle turned
        // before walking into it.
        Assert.InRange(maxX, 14.5f, 15.1f);
        // The ledge is at x 10, so a lowest x of at least 10.3 means it turned before stepping
        // off.
        Assert.InRange(minX, 10.3f, 11f);
        // The lowest y equal to the platform top, to two decimals, shows it never dropped off.
        Assert.Equal(3f, lowest, 2);
        // The player at x 0 is never touched by a beetle kept on a platform that starts at x 10.
        Assert.Equal(5, _playerEntity.GetCurrentHp());
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AHitPatrollerTurnsToFaceThePlayer(bool facingRight)
    {
        // The beetle stands right of the player, so facing the player means facing left, whichever
        // way it started.
        GameObject beetle = Place(() => Enemies.BasicBeetle(new Vector2(4f, 0f), facingRight));
        EntityController entity = beetle.GetComponent<EntityController>();
        // A few frames let it settle before the hit.
        Step(5);

        entity.ReceiveDamage(1);
        Step(40);
        Assert.False(entity.IsMovingRight());
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(Enemies.Kind.Skeleton, 4f)]
    [InlineData(Enemies.Kind.CrystalSlime, 5f)]
    [InlineData(Enemies.Kind.Worm, 4f)]
    public void AGroundEnemyStandsStillWhileItAttacks(Enemies.Kind kind, float x)
    {
        // Placed facing left, toward the player at x 0.
        GameObject enemy = Place(() => Enemies.Spawn(kind, new Vector2(x, 0f), false));
        EntityController entity = enemy.GetComponent<EntityController>();

        // Waits up to 120 frames for either an attack or a skill, since kinds differ in which
        // state they use.
        Assert.True(StepUntil(() => entity.GetCurrentState() == StateType.Attack || entity.GetCurrentState() == StateType.Skill, 120));
        float start = enemy.transform.position.x;
        Step(20);
        // x unchanged to one decimal over 20 frames while attacking.
        Assert.Equal(start, enemy.transform.position.x, 1);
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void AHunterNoticesThePlayerBehindItUnlessAWallHidesIt(bool wall)
    {
        // The Ratz faces right, away from the player at x 0; the wall fills x 1.5 to 2.5 from y 0
        // to 6.5, between them.
        GameObject ratz = Place(() => Enemies.Ratz(new Vector2(4f, 0f), true), () =>
        {
            if (wall) Scenes.Ground(1.5f, 6.5f, 1f, 6.5f);
        });
        Step(60);

        if (wall)
        {
            // Behind the wall it never notices the player, keeps patrolling right past x 6 and
            // leaves the player's health alone.
            Assert.True(ratz.transform.position.x > 6f, "x=" + ratz.transform.position.x);
            Assert.Equal(5, _playerEntity.GetCurrentHp());
        }
        else
        {
            // Without the wall it turns left and moves toward the player.
            Assert.True(ratz.transform.position.x < 4f, "x=" + ratz.transform.position.x);
            Assert.False(ratz.GetComponent<EntityController>().IsMovingRight());
        }
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AFlyerChargesThenDivesAtThePlayer()
    {
        // The ceiling keeps the flyer's space at most 4.5 high, so a dive has little height to
        // cover.
        GameObject flyer = Place(() => Enemies.FlederRatz(new Vector2(8f, 3f), false), Ceiling);
        EntityController entity = flyer.GetComponent<EntityController>();

        // Up to 240 frames for the flyer to enter its attack state.
        Assert.True(StepUntil(() => entity.GetCurrentState() == StateType.Attack, 240), "no dive");
        Assert.Equal("DiveBomb", entity.Anim.CurrentStateName);
        // The player is still unharmed when the dive starts, so the hit that follows comes from
        // the dive itself.
        Assert.Equal(5, _playerEntity.GetCurrentHp());
        Assert.True(StepUntil(() => _playerEntity.GetCurrentHp() < 5, 60), "the dive missed");
        // Below y 1.5 shows it came down from its start height of 3.
        Assert.True(flyer.transform.position.y < 1.5f, "y=" + flyer.transform.position.y);
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(false, "ChasingPlayer")]
    [InlineData(true, "Normal")]
    public void AFlyerSeesThePlayerFartherAheadThanBehind(bool facingRight, string behaviour)
    {
        // 15 away: past the back range (10), within the range ahead (20).
        GameObject flyer = Place(() => Enemies.FlederRatz(new Vector2(15f, 3f), facingRight), Ceiling);
        Step(5);
        // Reads the private behaviour field by name and compares its ToString; facing left puts
        // the player ahead, facing right puts it behind.
        Assert.Equal(behaviour, Serialized.Get(flyer.GetComponent<FlederRatz>(), "_currentBehaviour").ToString());
    }

    [Fact]
    public void TheWolfKeepsItsDistanceThenGrowlsAndLeapsOnItsBeat()
    {
        // Five units right of the player, facing it.
        GameObject wolf = Place(() => Enemies.Wolf(new Vector2(5f, 0f), false));
        EntityController entity = wolf.GetComponent<EntityController>();
        // The attack beat comes every 20 s at (time + offset); this wolf's comes at 2 s.
        Serialized.Set(wolf.GetComponent<Wolf>(), "_attackCycleOffset", 18f);

        // After 100 frames the wolf has backed off from x 5 to between 6 and 7 instead of closing
        // in.
        Step(100);
        Assert.InRange(wolf.transform.position.x, 6f, 7f);
        Assert.True(StepUntil(() => entity.Anim.CurrentStateName == "Growl", 60), "no growl");
        // The growl comes before any damage, so the leap that follows is what must land.
        Assert.Equal(5, _playerEntity.GetCurrentHp());
        Assert.True(StepUntil(() => entity.Anim.CurrentStateName == "JumpAttack", 120), "no leap");
        Assert.True(StepUntil(() => _playerEntity.GetCurrentHp() < 5, 60), "the leap missed");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASpitFliesFromTheBulletContainerAndEndsOnThePlayer()
    {
        // Five units right of the player, facing it.
        Place(() => Enemies.CrystalSlime(new Vector2(5f, 0f), false));

        // Exactly one bullet listed by UtilityManager means a single spit has been fired.
        Assert.True(StepUntil(() => UtilityManager.Instance.GetAllBullets().Count == 1, 60), "no spit");
        Bullet spit = UtilityManager.Instance.GetAllBullets()[0].GetComponent<Bullet>();
        Assert.Equal(5, _playerEntity.GetCurrentHp());
        // Unity's == treats a destroyed object as null, so this waits for the spit to be
        // destroyed.
        Assert.True(StepUntil(() => spit == null, 60), "the spit flies on");
        // A single spit costs exactly one health.
        Assert.Equal(4, _playerEntity.GetCurrentHp());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADyingBatDropsToTheGroundBeforeItIsGone()
    {
        GameObject bat = Place(() => Enemies.Bat(new Vector2(8f, 3f), false), Ceiling);
        EntityController entity = bat.GetComponent<EntityController>();
        // A few frames let the bat start flying before it is hit.
        Step(10);

        // Damage equal to the current health kills it with one call.
        entity.ReceiveDamage(entity.GetCurrentHp());
        float lowest = bat.transform.position.y;
        // The lowest height is sampled every frame until the object is destroyed, so the fall is
        // recorded before it disappears.
        Assert.True(StepUntil(() =>
        {
            lowest = Mathf.Min(lowest, bat.transform.position.y);
            return bat == null;
        }, 180), "still there");
        // A lowest y of 0, the ground's top, means it reached the floor rather than vanishing in
        // the air.
        Assert.Equal(0f, lowest, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheSpiderHangsAboveTheFloorAndClimbsBackWhenTouched()
    {
        // No ceiling; the spider starts 3.5 above the ground, right of the player.
        GameObject spider = Place(() => Enemies.Spider(new Vector2(5f, 3.5f)));
        float lowest = spider.transform.position.y;

        Assert.True(StepUntil(() =>
        {
            lowest = Mathf.Min(lowest, spider.transform.position.y);
            return spider.transform.position.y < 1.5f;
        }, 120), "it never came down");
        // Thirty more frames give it time to settle at its lowest point, which is then sampled
        // once.
        Step(30);
        lowest = Mathf.Min(lowest, spider.transform.position.y);
        // Staying above 0.5 shows it hangs rather than landing.
        Assert.True(lowest > 0.5f, "down to " + lowest);

        // Walks right one frame at a time until the player is hurt, for at most 90 frames.
        for (int i = 0; i < 90 && _playerEntity.GetCurrentHp() == 5; i++) Hold("MoveHorizontal=1");
        Assert.Equal(4, _playerEntity.GetCurrentHp());
        // Climbing back above 3.4 brings it close to its start height of 3.5.
        Assert.True(StepUntil(() => spider.transform.position.y > 3.4f, 90), "y=" + spider.transform.position.y);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheWormLiesBuriedUntilThePlayerComesNearThenBurstsOut()
    {
        // Nine units right of the player, far enough to stay buried at the start.
        GameObject worm = Place(() => Enemies.Worm(new Vector2(9f, 0f), false));
        BoxCollider2D body = worm.GetComponent<BoxCollider2D>();
        Step(60);
        // A disabled body means the worm cannot be hit or touched while buried.
        Assert.False(body.enabled);
        // Buried, it does not wander.
        Assert.Equal(9f, worm.transform.position.x, 2);

        // Thirty frames of walking right bring the player near enough to wake it.
        Hold("MoveHorizontal=1", 30);
        float highest = worm.transform.position.y;
        // The peak height is tracked until the body switches on, so the rise out of the ground is
        // caught.
        Assert.True(StepUntil(() =>
        {
            highest = Mathf.Max(highest, worm.transform.position.y);
            return body.enabled;
        }, 60), "still buried");
        Assert.True(highest > 0.5f, "up to " + highest);
        Assert.True(StepUntil(() => _playerEntity.GetCurrentHp() < 5, 150), "no bite");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheGhostTouchesThePlayerVanishesReappearsNearItAndComesAgain()
    {
        // Floats two units up, six right of the player.
        GameObject ghost = Place(() => Enemies.Ghost(new Vector2(6f, 2f)));
        BoxCollider2D body = ghost.GetComponent<BoxCollider2D>();
        SpriteRenderer look = ghost.GetComponentInChildren<SpriteRenderer>();

        Assert.True(StepUntil(() => _playerEntity.GetCurrentHp() < 5, 150), "the ghost never touched the player");
        // A hidden renderer marks the vanish, and the body is switched off with it.
        Assert.True(StepUntil(() => !look.enabled, 240), "the ghost never vanished");
        Assert.False(body.enabled);
        // Health after the first touch, so a later drop can only come from the next approach.
        int health = _playerEntity.GetCurrentHp();

        Assert.True(StepUntil(() => look.enabled, 240), "the ghost never came back");
        Assert.True(body.enabled);
        // It reappears about five units from the player, not where it vanished.
        Assert.InRange(DistanceToPlayer(ghost), 4.5f, 5.5f);
        // No damage while it was gone.
        Assert.Equal(health, _playerEntity.GetCurrentHp());
        Assert.True(StepUntil(() => _playerEntity.GetCurrentHp() < health, 300), "the ghost never came at the player again");
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(Enemies.Kind.Ratz, 6f, 0f)]
    [InlineData(Enemies.Kind.Bat, 2f, 1f)]
    [InlineData(Enemies.Kind.Ghost, 6f, 2f)]
    public void AnEnemyHitByTheSwordFleesFromThePlayer(Enemies.Kind kind, float x, float y)
    {
        // The ceiling is added for every kind so the bat and the ghost fly in a low space, as in
        // the flyer tests.
        GameObject enemy = Place(() => Enemies.Spawn(kind, new Vector2(x, y), false), Ceiling);
        EntityController entity = enemy.GetComponent<EntityController>();

        Assert.True(SwingWhenInReach(entity, 300), "never hit");
        // Distance measured right after the hit, as the baseline for fleeing.
        float distance = DistanceToPlayer(enemy);
        Step(60);

        // More than 2 units farther within 60 frames shows a retreat rather than drifting or
        // chasing.
        Assert.True(DistanceToPlayer(enemy) > distance + 2f, "from " + distance + " to " + DistanceToPlayer(enemy));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ABatSetNotToFleeKeepsChasingWhenHit()
    {
        GameObject bat = Place(() => Enemies.Bat(new Vector2(4f, 2f), false), Ceiling);
        // Set before the bat's first frame, so its behaviour reads the value from the start.
        Serialized.Set(bat.GetComponent<Bat>(), "_fleeAfterHit", false);
        Step(10);

        bat.GetComponent<EntityController>().ReceiveDamage(1);
        Step(10);
        // It keeps chasing after the hit instead of fleeing.
        Assert.Equal("ChasingPlayer", Serialized.Get(bat.GetComponent<Bat>(), "_currentBehaviour").ToString());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnNpcFlipAreaTurnsTheNpcWhileThePlayerIsInsideThenSwitchesOff()
    {
        SpriteRenderer npc = null;
        GameObject area = null;
        // The builder returns the area instead of an enemy; Place only needs some object.
        Place(() =>
        {
            npc = Scenes.Make("Npc").AddComponent<SpriteRenderer>();
            area = Scenes.Make("FlipArea");
            area.transform.position = new Vector3(3f, 1f, 0f);
            area.AddComponent<BoxCollider2D>().isTrigger = true;
            // The flip area is given its NPC and told to switch itself off once the player leaves.
            Scenes.Add<NPCFlip>(area, ("_NPC", npc.gameObject), ("_destroyOnExit", true));
            return area;
        });

        Hold("MoveHorizontal=1", 40);
        // Inside the area the NPC is flipped.
        Assert.True(npc.flipX);
        Hold("MoveHorizontal=1", 40);
        Assert.False(npc.flipX);
        // Past the area the flip is undone and the area is inactive.
        Assert.False(area.activeSelf);
        Hold("MoveHorizontal=-1", 80);
        // Walking back through the area's spot no longer flips the NPC, because the area is off.
        Assert.False(npc.flipX);
        Assert.Empty(Engine.Exceptions);
    }
}
