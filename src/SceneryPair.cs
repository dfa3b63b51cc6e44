/*
 * Pairs a scenery type with the sprite used for it.
 */
using UnityEngine;

[System.Serializable]
public class SceneryPair {

  public SceneryType Type;
  public Sprite Scenery;
}
