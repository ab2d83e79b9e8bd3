/*
 * Drives the game end to end through the static Host. Each test gets a new class instance, so the
 * constructor gives PlayerPrefs a fresh temp file and starts the host before the test sends text
 * commands such as "Move 1 0", "wait 30" or "click RestartGame" and reads back positions,
 * velocities, sprite alphas and UI text. Do sends commands in order, Until advances one frame at a
 * time until a condition holds, and Apex records the highest point of a jump. Host and PlayerPrefs
 * are static and shared by every test, so the assembly turns off parallel test runs.
 */
using System;
using System.IO;
using System.Linq;
using Dan.Demo;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>The jobs, played in the scene that the host builds, with the calls that its commands make.</summary>
public class GameTests
{
    public GameTests()
    {
        // A new temp file per test keeps saved best times from one test out of the next.
        PlayerPrefs.path = Path.GetTempFileName();
        Host.Start();
    }

    static Vector3 At => Host.player.transform.position;
    static Rigidbody2D Body => Host.player.GetComponent<Rigidbody2D>();
    static EnemyAIScript Guard => Host.guard.GetComponent<EnemyAIScript>();
    static string Timer => Host.scoreManager.GetComponent<ScoreScript>().timerText.text;
    /// <summary>
    /// Counts as a win once the UI animator has a parameter named "Win".
    /// </summary>
    static bool Won => Host.ui.GetComponentInChildren<Animator>().parameters.ContainsKey("Win");
    static ScoreSave Save => GameObject.FindWithTag("ScoreSave").GetComponent<ScoreSave>();
    static float Alpha(GameObject go) => go.GetComponent<SpriteRenderer>().color.a;
    static void Put(GameObject go, float x, float y) => go.transform.position = new Vector3(x, y, 0);

    /// <summary>
    /// Commands run strictly in the given order, so "Jump 1", "Jump 0" is a press and release
    /// within the same step sequence.
    /// </summary>
    static void Do(params string[] commands)
    {
        foreach (string command in commands) Host.Run(command);
    }

    /// <summary>
    /// Steps one frame per check and stops as soon as the condition holds. The condition is checked
    /// again after the loop, so a state not reached within 1500 frames fails the test.
    /// </summary>
    static void Until(Func<bool> done)
    {
        for (int frame = 0; frame < 1500 && !done(); frame++) Host.Run("wait 1");
        Assert.True(done());
    }

    /// <summary>
    /// The starting height counts too. After each one-frame wait the for-increment folds the new y
    /// into the running maximum.
    /// </summary>
    static float Apex(int frames)
    {
        float top = At.y;
        for (int frame = 0; frame < frames; frame++, top = Math.Max(top, At.y)) Host.Run("wait 1");
        return top;
    }

    [Fact]
    public void ScoreSavePacksTheTimeKeepsOnlyALowerScoreAndFormatsIt()
    {
        // Packing is minutes*60000 + seconds*1000 + milliseconds, so 1, 2, 345 gives 60000 + 2000
        // + 345 = 62345.
        Save.SetScore(1, 2, 345);
        Assert.Equal(62345, PlayerPrefs.GetInt("HighScore", 0));
        // 2:00:000 packs to 120000, which is above 62345, so the stored best stays 1:02:345.
        Save.SetScore(2, 0, 0);
        Assert.Equal("1:02:345", Save.GetScore());
        // 59007 is lower, so it replaces the best. The assertion expects three digits for 345 but
        // "07" for 7.
        Save.SetScore(0, 59, 7);
        Assert.Equal("0:59:07", Save.GetScore());
    }

    [Fact]
    public void TimerRunsAndStartsAgainOnReset()
    {
        Do("wait 50");
        // Fifty frames put the display into the 0:00:9x range. After a reset click and one frame
        // it reads 0:00:0x again.
        Assert.Matches(@"^Score: 0:00:9\d$", Timer);
        Do("wait 100", "click ResetTimer", "wait 1");
        Assert.Matches(@"^Score: 0:00:0\d$", Timer);
    }

