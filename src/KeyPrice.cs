/*
 * Shows the configured token cost once at start; later changes are not picked up.
 */
using UnityEngine;
using TMPro;

public class KeyPrice : MonoBehaviour {

	// Use this for initialization
	void Start () {
        TextMeshProUGUI text = this.GetComponent<TextMeshProUGUI>();
        text.text = Globals.Instance.ConfigMgr.TokenCost.ToString();
    }
}
