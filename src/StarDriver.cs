/*
 * Runs a collectable star. The first Player contact calls the player's star handler, fades and
 * grows the star, plays particles and a sound, and sends a separate floating star up; a star
 * tagged Goal also stops the timer and triggers victory. Each switch to the BUILDING state resets
 * the collected flag, colours, scale and multiplier text so the star can be taken again. Start
 * shows the reward multiplier in a child text outside the how-to-play tutorial and moves non-UI
 * renderers to the foreground layer.
 */
using UnityEngine;
using TMPro;

public class StarDriver : MonoBehaviour
{
    public GameObject FloatingStar = null;

    /// <summary>
    /// Blocks repeat collection until a switch to BUILDING clears it.
    /// </summary>
    private bool m_Collected = false;
    private TextMeshPro MultiplierText;

	// Use this for initialization
	void Start ()
    {
        Globals.Instance.StateMgr.OnStateChange += OnStateChange;

        // During the how-to-play tutorial the text stays null, so every later use of it is
        // skipped.
        if (Globals.Instance.TutorialMgr.ActiveTutorial != TutorialType.HOW_TO_PLAY)
        {
            MultiplierText = GetComponentInChildren<TextMeshPro>();
        }

        if (MultiplierText != null)
        {
            MultiplierText.text = "x " + Globals.Instance.ConfigMgr.RewardMultiplier.ToString();
        }

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        foreach (Renderer renderer in renderers)
        {
            if (renderer.sortingLayerName != "UI")
            {
                // Renderers already on the UI layer keep it.
                renderer.sortingLayerName = "foreground";
            }
        }
    }

    private void OnDestroy()
    {
        Globals.Instance.StateMgr.OnStateChange -= OnStateChange;
    }

    private void OnStateChange(PlayState prevState, PlayState nextState)
    {
        if (nextState == PlayState.BUILDING)
        {
            m_Collected = false;

            SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer renderer in renderers)
            {
                renderer.color = Color.white;
            }
            transform.localScale = Vector3.one;

            if (MultiplierText != null)
            {
                MultiplierText.alpha = 1.0f;
            }
        }
        else if (nextState == PlayState.COMPLETION)
        {

        }

        // Runs on every state change, not only BUILDING, and hides the floating star back at its
        // rest position at scale 0.3.
        if (FloatingStar != null)
        {
            FloatingStar.GetComponent<SpriteRenderer>().color = new Color(1.0f, 1.0f, 1.0f, 0.0f);
            FloatingStar.transform.localPosition = Vector3.zero;
            FloatingStar.transform.localScale = new Vector3(0.3f, 0.3f, 1.0f);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player") && !m_Collected)
        {
            // Searches the collider's object and its children first, then its parents.
            PlayerDriver playerDriver = other.GetComponentInChildren<PlayerDriver>();
            if (playerDriver == null)
            {
                playerDriver = other.GetComponentInParent<PlayerDriver>();
            }
            if (playerDriver != null)
            {
                playerDriver.OnStarCollected();
                m_Collected = true;

                GetComponent<ParticleSystem>().Play();

                SpriteRenderer[] renderers = GetComponentsInChildren<SpriteRenderer>();
                foreach (SpriteRenderer renderer in renderers)
                {
                    // Fades start 0.1 s after contact and last 0.4 s, alongside the scale up to
                    // 1.5.
                    LeanTween.alpha(renderer.gameObject, 0.0f, 0.4f).setDelay(0.1f);
                }

                LeanTween.scale(gameObject, new Vector3(1.5f, 1.5f, 1.0f), 0.4f).setDelay(0.1f);

                // Only the goal star stops the timer and wins; bonus stars just play their own sound.
                if (gameObject.tag == "Goal")
                {
                    Globals.Instance.SoundEffects.GetFinalStar();
                    Globals.Instance.TimeMgr.StopTimer();
                    playerDriver.OnVictory();
                }
                else
                {
                    Globals.Instance.SoundEffects.GetBonusStar();
                }

                if (FloatingStar != null)
                {
                    // Tweens still running on the floating star are cancelled before its 2 s
                    // sequence: fade in over 0.3 s, rise 5 units, spin -720 degrees from 1 s,
                    // shrink to zero from 1.5 s and fade out from 1.7 s.
                    LeanTween.cancel(FloatingStar);

                    LeanTween.alpha(FloatingStar, 1.0f, 0.3f);
                    LeanTween.moveLocalY(FloatingStar, 5.0f, 2.0f);
                    LeanTween.alpha(FloatingStar, 0.0f, 0.3f).setDelay(1.7f);
                    LeanTween.rotateAround(FloatingStar, Vector3.forward, -720.0f, 1.0f).setDelay(1.0f);
                    LeanTween.scale(FloatingStar, new Vector3(0.0f, 0.0f, 1.0f), 0.5f).setEase(LeanTweenType.easeInCubic).setDelay(1.5f);
                }

                if (MultiplierText != null)
                {
                    // TextMeshPro alpha is a property, so it is faded by a value tween that writes
                    // each step.
                    LeanTween.value(MultiplierText.gameObject, (float f) => { MultiplierText.alpha = f; }, 1.0f, 0.0f, 0.3f);
                }
            }
        }
    }
}
