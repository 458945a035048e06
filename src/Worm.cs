/*
 * Implements an enemy that alternates between burrowed travel and unburrowed pauses on a game-loop
 * timer. While burrowed it moves along its path. When it surfaces, it faces the way ahead and
 * stands still for the emerge and dive time, plus wiggle time near the goal. When it dives, it
 * jumps forward by the distance between its enter and exit transforms. Timers are divided by the
 * current speed factor, UpdateCurrentSpeed rescales the time left when that factor changes, and
 * stuns push the next switch back. Kills and escapes are recorded per night in DataCollection, and
 * EstimateFuturePosition accounts for the pauses.
 */
using ProtoClasses;
using UnityEngine;

public enum WormState { burrowed, unburrowed }

public class Worm : EnemyUnit
{
    public WormState m_wormState;

    public FixedPoint m_moveBurrowedTime;

    public FixedPoint m_emergeTime;

    public FixedPoint m_burrowDownTime;

    public FixedPoint m_wiggleTime;

    public AnimStates m_riseAnim;

    public AnimStates m_tauntAnim;

    public AnimStates m_diveAnim;

    public Buff m_burrowBuff;

    public AudioData m_unburrowSound;

    public Transform m_enterPoint;

    public Transform m_exitPoint;

    /// <summary>
    /// Length of each dive jump, measured once in Initialize from the two transforms.
    /// </summary>
    private FixedPoint m_distBetweenEnterAndExit;

    /// <summary>
    /// Last positive speed factor. It serves as the old factor when the timer is rescaled.
    /// </summary>
    private FixedPoint m_lastSpeedFactor = (FixedPoint)1;

    /// <summary>
    /// Absolute game loop at which the worm next surfaces or dives.
    /// </summary>
    private int m_nextStateChangeLoop;

    /// <summary>
    /// Angle chosen on surfacing and reused for the jump on the next dive.
    /// </summary>
    private FixedPoint m_facingAngle = (FixedPoint)0;

    public override void Initialize(bool recalculatePaths = true)
    {
        base.Initialize(recalculatePaths);
        m_distBetweenEnterAndExit = FVector2.Distance((FVector2)m_enterPoint.position, (FVector2)m_exitPoint.position);
        // Animation speed equals clip length divided by the wanted duration. A 1 s rise clip with
        // an emerge time of 0.5 s plays at speed 2.
        float speed = AnimationSystem.GetAnimStateLength(m_animator, m_riseAnim) / (float)m_emergeTime;
        AnimationSystem.SetParamFloat(m_animator, AnimParams.worm_rise_speed, speed);
        speed = AnimationSystem.GetAnimStateLength(m_animator, m_diveAnim) / (float)m_burrowDownTime;
        AnimationSystem.SetParamFloat(m_animator, AnimParams.worm_dive_speed, speed);
        speed = AnimationSystem.GetAnimStateLength(m_animator, m_tauntAnim) / (float)m_wiggleTime;
        AnimationSystem.SetParamFloat(m_animator, AnimParams.worm_taunt_speed, speed);
        // The worm starts burrowed, so the burrow buff is applied right away.
        Buff.CreateBuff(m_burrowBuff, this, this);
    }

    protected override void InitializeProperties()
    {
        m_wormState = WormState.burrowed;
        // The first surfacing comes after m_moveBurrowedTime, not scaled by speed here.
        m_nextStateChangeLoop = GameSystem.Get().m_gameLoop + m_moveBurrowedTime.ToGameLoops();
        m_lastSpeedFactor = (FixedPoint)1;
        m_facingAngle = (FixedPoint)0;
        base.InitializeProperties();
    }

    public override void Think()
    {
        if (m_stunned)
        {
            // Adds one loop to the deadline on each Think while stunned, which holds the timer
            // still during a stun.
            m_nextStateChangeLoop++;
        }
        if (GameSystem.Get().m_gameLoop >= m_nextStateChangeLoop)
        {
            switch (m_wormState)
            {
                case WormState.burrowed:
                    TransitionToState(WormState.unburrowed);
                    break;
                case WormState.unburrowed:
                    TransitionToState(WormState.burrowed);
                    break;
            }
        }
        base.Think();
    }

