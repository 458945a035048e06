using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using System;
using System.Globalization;

//An endless spawn data contains a list of spawn points
//Each spawn point has a base STR
//Each spawn point is read from a XML file containing details on spawning
//Blocks contain multiple waves of swarms
//A spawn point can also contain a 'rest' wave that lasts for a set time.

//Spawn Waves - A single spawn wave is defined as a single group of enemies (swarms)
public class EndlessSpawnWaveData
{

	public FixedPoint strWeight;			//How likley is it that this set spawn is chosen compared to another set
	public FixedPoint waveDelayBase;		//How long is waited after each group set to spawn
	public FixedPoint waveDelayRand;		//How long is waited after each group set to spawn

	//Swarms can be included by their ID and min and max spawn point
	public List<EndlessIncludeSwarmData> includeSwarms;

	public EndlessSpawnWaveData() 
	{
		
		strWeight = 0;
		waveDelayBase = 0;
		waveDelayRand = 0;
		includeSwarms = new List<EndlessIncludeSwarmData>();
	}

	/// <summary>
	/// Deep copy: each FixedPoint and each included swarm is copied, so editing the copy never
	/// changes the master block it came from.
	/// </summary>
	public EndlessSpawnWaveData Copy() {

		EndlessSpawnWaveData data = new EndlessSpawnWaveData();
		data.strWeight = strWeight.Copy();
		data.waveDelayBase = waveDelayBase.Copy();
		data.waveDelayRand = waveDelayRand.Copy();
		for(int i = 0; i < includeSwarms.Count; i++){
			data.includeSwarms.Add(includeSwarms [i].Copy ());
		}
		return data;
	}
}

//A set is a wrapper for a group of enemies to spawn over a period of time
public class EndlessSpawnBlockData {

	public string id;
	public int blockIndex;
	public int weight;					//How likley is it that this set spawn is chosen compared to another set
	public FixedPoint endDelayBase;		//How many seconds after all waves have spawned until the next set check
	public FixedPoint endDelayRand;		//How many seconds after all waves have spawned until the next set check
	public int minSTR;
	public int maxSTR;
	public int STRcap;
	public List<EndlessSpawnWaveData> spawnWaves;

	public EndlessSpawnBlockData() 
	{
		id = "";
		blockIndex = -1;
		weight = 1;
		endDelayBase = 0;
		endDelayRand = 0;
		minSTR = 0;
		maxSTR = 0;
		STRcap = 0;
		spawnWaves = new List<EndlessSpawnWaveData>();
	}

	/// <summary>
	/// Blocks built from a "parent" start as this copy, so the spawn waves must be copied one by
	/// one rather than sharing the list.
	/// </summary>
	public EndlessSpawnBlockData Copy() {
		
		EndlessSpawnBlockData data = new EndlessSpawnBlockData();
		data.id = id;
		data.blockIndex = blockIndex;
		data.weight = weight;
		data.endDelayBase = endDelayBase.Copy();
		data.endDelayRand = endDelayRand.Copy ();
		data.minSTR = minSTR;
		data.maxSTR = maxSTR;
		data.STRcap = STRcap;
		for(int i = 0; i < spawnWaves.Count; i++){
			data.spawnWaves.Add (spawnWaves [i].Copy ());
		}
		return data;
	}
}

//A spawn plan contains all the details needed to generate endless spawns
public class EndlessSpawnPointData
{
	public string name;				//How the plan is referenced
	public int baseSTR;				//How much STR is awarded by default when the endless spawn reaches the plan in day
	public int STRPerBlock;			//How much STR increases every time a set is completed
	public int STRPerBlockFloor;	//How much STR floor every time a set is completed
	public int STRPerBlockReduction;
	public int restStartBlock;
	public int restBlocksPerRest;	//How many sets are completed before a rest wave
	public FixedPoint restDuration;		//How many seconds a rest wave lasts for
	public int wormStartBlock;
	public int wormBlocksPerWorm;	//How many sets are completed before a worm wave
	public int wormBlocksPerWormRand;	//How many sets are completed before a worm wave
	public FixedPoint wormWaveDelay;
	public int wormLevel;			//What level/depth the worm waves arrive
	public int wormSuperWormMinSTR;	//How much STR needs to be needed for at least one superworm can spawn

