/*
 * Drives the game scene by scene through Engine, stepping one frame per Engine.Frame call and
 * treating 60 frames as one second, so every timing below is a frame count. Play seeds Random
 * before loading Gameplay, so which piece comes and which side it starts on is fixed for each
 * seed, and the seeds chosen are what make the asserted layouts occur. The tests share the
 * engine's loaded scene, GameplayManager.instance and the static Scenes.Waves array, which is why
 * the assembly attribute makes xUnit run them one at a time.
 */
using System.Collections.Generic;
using System.Linq;
using Com.LuisPedroFonseca.ProCamera2D;
using Spine.Unity;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test loads a scene with the start's builders and plays it frame by frame, as a player would.
/// </summary>
public class GameTests
{
    static GameTests()
    {
        // Registers the scene builders once, before any test loads a scene by name.
        Scenes.Register();
    }

    private static GameplayManager Play(int seed)
    {
        // Seeding must come before Load, because the first frame already draws the starting side
        // and the first pieces.
        Random.InitState(seed);
        Engine.Load("Gameplay");
        Engine.Frame();
        return GameplayManager.instance;
    }

    /// <summary>
    /// Runs seconds × 60 frames: Wait(1) is 60 frames and Wait(1.5f) is 90.
    /// </summary>
    private static void Wait(float seconds)
    {
        for (int i = 0; i < seconds * 60; i++)
        {
            Engine.Frame();
        }
    }

    private static void Press(KeyCode key)
    {
        // The key is passed to a single frame only, followed by six frames without it, so one call
        // is one key press rather than a held key.
        Engine.Frame(key);
        Wait(0.1f);
    }

    private static void WaitUntil(System.Func<bool> condition)
    {
        // Gives up after 3600 frames, one minute of game time; the assert after the loop then
        // turns a timeout into a test failure.
        for (int i = 0; i < 60 * 60 && !condition(); i++)
        {
            Engine.Frame();
        }
        Assert.True(condition());
    }

    /// <summary>
    /// Single throws unless exactly one enabled group has an active block, so this is only valid
    /// while a piece is falling.
    /// </summary>
    private static Group Piece() => Object.FindObjectsOfType<Group>().Single(g => g.enabled && g.GetComponentsInChildren<Block>().Any(b => b.IsActive));
    /// <summary>
    /// Requires the counter text to be a bare integer.
    /// </summary>
    private static int Score(GameplayManager gm) => int.Parse(gm.scoreCounter.text);
    /// <summary>
    /// Reads the animation on track 0.
    /// </summary>
    private static string Animation(Component c) => c.GetComponent<SkeletonAnimation>().AnimationState.GetCurrent(0).Animation.Name;

    /// <summary>
    /// Runs the test with a new asset as wave 1, so that no earlier run's state is carried in.
    /// </summary>
    private static void WithNewFirstWave(int firstGroup, System.Action test)
    {
        // Scenes.Waves is static and shared by all tests, so the replaced entry has to be put
        // back.
        EnemyWave kept = Scenes.Waves[0];
        // The new wave has a left group of firstGroup enemies and then a right group of 2.
        Scenes.Waves[0] = Scenes.Wave((Direction.Left, firstGroup), (Direction.Right, 2));
        try
        {
            test();
        }
        finally
        {
            // This runs in finally so the kept wave is restored even when an assertion inside the
            // test throws.
            Scenes.Waves[0] = kept;
        }
    }

    private static void Drop(Group piece)
    {
        // A piece counts as landed once it is disabled, so this keeps pressing down until that
        // happens.
        while (piece.enabled)
        {
            Press(KeyCode.DownArrow);
        }
    }

    [Fact]
    public void MenuFadesInAndControlsSwapsThePanels()
    {
        Engine.Load("Menu");
        MainMenu menu = Object.FindObjectOfType<MainMenu>();
        Wait(1);
        // After one second in the Menu scene the fade overlay is fully transparent. Each
        // ChangeMenu call hides one panel and fades the other in fully.
        Assert.Equal(0, menu.fade.color.a);
        menu.ChangeMenu();
        Wait(1);
        Assert.False(menu.mainMenuGroup.gameObject.activeSelf);
        Assert.Equal(1, menu.controlsGroup.alpha);
        menu.ChangeMenu();
        Wait(1);
        Assert.False(menu.controlsGroup.gameObject.activeSelf);
        Assert.Equal(1, menu.mainMenuGroup.alpha);
    }