    protected override void UpdatePosition()
    {
        if (m_wormState == WormState.burrowed)
        {
            // Only a burrowed worm moves. Each step is the fixed time step times the current
            // speed, clamped at the destination, and the distance counters use the distance
            // actually moved.
            FVector2 newPosition = FVector2.MoveTowardsClamped(GetPosition(), m_currentDestination, GameConstants.C_FIXED_TIME_STEP * m_currentSpeed);
            FixedPoint distTraveled = FVector2.Distance(GetPosition(), newPosition);
            m_distanceTraveled += distTraveled;
            m_distanceToGoal -= distTraveled;
            SetPosition(newPosition);
        }
    }

    public override void Die()
    {
        // The current day number serves as the night key for the kill record.
        int currentNight = GameSystem.Get().m_currentDay;
        WormKillDataProto wormData = DataCollection.WormKillDataForNight(currentNight);
        if (wormData == null)
        {
            wormData = new WormKillDataProto();
            wormData.night = currentNight;
            // Adds the number of spice transforms, not one, to the night's kill count.
            wormData.killed += m_spiceTransforms.Count;
            DataCollection.Get().wormKillData.Add(wormData);
        }
        else
        {
            wormData.killed += m_spiceTransforms.Count;
        }
        base.Die();
    }

    public override void UpdateCurrentSpeed()
    {
        // Stores the old factor before the base recomputes it. A zero factor is never stored.
        if (m_currentSpeedFactor > (FixedPoint)0)
        {
            m_lastSpeedFactor = m_currentSpeedFactor;
        }
        base.UpdateCurrentSpeed();
        if (m_currentSpeedFactor > (FixedPoint)0)
        {
            int gameLoop = GameSystem.Get().m_gameLoop;
            int loopsRemaining = m_nextStateChangeLoop - gameLoop;
            // Rescales the loops left by old over new factor. For example, 60 loops left when the
            // factor drops from 1 to 0.5 becomes 120. If the new factor is zero, the deadline
            // stays as it is.
            m_nextStateChangeLoop = gameLoop + FixedPoint.FloorToInt(m_lastSpeedFactor / m_currentSpeedFactor * (FixedPoint)loopsRemaining);
        }
    }

    private void TransitionToState(WormState state)
    {
        // A zero speed factor falls back to 1, so the divisions below never divide by zero.
        FixedPoint speedFactor = ((m_currentSpeedFactor > (FixedPoint)0) ? m_currentSpeedFactor : ((FixedPoint)1));
        switch (state)
        {
            case WormState.burrowed:
                m_nextStateChangeLoop = GameSystem.Get().m_gameLoop + FixedPoint.ToGameLoops(m_moveBurrowedTime / speedFactor);
                Buff.CreateBuff(m_burrowBuff, this, this);
                // The jump lands on the circle of radius m_distBetweenEnterAndExit around the
                // worm, at the angle chosen when it surfaced.
                FVector2 newPosition = Util.PointOnCircle(GetPosition(), m_facingAngle, m_distBetweenEnterAndExit);
                FixedPoint distTraveled = FVector2.Distance(GetPosition(), newPosition);
                m_distanceTraveled += distTraveled;
                m_distanceToGoal -= distTraveled;
                // If the jump reaches or passes the current destination, the waypoint is advanced
                // before the worm is moved.
                if (m_distBetweenEnterAndExit >= FVector2.Distance(GetPosition(), m_currentDestination))
                {
                    AdvanceToNextWaypoint();
                }
                SetPosition(newPosition);
                // Records the new position as the last position and pushes it to the transform in
                // the same step.
                UpdateLastPosition();
                UnitSystem.Get().PushUnitPositionToTransform(this, (Vector2)GetPosition());
                AnimationSystem.TriggerAnim(m_animator, AnimTriggers.move);
                break;
            case WormState.unburrowed:
                {
                    AudioEngine.Play(m_unburrowSound);
                    Buff.RemoveBuff(m_burrowBuff, this);
                    FVector2 facingPosition;
                    // On the final leg, when the goal is closer than one jump, the worm faces the
                    // destination itself. Otherwise it faces its estimated position one jump
                    // ahead.
                    if (m_pathCurrentDestinationIndex == m_pathListLength && FVector2.Distance(GetPosition(), m_currentDestination) < m_distBetweenEnterAndExit)
                    {
                        facingPosition = m_currentDestination;
                    }
                    else
                    {
                        facingPosition = EstimateFuturePositionUsingDistance(m_distBetweenEnterAndExit);
                    }
                    m_facingAngle = Util.AngleBetweenPoints(GetPosition(), facingPosition);
                    SetFacingFromAngle(m_facingAngle);
                    bool isWiggling = false;
                    // Wiggles when the remaining distance, minus the ground path distance, fits
                    // within one jump plus one burrowed stretch at tier speed. For example, a jump
                    // of 2 with a burrowed time of 3 s at speed 1 gives a threshold of 5.
                    if (m_distanceToGoal - m_pathDistances[PathingType.ground] <= m_distBetweenEnterAndExit + m_moveBurrowedTime * EnemyUnit.SpeedFromTier(m_speedTier))
                    {
                        AnimationSystem.SetParamBool(m_animator, AnimParams.wiggle, true);
                        isWiggling = true;
                    }
                    // An emerge time of 0.5 s and a dive time of 0.5 s give a 1 s pause at factor
                    // 1, or 2 s at factor 0.5, with any wiggle time added on top and scaled the
                    // same way.
                    m_nextStateChangeLoop = GameSystem.Get().m_gameLoop + FixedPoint.ToGameLoops((m_emergeTime + m_burrowDownTime) / speedFactor);
                    if (isWiggling)
                    {
                        m_nextStateChangeLoop += FixedPoint.ToGameLoops(m_wiggleTime / speedFactor);
                    }
                    AnimationSystem.TriggerAnim(m_animator, AnimTriggers.up);
                    break;
                }
        }
        m_wormState = state;
    }