	//All the blocks that have differing spawning probabilities
	public List<EndlessSpawnBlockData> spawnBlocks;

	public EndlessSpawnPointData() 
	{
		name = "";
		baseSTR = 0;
		STRPerBlock = 0;
		STRPerBlockFloor = 0;
		STRPerBlockReduction = 0;
		restStartBlock = 0;
		restBlocksPerRest = 0;
		restDuration = 0;
		wormStartBlock = 0;
		wormBlocksPerWorm = 0;
		wormBlocksPerWormRand = 0;
		wormWaveDelay = 0;
		wormLevel = 0;
		wormSuperWormMinSTR = 0;
		spawnBlocks = new List<EndlessSpawnBlockData>();
	}
}

//Container for all the endless info for a world, different points for multiple start directions
public class EndlessSpawnData
{

	public List<EndlessSpawnPointData> spawnPoints;		//Holds all the spawn data for the world

	/// <summary>
	/// Static, so it is loaded once by the first constructor call and reused by every later
	/// EndlessSpawnData, even if a different master file is passed in later.
	/// </summary>
	static Dictionary<string, EndlessSpawnBlockData> masterBlocks;	//Prototype set dictionary

	public EndlessSpawnData()
	{		
		spawnPoints = new List<EndlessSpawnPointData>();
	}

	public EndlessSpawnData(TextAsset xmlText, TextAsset spawnBlockMasterFile)
	{

		spawnPoints = new List<EndlessSpawnPointData>();

		// Either missing asset leaves spawnPoints empty rather than null, so callers get zero
		// spawn points instead of an exception.
		if (!xmlText)
		{
			Debug.Log("ERROR No endless spawn data found");
			return;
		}
		if (!spawnBlockMasterFile)
		{
			Debug.Log("ERROR No endless spawn block master file found");
			return;
		}

		// The master blocks must be loaded before any SpawnPoint is parsed, because
		// ParseSpawnBlock looks up "parent" names in them.
		if (masterBlocks == null)
		{
			LoadMasterSpawnBlocks(spawnBlockMasterFile);
		}
								
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(xmlText.text);
					
		XElement rootNode = XElement.Load(new XmlNodeReader(doc));
					
		IEnumerator<XElement> spawnElements = rootNode.Elements ("SpawnPoint").GetEnumerator ();
					
		while (spawnElements.MoveNext()) 
		{
							
			EndlessSpawnPointData spawnData = new EndlessSpawnPointData();
							
			XElement wavesNode = spawnElements.Current;
			// The name attribute is required; a SpawnPoint without it throws here. Every other
			// attribute is optional and keeps its constructor default.
			spawnData.name = wavesNode.Attribute ("name").Value;
							
			if (wavesNode.Attribute ("baseSTR") != null) {
				spawnData.baseSTR = int.Parse (wavesNode.Attribute ("baseSTR").Value);
			}
			if (wavesNode.Attribute ("STRPerBlock") != null) {
				spawnData.STRPerBlock = int.Parse (wavesNode.Attribute ("STRPerBlock").Value);
			}
			if (wavesNode.Attribute ("STRPerBlockFloor") != null) {
				spawnData.STRPerBlockFloor = int.Parse (wavesNode.Attribute ("STRPerBlockFloor").Value);
			}
			if (wavesNode.Attribute ("STRPerBlockReduction") != null) {
				spawnData.STRPerBlockReduction = int.Parse (wavesNode.Attribute ("STRPerBlockReduction").Value);
			}

			XElement restDataNode = wavesNode.Element ("RestData");
			if (restDataNode != null) {		
				if (restDataNode.Attribute ("startBlock") != null) {
					spawnData.restStartBlock = int.Parse (restDataNode.Attribute ("startBlock").Value);
				}
				if (restDataNode.Attribute ("blocksPerRest") != null) {
					spawnData.restBlocksPerRest = int.Parse (restDataNode.Attribute ("blocksPerRest").Value);
				}
				if (restDataNode.Attribute ("duration") != null) {
					// Float values are parsed with the invariant culture so "1.5" reads the same
					// on machines whose locale uses a comma. Integer values use the current
					// culture.
					spawnData.restDuration = float.Parse (restDataNode.Attribute ("duration").Value, CultureInfo.InvariantCulture.NumberFormat);
				}
			}

			XElement wormDataNode = wavesNode.Element ("WormData");
			if (wormDataNode != null) {		
				if (wormDataNode.Attribute ("startBlock") != null) {
					spawnData.wormStartBlock = int.Parse (wormDataNode.Attribute ("startBlock").Value);
				}
				if (wormDataNode.Attribute ("blocksPerWorm") != null) {
					spawnData.wormBlocksPerWorm = int.Parse (wormDataNode.Attribute ("blocksPerWorm").Value);
				}
				if (wormDataNode.Attribute ("blocksPerWormRand") != null) {
					spawnData.wormBlocksPerWormRand = int.Parse (wormDataNode.Attribute ("blocksPerWormRand").Value);
				}
				if (wormDataNode.Attribute ("waveDelay") != null) {
					spawnData.wormWaveDelay = float.Parse (wormDataNode.Attribute ("waveDelay").Value, CultureInfo.InvariantCulture.NumberFormat);
				}
				if (wormDataNode.Attribute ("wormLevel") != null) {
					spawnData.wormLevel = int.Parse (wormDataNode.Attribute ("wormLevel").Value);
				}
				if (wormDataNode.Attribute ("superWormMinSTR") != null) {
					spawnData.wormSuperWormMinSTR = int.Parse (wormDataNode.Attribute ("superWormMinSTR").Value);
				}
			}

			// blockIndex counts only the blocks within this spawn point, starting at 0, and
			// overwrites any index copied from a parent block.
			int blockIndex = 0;
			IEnumerator<XElement> blockNodeIterator = wavesNode.Elements ("SpawnBlock").GetEnumerator ();
			while (blockNodeIterator.MoveNext()) 
			{						
				EndlessSpawnBlockData block = ParseSpawnBlock(blockNodeIterator.Current, blockIndex);
				spawnData.spawnBlocks.Add (block);
				blockIndex++;
			}

			spawnPoints.Add (spawnData);
		}
	}

