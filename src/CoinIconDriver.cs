/*
 * Flies a coin image from its start position to Destination over TransitionTime seconds, fading it
 * in and out, then raises OnComplete and destroys itself.
 */
using UnityEngine;
using UnityEngine.UI;

public class CoinIconDriver : MonoBehaviour {
    #region DELEGATES
    public delegate void BasicHandler();
    public event BasicHandler OnComplete;
    #endregion

    #region PROPERTIES
    public Vector2 Destination;
    public float TransitionTime = 0.5f;
    #endregion


    #region STATE VARIABLES
    Vector2 m_Origin;

    float m_Lifetime = 0.00f;
    #endregion




    void Start() {
        m_Origin = gameObject.transform.position;
    }

    void Update() {
        // Unscaled time keeps the coin moving even when Time.timeScale is zero.
        m_Lifetime += Time.unscaledDeltaTime;

        // Lerp to the currency HUD and handle removal
        gameObject.transform.position = Vector2.Lerp(m_Origin, Destination, m_Lifetime / TransitionTime);

        // Compute alpha to fade in/out
        float alpha = Mathf.InverseLerp(0.00f, TransitionTime * 0.1f, m_Lifetime) - Mathf.InverseLerp(TransitionTime * 0.9f, TransitionTime, m_Lifetime);
        GetComponent<Image>().color = new Color(1.00f, 1.00f, 1.00f, alpha);

        if (m_Lifetime > TransitionTime) {
            if (OnComplete != null)
                OnComplete();

            Destroy(gameObject);
        }
    }   // end Update()
}
