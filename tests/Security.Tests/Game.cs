// Boots the game as the start does, in a temporary data folder, one test at a time (the engine is a singleton).
using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class Game : IDisposable
{
	public readonly string data;
	private readonly bool _keepData;
	private readonly Server.GameServer _server;

	// A new data folder, or the given one; keepData leaves it for the next Game (a restart).
	public Game(string data_ = null, bool keepData = false)
	{
		data = data_ ?? Path.Combine(Path.GetTempPath(), "security-test-" + Guid.NewGuid().ToString("N"));
		_keepData = keepData;
		System.Net.Sockets.TcpListener free = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
		free.Start();
		int port = ((System.Net.IPEndPoint)free.LocalEndpoint).Port;
		free.Stop();
		_server = Program.boot(data, port);
	}

	// No server answering from now on.
	public void stopServer()
	{
		_server.stop();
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
		if (!_keepData)
		{
			try { Directory.Delete(data, true); } catch (IOException) { }
		}
	}
}
