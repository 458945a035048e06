using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

// What the host-driven test classes share: a temporary folder per test, the runs of the game made in it, and their clean-up.
public abstract class HostTests : IDisposable
{
	protected readonly string m_dir = Path.Combine(Path.GetTempPath(), "HostTests", Guid.NewGuid().ToString("N"));
	protected readonly List<HostRunner> m_runs = new List<HostRunner>();

	public virtual void Dispose()
	{
		m_runs.ForEach(r => r.Dispose());
		Engine.Reset();
		if (Directory.Exists(m_dir))
		{
			Directory.Delete(m_dir, true);
		}
	}

	// A new run of the game three seconds after the first scene; earlier runs stop listening to the log.
	protected HostRunner Boot(string data, string runMode, bool debug, string resources = null, string platform = null)
	{
		m_runs.ForEach(r => r.Dispose());
		HostRunner run = new HostRunner(data, null, runMode, debug, resources, false, platform);
		m_runs.Add(run);
		run.Start();
		run.Run("wait 3");
		return run;
	}

	// A level from the debug level list, the debug menus closed again.
	protected static void Play(HostRunner game, string id)
	{
		game.Run("key DebugMenu");
		game.Run("click LevelSelectList/ContentPanel/ListButton(Clone)[" + GameSystem.Get().m_levelList.FindIndex(l => l.m_id == id) + "]");
		game.Run("wait 2");
		game.Run("key DebugMenu");
		Assert.Equal(id, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
	}

	protected void NoErrors() => Assert.All(m_runs, r => Assert.Empty(r.Errors));
}