    [Fact]
    public void PlayShowsTheControlsCardThenLoadsGameplay()
    {
        Engine.Load("Menu");
        // Play shows the controls card within 1.5 s, and Gameplay is the active scene by 3 s.
        Object.FindObjectOfType<MainMenu>().Play();
        Wait(1.5f);
        Assert.Equal(1, Object.FindObjectOfType<MainMenu>().controls.alpha);
        Wait(1.5f);
        Assert.Equal("Gameplay", SceneManager.GetActiveScene().name);
    }

    [Fact]
    public void GameplayStartsWaveOneWithAPieceOnARandomSide()
    {
        HashSet<bool> sides = new HashSet<bool>();
        // Seeds 1 to 4 must between them start at least once on each side, which the count of 2 at
        // the end checks.
        for (int seed = 1; seed <= 4; seed++)
        {
            GameplayManager gm = Play(seed);
            bool left = gm.leftGrid.ui.sprite == gm.leftGrid.selected;
            sides.Add(left);
            Assert.Equal(left, gm.rightGrid.ui.sprite == gm.rightGrid.nonSelected);
            // The cast to Vector2 drops z, so only x and y are compared with the spawn point.
            Assert.Equal((left ? gm.leftGrid : gm.rightGrid).SpawnPosition, (Vector2)Piece().transform.position);
            Assert.Equal("Wave : 1/3", gm.enemyCounter.text);
            Assert.True(gm.waves[0].AliveEnemies[0].gameObject.activeSelf);
            Assert.Contains(gm.nextTetraminioLeft.sprite, gm.tetraminios);
            Assert.Contains(gm.nextTetraminioRight.sprite, gm.tetraminios);
        }
        Assert.Equal(2, sides.Count);
    }

    [Fact]
    public void ArrowsMoveThePieceOneCellAndTheBorderStopsIt()
    {
        Play(1);
        Group piece = Piece();
        // Moves are checked only once the piece has fallen below y 15.
        WaitUntil(() => piece.transform.position.y < 15);
        Wait(0.1f);
        float x = piece.transform.position.x;
        Press(KeyCode.RightArrow);
        Assert.Equal(x + 1, piece.transform.position.x);
        // A moves left just as LeftArrow does.
        Press(KeyCode.A);
        Assert.Equal(x, piece.transform.position.x);
        // Eight presses to the left take the piece further than the grid allows. Its leftmost
        // block ends on -15, the left grid's first column, which shows that the border stopped it.
        for (int i = 0; i < 8; i++)
        {
            Press(KeyCode.LeftArrow);
        }
        Assert.Equal(-15, piece.GetComponentsInChildren<Block>().Min(b => Mathf.Round(b.transform.position.x)));
    }

    [Fact]
    public void SpaceTurnsThePieceWithUprightBlocksUnlessItWouldLeaveTheGrid()
    {
        // With seed 20 the first piece turns into a single column. Each block counter-rotates so
        // that its own angle plus the piece's angle is 0, keeping the sprites upright.
        Play(20);
        Group piece = Piece();
        Wait(0.6f);
        Press(KeyCode.Space);
        Assert.Equal(-90, piece.transform.localEulerAngles.z);
        Assert.Single(piece.GetComponentsInChildren<Block>().Select(b => Mathf.Round(b.transform.position.x)).Distinct());
        Assert.All(piece.GetComponentsInChildren<Block>(), b => Assert.Equal(0, b.transform.localEulerAngles.z + piece.transform.localEulerAngles.z));
        for (int i = 0; i < 6; i++)
        {
            Press(KeyCode.LeftArrow);
        }
        // After six presses to the left the piece sits against the border, where another turn
        // would push blocks out of the grid, so the angle stays at -90.
        Press(KeyCode.Space);
        Assert.Equal(-90, piece.transform.localEulerAngles.z);
    }

    [Fact]
    public void PieceFallsARowEveryHalfSecondAndDownDropsItFaster()
    {
        GameplayManager gm = Play(1);
        Group piece = Piece();
        float y = piece.transform.position.y;
        // Waiting for the first step aligns the clock with the start of a fall period.
        WaitUntil(() => piece.transform.position.y < y);
        y = piece.transform.position.y;
        int score = Score(gm);
        // 72 frames covers the steps at frames 30 and 60 but not the one at 90, so the piece falls
        // exactly two rows.
        Wait(1.2f);
        Assert.Equal(y - 2, piece.transform.position.y);
        // S works like DownArrow: the seven frames of the press fall before frame 90, so the extra
        // row and the 3 points come only from the soft drop.
        Press(KeyCode.S);
        Assert.Equal(y - 3, piece.transform.position.y);
        Assert.Equal(score + 3, Score(gm));
    }

