// Stand-in for Ferr2D terrain (Ferr2DT_PathTerrain component and Ferr2DT_TerrainMaterial asset):
// nothing is drawn; the terrain keeps the material it is given, and a build does nothing.
using UnityEngine;

public class Ferr2DT_PathTerrain : MonoBehaviour
{
	Ferr2DT_TerrainMaterial m_Material;

	public void Build(bool aFullBuild) { }

	public void SetMaterial(Ferr2DT_TerrainMaterial aMaterial)
	{
		m_Material = aMaterial;
	}
}

/// <summary>A terrain material asset: Resources.Load gives a blank placeholder.</summary>
public class Ferr2DT_TerrainMaterial : ScriptableObject
{
}
