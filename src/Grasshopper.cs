/*
 * Runs an enemy that walks until its next step would enter a ground-blocked cell. It then
 * crouches, jumps over as a flyer, and lands before walking on. Think advances the state machine
 * unless stunned, and TransitionToGrasshopperState sets each state's timers and animation.
 * UpdatePosition moves the unit only while it walks or jumps.
 */
using UnityEngine;

public enum GrasshopperState { moving, jumpPrep, jumping, jumpLand }

public class Grasshopper : EnemyUnit
{
    public FixedPoint m_jumpPrepTime = (FixedPoint) 1.5f;
    public FixedPoint m_minJumpTime = (FixedPoint) 0.25f;
    public FixedPoint m_jumpLandTime = (FixedPoint) 0.25f;
    public int m_loopsToWaitBeforeLanding = 1;

    public AudioData m_jumpSound;

    private GrasshopperState m_grasshopperState;
    /// <summary>
    /// Fractional because it counts down by the speed factor each loop.
    /// </summary>
    private FixedPoint m_jumpPrepLoopsRemaining;
    private int m_minJumpTimeDoneLoop;
    private FixedPoint m_jumpLandLoopsRemaining;
    private int m_remainingLoopsBeforeLanding;

    protected override void InitializeProperties()
    {
        m_grasshopperState = GrasshopperState.moving;
        base.InitializeProperties();
    }

    public override void Think() 
    {
        Grid grid = Grid.Get();
        if (!m_stunned)
        {
            switch (m_grasshopperState)
            {
                case GrasshopperState.moving:
                    // The blocked-cell check runs only while the grasshopper stands on a valid
                    // cell and its next step lands on one.
                    if (grid.GridCoordsValid(grid.GetGridCoordsFromWorldPosition(GetPosition())))
                    {
                        // Looks one fixed time step ahead at the current speed.
                        FVector2 nextPosition = FVector2.MoveTowardsClamped(GetPosition(), m_currentDestination, GameConstants.C_FIXED_TIME_STEP * m_currentSpeed);
                        GridCoords nextCoords = grid.GetGridCoordsFromWorldPosition(nextPosition);
                        if (grid.GridCoordsValid(nextCoords) && grid.GroundPathingAllowed(nextCoords) == false)
                        {
                            TransitionToGrasshopperState(GrasshopperState.jumpPrep);
                        }
                    }
                    break;
                case GrasshopperState.jumpPrep:
                    // The speed factor scales the countdown: 30 loops at a factor of 0.5 take 60
                    // loops.
                    m_jumpPrepLoopsRemaining -= m_currentSpeedFactor;
                    if (m_jumpPrepLoopsRemaining <= 0)
                    {
                        TransitionToGrasshopperState(GrasshopperState.jumping);
                    }
                    break;
                case GrasshopperState.jumping:
                    // After the minimum jump time, the landing counter drops on each loop spent
                    // over a ground-pathable cell. With a value of 1 it reaches 0 on the first
                    // such loop and landing starts on the next. A value of 0 lands on the first
                    // jumping loop.
                    if (m_remainingLoopsBeforeLanding <= 0)
                    {
                        TransitionToGrasshopperState(GrasshopperState.jumpLand);
                    }
                    else if (GameSystem.Get().m_gameLoop >= m_minJumpTimeDoneLoop && grid.GroundPathingAllowed(grid.GetGridCoordsFromWorldPosition(GetPosition())) == true)
                    {
                        m_remainingLoopsBeforeLanding--;
                    }
                    break;
                case GrasshopperState.jumpLand:
                    m_jumpLandLoopsRemaining -= m_currentSpeedFactor;
                    if (m_jumpLandLoopsRemaining <= 0)
                    {
                        TransitionToGrasshopperState(GrasshopperState.moving);
                    }
                    break;

            }
        }
        // base.Think runs even while stunned; only the state machine pauses.
        base.Think();
    }

    protected override void UpdatePosition()
    {
        // Prep and landing have no case, so the grasshopper stands still during them.
        switch (m_grasshopperState)
        {
            case GrasshopperState.moving:
                base.UpdatePosition();
                break;
            case GrasshopperState.jumping:
                base.UpdatePosition();
                break;
        }
    }

    private void TransitionToGrasshopperState(GrasshopperState state)
    {
        switch (state)
        {
            case GrasshopperState.moving:
                // Flying stays on through the landing and ends only when walking resumes.
                m_isFlying = false;
                break;
            case GrasshopperState.jumpPrep:
                m_jumpPrepLoopsRemaining = m_jumpPrepTime * GameConstants.C_GAME_LOOPS_PER_SECOND;
                AnimationSystem.TriggerAnim(m_animator, AnimTriggers.jumpStart);
                break;
            case GrasshopperState.jumping:
                m_isFlying = true;
                m_minJumpTimeDoneLoop = GameSystem.Get().m_gameLoop + m_minJumpTime.ToGameLoops();
                m_remainingLoopsBeforeLanding = m_loopsToWaitBeforeLanding;
                AnimationSystem.TriggerAnim(m_animator, AnimTriggers.jumpExecute);
                AudioEngine.Play(m_jumpSound);
                break;
            case GrasshopperState.jumpLand:
                m_jumpLandLoopsRemaining = m_jumpLandTime * GameConstants.C_GAME_LOOPS_PER_SECOND;
                AnimationSystem.TriggerAnim(m_animator, AnimTriggers.jumpEnd);
                break;
        }

        // The state is stored last, after the new state's timers are set.
        m_grasshopperState = state;
    }
}
