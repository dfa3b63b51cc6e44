using UnityEngine;
using System.Collections.Generic;
using System;

//saves user progress of levels in game
[Serializable]
public class LevelRecord
{ 
  /// <summary>
  /// Minus one marks a record whose ID has not been set.
  /// </summary>
  public int ID = -1;
  public int Stars = 0;
  public bool Completed = false;
  public int FastestBuildTime = 0;
  public int FastestTravelTime = 0;

  public LevelRecord(int id, int stars, bool completed)
  {
    ID = id;
    Stars = stars;
    Completed = completed;
  }
}

//store / track the user progress per chapter
[Serializable]
public class ChapterRecord
{
  public int ID = -1;
  /// <summary>
  /// Keyed by level ID.
  /// </summary>
  public Dictionary<int, LevelRecord> Levels = new Dictionary<int, LevelRecord>();
  public bool Completed;

  public ChapterRecord(int id, bool completed)
  {
    ID = id;
    Completed = completed;
  }
}

//define a chapter containing a collection of levels
//parse from file and store the levels for quick load / save
[Serializable]
public class ChapterDefinition
{
  public int ID = -1;
  public int TotalLevels;
  public int StarsNeeded;
  public int GoldBonus;
  public SceneryType Scenery;
  /// <summary>
  /// Keyed by level ID; TotalLevels is stored separately and is not derived from this map.
  /// </summary>
  public Dictionary<int, LevelDefinition> Levels = new Dictionary<int, LevelDefinition>();
}