    [Fact]
    public void WalkSprintCrouchAndTurn()
    {
        // Walking gives 5 and sprinting 7.5. Crouching alone gives 2.5, because Sprint is released
        // in the same step. Walking left gives -5 with a negative x scale.
        Do("Move 1 0", "wait 30");
        Assert.Equal(5, Body.velocity.x, 3);
        Do("Sprint 1", "wait 30");
        Assert.Equal(7.5, Body.velocity.x, 3);
        Do("Crouch 1", "Sprint 0", "wait 30");
        Assert.Equal(2.5, Body.velocity.x, 3);
        Do("Crouch 0", "Move -1 0", "wait 30");
        Assert.Equal(-5, Body.velocity.x, 3);
        Assert.True(Host.player.transform.localScale.x < 0);
    }

    [Fact]
    public void JumpHeightFollowsTheHoldAndLandingLagSwallowsAnEarlyJump()
    {
        // A tap is measured first. Pressing the moment the player lands (y below 0.55) must not
        // lift off within 3 frames. A held press 20 frames later must rise more than 0.5 above the
        // tap.
        Do("wait 2", "Jump 1", "Jump 0");
        float tapped = Apex(60);
        Until(() => At.y < 0.55f);
        Do("Jump 1", "Jump 0", "wait 3");
        Assert.True(Body.velocity.y <= 0);
        Do("wait 20", "Jump 1");
        Assert.True(Apex(60) > tapped + 0.5f);
    }

    [Fact]
    public void CoyoteJumpOffTheWallTopThenNoJumpInTheAirThenABufferedJumpOnLanding()
    {
        // Walks to the left wall, jumps, climbs with "Move -1 1", then moves right. Until waits
        // for the first frame past x -8.5 where y has just dropped below the wall-top height.
        Do("Move -1 0", "wait 100", "Jump 1", "Jump 0", "Move -1 1", "wait 60", "Move 1 0");
        Until(() => At.x > -8.5f && At.y < 3.499f);
        Do("Jump 1", "Jump 0");
        // Off that ledge a jump still gives an upward speed of exactly 10.
        Assert.Equal(10, Body.velocity.y, 3);
        Until(() => Body.velocity.y < 0);
        // While falling, a pressed jump is ignored and vertical speed stays negative.
        Do("Jump 1", "Jump 0");
        Assert.True(Body.velocity.y < 0);
        Until(() => At.y < 1.2f);
        // Pressed near the ground (y below 1.2), the jump must take effect within 10 frames of
        // landing.
        Do("Jump 1", "Jump 0", "wait 10");
        Assert.True(Body.velocity.y > 5);
    }

    [Fact]
    public void ClingToTheWallClimbAndWallJumpAway()
    {
        Do("Move -1 0", "wait 100", "Jump 1", "Jump 0", "wait 10");
        // After grabbing the wall, height must drift less than 0.1 over 10 frames. Holding up must
        // then climb more than 0.5.
        float clung = At.y;
        Do("wait 10");
        Assert.InRange(At.y - clung, -0.1f, 0.1f);
        Do("Move -1 1", "wait 10");
        Assert.True(At.y > clung + 0.5f);
        // Letting go and jumping pushes off at 8 in both x and y, and the player faces right.
        Do("Move 0 0", "Jump 1");
        Assert.Equal(8, Body.velocity.x, 3);
        Assert.Equal(8, Body.velocity.y, 3);
        Assert.True(Host.player.transform.localScale.x > 0);
    }

