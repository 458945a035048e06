/*
 * Implements an enemy that stops to shoot a web projectile at a nearby structure. While moving, it
 * starts a web only if it carries no cake chunks, its cooldown has passed and the target filter
 * finds an unmarked structure within m_webRange. The wind-up and recovery are loop counters that
 * shrink by the current speed factor each Think. At the end of the wind-up it chooses the target
 * again, marks it, fires and enters webFinsh. UpdatePosition moves the spider only in the moving
 * state. A dead or stunned spider skips the state machine but still runs base.Think.
 */
using UnityEngine;

public enum SpiderState { moving, webStart, webFinsh }

public class Spider : EnemyUnit
{
    public FixedPoint m_initialWebCooldown;

    public FixedPoint m_webCooldown;

    public FixedPoint m_webRange;

    public FixedPoint m_webStartTime;

    public FixedPoint m_webFinishTime;

    public ProjectileUnit m_webProjectile;

    public ProjectileProps m_webProjectileProps;

    public Transform m_webLaunchPoint;

    public Buff m_webProjectileMarker;

    private SpiderState m_spiderState;

    /// <summary>
    /// Loop of the last shot. The next shot is allowed once m_webCooldown has passed since this
    /// loop.
    /// </summary>
    private int m_lastWebGameLoop;

    /// <summary>
    /// Loops left in the current wind-up or recovery, kept as FixedPoint so slowed speed factors
    /// can remove fractions of a loop.
    /// </summary>
    private FixedPoint m_webLoopsRemaining;

    protected override void InitializeProperties()
    {
        base.InitializeProperties();
        m_spiderState = SpiderState.moving;
        // Back-dates the last shot so the first web becomes possible after m_initialWebCooldown
        // instead of the full cooldown. For example, at loop 100 with a cooldown of 300 loops and
        // an initial cooldown of 60, this gives -140, so the spider can web from loop 160.
        m_lastWebGameLoop = GameSystem.Get().m_gameLoop - m_webCooldown.ToGameLoops() + m_initialWebCooldown.ToGameLoops();
    }

    public override void Think()
    {
        if (m_isAlive && !m_stunned)
        {
            switch (m_spiderState)
            {
                case SpiderState.moving:
                    if (m_cakeChunks.Count == 0 && GameSystem.Get().m_gameLoop >= m_lastWebGameLoop + m_webCooldown.ToGameLoops() && (bool)TargetFilters.ClosestTowerToPoint(TargetFilters.TargetMaximizeBuffs(TargetFilters.NoMarker(UnitSystem.Get().m_activeStructureUnits, m_webProjectileMarker), m_webProjectileProps.m_impactBuff.m_id), GetPosition(), m_webRange))
                    {
                        m_spiderState = SpiderState.webStart;
                        AnimationSystem.TriggerAnim(m_animator, AnimTriggers.web);
                        // With a speed factor of 0.5, the wind-up lasts twice as many game loops
                        // as its nominal length.
                        m_webLoopsRemaining = m_webStartTime * (FixedPoint)GameConstants.C_GAME_LOOPS_PER_SECOND;
                    }
                    break;
                case SpiderState.webStart:
                    m_webLoopsRemaining -= m_currentSpeedFactor;
                    // Written as not-greater-than-zero, so the wind-up ends on zero or below.
                    if (!(m_webLoopsRemaining > (FixedPoint)0))
                    {
                        // Runs the filter again because the first target may have gone or been
                        // marked during the wind-up. If nothing is found, the spider goes back to
                        // moving without changing m_lastWebGameLoop, so it can try again right
                        // away.
                        StructureUnit structureUnit = TargetFilters.ClosestTowerToPoint(TargetFilters.TargetMaximizeBuffs(TargetFilters.NoMarker(UnitSystem.Get().m_activeStructureUnits, m_webProjectileMarker), m_webProjectileProps.m_impactBuff.m_id), GetPosition(), m_webRange);
                        if ((bool)structureUnit)
                        {
                            m_spiderState = SpiderState.webFinsh;
                            m_webLoopsRemaining = m_webFinishTime * (FixedPoint)GameConstants.C_GAME_LOOPS_PER_SECOND;
                            // Marks the structure before firing, so the NoMarker filter, in this
                            // spider or any other that uses the same marker, skips it while the
                            // mark lasts.
                            Buff.CreateBuff(m_webProjectileMarker, structureUnit, this);
                            StartCoroutine(ProjectileUnit.FireAtUnit(this, m_webProjectile, m_webLaunchPoint, structureUnit, m_webProjectileProps, (FixedPoint)0f));
                            // The cooldown runs from the moment of firing, not from the start of
                            // the wind-up.
                            m_lastWebGameLoop = GameSystem.Get().m_gameLoop;
                        }
                        else
                        {
                            m_spiderState = SpiderState.moving;
                            AnimationSystem.TriggerAnim(m_animator, AnimTriggers.webDone);
                        }
                    }
                    break;
                case SpiderState.webFinsh:
                    m_webLoopsRemaining -= m_currentSpeedFactor;
                    if (m_webLoopsRemaining <= (FixedPoint)0)
                    {
                        m_spiderState = SpiderState.moving;
                        AnimationSystem.TriggerAnim(m_animator, AnimTriggers.webDone);
                    }
                    break;
            }
        }
        base.Think();
    }

    protected override void UpdatePosition()
    {
        // Keeps the spider in place during the web wind-up and recovery.
        if (m_spiderState == SpiderState.moving)
        {
            base.UpdatePosition();
        }
    }
}
