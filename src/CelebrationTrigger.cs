/*
 * Runs level completion from an animator state: entering it makes the player jump, and leaving it
 * switches play to COMPLETION and sets the animator's Disabled flag.
 */
using UnityEngine;

public class CelebrationTrigger : StateMachineBehaviour {
    // Called on the state machine once
    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        // Searches this object and its parents, and skips the jump if no PlayerDriver is found.
        PlayerDriver playerDriver = animator.gameObject.GetComponentInParent<PlayerDriver>();
        if (playerDriver != null)
            playerDriver.InvokeJump();
    }
    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Globals.Instance.StateMgr.SetState(PlayState.COMPLETION);
        Globals.Instance.CurrencyMgr.LifeReserved = false;
        animator.SetBool("Disabled", true);
    }
}
