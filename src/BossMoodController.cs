/*
 * Chooses the boss ending animation from the "case" value that NotesController.Finish saves before
 * loading the final scene, and provides a helper that returns two character animators to idle.
 */
using UnityEngine;

public class BossMoodController : MonoBehaviour
{
    public Animator jinAnimator;
    public Animator zuoAnimator;

    public Animator animator;

    void Start()
    {
        // GetInt returns 0 when the key was never saved, which falls to the default branch and
        // plays nothing.
        int caseID = PlayerPrefs.GetInt("case");
        
        Debug.Log(caseID);
        switch(caseID){
            default:
                break;
            case 1:
                animator.Play("Case1");
                break;
            case 2:
                animator.Play("Case2");
                break;
            case 3:
                animator.Play("Case3");
                break;
            case 4:
                animator.Play("Case4");
                break;
        }
    }

    // Update is called once per frame
    void Update()
    {
    }

    void SetIdle(){
        jinAnimator.SetBool("isIdle", true);
        jinAnimator.SetBool("isHappy", false);
        jinAnimator.SetBool("isAngry", false);

        zuoAnimator.SetBool("isIdle", true);
        zuoAnimator.SetBool("isHappy", false);
        zuoAnimator.SetBool("isAngry", false);
    }
}
