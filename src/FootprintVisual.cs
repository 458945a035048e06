/*
 * A marker sprite centred on a grid cell. Its colour pulses between a base colour and the same
 * colour with alpha raised by m_pulseColorAlphaAdjustment. SetColor must run before UpdateColor,
 * which blends by t from 0 to 1 in either direction.
 */
using UnityEngine;

public class FootprintVisual : MonoBehaviour {

	public GridCoords m_gridPosition { get; private set; }

	public float m_pulseColorAlphaAdjustment;
	public SpriteRenderer m_spriteRenderer;
	private Color m_baseColor;
	private Color m_pulseColor;

	public void UpdateColor( float t, bool forward ) {
		if( forward ) {
			m_spriteRenderer.color = Color.Lerp( m_baseColor, m_pulseColor, t );
		}
		else {
			m_spriteRenderer.color = Color.Lerp( m_pulseColor, m_baseColor, t );
		}
	}

	public void SetColor( Color color ) {
		
		m_baseColor = color;
		m_pulseColor = color;
		m_pulseColor.a += m_pulseColorAlphaAdjustment;
		m_spriteRenderer.color = m_baseColor;
	}
	
	public void SetPosition( GridCoords pos ) {
		transform.position = new Vector3( pos.x+0.5f, pos.y+0.5f, 0.0f );
		m_gridPosition = pos;
	}
}
