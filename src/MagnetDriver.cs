/*
 * Shows the on sprite while any collider overlaps the magnet's trigger and the off sprite once the
 * last one leaves, by keeping a running count of overlaps.
 */
using UnityEngine;

public class MagnetDriver : MonoBehaviour 
{
    public Sprite OffSprite;
    public Sprite OnSprite;

	public GameObject DebugFrame = null;
	
	private AreaEffector2D m_Effector;
    private SpriteRenderer m_Renderer;

	private int m_ObjectCount = 0;
    
    void Start () 
	{
		m_Effector = GetComponent<AreaEffector2D>();
        m_Renderer = GetComponent<SpriteRenderer>();
	}
    
    void Update () 
	{
	
	}
    
	void OnTriggerEnter2D(Collider2D other)
	{
		// Only the first collider to enter changes the sprite; later ones only raise the count.
		if (m_ObjectCount < 1)
		{
        	m_Renderer.sprite = OnSprite;
		}
        m_ObjectCount++;
	}

	void OnTriggerExit2D(Collider2D other)
	{
        m_ObjectCount--;
        if (m_ObjectCount < 1)
        {
            m_Renderer.sprite = OffSprite;
        }
	}
}