    public override int StrengthRating()
    {
        // Average speed over one cycle, times max HP and m_STRFactor. A burrowed time of 2 s at
        // speed 1, a jump of 1, an emerge time of 0.5 s and a dive time of 0.5 s give 3 / 3 = 1.
        return FixedPoint.FloorToInt((m_moveBurrowedTime * EnemyUnit.SpeedFromTier(m_speedTier) + FVector2.Distance((FVector2)m_enterPoint.position, (FVector2)m_exitPoint.position)) / (m_moveBurrowedTime + m_emergeTime + m_burrowDownTime) * (FixedPoint)m_maxHP * m_STRFactor);
    }

    public override string SpeedValue()
    {
        // Same average cycle speed as StrengthRating, formatted with one decimal in the game's
        // culture.
        return ((float)((m_moveBurrowedTime * EnemyUnit.SpeedFromTier(m_speedTier) + FVector2.Distance((FVector2)m_enterPoint.position, (FVector2)m_exitPoint.position)) / (m_moveBurrowedTime + m_emergeTime + m_burrowDownTime))).ToString("N1", GameStrings.m_cultureInfo);
    }

    protected override void AdvanceToNextWaypoint()
    {
        m_pathCurrentDestinationIndex++;
        // Past the last waypoint the worm has escaped. The night's entry is created if missing,
        // with no kill added, the tutorial may be shown, and the unit is removed.
        if (m_pathCurrentDestinationIndex > m_pathListLength)
        {
            int currentDay = GameSystem.Get().m_currentDay;
            WormKillDataProto wormData = DataCollection.WormKillDataForNight(currentDay);
            if (wormData == null)
            {
                wormData = new WormKillDataProto();
                wormData.night = currentDay;
                DataCollection.Get().wormKillData.Add(wormData);
            }
            if (!PlayerProgress.HasSeenWormGotAwayTutorial() && !PlayerProgress.HasFoundFirstSpice())
            {
                UISystem.Get().m_resourcesPanel.ShowWormGotAwayTutorial();
            }
            Remove(true);
        }
        else
        {
            UpdateCurrentDestination();
        }
    }

    public override FVector2 EstimateFuturePosition(FixedPoint time)
    {
        // Time left until the next burrow or surface switch.
        FixedPoint timeUntilStateChange = FixedPoint.GameLoopsToTime(m_nextStateChangeLoop - GameSystem.Get().m_gameLoop);
        switch (m_wormState)
        {
            case WormState.burrowed:
                // A burrowed worm moves normally until it surfaces, so the estimate stops at the
                // point it reaches by then.
                if (time <= timeUntilStateChange)
                {
                    return base.EstimateFuturePosition(time);
                }
                return base.EstimateFuturePosition(timeUntilStateChange);
            case WormState.unburrowed:
                // A surfaced worm stays put until it dives, and only the time after the dive
                // counts as travel.
                if (time <= timeUntilStateChange)
                {
                    return GetPosition();
                }
                return base.EstimateFuturePosition(time - timeUntilStateChange);
            default:
                return base.EstimateFuturePosition(time);
        }
    }
}
