using UnityEngine;

public class InitialWaveTrigger : StateMachineBehaviour {

	// After exiting INITIAL_WAVE State, start the player walking if they haven't walked yet
	override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		// The flag makes walking start only once, even if this state is left again.
		if (!animator.GetBool ("IsTravelling")) {
			PlayerDriver playerDriver = animator.gameObject.GetComponentInParent<PlayerDriver>();
			if (playerDriver != null)
				playerDriver.StartWalking ();

			animator.SetBool ("IsTravelling", true);
		}
	}
	
}
