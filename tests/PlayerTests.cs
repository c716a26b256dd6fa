/*
 * Drives the player and raycast test bodies frame by frame through built scenes, checking walking,
 * jumping, coyote time, one-way platforms, contact damage, death and being carried by a moving
 * floor. Most tests call EnterRoom first so that _entity and _player refer to the spawned player;
 * the helpers below read and drive that pair, so they need EnterRoom to have run. A test adds
 * geometry with Engine.Build, applies input, advances frames with Step or Hold, and then asserts
 * on position, hit points, the current state and Engine.Exceptions, which must stay empty.
 */
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class PlayerTests : EngineTest
{
    /// <summary>
    /// Set only by EnterRoom; tests that build their own bodies leave both fields null.
    /// </summary>
    private GameObject _player;
    private EntityController _entity;

    /// <summary>
    /// Keeps the controller and its GameObject together, so every later helper and assertion works
    /// on the same player.
    /// </summary>
    private void EnterRoom()
    {
        _entity = Combat.EnterRoom000();
        _player = _entity.gameObject;
    }

    private Vector3 PlayerPosition => _player.transform.position;

    /// <summary>
    /// Advances one frame at a time while the entity reports ground, at most 120 frames. The loop
    /// stops on the first airborne frame, which is the point the coyote test counts its extra
    /// frames from.
    /// </summary>
    private void StepWhileGrounded()
    {
        for (int i = 0; i < 120 && _entity.IsGrounded(); i++) Step();
    }

    /// <summary>Runs the frames with the input held and gives the player's highest point.</summary>
    private float HighestPoint(string input, int heldFrames, int frames)
    {
        // Starts from the current height, so a jump that never rises still returns the starting
        // point.
        float highest = PlayerPosition.y;
        Program.ApplyInput(input);
        for (int i = 0; i < frames; i++)
        {
            // Releasing on frame heldFrames means the input is held for exactly that many steps:
            // with 4 and 120, jump is held 4 frames and the height is tracked for 116 more.
            if (i == heldFrames) HostInput.ReleaseAll();
            Step();
            highest = Mathf.Max(highest, PlayerPosition.y);
        }
        return highest;
    }

    [Fact]
    public void ThePlayerWalksJumpsFallsAndLands()
    {
        EnterRoom();
        Assert.Equal(StateType.Idle, _entity.GetCurrentState());
        Hold("MoveHorizontal=1", 30);
        Assert.True(_player.transform.position.x > 1f, "x=" + _player.transform.position.x);
        Assert.Equal(StateType.Move, _entity.GetCurrentState());
        Hold("Jump", 20);
        Assert.True(_player.transform.position.y > 1f, "y=" + _player.transform.position.y);
        Step(120);
        Assert.Equal(0f, _player.transform.position.y, 2);
        Assert.Equal(StateType.Idle, _entity.GetCurrentState());
        Assert.Empty(Engine.Exceptions);

        // A state left between updates gives way to the one the body calls for at the next update.
        var machine = new StateMachine(_entity);
        // LeaveCurrentState has to come before UpdateCurrentState, because the update is what
        // picks the replacement state for a grounded, still body.
        machine.LeaveCurrentState();
        machine.UpdateCurrentState();
        Assert.Equal(StateType.Idle, machine.GetCurrentState());
    }

    [Fact]
    public void LettingGoOfJumpEarlyCutsTheJumpShort()
    {
        EnterRoom();
        // Held for 90 of 120 frames gives the full jump; the 60 frames after let the player land
        // before the tap.
        float held = HighestPoint("Jump", 90, 120);
        Step(60);
        // A 4-frame tap must peak more than 3 units below the held jump, so releasing cuts the
        // rise and does not merely shorten the hold.
        float tapped = HighestPoint("Jump", 4, 120);

        Assert.True(held > 8f, "held " + held);
        Assert.True(tapped < held - 3f, "tapped " + tapped + " held " + held);
    }

    [Fact]
    public void ABodyWithThePhysicsDefaultsStandsOnGroundAndLettingGoCutsItsJump()
    {
        // Assigned inside the build callback, so it is only set once Engine.Build has returned.
        UnityPhysics physics = null;
        Engine.Build(() =>
        {
            Scenes.Ground(-10f, 0f, 20f, 2f);
            GameObject body = Scenes.Make("Body");
            body.AddComponent<Rigidbody2D>();
            BoxCollider2D box = body.AddComponent<BoxCollider2D>();
            // With the default box size of 1, an offset of 0.5 puts the collider's bottom edge at
            // the body's origin.
            box.offset = new Vector2(0f, 0.5f);
            // Only the collider and the Terrain layer mask are given; every other field keeps its
            // default, which is the case the test name describes.
            physics = Scenes.Add<UnityPhysics>(body, ("_boxCollider", box),
                ("_affectedLayers", (LayerMask)LayerMask.GetMask("Terrain")));
        });
        Step(20);
        Assert.True(physics.IsGrounded);

        // Jump, then ReleaseJump after 3 frames: the peak must stay between 1 and 5 units, so the
        // release cut works with default settings too.
        physics.Jump();
        Step(3);
        physics.ReleaseJump();
        float highest = 0f;
        // The height is sampled before each Step, so the first sample is the take-off height and
        // the height after the last step is not read.
        for (int i = 0; i < 60; i++, Step()) highest = Mathf.Max(highest, physics.transform.position.y);
        Assert.InRange(highest, 1f, 5f);
    }

    [Fact]
    public void AJumpStillWorksJustAfterWalkingOffALedgeButNotLater()
    {
        EnterRoom();
        // Adds a ledge and puts the player on it at height 4, then lets it settle for 10 frames.
        Engine.Build(() => Scenes.Ground(0f, 4f, 3f, 1f, "Ledge"));
        _player.transform.position = new Vector3(1.5f, 4f, 0f);
        Step(10);

        Program.ApplyInput("MoveHorizontal=1");
        // Walk right until the first airborne frame, then fall 5 more frames; a jump pressed now
        // is still expected to lift the player above 4.5.
        StepWhileGrounded();
        Step(5);
        Assert.True(PlayerPosition.y < 4f);
        Hold("MoveHorizontal=1 Jump");
        Step(10);
        Assert.True(PlayerPosition.y > 4.5f, "coyote jump: y=" + PlayerPosition.y);

        // Back on the ledge: this time the jump comes too late.
        Step(120);
        // Put back at the same spot and settled for 30 frames, so the second walk off starts
        // exactly like the first.
        _player.transform.position = new Vector3(1.5f, 4f, 0f);
        Step(30);
        Program.ApplyInput("MoveHorizontal=1");
        StepWhileGrounded();
        // 25 airborne frames are past the grace window, so the jump input changes nothing and the
        // player keeps falling below the height recorded just before.
        Step(25);
        float y = PlayerPosition.y;
        Hold("MoveHorizontal=1 Jump");
        Step(10);
        Assert.True(PlayerPosition.y < y, "late jump: y=" + PlayerPosition.y);
        Assert.Equal(StateType.Fall, _entity.GetCurrentState());
    }

    [Fact]
    public void DuckAndJumpDropsThroughAOneWayPlatformThatAJumpFromBelowLandsOn()
    {
        EnterRoom();
        // A one-way platform whose top the assertions expect at y 3.
        Engine.Build(() => Scenes.OneWay(-2f, 3f, 4f));

        // The jump from below passes up through the platform and comes to rest on it.
        Hold("Jump", 60);
        Step(60);
        Assert.Equal(3f, PlayerPosition.y, 2);
        Assert.Equal("OneWayPlatform", _entity.GetGround().name);

        // Jump alone jumps off the platform and lands on it again.
        Hold("Jump", 10);
        Assert.True(PlayerPosition.y > 4f, "y=" + PlayerPosition.y);
        Step(90);
        Assert.Equal(3f, PlayerPosition.y, 2);

        // Down plus jump drops through the platform instead of jumping, and the player ends on the
        // ground at y 0.
        Hold("MoveVertical=-1 Jump");
        Step(60);
        Assert.Equal(0f, PlayerPosition.y, 2);
        Assert.Equal("Ground", _entity.GetGround().name);
        Assert.Equal(StateType.Idle, _entity.GetCurrentState());

        // Once the player is below, the platform holds again.
        Hold("Jump", 60);
        Step(60);
        Assert.Equal(3f, PlayerPosition.y, 2);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ASpikeHurtsAndPushesThePlayerBackOncePerCooldown()
    {
        EnterRoom();
        Engine.Build(() =>
        {
            GameObject spike = Scenes.Make("Spike");
            spike.transform.position = new Vector3(2f, 0.5f, 0f);
            BoxCollider2D box = spike.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            // One point of damage and a knockback of speed 8 for 0.3 s, with input disabled and a
            // linear force function.
            Scenes.Add<Spike>(spike, ("_damage", 1), ("_velocity", new Vector2(8f, 0f)), ("_duration", 0.3f),
                ("_disableInput", true), ("_forceFunction", ForceFunction.Linear));
        });

        Program.ApplyInput("MoveHorizontal=1");
        while (_entity.GetCurrentHp() == 5 && Time.time < 5f) Step();
        float touchedAt = PlayerPosition.x;
        Step(3);

        Assert.Equal(4, _entity.GetCurrentHp());
        Assert.Equal(StateType.Hit, _entity.GetCurrentState());
        Step(10);
        // Pushed back more than half a unit to the left despite walking right, because input is
        // disabled during the knockback.
        Assert.True(PlayerPosition.x < touchedAt - 0.5f, "pushed from " + touchedAt + " to " + PlayerPosition.x);

        // Walking on into it hurts again only after the contact cooldown.
        Step(40);
        // 53 frames after the hit the player still has 4 hp; by 113 frames a second hit has
        // landed, so the contact cooldown ends between them.
        Assert.Equal(4, _entity.GetCurrentHp());
        Step(60);
        Assert.Equal(3, _entity.GetCurrentHp());
    }

    [Fact]
    public void TouchingAnEntityOfAnotherFactionWithContactDamageHurtsAndAnAllyDoesNot()
    {
        EnterRoom();
        // An ally of the player's faction 1.5 units to the right with contact damage 2; 20 frames
        // later the player still has 5 hp.
        EntityController ally = Combat.Entity(new Vector2(1.5f, 0f), UnitFaction.Player, contactDamage: 2);
        Step(20);
        Assert.Equal(5, _entity.GetCurrentHp());

        EntityController enemy = Combat.Entity(new Vector2(-1.5f, 0f), UnitFaction.Enemy, contactDamage: 2);
        // Walking left into the enemy for 40 frames costs exactly one hit of 2, from 5 down to 3,
        // and records the enemy as the last hitter.
        Hold("MoveHorizontal=-1", 40);

        Assert.Equal(3, _entity.GetCurrentHp());
        Assert.Equal(enemy, _entity.GetLastHitEntity());
        Assert.Equal(3, ally.GetCurrentHp());
        Assert.Equal(3, enemy.GetCurrentHp());
    }

    [Fact]
    public void EnemyHitsHurtThePlayerUntilItDiesAndTheDeathMenuLoads()
    {
        EnterRoom();
        EntityController enemy = Combat.Entity(new Vector2(1.3f, 0f));
        // A negative x scale mirrors the enemy so it faces toward the player on its left.
        enemy.transform.localScale = new Vector3(-1f, 1f, 1f);
        // Damage 3 takes the player from 5 to 2, and the second hit against 2 hp is expected to
        // leave 0, not a negative value.
        Combat.Skill<NormalAttack>(enemy, SkillType.Attack, 0.4f, 0.15f, ("Damage", 3)).Learned();
        Step(10);

        enemy.Attack<NormalAttack>();
        Step(20);
        Assert.Equal(2, _entity.GetCurrentHp());
        Assert.Equal(StateType.Hit, _entity.GetCurrentState());
        // 60 frames between attacks let the first attack and the hit state finish before the
        // second.
        Step(60);

        enemy.Attack<NormalAttack>();
        Step(20);
        Assert.Equal(0, _entity.GetCurrentHp());
        Assert.Equal(StateType.Death, _entity.GetCurrentState());
        float x = PlayerPosition.x;
        // In Death the player ignores movement: 20 frames of walking leave x unchanged, and the
        // room stays loaded until 120 more frames pass and DeathMenu becomes active.
        Hold("MoveHorizontal=1", 20);
        Assert.Equal(x, PlayerPosition.x, 2);
        Assert.Equal("Room000", SceneManager.GetActiveScene().name);

        Step(120);
        Assert.Equal("DeathMenu", SceneManager.GetActiveScene().name);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheRealPhysicsWithMovementTestingWalksUpASlopeAndJumps()
    {
        GameObject body = null;
        Engine.Build(() =>
        {
            Scenes.Ground(-10f, 0f, 12f, 2f);
            // A slope of 1 in 2 from x = 2, as thin steps as wide as the body's ray spacing.
            for (int i = 0; i < 40; i++)
            {
                // Each step is 0.125 wide and 0.0625 higher than the last, a slope of 0.5: the 40
                // steps end at x 7 with a top of 2.5.
                Scenes.Ground(2f + i * 0.125f, (i + 1) * 0.0625f, 0.125f, 2f + (i + 1) * 0.0625f, "Slope");
            }
            body = TestBody();
        });

        // The test body reads the Player1 axes, not the player's MoveHorizontal.
        Hold("Player1Horizontal=1", 60);
        float x = body.transform.position.x;
        Assert.True(x > 4f, "x=" + x);
        // On the slope the expected height is half the distance past x 2: at x 5 that is 1.5, with
        // 0.15 of slack for the step edges.
        Assert.InRange(body.transform.position.y, (x - 2f) * 0.5f - 0.15f, (x - 2f) * 0.5f + 0.15f);
        Assert.True(body.GetComponent<TheRealPhysics>().Grounded);

        float y = body.transform.position.y;
        Hold("Player1Jump", 20);
        Assert.True(body.transform.position.y > y + 1.5f, "y=" + body.transform.position.y);
        Assert.False(body.GetComponent<TheRealPhysics>().Grounded);

        // Without input it stays where it landed.
        Step(200);
        // After 200 frames to land, 30 more must not change x to three decimals, so the body does
        // not slide down the slope.
        x = body.transform.position.x;
        Step(30);
        Assert.Equal(x, body.transform.position.x, 3);
        Assert.True(body.GetComponent<TheRealPhysics>().Grounded);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheRealPhysicsIsCarriedByTheFloorItStandsOn()
    {
        GameObject body = null, lift = null;
        Engine.Build(() =>
        {
            // The lift is the floor, and TestMove moves it with the arrow keys; 30 frames of
            // RightArrow take it to x 5.
            lift = Scenes.Ground(-3f, 0f, 6f, 1f, "Lift");
            lift.AddComponent<TestMove>();
            body = TestBody();
        });
        Step(10);

        Hold("RightArrow", 30);

        Assert.Equal(5f, lift.transform.position.x, 1);
        // The body must end within 0.2 units to the left of the lift's x and still at y 0, so it
        // rode along with the floor.
        Assert.InRange(body.transform.position.x, lift.transform.position.x - 0.2f, lift.transform.position.x);
        Assert.Equal(0f, body.transform.position.y, 3);
    }

    [Fact]
    public void TheRealPhysicsStandsOnTheGroundUnderItAtALedgeAPeakAndAWall()
    {
        GameObject overPit = null, onPeak = null, atWall = null;
        Engine.Build(() =>
        {
            Scenes.Ground(20f, 0f, 10f, 2f, "Ledge");
            overPit = TestBody();
            // At 19.6 the body is expected to fall rather than rest on the ledge.
            overPit.transform.position = new Vector3(19.6f, 0f, 0f);
            // A peak of 1 in 2 slopes at x = 3.0625, as thin steps as wide as the body's ray spacing.
            for (int i = 0; i < 17; i++)
            {
                // Heights rise by 0.0625 per step up to i 8, where min(9, 9) × 0.0625 = 0.5625,
                // and fall again after it, so the top step spans x 3 to 3.125.
                float top = Mathf.Min(i + 1, 17 - i) * 0.0625f;
                Scenes.Ground(2f + i * 0.125f, top, 0.125f, 2f + top, "Slope");
            }
            onPeak = TestBody();
            // At x 3.3125 the body is over step i 10, spanning 3.25 to 3.375, whose top is min(11,
            // 7) × 0.0625 = 0.4375, the height it is expected to settle at.
            onPeak.transform.position = new Vector3(3.3125f, 0.6f, 0f);
            Scenes.Ground(40f, 0f, 10f, 2f);
            Scenes.Ground(39f, 5f, 1f, 7f, "Wall");
            atWall = TestBody();
            atWall.transform.position = new Vector3(41f, 0f, 0f);
        });
        Step(30);
        Assert.True(overPit.transform.position.y < -1f, "over the pit: y=" + overPit.transform.position.y);
        Assert.Equal(0.4375f, onPeak.transform.position.y, 2);

        // Against a wall its head's rays start inside the body, not in the wall.
        Hold("Player1Horizontal=-1", 60);
        // Walking left stops with the centre at 40.5, so the body's left edge, half its width of 1
        // away, is at x 40.
        Assert.Equal(40.5f, atWall.transform.position.x, 2);
        Assert.Equal(0f, atWall.transform.position.y, 3);
        Hold("Player1Jump", 20);
        Assert.True(atWall.transform.position.y > 1.5f, "y=" + atWall.transform.position.y);
    }

    [Fact]
    public void TestMoveFollowsTheArrowKeys()
    {
        GameObject mover = null;
        Engine.Build(() => Scenes.Add<TestMove>(mover = Scenes.Make("Mover")));

        Hold("RightArrow UpArrow", 30);
        // Each frame moves 1/6 unit per held arrow: 30 frames give 5, the 60 frames left take x
        // from 5 to -5, and 15 frames down take y from 5 to 2.5.
        Assert.Equal(5f, mover.transform.position.x, 3);
        Assert.Equal(5f, mover.transform.position.y, 3);
        Hold("LeftArrow", 60);
        Hold("DownArrow", 15);
        Assert.Equal(-5f, mover.transform.position.x, 3);
        Assert.Equal(2.5f, mover.transform.position.y, 3);
    }

    /// <summary>A 1×2 raycast body standing at its feet, with movement testing on.</summary>
    private static GameObject TestBody()
    {
        GameObject body = Scenes.Make("TestBody");
        BoxCollider2D box = body.AddComponent<BoxCollider2D>();
        box.size = new Vector2(1f, 2f);
        // Height 2 with offset 1 puts the collider's bottom at the origin, so the transform's y is
        // the feet.
        box.offset = new Vector2(0f, 1f);
        // Movement testing is what lets the tests drive the body through the Player1 inputs.
        Scenes.Add<TheRealPhysics>(body, ("_boundingCollider", box), ("_isMovementTestingEnabled", true));
        return body;
    }
}
