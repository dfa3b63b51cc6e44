using UnityEngine;

public class LevelSelectWalkIn : StateMachineBehaviour
{
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        // Stepping back 1.5 units before tweening the same 1.5 forward means the walk ends where
        // the object was placed.
        animator.gameObject.transform.position -= new Vector3(1.5f, 0, 0);
        LeanTween.move(animator.gameObject, animator.gameObject.transform.position + new Vector3(1.5f, 0, 0), 1.5f).setOnComplete(() =>
        {
            // Wave fires only once the walk-in tween has finished.
            animator.SetTrigger("Wave");
        });
        LeanTween.alpha(animator.gameObject, 1.0f, 0.5f);
	}
}
