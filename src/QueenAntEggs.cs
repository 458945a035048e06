/*
 * Each HatchEgg call plays the hatch trigger on the next egg in list order; calls past the list
 * only advance the counter.
 */
using UnityEngine;
using System.Collections.Generic;


public class QueenAntEggs : MonoBehaviour {

    public List<Animator> m_eggAnimators;

    private int m_eggIndex;

    public void HatchEgg()
    {
        if (m_eggIndex < m_eggAnimators.Count )
        {
            AnimationSystem.TriggerAnim(m_eggAnimators[m_eggIndex], AnimTriggers.eggHatch);
        }

        ++m_eggIndex;
        
    }

}
