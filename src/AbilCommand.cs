/*
 * Base class for tower abilities, timed in GameSystem game loops. TargetingStart (called from the
 * HUD) checks stun, workers and cooldown, then spends a worker and spawns a worker unit on the
 * caster. It then casts immediately or hands off to player targeting, which returns through
 * SetTargetPointAndStartCast or SetTargetStructureAndStartCast. CastStart registers the cast with
 * GameSystem, and CastThink calls Execute once the cast time has passed or cancels if the caster
 * is gone or stunned. Execute starts the cooldown and an activation period that Think ends. The
 * m_current* fields hold upgraded values that the Update* methods rebuild from the serialized
 * bases.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// none casts straight from TargetingStart; every other value goes through
/// Player.AbilTargetingStart first.
/// </summary>
public enum TargetTypes { none, point, line, structure, seriesOfExplosions }

public class AbilCommand : Command
{
    [Header("Ability Props")]
    [SerializeField] private int m_cooldownStartLoop = int.MinValue + 1;

    public FixedPoint m_range = (FixedPoint)0;
    /// <summary>
    /// Converted with ToGameLoops and measured from m_castStartLoop in CastThink.
    /// </summary>
    public FixedPoint m_castTime = (FixedPoint)0.25f;
    /// <summary>
    /// Added to the cooldown in IsOnCooldown and CooldownRemaining, and used by Execute to set
    /// m_activationEndLoop.
    /// </summary>
    public FixedPoint m_activationDuration = (FixedPoint)0;
    public FixedPoint m_cooldown = (FixedPoint)1;
    public TargetTypes m_targetType = TargetTypes.none;
    public CursorTypes m_targetingCursor = CursorTypes.none;
    public Sprite m_targetingSprite;
    public FixedPoint m_seriesOfExplosionsDistancePerExplosion = (FixedPoint)0;
    public FixedPoint m_delayBetweenLaunches = (FixedPoint)0;
    public int m_missileCount = 1;
    public FixedPoint m_lineTargetingWidth = (FixedPoint)0;
    public ProjectileUnit m_projectile;
    public ProjectileProps m_projectileProps;
    public Buff m_buffToApply;
    public int m_seriesOfExplosionsCount = 1;

    //Animation params
    public AnimParams m_animFlagOnCastStart;

    //Audio cues
    public AudioData m_castStartSound;
    public AudioData m_executeSound;

    //Local Data
    private bool m_casting = false;
    private int m_castStartLoop = 0;
    /// <summary>
    /// The worker unit spawned by TargetingStart. It is removed by TargetingCancel, CastCancel or
    /// ActivationComplete, and stays unset when the free-ability debug setting is on.
    /// </summary>
    private WorkerUnit m_worker;
    /// <summary>
    /// Fraction cut from m_cooldown. For example, 0.25 on a cooldown of 4 leaves 3.
    /// </summary>
    protected FixedPoint m_currentCDR = (FixedPoint)0;
    private bool m_activated = false;
    protected int m_currentNumberOfMissiles = 1;
    /// <summary>
    /// Game loop at which Think calls ActivationComplete.
    /// </summary>
    private int m_activationEndLoop = 0;

    //Public properties
    public StructureUnit m_caster { get; protected set; }

    /// <summary>
    /// Base range scaled by structure buffs plus the caster's inner radius; see UpdateRange.
    /// </summary>
    public FixedPoint m_finalRange { get; protected set; }
    public FixedPoint m_targetingSpriteScale { get; protected set; }
    public FVector2 m_targetPoint { get; protected set; }
    public StructureUnit m_targetStructure { get; protected set; }
    public FixedPoint m_currentLineTargetingWidth { get; protected set; }
    public int m_useCount { get; protected set; }

    protected ProjectileUnit m_currentProjectile;
    protected ProjectileProps m_currentProjectileProps;
    protected Buff m_currentBuffToApply;

    /// <summary>
    /// The current values start equal to the serialized bases. Each Update* method sets base plus
    /// its bonus, so calling one again replaces the earlier bonus rather than adding to it.
    /// </summary>
    private void Awake()
    {
        m_currentProjectile = m_projectile;
        // Upgrades write into this Copy() result; the base m_projectileProps stays as the
        // reference for recomputation.
        m_currentProjectileProps = m_projectileProps.Copy();
        m_currentBuffToApply = m_buffToApply;
        m_currentNumberOfMissiles = m_missileCount;
        m_currentLineTargetingWidth = m_lineTargetingWidth;
        m_targetingSpriteScale = m_projectileProps.m_damageRadius;
        m_useCount = 0;
        m_caster = GetComponent<StructureUnit>();
    }

    void Start()
    {
        // Done in Start because UpdateRange reads m_caster, which Awake sets.
        UpdateRange();
    }

    public void Think()
    {
        // Activation ends on the first Think at or after m_activationEndLoop.
        if (m_activated)
        {
            if (GameSystem.Get().m_gameLoop >= m_activationEndLoop)
            {
                ActivationComplete();
            }
        }
    }

    //This function starts the targeting state for this ability, called from the hud
    public void TargetingStart()
    {
        GameSystem gameSystem = GameSystem.Get();
        Player player = Player.Get();
        
        if (!m_caster)
            return;

        //Ensure the caster isn't stunned
        if (m_caster.m_stunned)
        {
            AudioEngine.Play(player.m_errorSoundTowerActivation);
            return;
        }

        //Validate eggs
        if (!player.HasWorkers(1) && !gameSystem.m_debugSettings.m_freeAbils)
        {
            m_caster.FlashNoWorkerIcon();
            AudioEngine.Play(player.m_errorSoundTowerActivation);
            return;
        }

        //Validate cooldown
        if (IsOnCooldown() && !gameSystem.m_debugSettings.m_freeAbils)
        {
            m_caster.FlashCooldownIcon();
            AudioEngine.Play(player.m_errorSoundTowerActivation);
            return;
        }

        // The worker is spent only after every check passes. The free-ability debug setting skips
        // both the spend and the spawn.
        if (!GameSystem.Get().m_debugSettings.m_freeAbils)
            Player.Get().ModifyWorkers(-1);

        if (!GameSystem.Get().m_debugSettings.m_freeAbils)          
            m_worker = Player.Get().SpawnWorkerOnStructure(m_caster, WorkerJob.ability);

        //If we have no targeting area, cast immediately, else go to targeting state
        if (m_targetType == TargetTypes.none)
        {
            CastStart();
        }
        else
        {
            player.AbilTargetingStart(this);
        }
    }

    /// <summary>
    /// Entry point for point-targeted abilities once the player has chosen a point.
    /// </summary>
    public void SetTargetPointAndStartCast(FVector2 target)
    {
        m_targetPoint = target;
        CastStart();
    }

    public void SetTargetStructureAndStartCast(StructureUnit target)
    {
        // A null structure leaves the ability uncast, with no cancel or refund here.
        if (!target)
            return;

        m_targetStructure = target;
        CastStart();
    }

    /// <summary>
    /// Reverses TargetingStart's spend: it removes the spawned worker and returns one worker.
    /// </summary>
    public void TargetingCancel()
    {
        if (m_worker)
            m_worker.Remove(false);

        Player.Get().ModifyWorkers(1);
    }

    /// <summary>
    /// Subclasses override this to validate targets first and call base only when the cast should
    /// proceed. The order here sets the casting flag and start loop before GameSystem is told about
    /// the cast.
    /// </summary>
    protected virtual void CastStart()
    {
        if (m_animFlagOnCastStart != AnimParams.none)
        {
            AnimationSystem.SetParamBool(m_caster.m_animator, m_animFlagOnCastStart, true);
        }

        if (m_castStartSound)
        {
            AudioEngine.Play(m_castStartSound);
        }

        if (m_worker)
            AudioEngine.Play(m_worker.m_abilitySound);

        m_caster.SetCastingAbility(true);
        StartCastTime();
        GameSystem.Get().AbilityCastStart(this);
        m_caster.UpdateStructureUIAbilityReadyState();
    }

    public void CastThink()
    {
        // A caster stunned or lost mid-cast cancels the cast, which refunds the worker.
        if (!m_caster || m_caster.m_stunned)
        {
            CastCancel();
            return;
        }

        // If the cast time converts to N loops, Execute runs on the first CastThink where the loop
        // reaches the start loop plus N.
        if (GameSystem.Get().m_gameLoop >= (m_castTime.ToGameLoops() + m_castStartLoop))
        {
            Execute();
        }
    }
    
    /// <summary>
    /// Replays a recorded cast. It rebuilds the targets from the recorded data and spends a worker
    /// directly, without spawning a worker unit, so m_worker is not set here.
    /// </summary>
    public void PlaybackCastStart(ProtoClasses.AbilityCastDataProto castData)
    {
        if(! Player.Get().HasWorkers(1))
        {
            return;
        }

        UnitSystem unitSystem = UnitSystem.Get();
        
        // A missing structure only blocks the cast for structure-targeted abilities.
        m_targetStructure = unitSystem.StructureUnitWithTag(castData.m_targetUnitTag);
        m_targetPoint = new FVector2((FixedPoint)castData.m_targetPointX, (FixedPoint)castData.m_targetPointY);

        //If our caster is null, we may have sold the tower and are just viewing the playback again. Bail
        if (m_caster == null)
        {
            print("ERROR Ability " + gameObject.name + " attempting to be cast from playback, but could not find caster unit.");
            return;
        }

        //If its a targeted ability, check for the target being valid
        if (m_targetType == TargetTypes.structure && m_targetStructure == null)
        {
            print("ERROR Ability " + gameObject.name + " attempting to be cast from playback, but could not find target unit.");
            return;
        }

        Player.Get().ModifyWorkers(-1);
        CastStart();
    }

    //Called when a cast is cancelled, for whatever reason
    public void CastCancel()
    {
        //Stop cast animation
        if (m_animFlagOnCastStart != AnimParams.none && m_caster)
        {
            AnimationSystem.SetParamBool(m_caster.m_animator, m_animFlagOnCastStart, false);
        }

        // CastComplete runs before the worker refund, so the caster's casting flag and UI are
        // cleared first.
        CastComplete();

        if(m_worker)
            m_worker.Remove(false);

        Player.Get().ModifyWorkers(1);
    }

    //Called when a cast has finished
    public void CastComplete()
    {
        m_casting = false;
        if (m_caster)
        {
            m_caster.SetCastingAbility(false);
            m_caster.UpdateStructureUIAbilityReadyState();
        }

        if (GameSystem.GetPlatformType() == PlatformType.mobile && m_caster && m_caster.m_towerComponent)
        {
            m_caster.m_towerComponent.ShowHideRangeIndicator(false);
            UnitSelection.Get().ForceDeselect();
        }

        GameSystem.Get().AbilityCastComplete(this);
    }

    /// <summary>
    /// Ends a cast at day transition without CastCancel's worker removal or refund.
    /// </summary>
    public void TransitionToDayCastInterruption()
    {
        //Stop cast animation
        if (m_animFlagOnCastStart != AnimParams.none)
        {
            AnimationSystem.SetParamBool(m_caster.m_animator, m_animFlagOnCastStart, false);
        }
        CastComplete();
    }

    //When an ability is cast (executes), initiates cooldown timer, plays audio, and sets active flag to true if it has one
    public override void Execute()
    {
        base.Execute();

        // The cooldown starts at the execute loop. With activation, the ability stays on cooldown
        // for cooldown plus activation duration.
        StartCooldown();

        if (m_executeSound)
        {
            AudioEngine.Play(m_executeSound);
        }

        m_useCount++;
        m_activated = true;
        // For example, executing at loop 1000 with an activation of 20 loops ends the activation
        // at loop 1020.
        m_activationEndLoop = GameSystem.Get().m_gameLoop + m_activationDuration.ToGameLoops();

        CastComplete();
    }

    public override bool IsEnabled()
    {
        if (m_caster == null)
            return false;

        // m_castingAbility belongs to the caster, so while any ability on the structure is
        // casting, every ability on it is disabled.
        return base.IsEnabled() && !m_caster.m_castingAbility;
    }

    public virtual bool AbilityReadyToUse()
    {
        // Unlike TargetingStart, this does not honour the free-ability debug setting.
        return (Player.Get().m_resources.workers > 0) && !m_caster.m_stunned && !IsCasting() && !IsOnCooldown();
    }

    //Called when activationEndTime is reached, turns off active flag after removing active buffs or damage
    public virtual void ActivationComplete()
    {
        m_activated = false;

        if(m_worker != null)
        {
            m_worker.Remove(false);
        }

        UISystem.Get().m_resourcesPanel.EggbirdBeginRest();
    }

    //Called when cast is initiated, sets local data so the system knows when the ability execution happens
    public void StartCastTime()
    {
        m_casting = true;
        m_castStartLoop = GameSystem.Get().m_gameLoop;
    }

    //Returns true if the ability is casting
    public bool IsCasting()
    {
        return m_casting;
    }

    public int GetCurrentCooldownLoops()
    {
        // For example, a cooldown of 1 with a CDR of 0.2 gives 0.8, which is then converted to
        // loops.
        return (m_cooldown * (1 - m_currentCDR)).ToGameLoops();
    }

    //Called when ability is cast, starts the timer
    public void StartCooldown()
    {
        m_cooldownStartLoop = GameSystem.Get().m_gameLoop;
    }

    //Returns true if the ability is still on cooldown (for UI, so unit activation is accounted for)
    public bool IsOnCooldown()
    {
        // For example, with a start at loop 1000, a 50-loop cooldown and a 20-loop activation, the
        // ability is on cooldown until loop 1070.
        return (GameSystem.Get().m_gameLoop < (m_cooldownStartLoop + GetCurrentCooldownLoops() + m_activationDuration.ToGameLoops()));
    }

    //Used to display number of seconds remaining on cooldown in tooltip
    public FixedPoint CooldownRemaining()
    {
        int cooldown = GetCurrentCooldownLoops() + m_activationDuration.ToGameLoops();
        // Continuing that example, at loop 1030 this returns 40 loops as time. Before the start it
        // is capped at 70, and after loop 1070 the clamp stops at 0.
        return (FixedPoint.GameLoopsToTime(Mathf.Clamp((cooldown + m_cooldownStartLoop) - GameSystem.Get().m_gameLoop, 0, cooldown)));
    }

    //called when transition to day occurs
    public virtual void TransitionToDay()
    {
        if (m_activated)
        {
            ActivationComplete();
        }
    }

    //called when transition to night occurs
    public void TransitionToNight()
    {
        // Makes every ability ready again at nightfall.
        m_cooldownStartLoop = int.MinValue + 1;
    }

    //Used to update ability CDR as new buffs are added or removed
    public void UpdateCDR(FixedPoint cdr)
    {
        // Replaces the previous value instead of adding to it.
        m_currentCDR = cdr;
    }

    public void UpdateProjectile(ProjectileUnit projectile)
    {
        if (projectile == null)
        {
            // Null restores the serialized base projectile; UpdateBuff treats null the same way.
            m_currentProjectile = m_projectile;
            return;
        }

        m_currentProjectile = projectile;
    }

    public void UpdateProjectileDamage(int bonus)
    {
        m_currentProjectileProps.m_damage = m_projectileProps.m_damage + bonus;
    }

    public void UpdateProjectileSplashRadius(FixedPoint bonus)
    {
        m_currentProjectileProps.m_damageRadius = m_projectileProps.m_damageRadius + bonus;
        // The targeting sprite follows the upgraded splash radius.
        m_targetingSpriteScale = m_currentProjectileProps.m_damageRadius;
    }

    public void UpdateBuff(Buff buff)
    {
        if (buff == null)
        {
            m_currentBuffToApply = m_buffToApply;
            return;
        }

        m_currentBuffToApply = buff;
    }

    public void UpdatePercentCurrentHPDamage(int bonus)
    {
        m_currentProjectileProps.m_percentCurrentHPDamage = m_projectileProps.m_percentCurrentHPDamage + bonus;
    }

    public void UpdatePercentMaxHPDamage(int bonus)
    {
        m_currentProjectileProps.m_percentMaxHPDamage = m_projectileProps.m_percentMaxHPDamage + bonus;
    }

    public void UpdateRange()
    {
        FixedPoint rangeModifier = 1;
        for (int i = 0; i < m_caster.m_structureBuffs.Count; i++)
        {
            // The multipliers multiply together. For example, two buffs of 1.5 and 1.2 give 1.8,
            // so a range of 10 with an inner radius of 1 becomes 19.
            rangeModifier *= m_caster.m_structureBuffs[i].m_abilityRangeMultiplier;
        }

        m_finalRange = m_range * rangeModifier + m_caster.InnerRadius();
    }

    public void UpdateNumberOfMissiles(int bonus)
    {
        m_currentNumberOfMissiles = m_missileCount + bonus;
    }

    public void UpdateLineTargetingWidth(FixedPoint bonus)
    {
        m_currentLineTargetingWidth = m_lineTargetingWidth + bonus;
    }
}
