/*
 * Edits and runs balance tests, which are save files kept under the balance test directory.
 * Picking a test and a night chooses a saved state. The buttons can load, overwrite, save as new,
 * delete, record ability casts for a night, copy recorded casts from one test to another, or run
 * the simulations. A run loads the BalanceTest level and builds one column name per night. For
 * each night it loads the matching state and plays it at twice normal speed until day returns. It
 * then sums per-structure damage, cost and hit counts into BalanceTestData rows and writes them to
 * a numbered results file.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Collections.Generic;
using ProtoClasses;

public class BalanceTestEditorPanel : UIControl
{
	public override void OnControlShow()
	{
		// The list is rebuilt each time the panel is shown, so files added or removed on disk
		// since the last showing appear.
		PopulateTestList();
	}

	/// <summary>
	/// Returns an empty list when the directory does not exist, and every file of any extension
	/// otherwise.
	/// </summary>
	public List<string> GetTestList()
	{
		List<string> testList=new List<string>();
		DirectoryInfo info=new DirectoryInfo(GameConstants.C_BALANCE_TEST_DIR);
		if(info.Exists)
		{
			// Names are kept relative to the test directory, so a test found in a subfolder is later
			// looked up in that subfolder.
			FileInfo[] fileInfo=info.GetFiles("*",SearchOption.AllDirectories);
			for(int i=0;i<fileInfo.Length;i++)
				testList.Add(Path.GetRelativePath(info.FullName,fileInfo[i].FullName));
		}
		return testList;
	}

	public void PopulateTestList()
	{
		m_testList.PopulateList(GetTestList());
	}

	/// <summary>
	/// The save holds the active level ID and exactly one game state, the current one. Overwriting
	/// a test with it therefore drops any night states that ProgramAbils or CopyAbils added to that
	/// file.
	/// </summary>
	public SaveGameProto CreateSave()
	{
		SaveGameProto save=new SaveGameProto
		{
			m_levelName=GameSystem.Get().m_activeLevelID,
			m_gameStates = {GameSystem.Get().CreateGameState() },
		};
		return save;
	}

	/// <summary>
	/// In copy mode the clicked test is the source and the already selected test is the
	/// destination. The selection does not change, and the mode ends after one copy. Otherwise the
	/// clicked test becomes the selection and the night slider restarts at night 1.
	/// </summary>
	public void TestSelected(string testName)
	{
		if(m_copyAbilsMode)
		{
			SaveGameProto copySource=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,testName,false,false);
			SaveGameProto copyDest=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,m_selectedTest,false,false);
			CopyAbils(copySource,copyDest,m_selectedTest);
			m_copyAbilsMode=false;
			m_copyAbilsPromptLabel.SetVisible(false);
			return;
		}
		m_selectedTest=testName;
		m_testNameLabel.SetText(testName);
		// The slider range comes from the currently loaded level's day count, not from the save
		// file.
		m_nightIndexSlider.SetMaxValue(Level.Get().m_dayCount);
		m_nightIndexSlider.SetCurrentValue(1);
		NightIndexSliderValueChanged();
	}

	public void ClearMapButtonClicked()
	{
		UnitSystem.Get().ResetSystem();
	}

	public void LoadTestButtonClicked()
	{
		// An empty name means no test is selected. Each button that acts on the selection returns
		// early in that case.
		if(m_selectedTest=="")
			return;
		SaveGameProto save=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,m_selectedTest,false,false);
		GameSystem.Get().LoadState(save,0,false);
	}

	public void SaveSelectedTestButtonClicked()
	{
		if(m_selectedTest=="")
			return;
		// Replaces the selected file with a snapshot of the current game.
		ProtoIO.SaveObjectToFile(CreateSave(),GameConstants.C_BALANCE_TEST_DIR,m_selectedTest,false,false);
	}

	public void SaveTestAsNewButtonClicked()
	{
		string toSaveFileName=m_newTestNameEditBox.GetText();
		if(toSaveFileName=="")
			return;

		ProtoIO.SaveObjectToFile(CreateSave(),GameConstants.C_BALANCE_TEST_DIR,toSaveFileName,false,false);
		PopulateTestList();
		// Selects the new file so that the following button presses act on it.
		TestSelected(toSaveFileName);
	}

	public void DeleteTestButtonClicked()
	{
		if(m_selectedTest=="")
			return;
		// The path is a plain concatenation, so it relies on C_BALANCE_TEST_DIR ending with a
		// directory separator.
		System.IO.File.Delete(GameConstants.C_BALANCE_TEST_DIR+m_selectedTest);
		PopulateTestList();
		// Clears the selection, so selection-based buttons do nothing until another test is
		// picked.
		TestSelected("");
	}

	public void RunTestsButtonClicked()
	{
		StartCoroutine(RunTests());
	}

	public void RunSelectedButtonClicked()
	{
		if(m_selectedTest=="")
			return;
		StartCoroutine(RunSpecificTest(m_selectedTest,m_selectedNightIndex));
	}

	/// <summary>
	/// Re-reads the file on every slider change to check whether a night state with recorded casts
	/// exists. For example, night 3 with no such state shows "Night 3 (no abil data)".
	/// </summary>
	public void NightIndexSliderValueChanged()
	{
		if(m_selectedTest=="")
			return;
		m_selectedNightIndex=m_nightIndexSlider.GetCurrentValue();
		string indicatorText="Night "+m_selectedNightIndex;
		SaveGameProto save=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,m_selectedTest,false,false);
		// The false argument asks for a night state rather than a day state, matching the isDay
		// flag that CopyAbils passes. The call returns -1 when there is no such state.
		int stateIndex=Util.StateIndexForSpecificState(save,m_selectedNightIndex,false);
		if(stateIndex==-1 || save.m_gameStates[stateIndex].m_abilitiesCast.Count==0)
			indicatorText+=" (no abil data)";
		m_nightIndicatorLabel.SetText(indicatorText);
	}

	public void ProgramAbilsButtonClicked()
	{
		if(m_selectedTest=="")
			return;
		StartCoroutine(ProgramAbils());
	}

	public void CopyAbilsButtonClicked()
	{
		if(m_selectedTest=="")
			return;
		// Copy mode waits for the next list click, which names the source test.
		m_copyAbilsMode=true;
		m_copyAbilsPromptLabel.SetVisible(true);
	}

	/// <summary>
	/// Plays the selected night so that casts can be recorded into the test. It uses the stored
	/// night state if one exists; otherwise it derives the night from the save through
	/// LoadStateAndSetDay. The same save instance is handed to GameSystem and later written back to
	/// disk. Anything GameSystem records into it while the night plays therefore ends up in the
	/// file.
	/// </summary>
	public IEnumerator ProgramAbils()
	{
		GameSystem gameSys=GameSystem.Get();
		// Moves the panel out of the way while the game runs; it returns to (0,0) at the end.
		SetAnchoredPosition(new Vector2(0,2000));
		string saveString=m_selectedTest;
		SaveGameProto save=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,saveString,false,false);
		int stateIndex=Util.StateIndexForSpecificState(save,m_selectedNightIndex,false);
		if(stateIndex>-1)
		{
			gameSys.LoadState(save,stateIndex,false);
		}
		else
		{
			gameSys.LoadStateAndSetDay(save,false,0,m_selectedNightIndex,false,true);
		}
		// Real-time wait, so it is unaffected by Time.timeScale. It gives the load time to finish
		// before the save is changed.
		yield return new WaitForSecondsRealtime(C_LOAD_DELAY);
		if(stateIndex>-1)
			save.m_gameStates.RemoveAt(stateIndex);
		gameSys.SetSaveGame(save);
		gameSys.SaveState();
		// Polls every 1/16 s of real time until the night ends.
		while(!GameSystem.Get().m_isDay)
		{
			yield return new WaitForSecondsRealtime(0.0625f);
		}
		ProtoIO.SaveObjectToFile(save,GameConstants.C_BALANCE_TEST_DIR,m_selectedTest,false,false);
		SetAnchoredPosition(new Vector2(0,0));
	}

	/// <summary>
	/// Runs one test for one night and writes the results as file number 1, the same file the first
	/// pass of RunTests writes.
	/// </summary>
	public IEnumerator RunSpecificTest(string test,int night)
	{
		GameSystem gameSys=GameSystem.Get();
		gameSys.m_runningBalanceTest=true;
		SetAnchoredPosition(new Vector2(0,2000));
		// The BalanceTest level's day count and spawn points define the night columns of the
		// results.
		gameSys.LoadLevel("BalanceTest",false,true);
		yield return new WaitForSecondsRealtime(C_LOAD_DELAY);
		m_creepNames.Clear();
		//Make creepName list to index test data
		for(int day=0;day<Level.Get().m_dayCount;day++)
			m_creepNames.Add(Level.Get().m_spawnPoints[0].m_spawnNights[day].m_waves[0].m_swarmPattern);
		m_balanceTestData=new List<BalanceTestData>();
		BalanceTestData testData=new BalanceTestData();
		testData.m_testName=test;
		SaveGameProto save=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,test,false,false);
		int stateIndex=Util.StateIndexForSpecificState(save,night,false);
		// Uses the stored night state when present; otherwise it derives that night from the save.
		if(stateIndex>-1)
			gameSys.LoadState(save,stateIndex,true);
		else
			gameSys.LoadStateAndSetDay(save,true,0,night,false,true);
		yield return new WaitForSecondsRealtime(C_LOAD_DELAY);
		//Remove the cake chunks
		List<CakeChunkUnit> cake=UnitSystem.Get().m_activeCakeChunks;
		for(int c=0;c<cake.Count;c++)
			cake[c].Remove(false);
		// Speeds the simulation up; the real-time waits keep polling at the same real intervals.
		Time.timeScale=C_TEST_SPEED;
		while(!gameSys.m_isDay)
		{
			yield return new WaitForSecondsRealtime(0.0625f);
		}
		// Restores normal speed before the stats are tallied.
		Time.timeScale=1;
		int normalDamage=0;
		int abilDamage=0;
		int totalDamage=0;
		int normalDamagePerGold=0;
		int abilDamagePerGold=0;
		float abilDamagePerGoldPerSecond=0;
		int perCastAbilDamage=0;
		int totalDamagePerGold=0;
		int totalDamagePerWorkerSpent=0;
		int normalHits=0;
		int abilHits=0;
		int totalHits=0;
		float numVolleys=0;
		float averageTargetsHit=0;
		foreach(StructureUnit unit in UnitSystem.Get().m_activeStructureUnits)
		{
			// Only structures that dealt damage and cost gold are counted. Every structure still
			// has its debug data reset below.
			if(unit.m_damageDealt>0 && unit.m_buildCost.gold>0)
			{
				// Cost example: a 100-gold tower on a mount with a 20-gold wall and one 30-gold
				// upgrade gives totalCost 150.
				int totalCost=unit.m_buildCost.gold;
				int totalWorkerCost=unit.m_buildCost.workers;
				if(unit.m_placementMode==PlacementMode.onTowerMount)
				{
					totalCost+=UnitSystem.Get().m_wallUnit.m_buildCost.gold;
					totalWorkerCost+=UnitSystem.Get().m_wallUnit.m_buildCost.workers;
				}
				for(int u=0;u<unit.m_upgrades.Count;u++)
				{
					totalCost+=unit.m_upgrades[u].m_cost.gold;
					totalWorkerCost+=unit.m_upgrades[u].m_cost.workers;
				}
				normalDamage+=unit.m_damageDealt-unit.m_abilDamageDealt;
				totalDamage+=unit.m_damageDealt;
				// Integer division per structure, truncated before summing. With 1000 damage, of
				// which 400 came from the ability, and a cost of 150: normal per gold is 600/150=4
				// and total per gold is 1000/150=6.
				normalDamagePerGold+=(unit.m_damageDealt-unit.m_abilDamageDealt)/totalCost;
				totalDamagePerGold+=unit.m_damageDealt/totalCost;
				// A tower that uses no workers adds nothing per worker.
				if(totalWorkerCost>0)
					totalDamagePerWorkerSpent+=unit.m_damageDealt/totalWorkerCost;
				normalHits+=unit.m_totalTargetsHit-unit.m_abilTargetsHit;
				totalHits+=unit.m_totalTargetsHit;
				numVolleys+=unit.m_timesFired;
				if(unit.m_abil)
				{
					abilDamage+=unit.m_abilDamageDealt;
					abilDamagePerGold+=unit.m_abilDamageDealt/totalCost;

					// Cast cycle length is the cooldown loop count times the fixed step, plus the
					// activation duration.
					FixedPoint castDuration=(FixedPoint)unit.m_abil.GetCurrentCooldownLoops()*GameConstants.C_FIXED_TIME_STEP+unit.m_abil.m_activationDuration;// Only makes sence if the number of tower of the same kind is one
					abilDamagePerGoldPerSecond+=unit.m_abilDamageDealt/(float)((FixedPoint)totalCost*castDuration);

					// Skips the per-cast average for abilities never used, which avoids dividing
					// by zero.
					if(unit.m_abil.m_useCount>0)
						perCastAbilDamage+=unit.m_abilDamageDealt/unit.m_abil.m_useCount;
					abilHits+=unit.m_abilTargetsHit;
				}
			}
			// Zeroes the counters so that the next measured night starts fresh.
			unit.ResetDebugData();
		}

		// Average is total hits over volleys. For example, 30 hits over 12 volleys gives 2.5; with
		// no volleys it stays 0.
		if(numVolleys>0)
			averageTargetsHit=(float)totalHits/numVolleys;
		testData.m_normalDamage.Add(normalDamage);
		testData.m_abilDamage.Add(abilDamage);
		testData.m_totalDamage.Add(totalDamage);
		testData.m_normalDamagePerGold.Add(normalDamagePerGold);
		testData.m_abilDamagePerGold.Add(abilDamagePerGold);
		testData.m_abilDamagePerCast.Add(perCastAbilDamage);
		testData.m_totalDamagePerGold.Add(totalDamagePerGold);
		testData.m_totalDamagePerWorkerSpent.Add(totalDamagePerWorkerSpent);
		testData.m_normalHits.Add(normalHits);
		testData.m_abilHits.Add(abilHits);
		testData.m_totalHits.Add(Mathf.FloorToInt(totalHits));
		testData.m_averageTargetsHitPerVolley.Add(averageTargetsHit);
		m_balanceTestData.Add(testData);
		OutputTestResults(1);
		SetAnchoredPosition(new Vector2(0,0));
		Time.timeScale=1;
		gameSys.m_runningBalanceTest=false;
	}

	public IEnumerator RunTests()
	{
		GameSystem gameSys=GameSystem.Get();
		gameSys.m_runningBalanceTest=true;
		// Any parsed value below 1 becomes 1, so at least one pass runs.
		int testCount=Mathf.Max(1,Util.IntParseFast(m_testCountEditBox.GetText()));
		SetAnchoredPosition(new Vector2(0,2000));
		gameSys.LoadLevel("BalanceTest",false,true);
		yield return new WaitForSecondsRealtime(C_LOAD_DELAY);
		m_creepNames.Clear();
		//Make creepName list to index test data
		for(int day=0;day<Level.Get().m_dayCount;day++)
		{
			m_creepNames.Add(Level.Get().m_spawnPoints[0].m_spawnNights[day].m_waves[0].m_swarmPattern);
		}

		int itTestNum=1;
		// Each pass reruns every test and writes its own file numbered by the pass.
		// m_balanceTestData is recreated per pass, so files do not accumulate earlier rows.
		while(itTestNum<=testCount)
		{
			m_balanceTestData=new List<BalanceTestData>();
			// The directory is re-read on every pass.
			List<string> testNames=GetTestList();
			foreach(string test in testNames)
			{
				BalanceTestData testData=new BalanceTestData();
				testData.m_testName=test;
				SaveGameProto save=ProtoIO.LoadObjectFromFile<SaveGameProto>(GameConstants.C_BALANCE_TEST_DIR,test,false,false);
				// Nights 1 to dayCount each add one value per stat. The row's n-th value then
				// lines up with the n-th creep name column.
				for(int itDay=1;itDay<=Level.Get().m_dayCount;itDay++)
				{
					int stateIndex=Util.StateIndexForSpecificState(save,itDay,false);
					if(stateIndex>-1)
						gameSys.LoadState(save,stateIndex,true);
					else
						gameSys.LoadStateAndSetDay(save,true,0,itDay,false,true);
					yield return new WaitForSecondsRealtime(C_LOAD_DELAY);
					//Remove the cake chunks
					List<CakeChunkUnit> cake=UnitSystem.Get().m_activeCakeChunks;
					for(int c=0;c<cake.Count;c++)
						cake[c].Remove(false);
					Time.timeScale=C_TEST_SPEED;
					while(!gameSys.m_isDay)
					{
						yield return new WaitForSecondsRealtime(0.0625f);
					}
					Time.timeScale=1;
					int normalDamage=0;
					int abilDamage=0;
					int totalDamage=0;
					int normalDamagePerGold=0;
					int abilDamagePerGold=0;
					float abilDamagePerGoldPerSecond=0;
					int perCastAbilDamage=0;
					int totalDamagePerGold=0;
					int totalDamagePerWorkerSpent=0;
					int normalHits=0;
					int abilHits=0;
					int totalHits=0;
					float numVolleys=0;
					float averageTargetsHit=0;
					// Same tally as in RunSpecificTest, producing one entry per night.
					foreach(StructureUnit unit in UnitSystem.Get().m_activeStructureUnits)
					{
						if(unit.m_damageDealt>0 && unit.m_buildCost.gold>0)
						{
							int totalCost=unit.m_buildCost.gold;
							int totalWorkerCost=unit.m_buildCost.workers;
							if(unit.m_placementMode==PlacementMode.onTowerMount)
							{
								totalCost+=UnitSystem.Get().m_wallUnit.m_buildCost.gold;
								totalWorkerCost+=UnitSystem.Get().m_wallUnit.m_buildCost.workers;
							}
							for(int u=0;u<unit.m_upgrades.Count;u++)
							{
								totalCost+=unit.m_upgrades[u].m_cost.gold;
								totalWorkerCost+=unit.m_upgrades[u].m_cost.workers;
							}
							normalDamage+=unit.m_damageDealt-unit.m_abilDamageDealt;
							totalDamage+=unit.m_damageDealt;
							normalDamagePerGold+=(unit.m_damageDealt-unit.m_abilDamageDealt)/totalCost;
							totalDamagePerGold+=unit.m_damageDealt/totalCost;
							if(totalWorkerCost>0)
								totalDamagePerWorkerSpent+=unit.m_damageDealt/totalWorkerCost;
							normalHits+=unit.m_totalTargetsHit-unit.m_abilTargetsHit;
							totalHits+=unit.m_totalTargetsHit;
							numVolleys+=unit.m_timesFired;
							if(unit.m_abil)
							{
								abilDamage+=unit.m_abilDamageDealt;
								abilDamagePerGold+=unit.m_abilDamageDealt/totalCost;
								FixedPoint castDuration=(FixedPoint)unit.m_abil.GetCurrentCooldownLoops()*GameConstants.C_FIXED_TIME_STEP+unit.m_abil.m_activationDuration;
								abilDamagePerGoldPerSecond+=unit.m_abilDamageDealt/(float)((FixedPoint)totalCost*castDuration);
								if(unit.m_abil.m_useCount>0)
									perCastAbilDamage+=unit.m_abilDamageDealt/unit.m_abil.m_useCount;
								abilHits+=unit.m_abilTargetsHit;
							}
						}
						// Reset here keeps one night's damage from carrying into the next night's
						// figures.
						unit.ResetDebugData();
					}
					if(numVolleys>0)
						averageTargetsHit=(float)totalHits/numVolleys;
					testData.m_normalDamage.Add(normalDamage);
					testData.m_abilDamage.Add(abilDamage);
					testData.m_totalDamage.Add(totalDamage);
					testData.m_normalDamagePerGold.Add(normalDamagePerGold);
					testData.m_abilDamagePerGold.Add(abilDamagePerGold);
					testData.m_abilDamagePerCast.Add(perCastAbilDamage);
					testData.m_totalDamagePerGold.Add(totalDamagePerGold);
					testData.m_totalDamagePerWorkerSpent.Add(totalDamagePerWorkerSpent);
					testData.m_normalHits.Add(normalHits);
					testData.m_abilHits.Add(abilHits);
					testData.m_totalHits.Add(Mathf.FloorToInt(totalHits));
					testData.m_averageTargetsHitPerVolley.Add(averageTargetsHit);
				}
				m_balanceTestData.Add(testData);
			}
			// The file for this pass is written before the next pass starts.
			OutputTestResults(itTestNum);
			itTestNum++;
		}
		SetAnchoredPosition(new Vector2(0,0));
		Time.timeScale=1;
		gameSys.m_runningBalanceTest=false;
	}

	/// <summary>
	/// Index v selects both the heading and the case in OutputTestResults, so the order here must
	/// match the switch cases.
	/// </summary>
	private static string[] m_outputVariableNames={"Normal Damage","Ability Damage","Total Damage","Normal Damage Per Gold","Ability Damage Per Gold","Total Damage Per Worker Spent","Ability Damage Per Cast",
												"Total Damage Per Gold","Normal Hits","Ability Hits","Total Hits","Average Targets Hit Per Volley"};
	/// <summary>
	/// For each stat it writes a heading, a header row of "Test Name" plus creep names, and one
	/// comma-separated row per test. File.CreateText overwrites an existing file of the same
	/// number.
	/// </summary>
	private void OutputTestResults(int testNum)
	{
		StreamWriter writer=File.CreateText(GameConstants.C_BALANCE_TEST_OUTPUT_FILE+testNum+GameConstants.C_BALANCE_TEST_OUTPUT_EXT);
		for(int v=0;v<m_outputVariableNames.Length;v++)
		{
			writer.WriteLine(m_outputVariableNames[v]);
			string line="Test Name";
			for(int a=0;a<m_creepNames.Count;a++)
				line+=","+m_creepNames[a];
			writer.WriteLine(line);
			for(int d=0;d<m_balanceTestData.Count;d++)
			{
				string name=m_balanceTestData[d].m_testName;
				switch (v)
				{
					case 0:
							for(int num=0;num<m_balanceTestData[d].m_normalDamage.Count;num++)
								name+=","+m_balanceTestData[d].m_normalDamage[num];
							break;
					case 1:							
							for(int num=0;num<m_balanceTestData[d].m_abilDamage.Count;num++)
								name+=","+m_balanceTestData[d].m_abilDamage[num];
							break;
					case 2:
							for(int num=0;num<m_balanceTestData[d].m_totalDamage.Count;num++)
								name+=","+m_balanceTestData[d].m_totalDamage[num];
							break;
					case 3:
							for(int num=0;num<m_balanceTestData[d].m_normalDamagePerGold.Count;num++)
								name+=","+Mathf.FloorToInt(m_balanceTestData[d].m_normalDamagePerGold[num]);
							break;
					case 4:
							for(int num=0;num<m_balanceTestData[d].m_abilDamagePerGold.Count;num++)
								name+=","+m_balanceTestData[d].m_abilDamagePerGold[num];
							break;
					case 5:
							for(int num=0;num<m_balanceTestData[d].m_totalDamagePerWorkerSpent.Count;num++)
								name+=","+Mathf.FloorToInt(m_balanceTestData[d].m_totalDamagePerWorkerSpent[num]);
							break;
					case 6:
							for(int num=0;num<m_balanceTestData[d].m_abilDamagePerCast.Count;num++)
								name+=","+m_balanceTestData[d].m_abilDamagePerCast[num];
							break;
					case 7:
							for(int num=0;num<m_balanceTestData[d].m_totalDamagePerGold.Count;num++)
								name+=","+Mathf.FloorToInt(m_balanceTestData[d].m_totalDamagePerGold[num]);
							break;
					case 8:
							for(int num=0;num<m_balanceTestData[d].m_normalHits.Count;num++)
								name+=","+m_balanceTestData[d].m_normalHits[num];
							break;
					case 9:
							for(int num=0;num<m_balanceTestData[d].m_abilHits.Count;num++)
								name+=","+m_balanceTestData[d].m_abilHits[num];
							break;
					case 10:
							for(int num=0;num<m_balanceTestData[d].m_totalHits.Count;num++)
								name+=","+m_balanceTestData[d].m_totalHits[num];
							break;
					case 11:
							for(int num=0;num<m_balanceTestData[d].m_averageTargetsHitPerVolley.Count;num++)
								name+=","+m_balanceTestData[d].m_averageTargetsHitPerVolley[num];
							break;
				}
				writer.WriteLine(name);
			}
			// WriteLine adds its own line break after the "\n", leaving a blank line between stat
			// blocks.
			writer.WriteLine("\n");
		}
		writer.Close();
	}

	/// <summary>
	/// Copies the cast lists of every source night state that has casts. Each list goes into the
	/// destination's state for the same night. If the destination has no such state, one is built
	/// from a copy of its day-1 state with the night flag and day number set. With no day-1 state
	/// it prints an error and returns before saving, so the destination file stays unchanged.
	/// </summary>
	private void CopyAbils(SaveGameProto source,SaveGameProto destination,string destinationTestName)
	{
		for(int g=0;g<source.m_gameStates.Count;g++)
		{
			bool isDay=source.m_gameStates[g].m_isDay;
			int day=source.m_gameStates[g].m_currentDay;
			if(!isDay && source.m_gameStates[g].m_abilitiesCast.Count>0)
			{
				int stateIndex=Util.StateIndexForSpecificState(destination,day,isDay);
				if(stateIndex==-1)
				{
					// Looks up the state for day 1 with isDay true, which serves as the template
					// for missing nights.
					int baseIndex=Util.StateIndexForSpecificState(destination,1,true);
					if(baseIndex==-1)
					{
						print("ERROR No first day index found in destination save during abil copy.");
						return;
					}
					GameStateProto toAdd=destination.m_gameStates[baseIndex].Copy();
					toAdd.m_isDay=isDay;
					toAdd.m_currentDay=day;
					// Assigns the source's list object rather than a copy. The source save is not
					// used again after this.
					toAdd.m_abilitiesCast=source.m_gameStates[g].m_abilitiesCast;
					destination.m_gameStates.Add(toAdd);
				}
				else
				{
					destination.m_gameStates[stateIndex].m_abilitiesCast=source.m_gameStates[g].m_abilitiesCast;
				}
			}
		}
		ProtoIO.SaveObjectToFile(destination,GameConstants.C_BALANCE_TEST_DIR,destinationTestName,false,false);
	}

	public UIList m_testList;
	public UILabel m_testNameLabel;
	public UIEditBox m_newTestNameEditBox;
	public UIEditBox m_testCountEditBox;
	public UISlider m_nightIndexSlider;
	public UILabel m_nightIndicatorLabel;
	public UILabel m_copyAbilsPromptLabel;

	/// <summary>
	/// Empty means no test is selected.
	/// </summary>
	private string m_selectedTest="";
	/// <summary>
	/// Night number starting at 1, within the slider's 1 to dayCount range.
	/// </summary>
	private int m_selectedNightIndex=1;
	/// <summary>
	/// Time.timeScale used while a night is simulated.
	/// </summary>
	private const float C_TEST_SPEED=2;
	/// <summary>
	/// Seconds of real time waited after each load.
	/// </summary>
	private const float C_LOAD_DELAY=0.5f;
	/// <summary>
	/// One column name per night, filled when a run starts and read by OutputTestResults.
	/// </summary>
	private List<string> m_creepNames=new List<string>();
	private List<BalanceTestData> m_balanceTestData=new List<BalanceTestData>();
	/// <summary>
	/// True between the copy button press and the next list click.
	/// </summary>
	private bool m_copyAbilsMode=false;
}
