using UnityEngine;

public class LevelSelectWalkOut : StateMachineBehaviour
{
	// OnStateEnter is called when a transition starts and the state machine starts to evaluate this state
	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
        // The object walks 2 units right over 2 seconds, and the fade is delayed until the walk is
        // over.
        LeanTween.move(animator.gameObject, animator.gameObject.transform.position + new Vector3(2, 0, 0), 2f);
        LeanTween.alpha(animator.gameObject, 0, 1.0f).setDelay(2);
	}
}
