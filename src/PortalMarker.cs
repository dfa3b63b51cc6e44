using UnityEngine;

/// <summary>
/// Placeholder that is swapped at runtime for a real portal with the same transform, PairID and
/// type.
/// </summary>
public class PortalMarker : MonoBehaviour {

  public int PairID;
  public PortalType Type;
  
	void Start () {

    //spawn our real teleporter object at our location ,and then destroy this one
    //lets us piggy back props we want to move around while the level is built
    if (PairID > 0)
    {
      var newTeleporter = GameObject.Instantiate(Resources.Load<GameObject>("Prefabs/PortalPrefab"));
      newTeleporter.transform.SetParent(transform.parent);
      newTeleporter.transform.position = transform.position;
      newTeleporter.transform.rotation = transform.rotation;
      newTeleporter.transform.localScale = transform.localScale;
      var teleporter = newTeleporter.GetComponent<PortalDriver>();
      teleporter.PairID = PairID; 
      teleporter.Type = Type;
    }
    Destroy(gameObject);
  }
}
