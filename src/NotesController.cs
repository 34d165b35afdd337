/*
 * Runs the rhythm battle from a note chart read from the Resources JSON "test1" as groups of
 * sixteenth-note positions. The music starts two seconds after Start, and each frame a timer is
 * then checked against the chart. In every group the first half of the positions launch boss
 * bubbles, and the second half are Space-key hits matched to those bubbles by order. Hits and
 * misses move two HP values that drive health bars and animators, and from the fourth group Left
 * Shift toggles the active boss. When the music clip ends, Finish stores an ending case in
 * PlayerPrefs and loads the final scene.
 */
using System.Collections.Generic;
using UnityEngine;
using Newtonsoft.Json;
using DG.Tweening;

using System;
using UnityEngine.SceneManagement;

public class NotesController : MonoBehaviour
{
    public float offset;
    public int BPM;
    public int[] groupParaNum;
    public int[] perfectIntervals;
    public float okRange;
    public GameObject dialogueBox;
    public Transform dialogueBoxTransform;
    public Animator bgAnimator;
    public Animator frameAnimator;
    public GameObject healthBar;
    public GameObject healthBar2;
    public AudioSource music;
    public AudioSource audio;

    public AudioClip perfectAudio;
    public AudioClip launchAudio;

    public int introIntervalNum;
    public SpriteRenderer perfectLine;

    public Animator boss2Logo;

    public SpriteRenderer introductionSwitch;
    
    private string musicJsonFilePath;
    /// <summary>
    /// One string array per group; each entry is a 1-based sixteenth-note position, measured on the
    /// same clock as timer.
    /// </summary>
    private string[][] hitTimelineArray;
    private bool isTimerRunning;
    private float HP = 50;
    private float HP1 = 50;
    private float HP2 = 50;
    private float timer;
    private float introSeconds;

    /// <summary>
    /// 0 while boss0 is shown, 1 while boss1 is; selects which HP a hit or miss changes.
    /// </summary>
    private int state;

    private Animator boss0Animator;
    private Animator boss1Animator;

    public List<GameObject> ReplyPrefabs; // 包含可生成的预制体的列表
    public Transform spawnPoint; // 指定生成预制体的位置
    private int group, count; // group：节奏组，一组4个小节，count：指到某个音符
    private List<BubbleController> bubbles;
    // Start is called before the first frame update
    void Start()
    {
        // Intro length in seconds, with introIntervalNum counted in sixteenth notes: 32 at 120 BPM
        // gives 32 * 60 / 480 = 4 seconds.
        introSeconds = introIntervalNum * 60 / (4f * BPM);
        TextAsset jsonTextAsset = Resources.Load<TextAsset>("test1");
        hitTimelineArray = JsonConvert.DeserializeObject<string[][]>(jsonTextAsset.text);
        bubbles = new List<BubbleController>();
        
        boss0Animator = boss0.GetComponent<Animator>();
        boss1Animator = boss1.GetComponent<Animator>();
        
        // Until StartTimer runs two seconds later, Update returns at once.
        Invoke("StartTimer", 2f);
    }

