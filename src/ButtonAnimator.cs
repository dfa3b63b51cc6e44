/*
 * Plays short LeanTween effects on this object's RectTransform for UI buttons: a press that
 * shrinks and restores scale before raising TargetEvent, a rotation wobble, a vertical shake, and
 * a shrink for select with a matching restore for deselect. Each effect looks up the RectTransform
 * and returns quietly when there is none. ClickEnabled is shared by Depress, its completion
 * callback and Reset, and it decides both whether a press is accepted and whether Reset may cancel
 * running tweens.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonAnimator : MonoBehaviour
{
    /// <summary>
    /// Added to 1 to give the pressed x and y scale, so the default of -0.1 shrinks the button to
    /// 0.9.
    /// </summary>
    public float Magnitude = -0.1f;
    public float Duration = 0.1f;
    public LeanTweenType EaseType = LeanTweenType.linear;

    public UnityEngine.Events.UnityEvent TargetEvent;

    public bool ClickEnabled = true;
    public bool EnableOnComplete = true;

    public void Depress()
    {
        // Ignored while a previous press is still animating, so each accepted press raises
        // TargetEvent once, when its animation ends.
        if (!ClickEnabled)
        {
            return;
        }

        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            Debug.Log("No rect transform for depress");
            return;
        }
        // ClickEnabled is still true at this point, so Reset does cancel old tweens and restore
        // scale and rotation before the press starts.
        Reset();

        LeanTween.scale(rectTransform, new Vector3(1.0f + Magnitude, 1.0f + Magnitude, 1.0f), Duration * 0.5f).setEase(EaseType);
        // The restore starts once the shrink's half of Duration has passed; with Duration 0.1 each
        // half lasts 0.05 s and TargetEvent runs at about 0.1 s. Clicks stay off afterwards when
        // EnableOnComplete is false.
        LeanTween.scale(rectTransform, new Vector3(1.0f, 1.0f, 1.0f), Duration * 0.5f).setDelay(Duration * 0.5f).setEase(EaseType).setOnComplete(() =>
        {
            TargetEvent.Invoke();
            ClickEnabled = EnableOnComplete;
        });

        // Cleared after the tweens are queued; this blocks further presses and makes Reset leave
        // this press running.
        ClickEnabled = false;
    }

    public void Notify()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }
        Reset();

        // Five rotate tweens are chained by their delays (0, 0.1, 0.3, 0.5 and 0.7 s), so they
        // play back to back for 0.8 s in total.
        LeanTween.rotate(rectTransform, 5.0f, 0.1f).setEase(EaseType);
        LeanTween.rotate(rectTransform, -10.0f, 0.2f).setDelay(0.1f).setEase(EaseType);
        LeanTween.rotate(rectTransform, 10.0f, 0.2f).setDelay(0.3f).setEase(EaseType);
        LeanTween.rotate(rectTransform, -10.0f, 0.2f).setDelay(0.5f).setEase(EaseType);
        LeanTween.rotate(rectTransform, 5.0f, 0.1f).setDelay(0.7f).setEase(EaseType).setOnComplete(() =>
        {
        });
    }

    public void Shake()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }

        // Six 0.1 s moveY tweens are chained by delay over 0.6 s; no Reset runs first, so running
        // tweens on the button are not cancelled.
        LeanTween.moveY(rectTransform, 2.0f, 0.1f);
        LeanTween.moveY(rectTransform, -4.0f, 0.1f).setDelay(0.1f);
        LeanTween.moveY(rectTransform, 4.0f, 0.1f).setDelay(0.2f);
        LeanTween.moveY(rectTransform, -4.0f, 0.1f).setDelay(0.3f);
        LeanTween.moveY(rectTransform, 4.0f, 0.1f).setDelay(0.4f);
        LeanTween.moveY(rectTransform, -2.0f, 0.1f).setDelay(0.5f);
    }

    public void Select()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }
        Reset();

        // Unlike a press, the shrink is left in place, and TargetEvent fires as soon as the
        // pressed scale is reached.
        LeanTween.scale(rectTransform, new Vector3(1.0f + Magnitude, 1.0f + Magnitude, 1.0f), Duration * 0.5f).setEase(EaseType).setOnComplete(() =>
            {
                TargetEvent.Invoke();
            }
        );
    }

    public void Deselect()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            return;
        }

        // The restore waits half of Duration before it starts, and no Reset runs here, so a
        // running Select shrink is not cancelled first.
        LeanTween.scale(rectTransform, new Vector3(1.0f, 1.0f, 1.0f), Duration * 0.5f).setDelay(Duration * 0.5f).setEase(EaseType).setOnComplete(() =>
            {
                TargetEvent.Invoke();
            }
        );
    }

    /// <summary>
    /// Cancels running tweens and restores scale and rotation so a new effect never starts from a
    /// partial one. A press still playing (clicks off) is left to finish, so its event still runs.
    /// </summary>
    private void Reset()
    {
        if (!ClickEnabled)
        {
            return;
        }

        LeanTween.cancel(gameObject);
        gameObject.transform.localScale = Vector3.one;
        gameObject.transform.rotation = Quaternion.identity;
    }

    private void OnDestroy()
    {
        // Stops tweens still aimed at this object once it is destroyed.
        LeanTween.cancel(gameObject);
    }
}
