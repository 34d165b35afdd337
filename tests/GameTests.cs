// Plays the example's scenes on the engine stand-in, one fixed frame of 1/64 s at a time, and reads the console.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// All tests share static state (Engine, Console output, PlayerPrefs), which is why parallel test
/// runs are switched off above.
/// </summary>
public class GameTests
{
    /// <summary>
    /// A power-of-two step keeps summed times exact, and 64 frames make one second, which the
    /// arithmetic in At relies on.
    /// </summary>
    const float dt = 1 / 64f;
    readonly StringWriter console = new();
    int frame;
    NotesController notes;

    public GameTests()
    {
        // xUnit builds a new instance for each test, so each test gets its own writer and Log
        // holds only that test's output.
        Console.SetOut(console);
        Scenes.Register();
    }

    string Log => console.ToString();
    /// <summary>
    /// Step 1 falls at 0 s and each further step adds 1/8 s; for example, Step(33) = 32 / 8 = 4 s.
    /// </summary>
    static float Step(int step) => (step - 1) / 8f;

    void Play(string scene)
    {
        Engine.Load(scene);
        // The frame count is reset because At counts frames from the last load.
        frame = 0;
        // This is null in scenes without a NotesController, such as MainMenu.
        notes = Engine.Objects<NotesController>().FirstOrDefault();
    }

    // Runs frames up to the one whose NotesController timer reads `seconds`, that one with the keys down.
    // The timer starts one frame after StartTimer, which runs 2 s after Start (frame 1): frame 129 is 0 s.
    void At(float seconds, params KeyCode[] keys)
    {
        // For At(4), 384 keyless frames run and then the 385th carries the keys. If frame is
        // already past the target, only that one keyed frame runs.
        for (; frame < 128 + seconds * 64; frame++) Engine.Frame(dt);
        frame++;
        Engine.Frame(dt, keys);
    }

    // Plays the chart on from the current frame: each hit step of a group gets Space where hit(group), and
    // the group `shift` gets LeftShift (Tab) one step after its first launch; then runs into FinalScene.
    void Round(Func<int, bool> hit, int shift = -1)
    {
        for (int g = 0; g < 6; g++)
        {
            if (g == shift) At(Step(18 + 32 * g), KeyCode.LeftShift);
            // hit(g) is tested before each step; for group 0 the hits fall on steps 33, 37, 41 and
            // 45.
            for (int i = 0; hit(g) && i < 4; i++) At(Step(33 + 32 * g + 4 * i), KeyCode.Space);
        }
        // Runs to 27.1 s on the timer, after which the tests expect FinalScene to have been
        // loaded.
        At(27.1f);
    }

    /// <summary>
    /// Splitting on the text yields one more piece than there are occurrences of it.
    /// </summary>
    int Count(string text) => Log.Split(text).Length - 1;

    SpriteRenderer[] Replies() =>
        Engine.Objects<SpriteRenderer>().Where(r => r.gameObject.name.StartsWith("Reply") && r.gameObject.activeInHierarchy).ToArray();

    [Fact]
    public void MenuStartsTheRoundAndQuits()
    {
        Play("MainMenu");
        // Play loads the scene without Run, so running must be set by hand for the Escape check
        // below to see it cleared.
        Engine.running = true;
        Engine.Frame(dt, KeyCode.Return);
        // 130 frames reach past the 2 s (128 frames) that pass before StartTimer.
        for (int i = 0; i < 130; i++) Engine.Frame(dt);
        Assert.Single(Engine.Objects<NotesController>());
        Assert.Contains("Music plays Song", Log);

        Play("MainMenu");
        Engine.Frame(dt, KeyCode.Escape);
        Assert.False(Engine.running);
    }

    [Fact]
    public void EveryNoteHitWithoutSwitchEndsInCase3()
    {
        Play("SampleScene");
        At(Step(33), KeyCode.Space);
        Assert.Contains("17 Launch!!! 2<", Log);
        var bubble = Engine.Objects<BubbleController>().First(b => b.gameObject.activeInHierarchy);
        Assert.False(bubble.sr.enabled);
        Assert.True(bubble.breakAnimator.gameObject.activeSelf);
        var reply = Assert.Single(Replies());
        At(Step(37), KeyCode.Space);
        Assert.Equal(0.55f, notes.healthBar.transform.localScale.y, 4);
        Assert.Equal(0.48f, notes.healthBar2.transform.localScale.y, 4);
        At(Step(41), KeyCode.Space);
        Assert.Equal(0.5f, reply.color.a, 4);
        At(Step(45), KeyCode.Space);
        At(Step(49));
        // The implicit bool conversion turns false once the reply is destroyed.
        Assert.False(reply);

        // Group 0 was already played by hand above, so only the later groups hit.
        Round(g => g > 0);
        Assert.Equal(24, Count("Launch!!!"));
        Assert.Equal(24, Count("Hit!!!"));
        Assert.Equal(0, Count("Miss!!!"));
        Assert.Equal(1f, notes.healthBar.transform.localScale.y);
        Assert.Equal(0.02f, notes.healthBar2.transform.localScale.y, 4);
        Assert.Equal(3, PlayerPrefs.GetInt("case"));
        Assert.Contains("FinalScene plays Case3", Log);
    }

