using UnityEngine;
using TMPro;
using System;

public class FreeTokenTimer : MonoBehaviour
{
    private TextMeshProUGUI text;

    void Awake()
    {
        text = this.GetComponent<TextMeshProUGUI>();
    }

    // Update is called once per frame
    void Update()
    {
        text.text = String.Empty;

        // The countdown shows only while free tokens are below the maximum; otherwise the text
        // stays empty.
        if (Globals.Instance.CurrencyMgr.FreeTokensAvailable() < Globals.Instance.ConfigMgr.MaxFreeUnlockTokens)
        {
            TimeSpan timeToNext = Globals.Instance.CurrencyMgr.TimeToNextFreeToken();
            text.text += "+1  ";
            // Whole minutes and seconds are shown, so a wait of an hour or more keeps its hours,
            // e.g. 1:05:03 displays as "+1  65:03".
            text.text += (int)timeToNext.TotalMinutes + ":";
            if (timeToNext.Seconds < 10)
            {
                text.text += "0";
            }
            text.text += timeToNext.Seconds;
        }
    }
}