    [Fact]
    public void LandingClearsFullRowsDropsTheRowsAboveScoresAndSpawnsTheNextPiece()
    {
        GameplayManager gm = Play(3);
        CellGrid grid = gm.leftGrid;
        // Earlier pieces have filled rows 0 and 1 but for the O piece's two columns, and left one
        // block on row 2.
        List<Vector2> cells = new List<Vector2> { new Vector2(-6, 2) };
        // Rows 0 and 1 are filled everywhere except columns -10 and -11.
        cells.AddRange(new[] { -6, -7, -8, -9, -12, -13, -14, -15 }.SelectMany(x => new[] { new Vector2(x, 0), new Vector2(x, 1) }));
        foreach (Vector2 cell in cells)
        {
            // Each filler cell gets its own disabled group whose first block is marked inactive
            // and stored in the grid, so the grid treats it as a landed block.
            Group landed = Object.Instantiate(gm.groups[0]);
            landed.Grid = grid;
            landed.enabled = false;
            Block block = landed.GetComponentInChildren<Block>();
            block.IsActive = false;
            block.transform.position = cell;
            grid.SetCell(cell, block);
        }
        Block top = grid.GetCell(new Vector2(-6, 2));
        Group piece = Piece();
        int score;
        // The score is read just before the down frame, so the +21 below is what the landing frame
        // alone adds.
        do
        {
            Wait(0.1f);
            score = Score(gm);
            Engine.Frame(KeyCode.DownArrow);
        }
        while (piece.enabled);
        Assert.Equal(score + 21, Score(gm));
        // The two cleared rows pull the block from row 2 down to row 0. Row 0 then holds only that
        // block and row 1 is empty, so the O piece was removed along with the rows it completed.
        Assert.Same(top, grid.GetCell(new Vector2(-6, 0)));
        Assert.Equal(0, top.transform.position.y);
        Assert.Equal(1, Enumerable.Range(-15, 10).Count(x => grid.GetCell(new Vector2(x, 0)) != null));
        Assert.Equal(0, Enumerable.Range(-15, 10).Count(x => grid.GetCell(new Vector2(x, 1)) != null));
        Assert.NotSame(piece, Piece());
    }

    [Fact]
    public void APieceThatCannotEnterTheGridEndsTheGame()
    {
        GameplayManager gm = Play(5);
        // Seed 5 with repeated down presses stacks pieces until one cannot enter. The tower still
        // having health shows that the grid, not the tower, ended the game.
        for (int i = 0; i < 300 && !gm.IsEndGame; i++)
        {
            Press(KeyCode.DownArrow);
        }
        Assert.True(gm.IsEndGame);
        Assert.True(gm.tower.health > 0);
        // The game-over panel is fully shown within 5.3 s, and the victory panel stays hidden.
        Wait(5.3f);
        Assert.Equal(1, gm.gameOverGroup.alpha);
        Assert.False(gm.victoryGroup.gameObject.activeSelf);
    }

    [Fact]
    public void ShiftPausesThePieceAndSwitchesSides()
    {
        GameplayManager gm = Play(1);
        Group left = Piece();
        // LeftShift leaves the left piece disabled at half alpha and frozen in height, and a new
        // piece appears at the right grid's spawn x.
        Press(KeyCode.LeftShift);
        Group right = Piece();
        Assert.Equal(gm.rightGrid.selected, gm.rightGrid.ui.sprite);
        Assert.Equal(gm.leftGrid.nonSelected, gm.leftGrid.ui.sprite);
        Assert.Equal(gm.rightGrid.SpawnPosition.x, right.transform.position.x);
        Assert.Equal(0.5f, left.GetComponentInChildren<SkeletonAnimation>().Skeleton.Color.a);
        float y = left.transform.position.y;
        Wait(1);
        Assert.Equal(y, left.transform.position.y);
        // RightShift switches back as well, and the same paused piece becomes the falling one
        // again.
        Press(KeyCode.RightShift);
        Assert.Same(left, Piece());
        Assert.Equal(gm.leftGrid.selected, gm.leftGrid.ui.sprite);
    }

