using UnityEngine;

public class Wall : StructureUnit
{
    // Start is called before the first frame update
    void Start()
    {
        // The start animation is played when the wall first comes into play.
        AnimationSystem.TriggerAnim(m_animator, AnimTriggers.start);
    }
}
