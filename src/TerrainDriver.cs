/*
 * At start, copies the points of any EdgeCollider2D on the object into the path of a new solid
 * PolygonCollider2D, giving the terrain a closed collision shape.
 */
using UnityEngine;

public class TerrainDriver : MonoBehaviour
{
    private void Start()
    {
        EdgeCollider2D edgeCollider = gameObject.GetComponent<EdgeCollider2D>();
        if (edgeCollider != null)
        {
            PolygonCollider2D polyCollider = gameObject.AddComponent<PolygonCollider2D>();
            polyCollider.SetPath(0, edgeCollider.points);
            polyCollider.isTrigger = false;
        }
    }
}