    public void TriggerInstantiation()
{
    if (ReplyPrefabs.Count > 0 && spawnPoint != null)
    {
        // 随机选择一个预制体
        int randomIndex = UnityEngine.Random.Range(0, ReplyPrefabs.Count);
        GameObject prefab = ReplyPrefabs[randomIndex];

        // 生成随机预制体到指定位置
        GameObject obj = Instantiate(prefab, spawnPoint.position, Quaternion.identity);

        SpriteRenderer sr = obj.GetComponent<SpriteRenderer>();
        // Fades the reply out over the same 2 seconds after which it is destroyed.
        sr.DOFade(0, 2f);
        Destroy(obj, 2f); // 预制体2秒后销毁
    }
    else
    {
        Debug.LogWarning("aaa");
    }
}
    void Update()
    {
        if (isTimerRunning == false) return;
        timer += Time.deltaTime;

        // Bars scale vertically with HP out of 100, so 50 HP draws a half-height bar.
        healthBar.transform.localScale = new Vector3(1, HP/100, 1);
        healthBar2.transform.localScale = new Vector3(1, HP2/100, 1);
        boss0Animator.SetFloat("HP", HP);
        boss1Animator.SetFloat("HP2", HP2);
        // The player animator follows the HP of whichever side state selects.
        player.SetFloat("HP", state==0?HP:HP2);

        // Past the last group the chart is finished and the timer stops, so later frames return
        // early.
        if (group >= hitTimelineArray.Length){
            isTimerRunning = false;
            return;
        }
        
        // From the fourth group on, the second boss logo is shown once and switching becomes
        // possible.
        if (group > 2)
        {
            if (hasPlayedLogo2 == false)
            {
                boss2Logo.gameObject.SetActive(true);
                boss2Logo.Play("Boss2LogoShining");
                hasPlayedLogo2 = true;

                introductionSwitch.gameObject.SetActive(true);
                
                if (introductionSwitch.gameObject)
                {
                    Destroy(introductionSwitch.gameObject, 3);
                }
                
            }
            
            if (Input.GetKeyDown(KeyCode.LeftShift))
            {
                Switch();
            }

        }
        
        float totalSeconds = introSeconds;
        // Sums group lengths up to the current one; each unit of groupParaNum is one bar of 16
        // sixteenth notes, e.g. one unit at 120 BPM adds 2 seconds.
        for (int i = 0; i <= group; i++)
        {
            totalSeconds += groupParaNum[i] * 4 * 4 * 60 / (4f * BPM);
        }

        // Crossing a group boundary resets the note pointer and the bubble list, and restores the
        // full-combo flag for the new group.
        if (timer > totalSeconds){
            group ++;
            count = 0;
            bubbles.Clear();
            if (group > 1)
            {
                perfectLine.DOFade(0f, 1f);
            }

            isFullCombo = true;
        }

        // group is checked again because it may have just moved past the last chart entry.
        if (group < hitTimelineArray.Length && count < hitTimelineArray[group].Length){
            // Converts the 1-based position to seconds: position 17 at 120 BPM gives 16 * 60 / 480
            // = 2 seconds.
            float targetTime = (float.Parse(hitTimelineArray[group][count]) - 1) * 60 / (4 * BPM);
            // First-half entries are launch times; each fires as soon as the timer reaches it.
            if (count < hitTimelineArray[group].Length / 2 && timer >= targetTime){
                Debug.Log("<color=red>" + hitTimelineArray[group][count] + " Launch!!! " + timer + "</color>");
                GameObject childObject = Instantiate(dialogueBox, dialogueBoxTransform);
                BubbleController bubble = childObject.GetComponent<BubbleController>();
                bubbles.Add(bubble);
                // Bubble speed grows with tempo and shrinks for longer groups: 110 BPM with a
                // group length of 2 gives speed 1, so the bubble lasts 3 seconds.
                bubble.PlayBubbleSpawnFloat(BPM/110.0f * 2/groupParaNum[group]);

                frameAnimator.speed = BPM/110.0f;
                frameAnimator.Play("BossFrame");

                audio.clip = launchAudio;
                audio.Play();

                count ++;
            } else if (count >= hitTimelineArray[group].Length / 2 && Math.Abs(timer - targetTime) <= okRange){
                if (Input.GetKeyDown(KeyCode.Space))
                {
                         Debug.Log("<color=white>" + hitTimelineArray[group][count] + " Hit!!! " + timer + "</color>");
                        //执行动画窗口
                        TriggerInstantiation();
                        // A hit heals the active side by 5 up to 100 and costs the other side 2,
                        // down to 0.
                        if (state == 0){
                            HP += 5;
                            HP = HP <= 100 ? HP : 100;

                            HP2 -= 2;
                            HP2 = HP2 >= 0 ? HP2 : 0;
                        } else {
                            HP2 += 5;
                            HP2 = HP2 <= 100 ? HP2 : 100;
                            
                            HP -= 2;
                            HP = HP >= 0 ? HP : 0;
                        }
                        

                        // The n-th hit entry bursts the n-th bubble launched in this group; with 8
                        // entries, count 5 maps to bubble 1.
                        int bubbleIndex = count - hitTimelineArray[group].Length / 2;
                        bubbles[bubbleIndex].GenerateMyMessage();
                        count ++;
                }
                
            } else if (count >= hitTimelineArray[group].Length / 2 && timer - targetTime > okRange){
                Debug.Log("Miss!!!  " + hitTimelineArray[group][count]);
                isFullCombo = false;
                if (state == 0){
                    HP -= 10;
                    HP = HP >= 0 ? HP : 0;
                } else {
                    HP2 -= 10;
                    HP2 = HP2 >= 0 ? HP2 : 0;
                }
                count ++;
            }
        }

        if (group >= perfectIntervals.Length){
            return;
        }

        // Perfect cue time, also a 1-based sixteenth-note position converted to seconds.
        float perfectSeconds = (perfectIntervals[group] - 1) * 60f / (4f * BPM);
        // Plays only after every note of the group has been handled and none was missed.
        if (count >= hitTimelineArray[group].Length && timer >= perfectSeconds && isFullCombo == true){
            
            audio.clip = perfectAudio;
            audio.Play();

            // Clearing the flag stops the cue from replaying on every later frame of the group.
            isFullCombo = false;
        }
    }

    void StartTimer()
    {
        isTimerRunning = true;
        music.Play();
        
        // A positive offset makes every chart time arrive that many seconds earlier relative to
        // the music.
        timer += offset;
        
        bgAnimator.speed = BPM/110.0f;
        bgAnimator.Play("BackgroundShake");

        // Finish fires once the music clip's length has elapsed after playback starts.
        Invoke("Finish", music.clip.length);
    }
    private bool isFullCombo = true;
    private bool hasPlayedLogo2;
    public GameObject boss0;
    public GameObject boss1;
    public Animator player;

    void Switch()
    {
        // Toggles between 0 and 1 and shows only the matching boss.
        state = 1 - state;
        
        boss0.SetActive(state == 0);
        boss1.SetActive(state != 0);
    }

    void Finish(){
        // Thresholds at 70: both sides give case 1, only HP2 case 2, only HP case 3, otherwise
        // case 4; HP 80 with HP2 60 gives case 3.
        if (HP >= 70 && HP2 >= 70){
            PlayerPrefs.SetInt("case", 1);
        } else if (HP2 >= 70){
            PlayerPrefs.SetInt("case", 2);
        } else if (HP >= 70){
            PlayerPrefs.SetInt("case", 3);
        } else {
            PlayerPrefs.SetInt("case", 4);
        }
        
        SceneManager.LoadScene("FinalScene");
    }
}
