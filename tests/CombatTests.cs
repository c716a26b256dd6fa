/*
 * Runs the player through combat in Room000 one frame at a time. Each test builds enemies, allies
 * or props through Combat, Scenes and Engine.Build, gives input with Hold, advances time with
 * Step, and then reads hit points, states and positions. A skill is created with Combat.Skill and
 * must be taught, through Learned or a pickup, before its input does anything. Every test first
 * assigns _player from Combat.EnterRoom000, because the properties and helpers below read it. Most
 * tests end by asserting that Engine.Exceptions is empty, so a hit that lands but throws in the
 * engine still fails.
 */
using System.Collections.Generic;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class CombatTests : EngineTest
{
    /// <summary>
    /// Set at the start of each test. PlayerPosition, PlayerAttack and the helpers below read it,
    /// so using them earlier throws a NullReferenceException.
    /// </summary>
    private EntityController _player;

    private Vector3 PlayerPosition => _player.transform.position;

    /// <summary>
    /// The as cast gives null if the skill set returns something other than a NormalAttack.
    /// TheCooldownStartsWhenTheAttackEnds writes Cooldown through this property, so that test needs
    /// the player to already hold one.
    /// </summary>
    private NormalAttack PlayerAttack => _player.SkillSet.GetSkillOfType<NormalAttack>() as NormalAttack;

    /// <summary>Runs frames until the player has left the given state (at most a few seconds).</summary>
    private void StepUntilLeft(StateType state)
    {
        // The 300-frame cap stops a state that never ends from hanging the test; the caller's next
        // assertion then fails instead.
        for (int i = 0; i < 300 && _player.GetCurrentState() == state; i++) Step();
    }

    /// <summary>A fire skill the player has not learned yet, swung in the Attack state.</summary>
    private FireCombustion PlayerFireCombustion(int flux)
    {
        // Damage is 1, and _flux is set by each caller, so FireCombustionWorksOnceLearned can pass
        // 60 and overflow on the second cast.
        return Combat.Skill<FireCombustion>(_player, SkillType.Attack, 0.4f, 0.15f, ("Damage", 1), ("_flux", flux));
    }

    [Fact]
    public void APlayerAttackHitsAnEnemyOncePerSwingAndNotAnAlly()
    {
        _player = Combat.EnterRoom000();
        // Two hit frames in one swing.
        _player.Anim.AddEvent("NormalAttack", 0.25f, "ExecuteSkill");
        EntityController enemy = Combat.Entity(new Vector2(0.8f, 0f));
        EntityController ally = Combat.Entity(new Vector2(1.8f, 0f), UnitFaction.Player);
        Step(10);

        Hold("Attack", 2);
        Assert.Equal(StateType.Attack, _player.GetCurrentState());
        StepUntilLeft(StateType.Attack);

        // Each Combat.Entity starts with 3 hit points here, as the ally's 3 shows. So 2 means the
        // two ExecuteSkill events of one swing dealt only one hit.
        Assert.Equal(2, enemy.GetCurrentHp());
        Assert.Equal(3, ally.GetCurrentHp());
        // After a swing the player goes through Resheath before it can attack again, so the second
        // swing waits for that state to end.
        Assert.Equal(StateType.Resheath, _player.GetCurrentState());

        // The next swing hits again.
        StepUntilLeft(StateType.Resheath);
        Hold("Attack", 2);
        StepUntilLeft(StateType.Attack);
        Assert.Equal(1, enemy.GetCurrentHp());
        Assert.Equal(3, ally.GetCurrentHp());
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheHitboxLiesOnTheSideThePlayerFaces()
    {
        _player = Combat.EnterRoom000();
        // The enemy stands at negative x, behind a player who starts facing right, so the first
        // swing must miss it.
        EntityController behind = Combat.Entity(new Vector2(-0.8f, 0f));
        Step(10);

        Hold("Attack", 2);
        Step(40);
        Assert.Equal(3, behind.GetCurrentHp());

        // Holding left for two frames turns the player around, and the 20 frames after let the
        // turn finish before IsMovingRight is read.
        Hold("MoveHorizontal=-1", 2);
        Step(20);
        Assert.False(_player.IsMovingRight());
        Hold("Attack", 2);
        Step(40);
        Assert.Equal(2, behind.GetCurrentHp());
    }

    [Fact]
    public void AnAttackKillsAnEnemyThatIsGoneOnceItsDeathHasPlayed()
    {
        _player = Combat.EnterRoom000();
        EntityController enemy = Combat.Entity(new Vector2(0.8f, 0f), health: 1);
        Step(10);

        Hold("Attack", 2);
        Step(20);
        // With one hit point, a single hit puts the enemy into Death. IsDead is already true while
        // its object still exists.
        Assert.Equal(StateType.Death, enemy.GetCurrentState());
        Assert.True(enemy.IsDead);
        Step(30);
        // Within 30 more frames the object is destroyed. Unity's overloaded == treats a destroyed
        // object as null, which Assert.Null would not see, because it checks the plain reference.
        Assert.True(enemy == null);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheCooldownStartsWhenTheAttackEnds()
    {
        _player = Combat.EnterRoom000();
        // The cooldown is in seconds and is measured against Time.time below.
        PlayerAttack.Cooldown = 1f;
        float started = Time.time;

        Hold("Attack", 2);
        StepUntilLeft(StateType.Attack);
        float ended = Time.time;
        // The swing must last longer than 0.3 s, so that the two checks below fall at different
        // times.
        Assert.True(ended - started > 0.3f);

        // A second past the start, but not past the end.
        Step((int)System.Math.Ceiling((started + 1.05f - Time.time) * 60f));
        Hold("Attack", 2);
        Assert.NotEqual(StateType.Attack, _player.GetCurrentState());

        Step((int)System.Math.Ceiling((ended + 1.05f - Time.time) * 60f));
        Hold("Attack", 2);
        Assert.Equal(StateType.Attack, _player.GetCurrentState());
    }

    [Fact]
    public void AnAttackBreaksAChestAndOnlyFireBurnsAPlant()
    {
        _player = Combat.EnterRoom000();
        // Both objects are made inside the Engine.Build lambda and read after it, so they are
        // declared outside it.
        GameObject chest = null, plant = null;
        Engine.Build(() =>
        {
            chest = Scenes.Make("Chest");
            chest.transform.position = new Vector3(1f, 0.5f, 0f);
            chest.AddComponent<BoxCollider2D>().isTrigger = true;
            chest.AddComponent<AttackableChest>();

            plant = Scenes.Make("Plant");
            plant.transform.position = new Vector3(1.2f, 1f, 0f);
            BoxCollider2D box = plant.AddComponent<BoxCollider2D>();
            // The plant's collider is handed to FlammablePlant through _colliders. Its _objectId
            // is the key under which the serializer stores its burnt state.
            Scenes.Add<FlammablePlant>(plant, ("_objectId", "Room000_Plant"), ("_colliders", new List<BoxCollider2D> { box }));
        });
        // Taught with _flux 0, so flux never blocks the cast in this test.
        PlayerFireCombustion(0).Learned();
        Step(10);

        Hold("Attack", 2);
        Step(40);
        // The normal attack destroys the chest, which Unity's == then reports as null, but leaves
        // the plant untriggered.
        Assert.True(chest == null);
        Assert.False(plant.GetComponent<FlammablePlant>().HasAlreadyBeenTriggered());

        Hold("FireCombustion", 2);
        Step(30);
        Assert.True(plant.GetComponent<FlammablePlant>().HasAlreadyBeenTriggered());
        // The burning plant stays active for a while and is switched off within the next 60
        // frames. The serializer then holds true under its _objectId.
        Assert.True(plant.activeSelf);
        Step(60);
        Assert.False(plant.activeSelf);
        Assert.True(Serializer.Instance.GetEnvironmentObjectState("Room000_Plant"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ADashPushesThePlayerTheWayItFaces()
    {
        _player = Combat.EnterRoom000();

        Hold("Dash", 2);
        Assert.Equal(StateType.Dash, _player.GetCurrentState());
        Step(20);
        // The dash starts in the first frame and faces right; within 20 frames the player is past
        // x = 1.5.
        Assert.True(PlayerPosition.x > 1.5f, "x=" + PlayerPosition.x);
        StepUntilLeft(StateType.Dash);
        Step(30);

        float x = PlayerPosition.x;
        Hold("MoveHorizontal=-1", 2);
        Step(30);
        Hold("Dash", 20);
        // Hold advances its own frames, so this reads the position after 20 frames of dashing
        // left. The player must have moved more than 1.5 units left of where it stood.
        Assert.True(PlayerPosition.x < x - 1.5f, "from " + x + " to " + PlayerPosition.x);
    }

    [Fact]
    public void FireCombustionWorksOnceLearnedAndIsBlockedAtFluxOverflow()
    {
        _player = Combat.EnterRoom000();
        FireCombustion fire = PlayerFireCombustion(60);
        EntityController enemy = Combat.Entity(new Vector2(0.8f, 0f), health: 10);
        Step(10);

        Hold("FireCombustion", 2);
        Step(40);
        // Nor does the skill set run the skill chosen before when asked for it.
        _player.SkillSet.SetActiveSkill<NormalAttack>();
        _player.SkillSet.ExecuteSkill<FireCombustion>();
        // Neither the unlearned input nor the direct request ran anything, so the enemy keeps all
        // 10 hit points.
        Assert.Equal(10, enemy.GetCurrentHp());

        fire.Learned();
        var hp = new List<int>();
        // Three casts, each given 60 frames to land. hp records the enemy's hit points after each
        // one.
        for (int i = 0; i < 3; i++)
        {
            Hold("FireCombustion", 2);
            Step(60);
            hp.Add(enemy.GetCurrentHp());
        }

        // 60 flux, then 120 of 100: the third is blocked.
        Assert.Equal(new[] { 9, 8, 8 }, hp);
        Assert.True(_player.HasFluxOverflow);
        _player.ClearFlux();
        Hold("FireCombustion", 2);
        Step(60);
        // ClearFlux lifts the overflow, so the fourth cast lands again and the enemy goes from 8
        // to 7.
        Assert.Equal(7, enemy.GetCurrentHp());
    }

    [Fact]
    public void FireRecallLeavesACloneThenTeleportsBackDamagingWhatItCrosses()
    {
        _player = Combat.EnterRoom000();
        GameObject clonePrefab = null;
        Engine.Build(() =>
        {
            clonePrefab = Scenes.Make("FireClone");
            // The prefab is parked far below the room so it touches nothing. The skill spawns
            // copies of it, which Unity names with a (Clone) suffix, so the Find below looks for
            // that name.
            clonePrefab.transform.position = new Vector3(0f, -50f, 0f);
            clonePrefab.AddComponent<Animator>();
        });
        Combat.Skill<FireRecall>(_player, SkillType.Attack, 0.2f, 0f, ("Damage", 2), ("FireClone", clonePrefab),
            ("_despawnTime", 5f)).Learned();
        Step(10);

        Hold("FireRecall", 2);
        Step(20);
        GameObject clone = GameObject.Find("FireClone(Clone)");
        Assert.NotNull(clone);
        // The first cast leaves the clone where the player stands, at x 0 to one decimal.
        Assert.Equal(0f, clone.transform.position.x, 1);

        Hold("MoveHorizontal=1", 60);
        Step(30);
        Assert.True(PlayerPosition.x > 3.5f, "x=" + PlayerPosition.x);
        // The player is already past x 3.5 when these appear. The way back to the clone at 0
        // therefore crosses the enemy at 2 but not the one at -3.
        EntityController enemy = Combat.Entity(new Vector2(2f, 0f));
        EntityController far = Combat.Entity(new Vector2(-3f, 0f));
        Step(5);

        Hold("FireRecall", 2);
        Step(20);
        Assert.Equal(clone.transform.position.x, PlayerPosition.x, 1);
        // With Damage 2, the crossed enemy goes from 3 to 1. The clone is gone after the teleport,
        // even though _despawnTime is 5 s.
        Assert.Equal(1, enemy.GetCurrentHp());
        Assert.Equal(3, far.GetCurrentHp());
        Assert.True(GameObject.Find("FireClone(Clone)") == null);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnEnemyBulletHitsThePlayerAndTerrainStopsOne()
    {
        _player = Combat.EnterRoom000();
        GameObject bulletPrefab = null;
        Engine.Build(() =>
        {
            bulletPrefab = Scenes.Make("Spit");
            bulletPrefab.transform.position = new Vector3(0f, -50f, 0f);
            BoxCollider2D box = bulletPrefab.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(0.3f, 0.3f);
            Scenes.Add<Bullet>(bulletPrefab, ("_collider", box));
        });
        // The spitter stands 6 units to the right, so its bullet travels toward negative x.
        EntityController spitter = Combat.Entity(new Vector2(6f, 0f));
        Combat.Skill<SpitAttack>(spitter, SkillType.Skill, 0.5f, 0.2f, ("Damage", 1), ("_bullet", bulletPrefab),
            ("_YPosSpitOrigin", 3f), ("_enemyKnockback", new List<ForceOverTime>
            {
                new ForceOverTime { InitialVelocity = new Vector2(6f, 0f), Duration = 0.3f, DisableInput = true }
            })).Learned();
        Step(10);

        spitter.Attack<SpitAttack>();
        Step(20);
        Assert.Equal(StateType.Skill, spitter.GetCurrentState());
        // Single asserts that exactly one bullet is in flight under the BulletContainer.
        Transform bullet = GameObject.FindGameObjectWithTag("BulletContainer").transform.Cast<Transform>().Single();

        // The pause menu holds the bullet where it is.
        Hold("Menu", 2);
        float x = bullet.position.x;
        Step(60);
        Assert.Equal(x, bullet.position.x);
        Hold("LeaveMenu", 2);
        // Within the two frames of LeaveMenu the bullet moves left again, so the menu only held it
        // in place.
        Assert.True(bullet.position.x < x);

        // Waits up to 60 frames for the player's 5 hit points to drop, then one more frame so the
        // Hit state is in place.
        for (int i = 0; i < 60 && _player.GetCurrentHp() == 5; i++) Step();
        Step();

        Assert.Equal(4, _player.GetCurrentHp());
        Assert.Equal(StateType.Hit, _player.GetCurrentState());
        Step(20);
        Assert.True(PlayerPosition.x < -0.3f, "x=" + PlayerPosition.x);
        // The knockback carries the player left of x -0.3, and the bullet that hit is removed from
        // the container.
        Assert.Empty(GameObject.FindGameObjectWithTag("BulletContainer").transform.Cast<Transform>());

        // Behind a wall the player is safe.
        Engine.Build(() => Scenes.Ground(3f, 5f, 0.5f, 5f, "Wall"));
        // These 60 frames let the first knockback and Hit state end before the second spit.
        // Afterwards the player still has 4 hit points and the container is empty, so the wall
        // removed the bullet.
        Step(60);
        spitter.Attack<SpitAttack>();
        Step(80);
        Assert.Equal(4, _player.GetCurrentHp());
        Assert.Empty(GameObject.FindGameObjectWithTag("BulletContainer").transform.Cast<Transform>());
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// A pickup of type T (SkillActivator or StateActivator) at x, with its glow, collectible id, map tile and the
    /// Item mission "Pickup" as its dialog.
    /// </summary>
    private static GameObject Pickup<T>(float x, string field, object value) where T : Component
    {
        GameObject pickup = null;
        Engine.Build(() =>
        {
            GameObject glow = Scenes.Make("PickupGlow");
            pickup = Scenes.Make(typeof(T).Name);
            pickup.transform.position = new Vector3(x, 1f, 0f);
            pickup.AddComponent<BoxCollider2D>().isTrigger = true;
            // The collectible id is built from the type name, for example Room000_SkillActivator.
            // A pickup of the same type rebuilt after a reload therefore looks up the same saved
            // state. field and value set the one member that differs per type.
            Scenes.Add<T>(pickup, (field, value), ("_assosiatedGameObject", glow), ("_collectibleId", "Room000_" + typeof(T).Name),
                ("_mapTileId", "R000"), ("_dialogCommand", new DialogCommandConatiner { MissionId = "Pickup", MissionType = MissionType.Item }));
        });
        return pickup;
    }

    /// <summary>Walks right into the pickup, checks that its dialog shows, and skips it.</summary>
    private void CollectAndSkipDialog(GameObject pickup)
    {
        // The input stays applied across the Steps until ReleaseAll. The walk stops once the
        // pickup is switched off, or after 120 frames.
        Program.ApplyInput("MoveHorizontal=1");
        for (int i = 0; i < 120 && pickup.activeSelf; i++) Step();
        HostInput.ReleaseAll();
        Step(10);
        Assert.False(pickup.activeSelf);
        // Collecting opens the Item mission's dialog, and a text reading Tabea shows it is on
        // screen. Skip brings the game back to InGame within its two frames.
        Assert.Equal(GameState.Dialog, InputManager.Instance.CurrentGameState);
        Assert.Contains(Object.FindObjectsOfType<TMPro.TMP_Text>(), t => t.text == "Tabea");
        Hold("Skip", 2);
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);
    }

    [Fact]
    public void ASkillActivatorTeachesASkillThatThenWorksQueuesItsDialogAndStaysCollected()
    {
        _player = Combat.EnterRoom000();
        // Created but not learned, so only the pickup can teach it.
        PlayerFireCombustion(0);
        GameObject pickup = Pickup<SkillActivator>(2.5f, "_skillNames", new List<string> { "FireCombustion" });
        Step(10);

        CollectAndSkipDialog(pickup);
        Assert.Contains("FireCombustion", _player.Stats.SkillNames);
        // The enemy is placed 0.8 ahead of wherever the walk ended.
        EntityController enemy = Combat.Entity(new Vector2(PlayerPosition.x + 0.8f, 0f));
        Step(10);
        Hold("FireCombustion", 2);
        Step(40);
        Assert.Equal(2, enemy.GetCurrentHp());

        // The room as saved keeps the pickup collected.
        UnityEngine.SceneManagement.SceneManager.LoadScene("Room000");
        Step();
        pickup = Pickup<SkillActivator>(2.5f, "_skillNames", new List<string> { "FireCombustion" });
        Step();
        // After the reload the pickup is rebuilt with the same collectible id. One frame later it
        // is already switched off, taken from the saved state and not collected again.
        Assert.False(pickup.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStateActivatorTeachesADash()
    {
        _player = Combat.EnterRoom000();
        // Removing Dash from AllowedStateTypes makes the dash input do nothing until the
        // StateActivator puts it back.
        _player.Stats.AllowedStateTypes.Remove(StateType.Dash);
        GameObject pickup = Pickup<StateActivator>(2.5f, "_stateType", StateType.Dash);
        Step(10);
        Hold("Dash", 2);
        Assert.NotEqual(StateType.Dash, _player.GetCurrentState());

        CollectAndSkipDialog(pickup);
        Step(10);
        Hold("Dash", 2);
        Assert.Equal(StateType.Dash, _player.GetCurrentState());
        Assert.Empty(Engine.Exceptions);
    }
}