    [Fact]
    public void WavesComeGroupByGroupAndTheLastOneEndsInVictory()
    {
        GameplayManager gm = Play(2);
        // High health keeps enemies reaching the tower from ending the game before the waves run
        // out.
        gm.tower.health = 100;
        List<Enemy> first = gm.waves[0].AliveEnemies;
        // Only the first of wave 1's four enemies is active at the start, and it begins left of x
        // -29. The second appears by 1.6 s, and the third appears by 6.2 s right of x 16.
        Assert.Equal(new[] { true, false, false, false }, first.Select(e => e.gameObject.activeSelf));
        Assert.True(first[0].transform.position.x < -29);
        Wait(1.6f);
        Assert.Equal(new[] { true, true, false, false }, first.Select(e => e.gameObject.activeSelf));
        Wait(4.6f);
        Assert.True(first[2].gameObject.activeSelf);
        Assert.True(first[2].transform.position.x > 16);
        HashSet<string> counters = new HashSet<string>();
        // Switching sides every 5 s keeps both grids from filling up.
        for (int i = 0; i < 60 * 120 && !gm.IsEndGame; i++)
        {
            // A shift on every 300th frame is one switch every 5 s.
            Engine.Frame(i % 300 == 0 ? new[] { KeyCode.LeftShift } : new KeyCode[0]);
            counters.Add(gm.enemyCounter.text);
        }
        // Exactly these three counter texts appear during the run, so the game never shows a
        // fourth wave.
        Assert.Equal(new[] { "Wave : 1/3", "Wave : 2/3", "Wave : 3/3" }, counters);
        Assert.True(gm.victoryGroup.gameObject.activeSelf);
        Assert.Equal("Score : " + Score(gm), gm.scoreMsg.text);
    }

    [Fact]
    public void AWaveWhoseFirstGroupHasOneEnemyRunsToItsEnd()
    {
        WithNewFirstWave(1, () =>
        {
            GameplayManager gm = Play(1);
            // With a single enemy in its first group, wave 1 still runs its whole course: one
            // frame after it ends, the counter shows wave 2.
            WaitUntil(() => !gm.waves[0].IsActive);
            Engine.Frame();
            Assert.Equal("Wave : 2/3", gm.enemyCounter.text);
        });
    }

    [Fact]
    public void AnEnemyStopsAtABlockAndBreaksItInTwoHitsThenTheColumnDrops()
    {
        // With seed 14 the first piece lands with blocks in column -12 on rows 0 and 1, in the
        // path of the first enemy.
        GameplayManager gm = Play(14);
        Drop(Piece());
        Block bottom = gm.leftGrid.GetCell(new Vector2(-12, 0));
        Block above = gm.leftGrid.GetCell(new Vector2(-12, 1));
        Enemy enemy = gm.waves[0].AliveEnemies[0];
        // The first hit leaves one hit remaining and switches the block to a skin whose name ends
        // in _broken. The enemy keeps attacking without moving.
        WaitUntil(() => bottom.RemainingHits == 1);
        Assert.EndsWith("_broken", bottom.GetComponent<SkeletonAnimation>().Skeleton.Skin.Name);
        Assert.Equal("attack", Animation(enemy));
        float x = enemy.transform.position.x;
        Wait(0.3f);
        Assert.Equal(x, enemy.transform.position.x);
        // The next attack loop, under 0.9 s, breaks it.
        Wait(0.65f);
        Assert.True(bottom == null);
        Wait(1);
        // Once the bottom block is broken, the block above it falls into row 0 within a second.
        Assert.Same(above, gm.leftGrid.GetCell(new Vector2(-12, 0)));
        Assert.Equal(0, above.transform.position.y);
    }