    [Fact]
    public void HideOnlyOnTheGroundBehindAnObjectAndComeOut()
    {
        // On open ground Hide leaves the player on layer 8.
        Do("Hide 1", "Hide 0", "wait 1");
        Assert.Equal(8, Host.player.layer);
        Do("Move 1 0");
        Until(() => At.x > 21.8f);
        // Hiding in mid-air at the object shows the prompt but still leaves the layer at 8.
        Do("Move 0 0", "wait 10", "Jump 1", "Jump 0", "wait 5", "Hide 1", "Hide 0");
        Assert.True(Host.prompt.GetComponent<TMPro.TMP_Text>().enabled);
        Assert.Equal(8, Host.player.layer);
        Until(() => At.y < 0.51f);
        // Hiding on the ground moves the player to layer 0, hides the sprite, makes the body
        // ignore the Enemy layer and ignores movement. A second Hide undoes all of it.
        Do("wait 10", "Hide 1", "Hide 0", "Move 1 0", "wait 20");
        Assert.Equal(0, Host.player.layer);
        Assert.False(Host.player.GetComponent<SpriteRenderer>().enabled);
        Assert.Equal(LayerMask.GetMask("Enemy"), (int)Body.excludeLayers);
        Assert.Equal(0, Body.velocity.x, 3);
        Do("Hide 1", "Hide 0");
        Assert.Equal(8, Host.player.layer);
        Assert.True(Host.player.GetComponent<SpriteRenderer>().enabled);
    }

    [Fact]
    public void EscQuits()
    {
        Do("Esc 1");
        Assert.True(Engine.quit);
    }

    [Fact]
    public void GuardPatrolsPausesTurnsAndDrawsItsCone()
    {
        float furthest = 0;
        // Tracks the guard's furthest x until its eye faces left, which marks the turn at the far
        // patrol end.
        Until(() => (furthest = Math.Max(furthest, Host.guard.transform.position.x)) > 0 && Guard.eyeTransform.right.x < 0);
        Assert.InRange(furthest, 30.5f, 31);
        Do("wait 1");
        // The cone has 13 points. The first sits at the eye, and the middle one (index 6) is 5
        // units away on the side the eye faces.
        Vector3[] cone = Host.guard.GetComponent<LineRenderer>().points;
        Assert.Equal(13, cone.Length);
        Assert.Equal(Guard.eyeTransform.position.x, cone[0].x, 3);
        Assert.Equal(5, Vector2.Distance(cone[0], cone[6]), 3);
        Assert.True(cone[6].x < cone[0].x);
    }

    [Fact]
    public void GuardSeesOnlyInsideHalfTheConeWithAClearLineThenChasesAndReturns()
    {
        // Zero speeds freeze the guard so only its vision is tested.
        Guard.speed = Guard.chaseSpeed = 0;
        Put(Host.player, 22, 0.5f);
        Do("wait 10");
        Assert.Equal(0, Alpha(Guard.questionMark));
        Put(Host.player, 28, 0.5f);
        Do("wait 10");
        // At x 28 the question mark reaches alpha 0.2 after 10 frames. At x 22 nothing is seen.
        Assert.Equal(0.2, Alpha(Guard.questionMark), 3);
        // A Ground-layer box between guard and player blocks the line of sight within one frame.
        var wall = new GameObject("Obstruction") { layer = LayerMask.NameToLayer("Ground") };
        wall.AddComponent<BoxCollider2D>();
        Put(wall, 26.5f, 1);
        Do("wait 1");
        Assert.Equal(0, Alpha(Guard.questionMark));
        wall.SetActive(false);
        // A 10-degree angle does not cover the player. At 45 degrees the exclamation point is
        // still hidden after 48 frames and fully shown 3 frames later.
        Guard.visionAngle = 10;
        Do("wait 5");
        Assert.Equal(0, Alpha(Guard.questionMark));
        Guard.visionAngle = 45;
        Do("wait 48");
        Assert.Equal(0, Alpha(Guard.exclamationPoint));
        Do("wait 3");
        Assert.Equal(1, Alpha(Guard.exclamationPoint));
        // Once the player is out of sight, the alert holds for at least 95 frames and ends by 105.
        Put(Host.player, 22, 0.5f);
        Do("wait 95");
        Assert.Equal(1, Alpha(Guard.exclamationPoint));
        Do("wait 10");
        Assert.Equal(0, Alpha(Guard.exclamationPoint));
    }

