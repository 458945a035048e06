/*
 * Keeps gameplay statistics per night: ability firings, resource counts, upgrade picks, worm
 * kills, failures and frame timing. Each record class offers Copy, a field-by-field duplicate, and
 * ConvertToProto, which builds the matching ProtoClasses message with the same values.
 * DataCollection gathers lists of these records and deep-copies or converts them as a whole. Its
 * static members hold a single ProtoClasses.DataCollectionProto that Reset or Set must install
 * before Get returns it non-null, UpdatePerfData changes it, or WormKillDataForNight reads it.
 */
using System.Collections.Generic;

/// <summary>
/// One night's count of firings for each ability type, keyed by night number.
/// </summary>
[System.Serializable]
public class AbilityUsageData
{
	public int night;
	public int strawberryFired;
	public int frostingFired;
	public int watermelonFired;
	public int cleaverFired;
	public int carrotFired;
	public int rollingPinFired;
	
	public AbilityUsageData Copy()
	{
		return new AbilityUsageData
		{
			night = night,
			strawberryFired = strawberryFired,
			frostingFired = frostingFired,
			watermelonFired = watermelonFired,
			cleaverFired = cleaverFired,
			carrotFired = carrotFired,
			rollingPinFired = rollingPinFired
		};
	}
	
	public ProtoClasses.AbilityUsageDataProto ConvertToProto()
	{
		return new ProtoClasses.AbilityUsageDataProto
		{
			night = night,
			strawberryFired = strawberryFired,
			frostingFired = frostingFired,
			watermelonFired = watermelonFired,
			cleaverFired = cleaverFired,
			carrotFired = carrotFired,
			rollingPinFired = rollingPinFired
		};
	}
}

/// <summary>
/// Counters for walls, each ability type, harvests and upgrades, plus unused eggs, wheat and spice;
/// a DataCollection holds one of these rather than one per night.
/// </summary>
[System.Serializable]
public class ResourceUsageData
{
	public int wallCount;
	public int strawberryCount;
	public int frostingCount;
	public int watermelonCount;
	public int cleaverCount;
	public int carrotCount;
	public int rollingPinCount;
	public int harvestCount;
	public int upgradeCount;
	public int unusedEggs;
	public int unusedWheat;
	public int unusedSpice;
	
	public ResourceUsageData Copy()
	{
		return new ResourceUsageData
		{
			wallCount = wallCount,
			strawberryCount = strawberryCount,
			frostingCount = frostingCount,
			watermelonCount = watermelonCount,
			cleaverCount = cleaverCount,
			carrotCount = carrotCount,
			rollingPinCount = rollingPinCount,
			harvestCount = harvestCount,
			upgradeCount = upgradeCount,
			unusedEggs = unusedEggs,
			unusedWheat = unusedWheat,
			unusedSpice = unusedSpice
		};
	}
	
	public ProtoClasses.ResourceUsageDataProto ConvertToProto()
	{
		return new ProtoClasses.ResourceUsageDataProto
		{
			wallCount = wallCount,
			strawberryCount = strawberryCount,
			frostingCount = frostingCount,
			watermelonCount = watermelonCount,
			cleaverCount = cleaverCount,
			carrotCount = carrotCount,
			rollingPinCount = rollingPinCount,
			harvestCount = harvestCount,
			upgradeCount = upgradeCount,
			unusedEggs = unusedEggs,
			unusedWheat = unusedWheat,
			unusedSpice = unusedSpice
		};
	}
}

/// <summary>
/// Records an upgrade chosen by name and the day it was picked; the name defaults to empty rather
/// than null.
/// </summary>
[System.Serializable]
public class UpgradePickData
{
	public string upgradeName = "";
	public int day;
	
	public UpgradePickData Copy()
	{
		return new UpgradePickData
		{
			day = day,
			upgradeName = upgradeName
		};
	}
	
	public ProtoClasses.UpgradePickDataProto ConvertToProto()
	{
		return new ProtoClasses.UpgradePickDataProto
		{
			day = day,
			upgradeName = upgradeName
		};
	}
}

[System.Serializable]
public class WormKillData
{
	public int night;
	public int killed;
	
	public WormKillData Copy()
	{
		return new WormKillData
		{
			night = night,
			killed = killed,
		};
	}
	
	public ProtoClasses.WormKillDataProto ConvertToProto()
	{
		return new ProtoClasses.WormKillDataProto
		{
			night = night,
			killed = killed,
		};
	}
}

/// <summary>
/// Describes a failure on a given night with a creep name, its HP value and a victory level.
/// </summary>
[System.Serializable]
public class FailureData
{
	public int night;
	public string creep = "";
	public int victoryLevel;
	public int creepHP;
	
	public FailureData Copy()
	{
		return new FailureData
		{
			night = night,
			victoryLevel = victoryLevel,
			creep = creep,
			creepHP = creepHP
		};
	}
	
	public ProtoClasses.FailureDataProto ConvertToProto()
	{
		return new ProtoClasses.FailureDataProto
		{
			night = night,
			victoryLevel = victoryLevel,
			creep = creep,
			creepHP = creepHP
		};
	}
}

/// <summary>
/// Frame count and mean frame time in milliseconds for one night, kept current by UpdatePerfData.
/// </summary>
[System.Serializable]
public class PerfData
{
	public int night;
	public int frameCount;
	public double avgDeltaTimeMS;
	
	public PerfData Copy()
	{
		return new PerfData
		{
			night = night,
			frameCount = frameCount,
			avgDeltaTimeMS = avgDeltaTimeMS
		};
	}
	
