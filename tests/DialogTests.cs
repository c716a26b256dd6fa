/*
 * Drives the dialog flow in a room built by Dialogs.LoadRoom. It covers talking to an NPC with
 * MoveVertical=1, walking into dialog zones, the ending started by a boss's death, NPCs turned on
 * and off across room reloads, and cutscenes whose commands run by CommandOrder. The tests read
 * the open box through Dialogs.Box, Actor, Mood and Text, and check InputManager's GameState and
 * the mission counters kept by Serializer. They reload the room with SceneManager to show what
 * persists. Press, WalkTo and Sentence are the shared input and reading steps.
 */
using System.Collections.Generic;
using System.Globalization;
using StandIn;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class DialogTests : EngineTest
{
    /// <summary>Presses a button for one frame and lets one frame pass with it released.</summary>
    private static void Press(string button)
    {
        Hold(button);
        Step();
    }

    /// <summary>Walks the player until it has passed x (or 300 frames went by).</summary>
    private static void WalkTo(float x)
    {
        Transform player = GameObject.FindGameObjectWithTag("Player").transform;
        // Mathf.Sign returns 1 for 0, so a player already at x gives a product of 0 and the loop
        // ends at once.
        float direction = Mathf.Sign(x - player.position.x);
        // The product stays positive only while x is still ahead in the walking direction.
        // Example: a player at 0 walking to -4 gets direction -1 and (-4 - 0) × -1 = 4, so it
        // keeps walking; once past -4 the product turns negative.
        for (int i = 0; i < 300 && (x - player.position.x) * direction > 0f; i++)
        {
            // Hold advances the frame itself, which is why the loop has no Step. InvariantCulture
            // keeps the number written as 1 or -1 whatever the current culture is.
            Hold("MoveHorizontal=" + direction.ToString(CultureInfo.InvariantCulture));
        }
    }

    /// <summary>The whole sentence of the open box, the part not yet revealed included.</summary>
    private static string Sentence()
    {
        // While the box is still revealing, the hidden tail sits after an <alpha=#00> tag.
        // Dropping the tag gives the full sentence as soon as the box opens.
        return Dialogs.Text(Dialogs.Box()).Replace("<alpha=#00>", "");
    }

    [Fact]
    public void PressingUpAtAnNpcShowsItsDialogSentenceBySentence()
    {
        GameObject enemy = null;
        Dialogs.LoadRoom(() =>
        {
            Dialogs.Npc("Elder", 2f, MissionType.Dialog, "Elder");
            enemy = Dialogs.Entity("Beetle", Dialogs.Enemies, 10f, UnitFaction.Enemy);
        });
        Assert.Null(Dialogs.Box());

        Hold("MoveVertical=1");
        Step(2);
        GameObject box = Dialogs.Box();
        Assert.NotNull(box);
        Assert.Equal(GameState.Dialog, InputManager.Instance.CurrentGameState);
        Assert.Equal("Elder", Dialogs.Actor(box));
        Assert.Equal("Happy", Dialogs.Mood(box).sprite.name);
        Assert.StartsWith("A", Dialogs.Text(box));
        Assert.Contains("<alpha=#00>", Dialogs.Text(box));
        // The enemy's physics is off while the dialog holds the game and is turned back on once
        // the dialog closes.
        Assert.False(enemy.GetComponent<UnityPhysics>().enabled);

        // The first Next completes the sentence still being revealed. The second moves on to
        // Tabea's line, which has its own mood sprite.
        Press("Next");
        Assert.Equal("Ah, Tabea. You are awake at last.", Dialogs.Text(box));
        Press("Next");
        Assert.Equal("Tabea", Dialogs.Actor(box));
        Assert.Equal("Surprised", Dialogs.Mood(box).sprite.name);

        // Skip starts the close animation at once. The box object is gone only after that plays,
        // within 20 frames, and by then the Elder counter has reached 1.
        Press("Skip");
        Assert.Equal("DialogBox_Close", box.GetComponent<Animator>().CurrentStateName);
        Step(20);
        Assert.Null(Dialogs.Box());
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);
        Assert.True(enemy.GetComponent<UnityPhysics>().enabled);
        Assert.Equal(1, Serializer.Instance.GetMissionCounter("Elder"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnNpcResumesItsSavedDialogAfterTheRoomLoadsAgainAndRepeatsItsLast()
    {
        Dialogs.LoadRoom(() => Dialogs.Npc("Elder", 2f, MissionType.Dialog, "Elder"));
        string[] heard = new string[4];
        // Each talk is skipped and followed by a room reload, so every sentence heard comes from
        // the saved mission counter.
        for (int talk = 0; talk < 4; talk++)
        {
            Hold("MoveVertical=1");
            Step();
            heard[talk] = Sentence();
            Press("Skip");
            SceneManager.LoadScene(Dialogs.Room);
            Step(5);
        }

        Assert.Equal("Ah, Tabea. You are awake at last.", heard[0]);
        Assert.Equal("The gate to the east is closed. Tell the gatekeeper that I sent you.", heard[1]);
        Assert.Equal("Go on, child. The caves will show you the way.", heard[2]);
        // The fourth talk repeats the third and the counter stays at 2, so the last dialog is
        // replayed rather than passed.
        Assert.Equal(heard[2], heard[3]);
        Assert.Equal(2, Serializer.Instance.GetMissionCounter("Elder"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AStoryMissionAdvancesOnlyOnceItsPrerequisiteIsMet()
    {
        Dialogs.LoadRoom(() =>
        {
            Dialogs.Npc("Elder", -5f, MissionType.Dialog, "Elder");
            Dialogs.DialogZone(2f, 3f, MissionType.Story, "Gate");
        });
        var heard = new List<string>();
        // Each visit walks into the zone at 2, records the opening sentence, skips, and walks back
        // to 0 so the next walk-in triggers the zone again.
        for (int visit = 0; visit < 5; visit++)
        {
            // Only before the fourth visit does the player talk to the Elder at -5.
            if (visit == 3)
            {
                WalkTo(-4f);
                Hold("MoveVertical=1");
                Press("Skip");
            }
            WalkTo(2f);
            heard.Add(Sentence());
            Press("Skip");
            WalkTo(0f);
        }

        // The fourth visit still gets the refusal; the answer changes on the fifth, after the talk
        // with the Elder.
        Assert.Equal(new[]
        {
            "Halt! Who goes there?",
            "Nobody passes without the word of the elder.",
            "Nobody passes without the word of the elder.",
            "Nobody passes without the word of the elder.",
            "So the elder has spoken for you. The gate is open.",
        }, heard);
        Assert.Equal(20, Serializer.Instance.GetMissionCounter("Gate"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AWalkInDialogTakesNextSkipAndLeave()
    {
        GameObject enemy = null;
        Dialogs.LoadRoom(() =>
        {
            Dialogs.DialogZone(2f, 3f, MissionType.Story, "Gate");
            enemy = Dialogs.Entity("Beetle", Dialogs.Enemies, 10f, UnitFaction.Enemy);
        });
        // Entering the zone opens the dialog without any button.
        WalkTo(2f);
        Assert.Equal(GameState.Dialog, InputManager.Instance.CurrentGameState);

        // The first Next completes the sentence; the second moves on to Tabea's line.
        Press("Next");
        Press("Next");
        Assert.Equal("Tabea", Dialogs.Actor(Dialogs.Box()));
        Press("Skip");
        Assert.Equal("DialogBox_Close", Dialogs.Box().GetComponent<Animator>().CurrentStateName);
        // The box still plays its close animation, yet the game state is already back to InGame.
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);

        // Leave, in the next visit's dialog, goes back to the game as well.
        WalkTo(0f);
        WalkTo(2f);
        Assert.Equal(GameState.Dialog, InputManager.Instance.CurrentGameState);
        // Leave closes the box the same way Skip does, and the enemy's physics comes back on.
        Press("Leave");
        Step(2);
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);
        Assert.Equal("DialogBox_Close", Dialogs.Box().GetComponent<Animator>().CurrentStateName);
        Assert.True(enemy.GetComponent<UnityPhysics>().enabled);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TheDialogManagerIdlesWhileNoDialogIsOpen()
    {
        GameObject end = null;
        Dialogs.LoadRoom(() =>
        {
            Dialogs.Npc("Elder", 2f, MissionType.Dialog, "Elder");
            end = Scenes.Make("EndTrigger");
            end.SetActive(false);
            // FinishedChecker gets the inactive end object. It must not throw while no dialog is
            // open, and must switch the object on once one closes.
            Scenes.Add<FinishedChecker>(Scenes.Make("FinishedChecker"), ("_endGameObject", end));
        });
        Step(10);
        Assert.Empty(Engine.Exceptions);
        Assert.False(end.activeSelf);

        Hold("MoveVertical=1");
        Step(2);
        // One input string names both Skip and Next. The dialog closes, and the end object is on
        // within 10 frames.
        Hold("Skip Next");
        Step(10);
        Assert.True(end.activeSelf);
        Assert.Equal(GameState.InGame, InputManager.Instance.CurrentGameState);
        Assert.Empty(Engine.Exceptions);
    }

    [Theory]
    [InlineData(false, "The beast is gone, but the way out is still shut. There must be a lever somewhere.")]
    [InlineData(true, "The beast is gone, and the lever has opened the way out. Time to go home.")]
    public void TheBossFallingStartsTheEndingDialogAndItsEndOpensTheWayOut(bool leverFound, string expected)
    {
        GameObject boss = null, end = null;
        Dialogs.LoadRoom(() =>
        {
            GameObject alpha = Dialogs.DialogZone(-2f, 4f, MissionType.Story, "EndAlpha");
            GameObject beta = Dialogs.DialogZone(-2f, 4f, MissionType.Story, "EndBeta");
            // Both ending zones sit at the same place and start inactive. Which one EndDialog
            // switches on depends on the lever, as the expected sentence shows.
            alpha.SetActive(false);
            beta.SetActive(false);
            GameObject ending = Scenes.Make("EndDialog");
            Scenes.Add<EndDialog>(ending, ("_dialogAlpha", alpha), ("_dialogBeta", beta), ("_leverPreconditionId", "EndLever"));
            boss = Dialogs.Entity("Boss", Dialogs.Enemies, 8f, UnitFaction.Enemy);
            // DeathTrigger passes the boss's death on to EndDialog through _triggerableObjects.
            Scenes.Add<DeathTrigger>(boss, ("_triggerableObjects", new List<GameObject> { ending }));
            end = Scenes.Make("EndTrigger");
            end.SetActive(false);
            Scenes.Add<FinishedChecker>(Scenes.Make("FinishedChecker"), ("_endGameObject", end));
        });
        if (leverFound)
        {
            // Registers the lever under EndLever, the id given to EndDialog as
            // _leverPreconditionId.
            Serializer.Instance.LoadLeverIfNotExists("EndLever");
        }

        boss.GetComponent<EntityController>().ReceiveDamage(3);
        // Three damage makes the boss fall here, and two frames later the chosen ending's sentence
        // is open.
        Step(2);
        Assert.Equal(expected, Sentence());
        // The end object stays off until the ending dialog is skipped.
        Assert.False(end.activeSelf);
        Press("Skip");
        Assert.True(end.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void AnNpcMetOnTheWayComesBackWithTheRoomUntilItIsSentAway()
    {
        GameObject stranger = null;
        Dialogs.LoadRoom(() =>
        {
            stranger = Dialogs.Npc("Stranger", 8f, MissionType.Dialog, "Elder");
            stranger.SetActive(false);
            // The manager gets the inactive stranger and the id that the activator zone at 2 and
            // the deactivator zone at -3 also use.
            Scenes.Add<NPCActivationManager>(Scenes.Make("StrangerManager"), ("_associatedNpc", stranger),
                ("_associatedNpcId", "Stranger"));
            Dialogs.NpcZone<NpcActivator>(2f, "Stranger");
            Dialogs.NpcZone<NpcDeactivator>(-3f, "Stranger");
        });
        Assert.False(stranger.activeSelf);
        SceneManager.LoadScene(Dialogs.Room);
        Step(5);
        Assert.False(stranger.activeSelf);

        WalkTo(2f);
        SceneManager.LoadScene(Dialogs.Room);
        Step(5);
        // The activator's effect is checked only after a reload, so it must be saved, not just
        // applied to the live object.
        Assert.True(stranger.activeSelf);

        WalkTo(-2f);
        SceneManager.LoadScene(Dialogs.Room);
        Step(5);
        Assert.False(stranger.activeSelf);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACutsceneWalksThePlayerThenPlaysItsDialogThenPansTheCameraPoint()
    {
        // The commands are listed in reverse. CommandOrder, from 0 to 3, sets the order they run
        // in: move, dialog, pan up, then pan to a target.
        Dialogs.LoadRoom(() => Dialogs.Cutscene(1f, 1f,
            Dialogs.Command("CameraPointCommandConatinerAdvanced", ("CommandOrder", 3), ("Target", new Vector2(3f, 1f)),
                ("Speed", 10f), ("Duration", 0.2f)),
            Dialogs.Command("CameraPointCommandConatiner", ("CommandOrder", 2), ("MoveValue", 2f), ("Speed", 10f),
                ("Duration", 0.2f)),
            Dialogs.Command("DialogCommandConatiner", ("CommandOrder", 1), ("MissionId", "Intro"), ("MissionType", MissionType.Story)),
            Dialogs.Command("MoveCommandContainer", ("CommandOrder", 0), ("Distance", 3f), ("MoveValue", 1f))));
        Transform player = GameObject.FindGameObjectWithTag("Player").transform;
        Transform camPoint = player.Find("CameraPoint");

        WalkTo(0.6f);
        // Walking to 0.6 enters the cutscene's area, and start is taken from where that walk
        // stopped.
        float start = player.position.x;
        for (int i = 0; i < 120 && Dialogs.Box() == null; i++)
        {
            Step();
            // The camera point stays at its origin for the whole scripted walk.
            Assert.Equal(Vector3.zero, camPoint.localPosition);
        }
        // The move command's Distance of 3 must carry the player between 2.9 and 3.5 units.
        Assert.InRange(player.position.x - start, 2.9f, 3.5f);
        Step();
        Assert.Equal("A loud rumble echoes through the cave.", Sentence());
        // The narrated Intro line shows no mood sprite, and the camera stays still during the
        // dialog.
        Assert.False(Dialogs.Mood(Dialogs.Box()).enabled);
        Step(30);
        Assert.Equal(Vector3.zero, camPoint.localPosition);

        Press("Skip");
        float highest = 0f, farthest = 0f;
        for (int i = 0; i < 240; i++)
        {
            Step();
            // The side pan may start only once the upward pan has reached about 2, the MoveValue
            // of the order-2 command.
            Assert.True(camPoint.localPosition.x < 0.01f || highest > 1.99f, "the pan to the side waits for the pan up");
            highest = Mathf.Max(highest, camPoint.localPosition.y);
            farthest = Mathf.Max(farthest, camPoint.localPosition.x);
        }
        Assert.InRange(highest, 1.99f, 2.2f);
        Assert.Equal(3f, farthest, 2);
        // After 240 frames both pans are done and the camera point is back at its origin.
        Assert.Equal(Vector3.zero, camPoint.localPosition);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ACutscenesDialogsPlayInTheirCommandOrderAndAStatsCommandRunsOnceBeforeTheNext()
    {
        // The order-3 dialog is listed first, yet the Intro line at order 2 must play first.
        Dialogs.LoadRoom(() => Dialogs.Cutscene(1f, 1f,
            Dialogs.Command("DialogCommandConatiner", ("CommandOrder", 3), ("MissionId", "EndBeta"), ("MissionType", MissionType.Story)),
            Dialogs.Command("DialogCommandConatiner", ("CommandOrder", 2), ("MissionId", "Intro"), ("MissionType", MissionType.Story))));
        WalkTo(0.6f);
        for (int i = 0; i < 120 && Dialogs.Box() == null; i++) Step();
        Step();
        Assert.Equal("A loud rumble echoes through the cave.", Sentence());
        Press("Skip");
        Step(60);
        Assert.StartsWith("The beast is gone", Sentence());
        Press("Skip");
        Step(60);

        GameObject player = GameObject.FindGameObjectWithTag("Player");
        EntityController controller = player.GetComponent<EntityController>();
        int maxHealth = controller.Stats.MaxHealth;
        float start = player.transform.position.x;
        // The stats command and the move command are registered together. After 90 frames
        // MaxHealth has grown by exactly 1, so the stats command ran once, and the move of 2 still
        // took place.
        player.GetComponent<ScriptedPlayerControl>().RegisterCommand(new UpdateStatsCommand(StatsType.Health, 1, false, player));
        EventManager.Instance.RegisterMoveCommand(2f, 1f, player);
        Step(90);
        Assert.Equal(maxHealth + 1, controller.Stats.MaxHealth);
        Assert.InRange(player.transform.position.x - start, 1.9f, 2.5f);
        Assert.Empty(Engine.Exceptions);
    }
}
