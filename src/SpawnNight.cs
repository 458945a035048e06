using System;
using System.Collections.Generic;

[Serializable]
public class SpawnWave
{
	/// <summary>
	/// Delays are measured in game loops, not seconds.
	/// </summary>
	public int              m_count = 0; // how many to spawn at this wave
	public int				m_spawnDelayLoops = 0; // when count > 1, delay between each spawn
	public int              m_waveDelayLoops = 0; // delay between this wave and the next
	public string			m_swarmPattern = ""; // matters for flink, but this should leak into units! (defines the patterns, needs a default)
	
	/// <summary>
	/// Field-by-field copy, so changes to the copy leave the source wave unchanged.
	/// </summary>
	public SpawnWave Copy()
	{
		return new SpawnWave{ m_count = m_count,
							  m_spawnDelayLoops = m_spawnDelayLoops,
							  m_waveDelayLoops = m_waveDelayLoops,
							  m_swarmPattern = m_swarmPattern };
	}       
};

[Serializable]
public class SpawnNight
{
	public List<SpawnWave> m_waves;
    
    public SpawnNight()
    {
        m_waves = new List<SpawnWave>();
    }
	
	/// <summary>
	/// Deep copy: each wave is copied, so editing the copy leaves the source night unchanged.
	/// </summary>
	public SpawnNight Copy()
	{
		SpawnNight s = new SpawnNight();
		List<SpawnWave> waveCopy = new List<SpawnWave>();
		for (int i = 0; i < m_waves.Count; i++)
		{
			waveCopy.Add(m_waves[i].Copy());
		}
		
		s.m_waves = waveCopy;
		
		return s;
	}
};
