using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using UnityEngine;

//One spawn point of a level's spawn XML: its nights of waves
public class SpawnPointData
{
	public string name = "";
	public List<SpawnNight> spawnNights = new List<SpawnNight>();
}

//A level's spawn schedule, read from the XML WaveEditorPanel.DumpDataToXMLFile writes:
//<SpawnPoints><SpawnPoint name index><SpawnNight index><SpawnWave count spawnDelay waveDelay swarmPattern/>
//Delays are in seconds in the file and in game loops in SpawnWave
public class SpawnData
{
	public List<SpawnPointData> spawnPoints = new List<SpawnPointData>();

	public SpawnData(TextAsset xmlText)
	{
		if (!xmlText)
		{
			Debug.Log("ERROR No spawn data found");
			return;
		}

		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlText.text);
		XElement rootNode = XElement.Load(new XmlNodeReader(doc));

		foreach (XElement spawnPointNode in rootNode.Elements("SpawnPoint"))
		{
			SpawnPointData spawnPoint = new SpawnPointData();
			spawnPoint.name = spawnPointNode.Attribute("name").Value;

			foreach (XElement spawnNightNode in spawnPointNode.Elements("SpawnNight"))
			{
				SpawnNight spawnNight = new SpawnNight();

				foreach (XElement spawnWaveNode in spawnNightNode.Elements("SpawnWave"))
				{
					SpawnWave spawnWave = new SpawnWave();
					spawnWave.m_count = int.Parse(spawnWaveNode.Attribute("count").Value);
					spawnWave.m_spawnDelayLoops = FixedPoint.Parse(spawnWaveNode.Attribute("spawnDelay").Value).ToGameLoops();
					spawnWave.m_waveDelayLoops = FixedPoint.Parse(spawnWaveNode.Attribute("waveDelay").Value).ToGameLoops();
					spawnWave.m_swarmPattern = spawnWaveNode.Attribute("swarmPattern").Value;
					spawnNight.m_waves.Add(spawnWave);
				}

				spawnPoint.spawnNights.Add(spawnNight);
			}

			spawnPoints.Add(spawnPoint);
		}
	}
}
