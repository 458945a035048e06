/*
 * Plays sounds from a list when animation events call in, either by index or, for spice, only if
 * the parent enemy's spawned spice at that index still exists and is alive.
 */
using System.Collections.Generic;
using UnityEngine;

public class TriggerSoundFromAnim : MonoBehaviour
{
    public List<AudioData> m_sounds;

    public void TriggerSound(int index)
    {
        // Out-of-range indexes are ignored, so an animation event with a bad index plays nothing.
        if(index >= 0 && index < m_sounds.Count)
        {
            AudioEngine.Play(m_sounds[index]);
        }        
    }
    
    public void TriggerSpiceSound(int spiceIndex)
    {
        EnemyUnit enemyUnit = GetComponentInParent<EnemyUnit>();

        if(!enemyUnit)
        {
            return;
        }

        if (spiceIndex < enemyUnit.m_spiceSpawned.Count &&
            enemyUnit.m_spiceSpawned[spiceIndex] &&
            enemyUnit.m_spiceSpawned[spiceIndex].m_isAlive)
        {
            // Every spice event plays the first sound, whatever the spice index.
            AudioEngine.Play(m_sounds[0]);
        }
    }
}