    [Fact]
    public void GuardSpotsChasesLosesTheHiddenPlayerReturnsAndPatrolsAgain()
    {
        Do("Move 1 0");
        Until(() => At.x > 21.8f);
        Do("Move 0 0");
        Until(() => Alpha(Guard.questionMark) > 0.5f);
        Until(() => Alpha(Guard.exclamationPoint) == 1);
        // Hiding mid-chase makes the guard give up. It must have come closer than x 23.5 and then
        // walk back past 29. A load count of 1 shows the scene was never reloaded.
        Do("Hide 1", "Hide 0");
        Until(() => Alpha(Guard.exclamationPoint) == 0);
        Assert.True(Host.guard.transform.position.x < 23.5f);
        Until(() => Host.guard.transform.position.x > 29);
        Assert.Equal(1, Host.loads);
    }

    [Fact]
    public void AGuardWithOnePatrolPointStaysAtItsPostAfterTheChase()
    {
        // Removing the first patrol point leaves the guard a single post, where it must stay
        // between x 24.5 and 25.5 after the chase.
        Guard.patrolPoints.RemoveAt(0);
        Put(Host.player, 28, 0.5f);
        Until(() => Alpha(Guard.exclamationPoint) == 1);
        Put(Host.player, 0, 0.5f);
        Until(() => Alpha(Guard.exclamationPoint) == 0);
        Until(() => Host.guard.transform.position.x > 24.5f);
        Do("wait 100");
        Assert.InRange(Host.guard.transform.position.x, 24.5f, 25.5f);
    }

    [Fact]
    public void GuardCatchesThePlayerAndTheSceneStartsOverWithTheFirstScoreSave()
    {
        ScoreSave first = Save;
        // Walking right without hiding ends in a catch that reloads the scene. The timer restarts,
        // and exactly one tagged ScoreSave remains, the same instance as before.
        Do("Move 1 0");
        Until(() => Host.loads == 2);
        Do("wait 2");
        Assert.Matches(@"^Score: 0:00:0\d$", Timer);
        Assert.Same(first, GameObject.FindGameObjectsWithTag("ScoreSave").Single().GetComponent<ScoreSave>());
    }

    [Fact]
    public void LevelSpawnsOneChunkAndOneFoodASpawnerAllRegistered()
    {
        Do("wait 1");
        GameObject[] food = GameObject.FindGameObjectsWithTag("Food");
        // Every Food-tagged object is registered with the player. Exactly one has a grandparent,
        // the spawned chunk, which is the spawner's only child.
        Assert.Equal(food.OrderBy(f => f.name), Host.player.GetComponent<PlayerFoodScript>().foodNeeded.OrderBy(f => f.name));
        Transform inChunk = food.Single(f => f.transform.parent.parent != null).transform;
        Transform chunk = inChunk.parent.parent;
        Assert.Single(chunk.parent.children);
        Assert.Contains(inChunk.gameObject.name, chunk.gameObject.name == "ChunkA" ? "Apple Bread" : "Cheese");
        Assert.Equal(17, food.Single(f => f.transform != inChunk).transform.position.x);
    }

    [Fact]
    public void PlayerTakesOnlyRegisteredFoodDepositsItOnceAndWinsWithAll()
    {
        Do("wait 1");
        GameObject[] food = Host.player.GetComponent<PlayerFoodScript>().foodNeeded.ToArray();
        // A Food-tagged object that is not registered must not be picked up.
        var stray = new GameObject("Stray") { tag = "Food" };
        stray.AddComponent<BoxCollider2D>().isTrigger = true;
        Put(stray, 3, 0.5f);
        Put(Host.player, 3, 0.5f);
        Do("wait 2");
        Assert.True(stray.activeInHierarchy);
        Put(Host.player, food[0].transform.position.x, 0.5f);
        Do("wait 2");
        Assert.False(food[0].activeInHierarchy);
        // Making the home trip at x -6 twice with one food carried must not count as a win.
        for (int visit = 0; visit < 2; visit++)
        {
            Put(Host.player, -6, 0.5f);
            Do("wait 2");
            Put(Host.player, 0, 0.5f);
            Do("wait 2");
        }
        Assert.False(Won);
        Put(Host.player, food[1].transform.position.x, 0.5f);
        Do("wait 2");
        Put(Host.player, -6, 0.5f);
        Do("wait 2");
        Assert.True(Won);
    }

