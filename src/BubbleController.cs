/*
 * Drives one speech bubble. It shows a random boss message sprite and floats up through its
 * animator. It removes itself after a time scaled to that float speed, when it rises past a
 * height, or shortly after the player bursts it with a hit.
 */
using UnityEngine;
using System.Collections.Generic;

public class BubbleController : MonoBehaviour
{
    public List<Sprite> BossMessages; // 要显示的图片数组
    public AudioClip audioPerfect;
    public AudioClip audioMiss;
    public SpriteRenderer sr;
    public Animator animator;
    public Animator breakAnimator;

    private BoxCollider2D bc2d;
    private AudioSource audioSource;

    void Start()
    {
        bc2d = GetComponent<BoxCollider2D>();
        audioSource = GetComponent<AudioSource>();
        SetBossDialogueImage();
    }

    public void PlayBubbleSpawnFloat(float speed){
        animator.speed = speed;
        animator.Play("BubbleSpawnFloat");
        // Lifetime shrinks with speed: speed 1 keeps the bubble 3 seconds, speed 2 keeps it 1.5
        // seconds.
        Invoke("DestroySelf", 3/speed);
    }

    public void SetBossDialogueImage(){
        int index = Random.Range(0, BossMessages.Count);
        Sprite selectedSprite = BossMessages[index];
        sr.sprite = selectedSprite;
    }

    public void GenerateMyMessage(){
        sr.flipX = true;
        animator.enabled = false;
        sr.enabled = false;
        breakAnimator.gameObject.SetActive(true);
        breakAnimator.Play("BubbleBreak");

        // Leaves 0.43 seconds for the break animation before the object is removed.
        Invoke("DestroySelf", 0.43f);
        
        audioSource.clip = audioPerfect;
        audioSource.Play();
    }

    void Update()
    {
        // Removes bubbles that have floated above local height 4.8, whatever their timer.
        if(gameObject.transform.localPosition.y > 4.8f){
            DestroySelf();
        }
    }

    void DestroySelf()
    {
        Destroy(this.gameObject);
    }
}