	/// <summary>
	/// Attributes on the node override the copied parent values one by one; attributes that are
	/// left out keep the parent's value, or the defaults when there is no parent.
	/// </summary>
	static EndlessSpawnBlockData ParseSpawnBlock(XElement spawnBlockNode, int index)
	{

		EndlessSpawnBlockData spawnBlock = new EndlessSpawnBlockData ();

		//Check if copying another set as their parent
		if (spawnBlockNode.Attribute ("parent") != null) {
			string parentName = spawnBlockNode.Attribute ("parent").Value;
			// An unknown parent is only logged, and the block is then built from defaults plus the
			// attributes given here.
			if (masterBlocks.ContainsKey (parentName)) {
				spawnBlock = masterBlocks [parentName].Copy ();
			} else {
				Debug.Log ("ERROR Invalid spawn block parent: " + parentName);
			}
		}

		//Check for spawn set attributes
		if (spawnBlockNode.Attribute ("id") != null) {
			spawnBlock.id = spawnBlockNode.Attribute ("id").Value;
		}
		spawnBlock.blockIndex = index;
		if (spawnBlockNode.Attribute ("weight") != null) {
			spawnBlock.weight = int.Parse (spawnBlockNode.Attribute ("weight").Value);
		}
		if (spawnBlockNode.Attribute ("endDelayBase") != null) {
			spawnBlock.endDelayBase = float.Parse (spawnBlockNode.Attribute ("endDelayBase").Value, CultureInfo.InvariantCulture.NumberFormat);
		}
		if (spawnBlockNode.Attribute ("endDelayRand") != null) {
			spawnBlock.endDelayRand = float.Parse (spawnBlockNode.Attribute ("endDelayRand").Value, CultureInfo.InvariantCulture.NumberFormat);
		}
		if (spawnBlockNode.Attribute ("minSTR") != null) {
			spawnBlock.minSTR = int.Parse (spawnBlockNode.Attribute ("minSTR").Value);
		}
		if (spawnBlockNode.Attribute ("maxSTR") != null) {
			spawnBlock.maxSTR = int.Parse (spawnBlockNode.Attribute ("maxSTR").Value);
		}
		if (spawnBlockNode.Attribute ("STRcap") != null) {
			spawnBlock.STRcap = int.Parse (spawnBlockNode.Attribute ("STRcap").Value);
		}

		//Create all the sets
		IEnumerator<XElement> spawnWaveNodeIterator = spawnBlockNode.Elements ("SpawnWave").GetEnumerator ();
		// Waves are appended after any waves copied from the parent, so a child block adds to the
		// parent's waves and never replaces them.
		while (spawnWaveNodeIterator.MoveNext()) {
			
			XElement spawnWaveNode = spawnWaveNodeIterator.Current;
			EndlessSpawnWaveData spawnWave = new EndlessSpawnWaveData ();
			
			if (spawnWaveNode.Attribute ("strWeight") != null) {
				spawnWave.strWeight = float.Parse (spawnWaveNode.Attribute ("strWeight").Value, CultureInfo.InvariantCulture.NumberFormat);
			}
			if (spawnWaveNode.Attribute ("waveDelayBase") != null) {
				spawnWave.waveDelayBase = float.Parse (spawnWaveNode.Attribute ("waveDelayBase").Value, CultureInfo.InvariantCulture.NumberFormat);
			}
			if (spawnWaveNode.Attribute ("waveDelayRand") != null) {
				spawnWave.waveDelayRand = float.Parse (spawnWaveNode.Attribute ("waveDelayRand").Value, CultureInfo.InvariantCulture.NumberFormat);
			}
			
			IEnumerator<XElement> includeSwarmNodeIterator = spawnWaveNode.Elements ("IncludeSwarm").GetEnumerator ();
			while (includeSwarmNodeIterator.MoveNext()) {
				
				XElement includeSwarmNode = includeSwarmNodeIterator.Current;
				EndlessIncludeSwarmData includeSwarm = new EndlessIncludeSwarmData ();
				// "value" is required on IncludeSwarm; without it this line throws.
				includeSwarm.id = includeSwarmNode.Attribute ("value").Value;
				if (includeSwarmNode.Attribute ("minSTR") != null) {
					includeSwarm.minSTR = int.Parse (includeSwarmNode.Attribute ("minSTR").Value);
				}
				if (includeSwarmNode.Attribute ("maxSTR") != null) {
					includeSwarm.maxSTR = int.Parse (includeSwarmNode.Attribute ("maxSTR").Value);
				}
				spawnWave.includeSwarms.Add (includeSwarm);	
			}			
			spawnBlock.spawnWaves.Add (spawnWave);			
		} //End of sets loop

		return spawnBlock;

	} //End of method

	static void LoadMasterSpawnBlocks(TextAsset spawnBlockMasterFile)
	{
		XmlDocument doc = new XmlDocument();
		doc.LoadXml(spawnBlockMasterFile.text);
		XElement rootNode = XElement.Load(new XmlNodeReader(doc));
		IEnumerator<XElement> blockNodeIterator = rootNode.Elements ("SpawnBlock").GetEnumerator ();
		masterBlocks = new Dictionary<string, EndlessSpawnBlockData> ();

		//Create a dictionary of all sets
		int blockIndex = 0;
		while (blockNodeIterator.MoveNext()) {						
			EndlessSpawnBlockData block = ParseSpawnBlock(blockNodeIterator.Current, blockIndex);
			// A duplicate id overwrites the earlier block, so the last one wins. Blocks with no id
			// are all stored under the empty key.
			masterBlocks[block.id] = block;
			blockIndex++;
		}
	}

} //End of class
