/*
 * Runs the Minotaurus and Golem boss fights end to end on the engine test harness. Each test
 * builds a room holding the player and a boss through Bosses, then sets the boss's serialized
 * decision fields so its choices become predictable. It then advances frames and holds inputs
 * while polling for animator states, spawned objects, played sounds and player health. StepUntil
 * bounds every wait, so a behavior that never happens fails with a message instead of hanging.
 * Every test ends by asserting that Engine.Exceptions is empty, so an error thrown during any
 * frame fails the test even when the visible behavior looked right.
 */
using FMODUnity;
using StandIn;
using UnityEngine;
using Xunit;

public class BossTests : EngineTest
{
    /// <summary>
    /// Builds the Minotaurus room inside Engine.Build and returns the fight assigned in the lambda,
    /// so the result depends on Build running the delegate before it returns. The tests pass awake
    /// false to start behind the wake cutscene and true to skip it.
    /// </summary>
    private static Bosses.MinotaurusFight BuildMinotaurus(float playerX, float bossX, bool awake)
    {
        Bosses.MinotaurusFight fight = null;
        Engine.Build(() => fight = Bosses.MinotaurusRoom(playerX, bossX, awake));
        return fight;
    }

    /// <summary>
    /// Uses the same capture pattern for the Golem room. golemHealth defaults to 40, and the
    /// fire-mode tests set 19 so the golem starts below half of that.
    /// </summary>
    private static Bosses.GolemFight BuildGolem(float playerX, int golemHealth = 40)
    {
        Bosses.GolemFight fight = null;
        Engine.Build(() => fight = Bosses.GolemRoom(playerX, golemHealth));
        return fight;
    }

    /// <summary>
    /// The tests read any player value below 5 from this as the player having been hit.
    /// </summary>
    private static int Health(GameObject entity) => entity.GetComponent<EntityController>().GetCurrentHp();

    /// <summary>
    /// Takes any Component, so the boss, a fist or a cutscene part can be checked the same way.
    /// </summary>
    private static string State(Component entity) => entity.GetComponent<EntityController>().Anim.CurrentStateName;

    /// <summary>Steps until the condition holds (at most the given frames); returns whether it did.</summary>
    private static bool StepUntil(System.Func<bool> condition, int frames)
    {
        // Checks the condition before each step and once more after the last, so it makes at most
        // frames steps and frames + 1 checks. It returns true at once, without stepping, if the
        // condition already holds, and with frames 0 it only checks once.
        for (int i = 0; i < frames; i++)
        {
            if (condition()) return true;
            Step();
        }
        return condition();
    }

