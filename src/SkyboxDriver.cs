/*
 * Picks the background sprite that matches the current chapter's scenery type. Each late update,
 * it shifts and scales the background image so it drifts slightly as the camera pans inside the
 * area marked by a CameraExtents object. Start records that object's position as the centre and
 * its scale as the extents. When no such object exists, the background stays still.
 */
using UnityEngine;
using UnityEngine.UI;

[System.Serializable]
public class BackgroundPair
{
    public SceneryType Type;
    public Sprite ScenerySprite;
}

public class SkyboxDriver : MonoBehaviour
{
    public BackgroundPair[] Backgrounds;

    private RectTransform m_Background = null;
    private Vector2 m_ExtentDistances = Vector2.zero;
    private Vector3 m_CentrePoint = Vector3.zero;
    private Vector2 m_CameraOffset = Vector2.zero;

    public void Start()
    {
        foreach (BackgroundPair pair in Backgrounds)
        {
            if (pair.Type == Globals.Instance.ProgressMgr.GetTypeForChapter(Globals.Instance.ProgressMgr.CurrentChapter))
            {
                GetComponentInChildren<Image>().sprite = pair.ScenerySprite;
                GetComponentInChildren<Image>().color = Color.white;
                break;
            }
        }

        GameObject extentsObject = GameObject.Find("CameraExtents");
        if (extentsObject == null)
        {
            return;
        }
        Transform backgroundSource = extentsObject.transform;

        m_CentrePoint = backgroundSource.position;
        m_ExtentDistances = new Vector2(backgroundSource.localScale.x, backgroundSource.localScale.y);
        m_CameraOffset = m_CentrePoint - Camera.main.transform.position;
        m_Background = GetComponentInChildren<Image>().GetComponent<RectTransform>();
        SetSkyboxPosition();
    }

    private void SetSkyboxPosition()
    {
        // The ratio grows as the orthographic size shrinks against the vertical extent: size 0
        // gives scale 1.3, and a size equal to the extent gives 1.1.
        float maxZoomRatio = 1.0f - (Camera.main.orthographicSize / m_ExtentDistances.y);
        // Example: with extent x of 10 and the camera 5 units left of centre, offset x is 5, so
        // keyX = 0.2 * 5 / 10 = 0.1 and both anchors move right by a tenth.
        float keyX = 0.2f * (m_CameraOffset.x / m_ExtentDistances.x);
        float keyY = 0.2f * (m_CameraOffset.y / m_ExtentDistances.y);
        m_Background.anchorMin = new Vector2(keyX, keyY);
        m_Background.anchorMax = new Vector2(1.0f + keyX, 1.0f + keyY);
        m_Background.transform.localScale = new Vector3(1.1f + (0.2f * maxZoomRatio), 1.1f + (0.2f * maxZoomRatio), 1.0f);
    }

    void LateUpdate ()
    {
        // Stays null when Start found no CameraExtents object, which turns the following off.
        if (m_Background == null)
        {
            return;
        }

        m_CameraOffset = m_CentrePoint - Camera.main.transform.position;
        SetSkyboxPosition();
    }
}
