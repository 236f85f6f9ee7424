// Boots the game as the start does, in a temporary data folder, one test at a time (the engine is a singleton).
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game : IDisposable
{
	public readonly string data = Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid().ToString("N"));
	private readonly Server.GameServer _server;

	public Game()
	{
		_server = Program.boot(data);
	}

	public void wait(float seconds)
	{
		Program.wait(seconds);
	}

	public void Dispose()
	{
		EngineLoop.Quit();
		EngineLoop.Reset();
		_server.stop();
		try { Directory.Delete(data, true); } catch (IOException) { }
	}
}