    [Fact]
    public void AnEnemyAtTheTowerTakesHealthAndAtZeroTheGameIsOver()
    {
        GameplayManager gm = Play(1);
        int score = Score(gm);
        // The tower starts at 5 health. The score from the frame before health changes is kept, so
        // the difference measures the loss at the moment of the hit.
        for (int i = 0; i < 60 * 60 && gm.tower.health == 5; i++)
        {
            score = Score(gm);
            Engine.Frame();
        }
        // A row fallen in the same frame scores 1.
        Assert.InRange(Score(gm) - score, -40, -39);
        Engine.Frame();
        // These are the values one frame after health first drops from 5.
        Assert.Equal(2.8f, gm.healthBar.transform.localScale.x, 4);
        Assert.Equal(1.05f, gm.rabbitIcon.transform.localPosition.x, 4);
        // Setting health to 1 means the next hit takes it to 0 and ends the game.
        gm.tower.health = 1;
        WaitUntil(() => gm.IsEndGame);
        Assert.Equal(0, gm.tower.health);
        Assert.Equal("dead", Animation(gm.rabbid));
        Wait(5.3f);
        Assert.Equal(0.2f, gm.musicSource.volume);
        Assert.Equal(1, gm.gameOverGroup.alpha);
    }

    [Fact]
    public void AFallingBlockPushesAnEnemyBackThenKillsIt()
    {
        GameplayManager gm = Play(3);
        Enemy enemy = gm.waves[0].AliveEnemies[0];
        // Speed 0 keeps the enemy at the spot where the first piece will land on it.
        enemy.speed = 0;
        enemy.transform.position = new Vector3(-11, -0.5f);
        Drop(Piece());
        Assert.True(enemy.IsAlive);
        // The first block to land only pushes the enemy back one unit and plays its hit animation.
        Assert.Equal(-12, enemy.transform.position.x);
        Assert.Equal("hit", Animation(enemy));

        Group piece = Piece();
        for (int i = 0; i < 3; i++)
        {
            Press(KeyCode.LeftArrow);
        }
        float x = piece.GetComponentsInChildren<Block>().Min(b => b.transform.position.x);
        // The enemy is placed under the second piece's leftmost block, so that piece kills it. The
        // kill adds 101 on the killing press and sets off particles, a camera shake and the splash
        // sound; the enemy is deactivated 2 s later.
        enemy.transform.position = new Vector3(x, -0.5f);
        int score = Score(gm);
        while (enemy.IsAlive)
        {
            score = Score(gm);
            Press(KeyCode.DownArrow);
        }
        Assert.Equal(score + 101, Score(gm));
        Assert.Single(Object.FindObjectsOfType<Particle>());
        Assert.True(Object.FindObjectOfType<ProCamera2DShake>().IsShaking);
        Assert.Contains(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying && s.clip.name == "splash");
        Wait(2);
        Assert.False(enemy.gameObject.activeSelf);
    }

    [Fact]
    public void SoundsPlayFromThePoolAndTheIconMutes()
    {
        GameplayManager gm = Play(1);
        // Exactly one AudioSource is playing after the hit sound, and half a second later only one
        // source exists in the scene.
        gm.Audio.PlayHitSound();
        Assert.Single(Object.FindObjectsOfType<AudioSource>(), s => s.isPlaying);
        Wait(0.5f);
        Assert.Single(Object.FindObjectsOfType<AudioSource>());
        // Each click toggles AudioListener.volume between 0 and 1 and swaps the icon sprite to
        // match.
        gm.volumen.gameObject.SendMessage("OnMouseDown");
        Assert.Equal(0, AudioListener.volume);
        Assert.Equal(gm.volumenOff, gm.volumen.sprite);
        gm.volumen.gameObject.SendMessage("OnMouseDown");
        Assert.Equal(1, AudioListener.volume);
        Assert.Equal(gm.volumenOn, gm.volumen.sprite);
    }

    [Fact]
    public void RetryStartsGameplayAndItsWavesAnewAndMenuLoadsTheMenu()
    {
        WithNewFirstWave(2, RetryAndMenu);
    }

    private static void RetryAndMenu()
    {
        GameplayManager gm = Play(1);
        // Wave 1 is waiting between its groups when the game ends.
        Wait(2);
        // Zero health plus one frame puts the game into its ended state before ResetGame is
        // called.
        gm.tower.health = 0;
        Engine.Frame();
        gm.ResetGame();
        Wait(0.5f);
        // ResetGame reloads the scene, so a new manager instance replaces the old one.
        GameplayManager again = GameplayManager.instance;
        Assert.NotSame(gm, again);
        Assert.False(again.gameOverGroup.gameObject.activeSelf);
        Wait(1.6f);
        Assert.Equal(2, again.waves[0].AliveEnemies.Count(e => e.gameObject.activeSelf));
        again.GoToMenu();
        Wait(0.5f);
        Assert.Equal("Menu", SceneManager.GetActiveScene().name);
    }
}