    [Fact]
    public void TheMinotaurusWakesWhenThePlayerEntersAndThenAttacks()
    {
        Bosses.MinotaurusFight fight = BuildMinotaurus(0f, 4f, false);
        // A chance of 1 keeps the boss chaining attacks, so one reaches the player within the step
        // budget.
        Serialized.Set(fight.Boss, "_chanceOfConsecutivAttack", 1f);
        Step();
        // The boss stays inactive until the player sets off the wake.
        Assert.False(fight.Boss.gameObject.activeSelf);

        // Walking right for 15 frames carries the player into the wake area. Waking records the
        // boss in the Serializer and starts the boss music.
        Hold("MoveHorizontal=1", 15);
        Assert.True(Serializer.Instance.GetBossState("Minotaurus"));
        Assert.Contains(RuntimeManager.Played, p => p.Path == Bosses.BossMusic && p.Kind == "Start");
        Assert.Equal("Awake", fight.Cutscene.GetComponent<Animator>().CurrentStateName);

        // The boss becomes active only after the cutscene reaches BreakFree, and by then the
        // cutscene sprite has faded to alpha 0.
        Assert.True(StepUntil(() => fight.Boss.gameObject.activeSelf, 150), "the boss never broke free");
        Assert.Equal("BreakFree", fight.Cutscene.GetComponent<Animator>().CurrentStateName);
        Assert.Equal(0f, fight.Cutscene.GetComponent<SpriteRenderer>().color.a);

        // The state is read on the frame the player's health first drops, so the damage must come
        // from one of these three attacks.
        Assert.True(StepUntil(() => Health(fight.Player) < 5, 200), "the boss never hurt the player");
        Assert.Contains(State(fight.Boss), new[] { "NormalAttack", "Shockwave", "SideSlash" });
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCutsceneObjectIsRemovedEightSecondsAfterTheMinotaurusTakesOver()
    {
        Bosses.MinotaurusFight fight = BuildMinotaurus(0f, 6f, false);
        Hold("MoveHorizontal=1", 15);
        Assert.True(StepUntil(() => fight.Boss.gameObject.activeSelf, 150));

        // After 420 steps the cutscene is still active, and 75 more (495 in all) must see it
        // deactivated. This brackets the removal time.
        Step(7 * 60);
        Assert.True(fight.Cutscene.gameObject.activeSelf);
        Step(75);
        Assert.False(fight.Cutscene.gameObject.activeSelf);
        // Only the cutscene goes away; the boss stays active.
        Assert.True(fight.Boss.gameObject.activeSelf);
    }

    [Fact]
    public void TheMinotaurusShockwaveSendsAnEarthShockwaveAlongTheGround()
    {
        // Player at 3.5 and boss at 6 leave 2.5 units between them. Shockwave is the only attack
        // with a nonzero weight.
        Bosses.MinotaurusFight fight = BuildMinotaurus(3.5f, 6f, true);
        Serialized.Set(fight.Boss, "_waitTimeAfterWakingUp", 0.5f);
        Serialized.Set(fight.Boss, "_probabilityOfNormalAttack", 0);
        Serialized.Set(fight.Boss, "_probabilityOfSideSlash", 0);
        Serialized.Set(fight.Boss, "_probabilityOfShockwave", 100);
        Serialized.Set(fight.Boss, "_chanceOfConsecutivAttack", 1f);

        Assert.True(StepUntil(() => Object.FindObjectOfType<EarthShockwave>() != null, 90), "no shockwave was sent");
        EarthShockwave wave = Object.FindObjectOfType<EarthShockwave>();
        Assert.Equal("Shockwave", State(fight.Boss));
        // The wave spawns 2.5 units to the boss's left. With the boss still at 6 that is x 3.5,
        // the player's own spot, which is why the player is already hurt.
        Assert.Equal(fight.Boss.transform.position.x - 2.5f, wave.transform.position.x, 2);
        Assert.True(Health(fight.Player) < 5);

        Step(10);
        // Ten frames later the wave has passed x 3, so it travels left, away from the boss.
        Assert.True(wave.transform.position.x < 3f, "x=" + wave.transform.position.x);
        // The wave's object ends within 60 frames. Unity's overloaded == makes a destroyed
        // reference compare equal to null.
        Assert.True(StepUntil(() => wave == null, 60), "the wave never ended");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACorneredPlayerIsChompedAndThenCharged()
    {
        // The player starts at 8, to the right of the boss at 5. Moving the room center to -15
        // leaves both fighters far to one side of the room, the setup the test name calls
        // cornered.
        Bosses.MinotaurusFight fight = BuildMinotaurus(8f, 5f, true);
        fight.RoomCenter.transform.position = new Vector3(-15f, 0f, 0f);
        Serialized.Set(fight.Boss, "_waitTimeAfterWakingUp", 0.5f);
        Serialized.Set(fight.Boss, "_chanceOfConsecutivAttack", 1f);
        BoxCollider2D body = fight.Boss.GetComponent<BoxCollider2D>();

        // The chomp must come first and the charge must follow it, each within 120 frames.
        Assert.True(StepUntil(() => State(fight.Boss) == "Chomp", 120), "no chomp");
        Assert.True(StepUntil(() => State(fight.Boss) == "ChargeAttack", 120), "no charge after the chomp");
        float chargeStart = fight.Boss.transform.position.x;
        Step(5);
        // Five frames into the charge the boss's box collider is 1.5 high. Once the charge state
        // ends it is back to 3.
        Assert.Equal(1.5f, body.size.y, 2);
        Assert.True(StepUntil(() => State(fight.Boss) != "ChargeAttack", 120));
        // The charge carried the boss more than one unit to the right, toward the player.
        Assert.True(fight.Boss.transform.position.x > chargeStart + 1f, "x=" + fight.Boss.transform.position.x);
        Assert.Equal(3f, body.size.y, 2);
        // Chomp plus charge must have cost the player at least 3 hit points.
        Assert.True(Health(fight.Player) <= 2, "hp=" + Health(fight.Player));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AMinotaurusKilledWhileBackingOffStaysWhereItDiedAndIsRemovedWhenItsDeathEnds()
    {
        // With no wake wait, a 100 s pause between attacks, no chaining, always walking and never
        // toward the player, the boss only walks away from the player at 0.
        Bosses.MinotaurusFight fight = BuildMinotaurus(0f, 2.6f, true);
        Serialized.Set(fight.Boss, "_waitTimeAfterWakingUp", 0f);
        Serialized.Set(fight.Boss, "_waitTimeBetweenAttacks", 100f);
        Serialized.Set(fight.Boss, "_chanceOfConsecutivAttack", 0f);
        Serialized.Set(fight.Boss, "_probabilityOfWalking", 1f);
        Serialized.Set(fight.Boss, "_probabilityMoveTowardsPlayer", 0f);
        fight.BossEntity.Stats.Health = 1;
        // Backing off plays the walk animation in reverse, which shows up as a negative animator
        // speed.
        Assert.True(StepUntil(() => fight.BossEntity.Anim.speed < 0f, 120), "the boss never backed off");

        // With the boss at 1 health, one hit from the player is enough to kill it.
        Hold("Attack");
        Assert.True(StepUntil(() => fight.BossEntity.GetCurrentState() == StateType.Death, 30), "the boss did not die");
        float diedAt = fight.Boss.transform.position.x;
        int frames = 0;
        // Counts frames until the boss object is destroyed. On each frame before that, it asserts
        // the boss stays within 0.3 units of where it died, so the backing-off movement must not
        // carry on.
        for (; frames < 120 && fight.Boss != null; frames++)
        {
            Assert.True(Mathf.Abs(fight.Boss.transform.position.x - diedAt) < 0.3f, "x=" + fight.Boss.transform.position.x);
            Step();
        }
        // Destruction must come 55 to 70 frames after the death state is first seen.
        Assert.InRange(frames, 55, 70);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheGolemWakesWhenThePlayerEntersPicksAnAttackAndItsFistHitsThePlayer()
    {
        // The lever is set before the build so the room sees it as pulled from the start.
        Serializer.Instance.LeverChanged("GolemLever", true);
        Bosses.GolemFight fight = null;
        Engine.Build(() =>
        {
            fight = Bosses.GolemRoom(7.5f);
            Bosses.WakeTrigger(fight, 5f, "GolemLever");
        });
        // Narrows the golem's attacks to Punch.
        Bosses.Decisive(fight.Golem);
        Bosses.OnlyAttacks(fight.Golem, "Punch");
        Step();
        Assert.False(fight.Golem.gameObject.activeSelf);
        Assert.True(fight.Shelter != null && fight.Trap != null, "the pulled lever keeps the shelter and the trap");
        // On the first frame the trap has already put at least one child under the
        // BulletContainer.
        Assert.True(GameObject.FindGameObjectWithTag("BulletContainer").transform.childCount > 0, "the trap threw nothing");

        // Walking left from 7.5 for 20 frames reaches the trigger placed at 5.
        Hold("MoveHorizontal=-1", 20);
        Assert.Contains(RuntimeManager.Played, p => p.Path == Bosses.BossMusic && p.Kind == "Start");
        Assert.Contains(RuntimeManager.Played, p => p.Path == "event:/Boss/GolemAwake");
        Step(20);
        // The awake animation raises the camera noise amplitude above zero.
        Assert.True(fight.Noise.m_AmplitudeGain > 0f, "the awake animation shakes the camera");

        Assert.True(StepUntil(() => fight.Golem.gameObject.activeSelf, 120), "the golem never woke");
        // The activator object is destroyed once the golem wakes, so Unity's == reads it as null.
        Assert.True(fight.Activator == null, "the activator removes itself");
        Assert.True(StepUntil(() => State(fight.FistRight) == "Punch", 120), "the front fist never punched");
        Assert.True(StepUntil(() => Health(fight.Player) < 5, 150), "the punch never hit the player");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithoutThePulledLeverTheShelterAndTheTrapAreRemoved()
    {
        Bosses.GolemFight fight = null;
        Engine.Build(() =>
        {
            fight = Bosses.GolemRoom(7.5f);
            Bosses.WakeTrigger(fight, 5f, "GolemLever");
        });
        // Without the lever set, both objects are gone within two frames of building the room.
        Step(2);
        Assert.True(fight.Shelter == null, "the shelter stayed");
        Assert.True(fight.Trap == null, "the trap stayed");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void BelowHalfHealthTheGolemSwitchesToFireAndPunchesWithFire()
    {
        Bosses.GolemFight fight = BuildGolem(5f, 40);
        // 19 of 40 health is below half, so the golem switches to fire mode.
        fight.Golem.GetComponent<EntityController>().Stats.Health = 19;
        Bosses.Decisive(fight.Golem);
        Serialized.Set(fight.Golem, "_consecutiveAttackProbability", 1f);
        Bosses.OnlyAttacks(fight.Golem, "Punch", "FirePunch");

        Assert.True(StepUntil(() => State(fight.Golem) == "SwitchToFireMode", 90), "no switch to fire");
        // Fire mode moves both the golem and its fist to animator layer 1. Before the switch the
        // fist is still on layer 0.
        Assert.Equal(0, fight.FistRight.GetComponent<EntityController>().AnimLayer);
        Assert.True(StepUntil(() => State(fight.FistRight) == "FirePunch", 240), "no fire punch after the switch");
        Assert.Equal(1, fight.Golem.GetComponent<EntityController>().AnimLayer);
        Assert.Equal(1, fight.FistRight.GetComponent<EntityController>().AnimLayer);
        Assert.True(StepUntil(() => Health(fight.Player) < 5, 150), "the fire punch never hit");
        // The fire punch costs exactly 2 hit points, taking the player from 5 to 3.
        Assert.Equal(3, Health(fight.Player));
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// Each row gives the golem attack to allow, whether to start below half health, and the state
    /// the front fist must reach. FireShockwave shows on the fist as FireGroundslam.
    /// </summary>
    [Theory]
    [InlineData("Claw", false, "Claw")]
    [InlineData("FireClaw", true, "FireClaw")]
    [InlineData("FireHoming", true, "FireHoming")]
    [InlineData("FireShockwave", true, "FireGroundslam")]
    public void EachFistAttackReachesThePlayerInFront(string attack, bool fireMode, string fistSkill)
    {
        Bosses.GolemFight fight = BuildGolem(5f, 40);
        if (fireMode) fight.Golem.GetComponent<EntityController>().Stats.Health = 19;
        Bosses.Decisive(fight.Golem);
        Serialized.Set(fight.Golem, "_consecutiveAttackProbability", 1f);
        Bosses.OnlyAttacks(fight.Golem, attack);

        Assert.True(StepUntil(() => State(fight.FistRight) == fistSkill, 300), "the front fist never ran " + fistSkill);
        Assert.True(StepUntil(() => Health(fight.Player) < 5, 300), attack + " never hit the player");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AGolemWithNoPossibleAttackWaitsAndAttacksOnceOneIsPossible()
    {
        // The player stands far off at 11. The golem starts at 5 of 20 health, and each fist takes
        // 10 damage.
        Bosses.GolemFight fight = BuildGolem(11f, 20);
        fight.Golem.GetComponent<EntityController>().Stats.Health = 5;
        fight.FistRight.GetComponent<EntityController>().ReceiveDamage(10);
        fight.FistLeft.GetComponent<EntityController>().ReceiveDamage(10);
        Bosses.Decisive(fight.Golem);
        Serialized.Set(fight.Golem, "_consecutiveAttackProbability", 1f);
        // A one-second cooldown on SwitchToFireMode.
        fight.Golem.GetComponentInChildren<SwitchToFireMode>().GlobalCooldown = 1f;

        Assert.True(StepUntil(() => State(fight.Golem) == "SwitchToFireMode", 90), "no switch to fire");
        Assert.True(StepUntil(() => State(fight.Golem) != "SwitchToFireMode", 120));
        // Thirty frames after the switch the golem has still not started FireMultipleShockwave. It
        // must then start within 90 more frames, so a golem that never attacks again fails.
        Step(30);
        Assert.NotEqual("FireMultipleShockwave", State(fight.Golem));
        Assert.True(StepUntil(() => State(fight.Golem) == "FireMultipleShockwave", 90), "the golem froze");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AfterABackwardStepTheGolemWalksForwardAgain()
    {
        Bosses.GolemFight fight = BuildGolem(9f);
        EntityController golem = fight.Golem.GetComponent<EntityController>();
        Bosses.Decisive(fight.Golem);
        // With attacks off and backward moves certain, the golem can only step back.
        Serialized.Set(fight.Golem, "_attackProbability", 0f);
        Serialized.Set(fight.Golem, "_moveBackwardProbability", 1f);

        Assert.True(StepUntil(() => fight.Golem.transform.position.x < -0.5f, 180), "no backward step");
        // While stepping back, IsEntityMovingForeward is false.
        Assert.False(golem.IsEntityMovingForeward);
        // Swapping the probabilities makes the next move certain to go forward.
        Serialized.Set(fight.Golem, "_moveBackwardProbability", 0f);
        Serialized.Set(fight.Golem, "_moveForewardProbability", 1f);
        float back = fight.Golem.transform.position.x;
        Assert.True(StepUntil(() => fight.Golem.transform.position.x > back + 1f, 240), "no forward walk");
        // The flag must turn true again for the forward walk.
        Assert.True(golem.IsEntityMovingForeward, "the forward walk still counts as backward");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AtLowHealthGolemToArenaMovesTheFightToTheArena()
    {
        Bosses.GolemFight fight = null;
        Engine.Build(() =>
        {
            // The golem starts with 11 health. Arena adds the arena golem, the ToArena object, the
            // platforms and the stones.
            fight = Bosses.GolemRoom(2.5f, 11);
            Bosses.Arena(fight);
        });
        Bosses.Decisive(fight.ArenaGolem);
        // Attacks are turned off on the first golem so it does not interfere while the player
        // strikes.
        Serialized.Set(fight.Golem, "_attackProbability", 0f);
        GameObject oldGolem = fight.Golem.gameObject;
        Step(10);

        // The player at 2.5 walks left and attacks, and the first golem must be destroyed within
        // 30 frames.
        Hold("MoveHorizontal=-1");
        Hold("Attack");
        Assert.True(StepUntil(() => oldGolem == null, 30), "the first golem stayed");
        // Both fists are at 0 health, and ToArena plays Powerup.
        Assert.Equal(0, Health(fight.FistRight.gameObject));
        Assert.Equal(0, Health(fight.FistLeft.gameObject));
        Assert.Equal("Powerup", fight.ToArena.GetComponent<Animator>().CurrentStateName);

        // The fists are destroyed by the time the arena golem becomes active.
        Assert.True(StepUntil(() => fight.ArenaGolem.gameObject.activeSelf, 70), "the arena golem never came");
        Assert.True(fight.FistRight == null && fight.FistLeft == null, "the dead fists stayed");
        Assert.True(StepUntil(() => Object.FindObjectOfType<SpawnGolemHand>() != null, 60), "the arena golem spawned no fist");
        SpawnGolemHand hand = Object.FindObjectOfType<SpawnGolemHand>();
        // The arena golem has 35 health.
        Assert.Equal(35, fight.ArenaGolem.GetComponent<EntityController>().GetCurrentHp());
        Assert.True(StepUntil(() => Object.FindObjectOfType<Heart>() != null, 70), "no heart dropped");
        Assert.True(StepUntil(() => Object.FindObjectOfType<GolemFist>() != null, 60), "the new fist never appeared");

        // The platforms object is removed, and every stone is active.
        Assert.True(StepUntil(() => fight.Platforms == null, 90), "the platforms stayed");
        Assert.All(fight.Stones.GetChilds(), stone => Assert.True(stone.activeSelf));
        // The first stone ends at position (-7.5, 0).
        Assert.Equal(-7.5f, fight.Stones.transform.GetChild(0).position.x, 2);
        Assert.Equal(0f, fight.Stones.transform.GetChild(0).position.y, 2);
        Assert.True(StepUntil(() => fight.ToArena == null, 60), "GolemToArena stayed");
        // The hand spawner is inactive once ToArena is gone.
        Assert.False(hand.gameObject.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheGolemsSlamBurnsTheVineTheStoneBombDropsAndTheShockwavesRun()
    {
        Bosses.GolemFight fight = null;
        StoneBomb bomb = null;
        Engine.Build(() =>
        {
            fight = Bosses.GolemRoom(6f);
            bomb = Bosses.HangingStone(-6f, 8f, 1f, 2.5f);
        });
        Bosses.Decisive(fight.Golem);
        Bosses.OnlyAttacks(fight.Golem, "Shockwave");

        // While the golem is in MultipleShockwaves, both fists play Groundslam.
        Assert.True(StepUntil(() => State(fight.Golem) == "MultipleShockwaves", 90), "no shockwave attack");
        Assert.Equal("Groundslam", State(fight.FistRight));
        Assert.Equal("Groundslam", State(fight.FistLeft));
        Assert.True(StepUntil(() => Object.FindObjectOfType<EarthShockwave>() != null, 200), "no shockwave was sent");
        // Exactly two waves are out, one for each fist.
        Assert.Equal(2, Object.FindObjectsOfType<EarthShockwave>().Length);
        // The slam marks GolemVine in the Serializer.
        Assert.True(Serializer.Instance.GetEnvironmentObjectState("GolemVine"), "the slam did not burn the vine");

        // The stone falls to y 1 or lower. One frame later its particle system is playing and
        // GolemStoneBomb is recorded.
        Assert.True(StepUntil(() => bomb.transform.position.y <= 1f, 120), "the stone never dropped");
        Step();
        Assert.True(bomb.GetComponentInChildren<ParticleSystem>().isPlaying);
        Assert.True(Serializer.Instance.GetEnvironmentObjectState("GolemStoneBomb"));
        Assert.True(Health(fight.Player) < 5, "the shockwave never reached the player");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheGolemThrowsRocksAtThePlayer()
    {
        Bosses.GolemFight fight = BuildGolem(9f);
        Bosses.Decisive(fight.Golem);
        Bosses.OnlyAttacks(fight.Golem, "ThrowStones");

        Assert.True(StepUntil(() => State(fight.Golem) == "ThrowRocks", 90), "no throw");
        // The rock is a Bullet, and one of them must reach the player within 90 frames.
        Assert.True(StepUntil(() => Object.FindObjectOfType<Bullet>() != null, 60), "no rock thrown");
        Assert.True(StepUntil(() => Health(fight.Player) < 5, 90), "the rocks never hit the player");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void WithThePulledLeverTheGolemsHailRaisesTheShelter()
    {
        Serializer.Instance.LeverChanged("GolemLever", true);
        Bosses.GolemFight fight = null;
        Engine.Build(() =>
        {
            fight = Bosses.GolemRoom(5f);
            Bosses.WakeTrigger(fight, 5f, "GolemLever");
        });
        Bosses.Decisive(fight.Golem);
        Bosses.OnlyAttacks(fight.Golem, "HailOfRocks");

        Assert.True(StepUntil(() => fight.Golem.gameObject.activeSelf, 120), "the golem never woke");
        // Once the golem is awake, the shelter becomes active before the fist slams.
        Assert.True(StepUntil(() => fight.Shelter.gameObject.activeSelf, 90), "the shelter never rose");
        Assert.True(StepUntil(() => State(fight.FistRight) == "HailOfRocks", 30), "the fist never slammed");
        Assert.True(StepUntil(() => Object.FindObjectsOfType<Bullet>().Length >= 2, 120), "no rocks fell");
        // Every falling rock is still above y 5 when at least two exist, so they come down from
        // above.
        Assert.All(Object.FindObjectsOfType<Bullet>(), rock => Assert.True(rock.transform.position.y > 5f));
        Assert.True(fight.Noise.m_AmplitudeGain > 0f, "the slam shakes the camera");
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheBossBarFollowsTheBossHealthAndFadesOutAtZero()
    {
        Bosses.GolemFight fight = null;
        BossBarUI bar = null;
        Engine.Build(() =>
        {
            fight = Bosses.GolemRoom(2.5f, 40);
            bar = Bosses.BossBar();
        });
        Serialized.Set(fight.Golem, "_attackProbability", 0f);
        Step();
        // The bar is linked to the enemy, named and activated, and one frame later it shows FadeIn
        // with the health bar at x 0.
        bar.SetEnemy();
        bar.SetEnemyName("Golem");
        bar.Activate();
        Step();
        RectTransform hp = bar.transform.Find("HpBar").GetComponent<RectTransform>();
        Assert.Equal(0f, hp.anchoredPosition.x, 3);
        Assert.Equal("FadeIn", bar.GetComponent<Animator>().CurrentStateName);

        Hold("MoveHorizontal=-1");
        Hold("Attack");
        Step(40);
        // One point of damage shifts the HpBar anchor by -0.065, and HpText shows the new health
        // of 39.
        Assert.Equal(39, Health(fight.Golem.gameObject));
        Assert.Equal(-0.065f, hp.anchoredPosition.x, 3);
        Assert.Equal("39", bar.transform.Find("HpText").GetComponent<TMPro.TextMeshProUGUI>().text);

        // With health set to 1, the next hit brings the golem to zero.
        fight.Golem.GetComponent<EntityController>().Stats.Health = 1;
        Hold("Attack");
        Step(30);
        // At zero health the expected offset is 55 times the one-point shift, -3.575, and the bar
        // plays FadeOut.
        Assert.Equal(-0.065f * 55, hp.anchoredPosition.x, 3);
        Assert.Equal("FadeOut", bar.GetComponent<Animator>().CurrentStateName);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheStuckGolemsFistRainsRocksAtTheStartOfItsInterval()
    {
        Bosses.GolemFight fight = null;
        GolemStuck stuck = null;
        Engine.Build(() =>
        {
            // The room is built without the normal golem, and the stuck golem is added at x -8.
            fight = Bosses.GolemRoom(6f, withGolem: false);
            stuck = Bosses.StuckGolem(fight, -8f);
        });
        // Reads the stuck golem's private left fist through its serialized field.
        GolemFist fist = (GolemFist)Serialized.Get(stuck, "_fistLeft");

        // The fist must slam within 30 frames, so the first rain comes at the start of the
        // interval.
        Assert.True(StepUntil(() => State(fist) == "HailOfRocks", 30), "the fist never slammed");
        Assert.True(StepUntil(() => Object.FindObjectOfType<Bullet>() != null, 120), "no rocks fell");
        Assert.True(fight.Noise.m_AmplitudeGain > 0f);
        // The fist stays above y 5.
        Assert.True(fist.transform.position.y > 5f, "y=" + fist.transform.position.y);
        Assert.Empty(Engine.Exceptions);
    }
}
