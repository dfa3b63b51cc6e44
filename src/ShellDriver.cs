/*
 * Counts the blocking colliders that overlap this object's trigger and tints its sprite red while
 * any of them remain, which lets IsValidPlacement report whether it sits clear. Cliff and Player
 * tags always count, and Block counts only when a BlockDriver on the same object has
 * PreventOverlap set. Each hit also changes the shared count on BlockFactory.Instance, and the
 * exit handler keeps that count in step.
 */
using System.Collections.Generic;
using UnityEngine;

public class ShellDriver : MonoBehaviour
{
    public int CollisionCount = 0;

    /// <summary>
    /// Colliders already counted, so the same collider is never counted twice.
    /// </summary>
    private List<Collider2D> m_Collisions = new List<Collider2D>();
    private bool m_PreventOverlap = false;

    public bool IsValidPlacement()
    {
        return CollisionCount < 1;
    }

    // Use this for initialization
    void Start ()
    {
        BlockDriver blockDriver = GetComponent<BlockDriver>();
        if (blockDriver != null)
        {
            // Read once at start; later changes to the BlockDriver flag are not picked up.
            m_PreventOverlap = blockDriver.PreventOverlap;
        }
    }
	
	// Update is called once per frame
	void Update ()
    {
		
	}

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Cliff") || other.CompareTag("Player") || (m_PreventOverlap && other.CompareTag("Block")))
        {
            if (m_Collisions.Contains(other))
            {
                return;
            }

            CollisionCount++;
            BlockFactory.Instance.CollisionCount++;
            // Translucent red stays until every tracked collider has left.
            gameObject.GetComponent<SpriteRenderer>().color = new Color(1.0f, 0.0f, 0.0f, 0.75f);

            m_Collisions.Add(other);
        }
    }

    private void OnTriggerExit2D(Collider2D other)
    {
        if (other.CompareTag("Cliff") || other.CompareTag("Player") || (m_PreventOverlap && other.CompareTag("Block")))
        {
            // Both counters drop only when a tracked collider exits, so they stay in step with the
            // enter counts.
            if (!m_Collisions.Contains(other))
            {
                return;
            }

            CollisionCount--;
            BlockFactory.Instance.CollisionCount--;
            m_Collisions.Remove(other);

            if (m_Collisions.Count == 0)
            {
                gameObject.GetComponent<SpriteRenderer>().color = Color.white;
            }
        }
    }
}
