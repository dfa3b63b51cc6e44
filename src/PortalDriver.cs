/*
 * Teleports the player between two portals that share a PairID but differ in type. A portal that
 * has no partner when its Start runs hides its sprite and scans objects tagged Portal. The first
 * match is linked in both directions, so the partner skips its own search if its Start runs later.
 * Pairing tints both sprites. Only an active entrance reacts when the player enters its trigger.
 */
using UnityEngine;

public class PortalDriver : MonoBehaviour {

  public int PairID;
  public PortalType Type;
  private PortalDriver m_Partner;
  public GameObject TeleportEffect;
  private bool m_Active;

  void Start()
  {
    TeleportEffect.SetActive(false);

    if (m_Partner != null)
    {
      return;
    }
    // The sprite stays clear until SetPartner tints it, so an unpaired portal is not visible.
    GetComponent<SpriteRenderer>().color = Color.clear;
    SearchForPartner();
  }

  private void SearchForPartner()
  {
    Debug.Log("Searching for portal partner");
    GameObject[] portals = GameObject.FindGameObjectsWithTag("Portal");
    foreach(GameObject portal in portals)
    {
      PortalDriver driver = portal.GetComponent<PortalDriver>();
      if(driver == null)
      {
        continue;
      }
      // A portal cannot match itself, because its own Type always equals Type.
      if(driver.PairID == PairID && driver.Type != Type)
      {
        Debug.Log("Pairing portals");
        SetPartner(driver);
        driver.SetPartner(this);
        return;
      }
    }
  }

  public void SetPartner(PortalDriver partner)
  {
    // Only the first non-null partner is kept, so the mutual SetPartner calls cannot overwrite an
    // existing link.
    if (m_Partner == null && partner != null)
    {
      m_Partner = partner;
      m_Active = true;
      Debug.Log("Portal active");

      Color color = Color.white;
      switch (PairID)
      {
        case 3:
          color = Color.cyan;
          break;
        case 2:
          color = Color.yellow;
          break;
        case 1:
          color = Color.red;
          break;
        case 4:
          color = Color.green;
          break;
      }

      // Exits are dimmed to 66 percent, so a red exit becomes (0.66, 0, 0).
      color.r *= Type == PortalType.ENTRANCE ? 1.0f : 0.66f;
      color.g *= Type == PortalType.ENTRANCE ? 1.0f : 0.66f;
      color.b *= Type == PortalType.ENTRANCE ? 1.0f : 0.66f;

      GetComponent<SpriteRenderer>().color = color;
    }
  }

  void OnTriggerEnter2D(Collider2D other)
  {
    if (!m_Active || !other.CompareTag("Player") || m_Partner == null || Type == PortalType.EXIT) { return; }

    Vector3 targetPosition = m_Partner.transform.position;

    // The player stays inactive until the exit tween finishes, about 0.9 s after the entrance
    // begins to swell, and then reappears at the exit.
    other.gameObject.SetActive(false);
    Vector3 originalScale = transform.localScale;
    Vector3 originalPartnerScale = m_Partner.transform.localScale;

    LeanTween.scale(gameObject, new Vector3(originalScale.x * 1.3f, originalScale.y * 1.3f, originalScale.z), 0.1f)
      .setOnComplete(() => {
        TeleportEffect.SetActive(true);
        LeanTween.move(TeleportEffect, targetPosition, 0.8f)
          .setOnComplete(() => { TeleportEffect.SetActive(false); TeleportEffect.transform.position = transform.position; });
        LeanTween.scale(m_Partner.gameObject, new Vector3(originalPartnerScale.x * 1.3f, originalPartnerScale.y * 1.3f, originalPartnerScale.z), 0.1f)
          .setOnComplete(() => { other.transform.position = targetPosition; other.gameObject.SetActive(true); other.GetComponentInChildren<PlayerDriver>().OnTeleport(); })
          .setDelay(0.7f);
        LeanTween.scale(m_Partner.gameObject, originalPartnerScale, 0.1f)
          .setDelay(0.8f);
      });
    LeanTween.scale(gameObject, originalScale, 0.1f).setDelay(0.1f);
  }
}
