// The engine's part: the three scenes as the Inspector and the scene files set them, registered with the
// engine stand-in, whose real-time loop then starts on MainMenu. Art and sound are named blank placeholders.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Scenes
{
    /// <summary>
    /// Registers every scene builder, then hands control to the real-time loop, which returns only
    /// once Application.Quit clears Engine.running.
    /// </summary>
    static void Main()
    {
        Register();
        Engine.Run("MainMenu");
    }

    /// <summary>
    /// Each lambda is stored by scene name and runs anew on every load, after all existing objects
    /// have been destroyed, so no object survives a scene change. The tests call this in place of
    /// Main.
    /// </summary>
    public static void Register()
    {
        Engine.Register("MainMenu", () =>
        {
            var menu = Make<MainMenuController>("MainMenu");
            // Each Button polls its key in Update, so Return or Escape acts on the first frame in
            // which that key is read as down.
            Make<Button>("Start").Click(KeyCode.Return, menu.StartGame);
            Make<Button>("Quit").Click(KeyCode.Escape, menu.QuitGame);
        });

        Engine.Register("SampleScene", () =>
        {
            var notes = Make<NotesController>("NotesController");
            notes.BPM = 120;
            notes.introIntervalNum = 16;
            notes.okRange = 0.15f;
            // Both arrays hold six entries, one per group, and the tests play six groups.
            notes.groupParaNum = new[] { 2, 2, 2, 2, 2, 2 };
            notes.perfectIntervals = new[] { 47, 79, 111, 143, 175, 207 };

            // Prefabs lie under an inactive holder, so that only their copies run.
            var prefabs = new GameObject("Prefabs").transform;
            prefabs.gameObject.SetActive(false);
            var bubble = Make<BubbleController>("DialogueBox", prefabs);
            bubble.BossMessages = new List<Sprite> { new() { name = "BossMessage1" }, new() { name = "BossMessage2" } };
            bubble.audioPerfect = Clip("Perfect", 1);
            bubble.audioMiss = Clip("Miss", 1);
            // Instantiate remaps fields that point into the copied hierarchy, so each copy's sr,
            // animator and breakAnimator refer to that copy's own components rather than these.
            bubble.sr = bubble.gameObject.AddComponent<SpriteRenderer>();
            bubble.animator = bubble.gameObject.AddComponent<Animator>();
            bubble.breakAnimator = Make<Animator>("Break", bubble.transform);
            // The Break child starts inactive, and every copy keeps that state because Instantiate
            // copies activeSelf.
            bubble.breakAnimator.gameObject.SetActive(false);
            bubble.gameObject.AddComponent<BoxCollider2D>();
            bubble.gameObject.AddComponent<AudioSource>();
            notes.dialogueBox = bubble.gameObject;
            notes.dialogueBoxTransform = new GameObject("Bubbles").transform;

            notes.bgAnimator = Make<Animator>("Background");
            notes.frameAnimator = Make<Animator>("BossFrame");
            notes.healthBar = new GameObject("HealthBar");
            notes.healthBar2 = new GameObject("HealthBar2");
            notes.music = Make<AudioSource>("Music");
            notes.music.clip = Clip("Song", 27);
            notes.audio = Make<AudioSource>("Audio");
            notes.perfectAudio = Clip("PerfectAudio", 1);
            notes.launchAudio = Clip("Launch", 1);
            notes.perfectLine = Make<SpriteRenderer>("PerfectLine");
            notes.boss2Logo = Make<Animator>("Boss2Logo");
            notes.boss2Logo.gameObject.SetActive(false);
            notes.introductionSwitch = Make<SpriteRenderer>("IntroductionSwitch");
            notes.introductionSwitch.gameObject.SetActive(false);
            notes.ReplyPrefabs = new List<GameObject> { Make<SpriteRenderer>("Reply1", prefabs).gameObject, Make<SpriteRenderer>("Reply2", prefabs).gameObject };
            notes.spawnPoint = new GameObject("SpawnPoint").transform;
            // SpawnPoint has no parent, so its position equals this localPosition; a test checks
            // that a spawned reply sits exactly there.
            notes.spawnPoint.localPosition = new Vector3(3, -1, 0);
            notes.boss0 = Make<Animator>("Boss0").gameObject;
            notes.boss1 = Make<Animator>("Boss1").gameObject;
            notes.boss1.SetActive(false);
            notes.player = Make<Animator>("Player");

            var generator = Make<PrefabGenerator>("PrefabGenerator");
            // The generator gets the same list object, not a copy, so clearing it through the
            // generator also empties notes.ReplyPrefabs.
            generator.ReplyPrefabs = notes.ReplyPrefabs;
            generator.spawnPoint = notes.spawnPoint;
        });

        Engine.Register("FinalScene", () =>
        {
            // This object's name is what its Animator prints, giving the "FinalScene plays ..."
            // lines the tests look for.
            var mood = Make<BossMoodController>("FinalScene");
            mood.animator = mood.gameObject.AddComponent<Animator>();
            mood.jinAnimator = Make<Animator>("Jin");
            mood.zuoAnimator = Make<Animator>("Zuo");
        });
    }

    /// <summary>
    /// A new GameObject adds itself to Engine.all and gets its Transform first, so the returned
    /// component is its second. A null parent leaves the object at the root.
    /// </summary>
    static T Make<T>(string name, Transform parent = null) where T : Component, new()
    {
        var o = new GameObject(name);
        o.transform.parent = parent;
        return o.AddComponent<T>();
    }

    /// <summary>
    /// Builds a clip with no audio data; only its name, which AudioSource.Play prints, and its
    /// length are set.
    /// </summary>
    static AudioClip Clip(string name, float length) => new() { name = name, length = length };

    // A menu button, clicked here by its key.
    class Button : MonoBehaviour
    {
        KeyCode key;
        Action onClick;

        public void Click(KeyCode key, Action onClick) => (this.key, this.onClick) = (key, onClick);

        void Update()
        {
            // Input.GetKeyDown reads only the keys passed to the current frame, so each press
            // fires onClick once.
            if (Input.GetKeyDown(key)) onClick();
        }
    }
}