	public ProtoClasses.PerfDataProto ConvertToProto()
	{
		return new ProtoClasses.PerfDataProto
		{
			night = night,
			frameCount = frameCount,
			avgDeltaTimeMS = avgDeltaTimeMS
		};
	}
}

[System.Serializable]
public class DataCollection
{
	/// <summary>
	/// The collection shared through the static methods; it is the proto form, not a
	/// DataCollection, and stays null until Reset or Set.
	/// </summary>
	private static ProtoClasses.DataCollectionProto m_instance;
	
	public List<AbilityUsageData> abilityUsageData = new List<AbilityUsageData>();
	public ResourceUsageData resourceUsageData = new ResourceUsageData();
	public List<UpgradePickData> upgradePickData = new List<UpgradePickData>();
	public List<WormKillData> wormKillData = new List<WormKillData>();
	public List<FailureData> failureData = new List<FailureData>();
	public List<PerfData> perfData = new List<PerfData>();
	
	public static ProtoClasses.DataCollectionProto Get()
	{
		return m_instance;
	}
	
	/// <summary>
	/// Each record is copied through its own Copy, so changing the result never touches this
	/// instance's records.
	/// </summary>
	public DataCollection Copy()
	{
		DataCollection copy = new DataCollection();
		
		for (int i = 0; i < abilityUsageData.Count; i++)
		{
			copy.abilityUsageData.Add(abilityUsageData[i].Copy());
		}
		
		copy.resourceUsageData = resourceUsageData.Copy();
		
		for (int i = 0; i < upgradePickData.Count; i++)
		{
			copy.upgradePickData.Add(upgradePickData[i].Copy());
		}
		
		for (int i = 0; i < wormKillData.Count; i++)
		{
			copy.wormKillData.Add(wormKillData[i].Copy());
		}
				
		for (int i = 0; i < failureData.Count; i++)
		{
			copy.failureData.Add(failureData[i].Copy());
		}
		
		for (int i = 0; i < perfData.Count; i++)
		{
			copy.perfData.Add(perfData[i].Copy());
		}
		
		return copy;
	}
	
	/// <summary>
	/// Builds a fresh proto with every record converted, keeping the order of each list.
	/// </summary>
	public ProtoClasses.DataCollectionProto ConvertToProto()
	{
		ProtoClasses.DataCollectionProto proto = new ProtoClasses.DataCollectionProto();
		
		for (int i = 0; i < abilityUsageData.Count; i++)
		{
			proto.abilityUsageData.Add(abilityUsageData[i].ConvertToProto());
		}
		
		proto.resourceUsageData = resourceUsageData.ConvertToProto();
		
		for (int i = 0; i < upgradePickData.Count; i++)
		{
			proto.upgradePickData.Add(upgradePickData[i].ConvertToProto());
		}
		
		for (int i = 0; i < wormKillData.Count; i++)
		{
			proto.wormKillData.Add(wormKillData[i].ConvertToProto());
		}
		
		for (int i = 0; i < failureData.Count; i++)
		{
			proto.failureData.Add(failureData[i].ConvertToProto());
		}
		
		for (int i = 0; i < perfData.Count; i++)
		{
			proto.perfData.Add(perfData[i].ConvertToProto());
		}
		return proto;
	}
	
	public static void Set(ProtoClasses.DataCollectionProto dc)
	{
		m_instance = dc;
	}
	
	/// <summary>
	/// Replaces any existing collection and seeds ability and perf entries for nights 1 through
	/// numDays+1, so numDays 3 gives nights 1 to 4. Nothing is added to the worm kill, failure or
	/// upgrade lists here.
	/// </summary>
	public static void Reset(int numDays)
	{
		m_instance = new ProtoClasses.DataCollectionProto();
		
		for (int i = 0; i < (numDays + 1); i++)
		{
			ProtoClasses.AbilityUsageDataProto abilUsage = new ProtoClasses.AbilityUsageDataProto();
			abilUsage.night = (i+1);
			
			m_instance.abilityUsageData.Add(abilUsage);
			
			ProtoClasses.PerfDataProto pd = new ProtoClasses.PerfDataProto();
			pd.night = (i+1);
			
			m_instance.perfData.Add(pd);
		}
	}
	
	public static void UpdatePerfData(int night, float deltaTime)
	{
		// Nights are 1-based, so night n reads entry n-1 of the list seeded by Reset.
		int index = night - 1;
		ProtoClasses.PerfDataProto pd = m_instance.perfData[index];
		double deltaTimeMS = deltaTime * 1000.0f;
		// Running mean: scaling the old mean by n/(n+1) and adding the new sample over n+1 equals
		// (n*avg+sample)/(n+1). With 2 frames at 20 ms and a 32 ms frame: 2/3*20 = 13.33, plus
		// 32/3 = 10.67, gives 24 ms over 3 frames.
		double previousTotal = (double)pd.frameCount / (double)(pd.frameCount + 1);
		previousTotal *= pd.avgDeltaTimeMS;
		
		pd.frameCount++;
		
		double newTotal = previousTotal + (deltaTimeMS / pd.frameCount);
		
		pd.avgDeltaTimeMS = newTotal;
	}
	
	/// <summary>
	/// Linear scan returning the first entry for the night, or null when none was added.
	/// </summary>
	public static ProtoClasses.WormKillDataProto WormKillDataForNight(int night)
	{
		for (int i = 0; i < m_instance.wormKillData.Count; i++)
		{
			if (m_instance.wormKillData[i].night == night)
			{
				return m_instance.wormKillData[i];
			}
		}
		
		return null;
	}
}
