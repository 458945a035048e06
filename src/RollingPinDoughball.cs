/*
 * A doughball that grows and hits harder the farther it rolls from its origin, and spins in a
 * direction set by the caster's facing. Think first works out bonus damage, scale and spin from
 * the current position, then runs the base movement, so an impact during this loop uses the bonus
 * from the position before the move.
 */
using UnityEngine;

public class RollingPinDoughball : ProjectileUnit
{
	public int m_damageIncreasePerSquareTraveled;
	public float m_spriteScalingPerDistanceTraveled;
	public FixedPoint m_distanceCapForScaling = 0;

	public FixedPoint m_rotationalVelocity = 0;
	public FixedPoint m_minimumRotationalVelocity = 0;
	public FixedPoint m_rotationalDecelerationPerLoop = 0;
	private FixedPoint m_currentRotationalVelocity = 0;

	private Vector3 m_initialScale;

	protected override void Awake()
	{
		base.Awake();

		m_initialScale = m_spriteRenderer.transform.localScale;
	}

	protected override void InitializeProperties()
	{
		base.InitializeProperties();

		m_currentRotationalVelocity = m_rotationalVelocity;
	}

	public override void Think()
	{
		FVector2 currentPosition = GetPosition();

		// Distance is capped. Example: with a cap of 5 and 2 damage per square, a roll of 7.3
		// gives floor(5) × 2 = 10 bonus damage.
		FixedPoint totalDistance = FixedPoint.Min(FVector2.Distance(m_originPoint, currentPosition), m_distanceCapForScaling);
		m_bonusDamage = FixedPoint.FloorToInt(totalDistance) * m_damageIncreasePerSquareTraveled;
		float scale = (float)(totalDistance) * m_spriteScalingPerDistanceTraveled;
		m_spriteRenderer.transform.localScale = new Vector3(m_initialScale.x + scale, m_initialScale.y + scale, 1.0f);

		FVector2 throwerFacing = m_caster.m_facing;
		FixedPoint currentRotation = GetRotation();

		// The spin slows by the deceleration each loop, but never drops below the minimum.
		m_currentRotationalVelocity = FixedPoint.Max(m_minimumRotationalVelocity, m_currentRotationalVelocity - m_rotationalDecelerationPerLoop);

		// A caster facing up or right spins the ball one way, and any other facing spins it the
		// other way.
		if (throwerFacing == FVector2.up || throwerFacing == FVector2.right)
		{
			currentRotation -= m_currentRotationalVelocity * GameConstants.C_FIXED_TIME_STEP;
		}
		else
		{
			currentRotation += m_currentRotationalVelocity * GameConstants.C_FIXED_TIME_STEP;
		}

		SetRotation(currentRotation);

		base.Think();
	}

	public override void Reset()
	{
		base.Reset();

		m_spriteRenderer.transform.localScale = m_initialScale;
	}
}