    [Fact]
    public void NoKeyMissesEveryNoteAndEndsInCase4()
    {
        Play("SampleScene");
        // okRange is 0.15 s, so 0.14 s after the step still counts no miss, while 0.16 s does.
        At(Step(33) + 0.14f);
        Assert.Equal(0, Count("Miss!!!"));
        At(Step(33) + 0.16f);
        Assert.Contains("Miss!!!  33", Log);
        At(Step(34));
        Assert.Equal(0.4f, notes.healthBar.transform.localScale.y, 4);

        Round(g => false);
        Assert.Equal(24, Count("Miss!!!"));
        Assert.Equal(0f, notes.healthBar.transform.localScale.y);
        Assert.Contains("FinalScene plays Case4", Log);
    }

    [Fact]
    public void SwitchingFromTheFourthGroupLeadsToEndings1And2()
    {
        Play("SampleScene");
        // Step(82) and Step(114) are where Round's shift would press LeftShift for groups 2 and 3
        // (18 + 32·g).
        At(Step(82), KeyCode.LeftShift);
        Assert.True(notes.boss0.activeSelf);
        Assert.False(notes.boss1.activeSelf);
        At(Step(114), KeyCode.LeftShift);
        Assert.False(notes.boss0.activeSelf);
        Assert.True(notes.boss1.activeSelf);
        Assert.Contains("Boss2Logo plays Boss2LogoShining", Log);
        Assert.True(notes.introductionSwitch.gameObject.activeSelf);
        At(16.9f);
        Assert.True(notes.introductionSwitch);
        At(17.1f);
        Assert.False(notes.introductionSwitch);

        Play("SampleScene");
        // A shift of 3 presses LeftShift at Step(114), the same step as the check above.
        Round(g => true, 3);
        Assert.Equal(1, PlayerPrefs.GetInt("case"));
        Play("SampleScene");
        Round(g => g > 2, 3);
        Assert.Equal(2, PlayerPrefs.GetInt("case"));
    }

    [Fact]
    public void PerfectSoundOnlyForAFullGroup()
    {
        Play("SampleScene");
        for (int i = 0; i < 4; i++) At(Step(33 + 4 * i), KeyCode.Space);
        At(Step(46));
        Assert.Equal(0, Count("Audio plays PerfectAudio"));
        At(Step(47));
        Assert.Equal(1, Count("Audio plays PerfectAudio"));
        for (int i = 1; i < 4; i++) At(Step(65 + 4 * i), KeyCode.Space);
        At(Step(80));
        Assert.Equal(1, Count("Audio plays PerfectAudio"));
    }

    [Fact]
    public void FinalSceneWithoutAnEndingPlaysNothing()
    {
        // 5 lies outside the cases 1 to 4 that the other tests reach.
        PlayerPrefs.SetInt("case", 5);
        Play("FinalScene");
        Engine.Frame(dt);
        Assert.DoesNotContain("plays", Log);
    }

    [Fact]
    public void BubbleLivesUntilItsTimeItsHeightOrItsBreak()
    {
        Play("SampleScene");
        At(Step(25));
        var bubbles = Engine.Objects<BubbleController>().Where(b => b.gameObject.activeInHierarchy).ToArray();
        // Lifts the second bubble to y 5, and the next frame must find it destroyed.
        bubbles[1].transform.localPosition = new Vector3(0, 5, 0);
        At(Step(26));
        Assert.False(bubbles[1]);
        At(Step(33), KeyCode.Space);
        Assert.Contains("Break plays BubbleBreak", Log);
        Assert.Contains("DialogueBox plays Perfect", Log);
        At(Step(33) + 0.42f);
        Assert.True(bubbles[0]);
        At(Step(33) + 0.44f);
        Assert.False(bubbles[0]);
        At(Step(25) + 2.73f);
        Assert.True(bubbles[2]);
        At(Step(25) + 2.76f);
        Assert.False(bubbles[2]);
    }

    [Fact]
    public void EKeySpawnsAReplyThatStaysOrOnlyWarns()
    {
        Play("SampleScene");
        At(0, KeyCode.E);
        At(3);
        var reply = Assert.Single(Replies());
        Assert.Equal(notes.spawnPoint.position, reply.transform.position);
        Assert.Equal(1f, reply.color.a);

        // This list is also notes.ReplyPrefabs, so E then has no prefab to spawn.
        Engine.Objects<PrefabGenerator>().Single().ReplyPrefabs.Clear();
        At(4, KeyCode.E);
        Assert.Single(Replies());
        Assert.Contains("Warning: ", Log);
    }

    [Fact]
    public void SpaceJustOutsideOkRangeIsNoHit()
    {
        Play("SampleScene");
        // 0.16 s lies just outside okRange (0.15 s) on either side of step 33.
        At(Step(33) - 0.16f, KeyCode.Space);
        At(Step(33) + 0.16f, KeyCode.Space);
        Assert.Empty(Replies());
        Assert.Equal(0, Count("Hit!!!"));
        Assert.Contains("Miss!!!  33", Log);
    }
}