    [Fact]
    public void BringingAllTheFoodHomeWinsStopsTheTimerAndInputAndPostsTheScore()
    {
        // Reaching home empty-handed does not win. Walking right past 17.5 and back does.
        Do("Move -1 0");
        Until(() => At.x < -6);
        Assert.False(Won);
        Do("Move 1 0");
        Until(() => At.x > 17.5f);
        Do("Move -1 0");
        Until(() => Won);
        string time = Timer;
        Do("wait 20");
        Assert.Equal(time, Timer);
        Assert.Equal(0, Body.velocity.x, 3);
        UIScript ui = Host.ui.GetComponent<UIScript>();
        Assert.Equal("Score: " + ui.currentScore.text, time);
        Assert.Equal(ui.currentScore.text, ui.bestScore.text);
        // The shown score is unpacked with the same formula as SetScore, and the result must be on
        // the leaderboard.
        int[] parts = ui.currentScore.text.Split(':').Select(int.Parse).ToArray();
        Assert.Contains(parts[0] * 60000 + parts[1] * 1000 + parts[2], LeaderboardShowcase.board);
    }

    [Fact]
    public void BestTimeOutlivesARestartAndTheProgram()
    {
        // A best time set before a restart click survives the reload and a fresh read of the saved
        // file.
        Save.SetScore(0, 42, 10);
        Do("click RestartGame", "wait 2");
        Assert.Equal(2, Host.loads);
        Assert.Equal("0:42:10", Save.GetScore());
        PlayerPrefs.path = PlayerPrefs.path; // a new run reads the saved file back
        Assert.Equal("0:42:10", Save.GetScore());
    }

    [Fact]
    public void BuildingFadesAlongTheRampAndInsideBothWays()
    {
        var fade = Host.building.GetComponent<BuildingFadeScript>();
        Do("Move 1 0");
        Until(() => At.x > 7);
        // Between x 8 and 10 the alpha follows (8 - x) / 2, so at x 7.2 it is 0.4. It is 0 past 9
        // and back to 1 past 12.5.
        Assert.Equal((8 - At.x) / 2, Alpha(Host.building), 3);
        Until(() => At.x > 9);
        Assert.Equal(0, Alpha(Host.building));
        Until(() => At.x > 12.5f);
        Assert.Equal(1, Alpha(Host.building));
        Do("Move 0 0", "wait 20");
        (fade.insideTransform, fade.outsideTransform) = (fade.outsideTransform, fade.insideTransform);
        // With inside and outside swapped, x 6.5 gives 0.25. With the entrance on the right, x 5.8
        // gives 0 and x 10 gives 1. An extra entrance makes x 5.8 give 1.
        Put(Host.player, 6.5f, 0.5f);
        Do("wait 1");
        Assert.Equal(0.25, Alpha(Host.building), 3);
        fade.entranceOnRight = true;
        Put(Host.player, 5.8f, 0.5f);
        Do("wait 1");
        Assert.Equal(0, Alpha(Host.building));
        Put(Host.player, 10, 0.5f);
        Do("wait 1");
        Assert.Equal(1, Alpha(Host.building));
        fade.extraEntrance = true;
        Put(Host.player, 5.8f, 0.5f);
        Do("wait 1");
        Assert.Equal(1, Alpha(Host.building));
    }

    [Fact]
    public void MenuButtonsRestartQuitOpenTheTutorialAndChangeTheSprite()
    {
        Do("click Tutorial");
        Assert.True(Host.tutorial.activeInHierarchy);
        Do("click closeTutorial");
        Assert.False(Host.tutorial.activeInHierarchy);
        // Each entry pairs a button name with the sprite name the menu image should show after
        // clicking it.
        foreach (string button in new[] { "OnPlayMenu playMenu", "OnQuitMenu quitMenu", "OnTutMenu tutMenu", "DefaultMenu normalMenu" })
        {
            Do("click " + button.Split(' ')[0]);
            Assert.Equal(button.Split(' ')[1], Host.menu.GetComponent<UnityEngine.UI.Image>().sprite.name);
        }
        Do("click RestartGame", "wait 1");
        Assert.Equal(2, Host.loads);
        Do("click QuitGame");
        Assert.True(Engine.quit);
    }
}
