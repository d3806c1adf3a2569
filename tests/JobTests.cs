/*
 * Drives whole scenes through the engine classes with xUnit, checking the menu, ball rows, lane
 * dragging, scoring, game over, cleanup of passed balls, spline switching, row generation and the
 * identity check. Each test gets its own PlayerPrefs path and a scene built and run one frame, so
 * every Start has run before asserting. Tests read the scene's fields and the GameManager's
 * blockList directly and set up cases by moving the player or balls with SetPercent. Parallel runs
 * are off for the assembly because the engine, input, application and prefs path are static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Dreamteck.Splines;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests : IDisposable
{
    Scene scene;

    public JobTests() {
        // A new file per test keeps stored bests apart; Dispose deletes it after the test.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".prefs");
        Restart(Scene.Identifier);
    }

    public void Dispose() {
        File.Delete(PlayerPrefs.path);
    }

    void Restart(string appIdentifier) {
        scene = Scene.Build(appIdentifier);
        scene.Frame();
    }

    List<Block> Balls => scene.gameManager.blockList;
    double At => scene.player.follower.result.percent;
    Material Mine => scene.playerSphere.GetComponent<MeshRenderer>().material;
    Component[] Menu => new Component[] { scene.ui.gameLogo, scene.ui.dragAnimGo.transform, scene.ui.tapToStartText, scene.ui.bestImage, scene.ui.bestLevelText, scene.ui.bestScoreText };

    static double Percent(Block b) => b.splineFollower.result.percent;
    static Material Colour(Block b) => b.GetComponent<MeshRenderer>().material;
    static bool Active(Component c) => c.gameObject.activeSelf;

    void SetLane(float x) {
        scene.player.follower.offset = new Vector2(x, 0.44f);
    }

    /// <summary>
    /// Taps, then takes the first ball of the player's colour; with one colour per lane it lies in
    /// the first row, all balls within 0.0045 of Balls[0], and the player steers into its lane
    /// until past that row, at most 600 frames.
    /// </summary>
    int HitOwnRow() {
        scene.Tap();
        Block mine = Balls.First(b => Colour(b) == Mine);
        double start = Percent(Balls[0]);
        List<Block> row = Balls.Where(b => Percent(b) - start < 0.0045).ToList();
        SetLane(mine.splineFollower.offset.x);
        for (int frame = 0; frame < 600 && At < start + 0.0045; frame++) {
            scene.Frame();
        }
        // Other colours in the row must remain, and the own-colour count returned is the score
        // expected.
        Assert.All(row.Where(b => Colour(b) != Mine), b => Assert.Contains(b, Balls));
        return row.Count(b => Colour(b) == Mine);
    }

    /// <summary>
    /// Checks the row at index and moves index past it: its size is the run of left-lane balls, 1,
    /// 3 or 5, then left, middle and right lanes follow, each that many balls 0.001 apart from one
    /// start, one colour each, three in all. For 3 balls at 0.100 it returns 0.103.
    /// </summary>
    double AssertRow(List<Block> balls, ref int index) {
        Material[] colours = { scene.red, scene.green, scene.yellow };
        int count = balls.Skip(index).TakeWhile(b => b.splineFollower.offset.x == -0.2f).Count();
        Assert.Contains(count, new[] { 1, 3, 5 });
        double start = Percent(balls[index]);
        HashSet<Material> laneColours = new HashSet<Material>();
        for (int lane = 0; lane < 3; lane++) {
            Material colour = Colour(balls[index]);
            laneColours.Add(colour);
            for (int k = 0; k < count; k++) {
                Block b = balls[index++];
                Assert.Equal(-0.2f + lane * 0.2f, b.splineFollower.offset.x);
                Assert.InRange(Percent(b) - start - k * 0.001, -1e-6, 1e-6);
                Assert.Same(colour, Colour(b));
                Assert.Same(colours[(int)b.ballColorType], colour);
            }
        }
        Assert.Equal(3, laneColours.Count);
        return start + count * 0.001;
    }

    /// <summary>
    /// Exactly five rows and no other balls: the first starts 0.010 to 0.015 ahead of the player,
    /// each later one 0.005 to 0.010 after the previous end.
    /// </summary>
    void AssertFiveRowsAhead() {
        int index = 0;
        double end = At + 0.005;
        for (int row = 0; row < 5; row++) {
            Assert.InRange(Percent(Balls[index]), end + 0.005 - 1e-6, end + 0.010 + 1e-6);
            end = AssertRow(Balls, ref index);
        }
        Assert.Equal(Balls.Count, index);
    }

    /// <summary>
    /// Balls not in old must form exactly one row, starting at lastGeneratedPercentage.
    /// </summary>
    void AssertNewRow(Block[] old) {
        List<Block> added = Balls.Except(old).ToList();
        int index = 0;
        AssertRow(added, ref index);
        Assert.Equal(added.Count, index);
        Assert.InRange(Percent(added[0]) - scene.gameManager.lastGeneratedPercentage, -1e-6, 1e-6);
    }

    [Fact]
    public void MenuOnLaunchShowsStoredBestsAndFiveRowsAhead() {
        Assert.Contains(Mine, new[] { scene.red, scene.green, scene.yellow });
        AssertFiveRowsAhead();
        Assert.All(Menu, c => Assert.True(Active(c)));
        Assert.Equal("1", scene.ui.bestLevelText.text);
        Assert.Equal("0", scene.ui.bestScoreText.text);
        Assert.False(Active(scene.ui.ingameScoreText));
        foreach (bool shown in new[] { true, false, true }) {
            scene.Wait(0.5);
            Assert.Equal(shown, Active(scene.ui.tapToStartText));
        }
    }

    [Fact]
    public void TapStartsPlayerAndGeneratorAddsRowEachSecond() {
        scene.Tap();
        Assert.Equal(GameStates.INGAME, scene.gameManager.gameState);
        Assert.All(Menu, c => Assert.False(Active(c)));
        Assert.True(Active(scene.ui.ingameScoreText));
        Assert.Equal("0", scene.ui.ingameScoreText.text);
        // After one second from 0.5 the player must be 0.01 on, 10 units a second on the 1000-unit
        // track.
        scene.player.follower.SetPercent(0.5);
        scene.Wait(1);
        Assert.False(Active(scene.ui.tapToStartText));
        Assert.InRange(At, 0.5099, 0.5101);

        // With the last row 0.02 ahead, one second must add one row 0.005 to 0.010 past it.
        scene.gameManager.lastGeneratedPercentage = (float)At + 0.02f;
        float before = scene.gameManager.lastGeneratedPercentage;
        Block[] old = Balls.ToArray();
        scene.Wait(1);
        Assert.InRange(scene.gameManager.lastGeneratedPercentage - before, 0.005 - 1e-6, 0.010 + 1e-6);
        AssertNewRow(old);
    }

    [Fact]
    public void DragSetsClampedLaneOffsetInGameOnly() {
        // A menu drag does nothing; in game 100 pixels of the 1000-pixel width add 0.2, -300 lands
        // on -0.4, and a further 5 pixels leaves -0.4.
        scene.Drag(100);
        Assert.Equal(0f, scene.player.follower.offset.x);
        scene.Tap();
        scene.Drag(100);
        Assert.Equal(0.2f, scene.player.follower.offset.x, 4);
        scene.Drag(-300);
        Assert.Equal(-0.4f, scene.player.follower.offset.x);
        scene.Drag(5);
        Assert.Equal(-0.4f, scene.player.follower.offset.x);
    }

    [Fact]
    public void OwnColourScoresAndStoresBestAcrossStarts() {
        // The best updates on the hit while the game goes on, and a restart reads it back.
        int count = HitOwnRow();
        Assert.Equal("" + count, scene.ui.ingameScoreText.text);
        Assert.Equal("" + count, scene.ui.bestScoreText.text);
        Assert.Equal(GameStates.INGAME, scene.gameManager.gameState);
        Restart(Scene.Identifier);
        Assert.Equal("" + count, scene.ui.bestScoreText.text);
    }

    [Fact]
    public void EveryColourScoresOnItsOwnAndLowerScoreKeepsStoredBest() {
        Items.BestScore = 99;
        Items.BestLevel = 4;
        HashSet<Material> played = new HashSet<Material>();
        // Up to 60 restarts until the player has had all three colours; each scores below the
        // stored 99, which must stay.
        for (int game = 0; game < 60 && played.Count < 3; game++) {
            Restart(Scene.Identifier);
            played.Add(Mine);
            Assert.Equal("4", scene.ui.bestLevelText.text);
            int count = HitOwnRow();
            Assert.Equal("" + count, scene.ui.ingameScoreText.text);
            Assert.Equal("99", scene.ui.bestScoreText.text);
        }
        Assert.Equal(3, played.Count);
        Assert.Equal(99, Items.BestScore);
    }

    [Fact]
    public void OtherColourEndsGameAndLaysNewRows() {
        scene.Tap();
        // Steers into another colour's lane and runs up to 600 frames until the game leaves
        // INGAME.
        Block other = Balls.First(b => Colour(b) != Mine);
        SetLane(other.splineFollower.offset.x);
        List<Block> old = Balls.ToList();
        for (int frame = 0; frame < 600 && scene.gameManager.gameState == GameStates.INGAME; frame++) {
            scene.Frame();
        }
        Assert.Equal(GameStates.MAINMENU, scene.gameManager.gameState);
        Assert.All(old, b => Assert.True(b.gameObject.destroyed));
        Assert.All(Menu, c => Assert.True(Active(c)));
        Assert.False(Active(scene.ui.ingameScoreText));
        AssertFiveRowsAhead();

        // Back in the menu, 1.5 seconds pass with the player still and no balls added while the
        // tap text blinks.
        double stoppedAt = At;
        int count = Balls.Count;
        List<bool> shown = new List<bool>();
        for (int i = 0; i < 6; i++) {
            scene.Wait(0.25);
            shown.Add(Active(scene.ui.tapToStartText));
        }
        Assert.Contains(true, shown);
        Assert.Contains(false, shown);
        Assert.Equal(stoppedAt, At);
        Assert.Equal(count, Balls.Count);

        scene.Tap();
        Assert.Equal(GameStates.INGAME, scene.gameManager.gameState);
        Assert.Equal("0", scene.ui.ingameScoreText.text);
    }

    [Fact]
    public void PassedBallsAreDroppedAtHalfALoop() {
        scene.Tap();
        Block first = Balls[0], last = Balls[^1];
        // Half a loop past the first ball, one frame drops and destroys it; the last ball, still
        // ahead, stays.
        scene.player.follower.SetPercent(Percent(first) + 0.5);
        scene.Frame();
        Assert.DoesNotContain(first, Balls);
        Assert.True(first.gameObject.destroyed);
        Assert.Contains(last, Balls);

        // Wrapping: with the player at 0.99 the ball at 0.005 is 0.015 ahead and stays; with the
        // player at 0.3 the ball at 0.8 is half a loop behind and is dropped.
        Block ahead = Balls[^1], behind = Balls[^2];
        ahead.splineFollower.SetPercent(0.005);
        behind.splineFollower.SetPercent(0.8);
        scene.player.follower.SetPercent(0.99);
        scene.Frame();
        Assert.Contains(ahead, Balls);
        scene.player.follower.SetPercent(0.3);
        scene.Frame();
        Assert.DoesNotContain(behind, Balls);
    }

    [Fact]
    public void EndOfSplineMovesToSplineConnectedAtPointZero() {
        SplineComputer Spline(params float[] xs) {
            SplineComputer spline = new GameObject("spline").AddComponent<SplineComputer>();
            spline.points = xs.Select(x => new Vector3(x, 0, 0)).ToArray();
            return spline;
        }
        // start ends at point 1, linked there first to elsewhere and then to next at point 0; each
        // of ten runs must land on next, 0.1 to 0.101 into it.
        SplineComputer start = Spline(0, 100), next = Spline(100, 1100), elsewhere = Spline(0, 100, 200);
        start.Connect(1, elsewhere, 1);
        start.Connect(1, next, 0);
        elsewhere.Connect(2, start, 1);
        scene.Tap();
        for (int i = 0; i < 10; i++) {
            scene.player.follower.computer = start;
            scene.player.follower.SetPercent(0.99);
            scene.Wait(0.15);
            Assert.Same(next, scene.player.follower.computer);
            Assert.InRange(At, 0.1, 0.101);
        }

        // elsewhere's end links only to start's point 1, not a point 0, and the player must stay,
        // stopped at 1.
        scene.player.follower.computer = elsewhere;
        scene.player.follower.SetPercent(0.99);
        scene.Wait(0.3);
        Assert.Same(elsewhere, scene.player.follower.computer);
        Assert.Equal(1, At);

        // The closed track has no links: one frame takes 0.9999 past 1 to about 1.00007, which
        // clamps to 1 and wraps to about 0.00007.
        scene.player.follower.computer = scene.track;
        scene.player.follower.SetPercent(0.9999);
        scene.Frame();
        Assert.Same(scene.track, scene.player.follower.computer);
        Assert.InRange(At, 0, 0.0001);
    }

    /// <summary>
    /// One ball at 0.5 in lane 0, 1 or 2 (offset -0.2, 0, 0.2), the player that far behind it, then
    /// one frame of about 0.00017: offset 0.16 or -0.16 meets an outer lane and 0.14 the middle;
    /// 0.0005 behind hits, 0.0013 is too far and a ball already passed is missed.
    /// </summary>
    [Theory]
    [InlineData(0.16f, 2, 0.0005, true)]
    [InlineData(0.16f, 1, 0.0005, false)]
    [InlineData(-0.16f, 0, 0.0005, true)]
    [InlineData(-0.16f, 1, 0.0005, false)]
    [InlineData(0.14f, 1, 0.0005, true)]
    [InlineData(0.14f, 2, 0.0005, false)]
    [InlineData(0f, 1, 0.0013, false)]
    [InlineData(0f, 1, -0.0002, false)]
    public void HitNeedsPlayersLaneAndTouchWindow(float playerOffset, int lane, double ahead, bool hit) {
        scene.Tap();
        Block ball = Balls.First(b => b.splineFollower.offset.x == -0.2f + lane * 0.2f);
        ball.splineFollower.SetPercent(0.5);
        SetLane(playerOffset);
        scene.player.follower.SetPercent(0.5 - ahead);
        scene.Frame();
        Assert.Equal(hit, !Balls.Contains(ball));
    }

    [Fact]
    public void GeneratorWaitsBeyondLookAheadAndWrapsPastOne() {
        scene.Tap();
        // With the player stopped, a last row 0.031 ahead gets no new row in a second but 0.029
        // ahead gets exactly one, leaving the last row 0.034 to 0.039 ahead.
        scene.player.stopPlayer();
        scene.gameManager.lastGeneratedPercentage = (float)At + 0.031f;
        int count = Balls.Count;
        scene.Wait(1);
        Assert.Equal(count, Balls.Count);
        scene.gameManager.lastGeneratedPercentage = (float)At + 0.029f;
        Block[] old = Balls.ToArray();
        scene.Wait(1);
        AssertNewRow(old);
        Assert.InRange(scene.gameManager.lastGeneratedPercentage - At, 0.034 - 1e-6, 0.039 + 1e-6);

        // From 0.998 the next row start passes 1 and must wrap to 0.003 to 0.008.
        scene.player.follower.SetPercent(0.99);
        scene.gameManager.lastGeneratedPercentage = 0.998f;
        old = Balls.ToArray();
        scene.Wait(1);
        Assert.InRange(scene.gameManager.lastGeneratedPercentage, 0.003 - 1e-6, 0.008 + 1e-6);
        AssertNewRow(old);
    }

    [Theory]
    [InlineData(Scene.Identifier, false)]
    [InlineData("com.other.game", true)]
    [InlineData("", false)]
    public void IdentityCheckRemovesScriptsAndQuitsOnMismatch(string appIdentifier, bool refused) {
        Restart(appIdentifier);
        Assert.Equal(refused, scene.scripts.destroyed);
        Assert.Equal(refused, Application.quitRequested);
    }
}
