using UnityEngine;
using TMPro;

public class GoldCounter : MonoBehaviour
{
    private TextMeshProUGUI text;

    void Awake()
    {
        text = this.GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        // Rewritten every frame, so the counter follows changes to the coin balance with no event.
        text.text = BillingBehaviour.coins.ToString();
    }
}
