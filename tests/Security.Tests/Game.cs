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

	// Boots to the lobby (or restarts on a kept data folder), then closes the broadcast a new player is sent and
	// skips the tour, or closes the e-mail opt-in a returning player is asked, as taps would.
	public static Game lobby(string data = null, bool keepData = false)
	{
		Game game = new Game(data, keepData);
		game.toLobby();
		return game;
	}

	public void toLobby()
	{
		wait(10f);
		if (find<BroadcastPopup>() != null)
		{
			tap("BroadcastPopup.close");
			wait(2f);
		}
		if (find<Ftux>() != null)
		{
			tap("Ftux.onSkipClick");
			wait(2f);
		}
		if (find<OptInPopup>() != null)
		{
			tap("OptInPopup.handleCloseButtonClick");
			wait(2f);
		}
	}

	// A button's handler, called as the start's call command does.
	public static void tap(string target, params string[] args)
	{
		Program.call(target, args);
	}

	// The profile as a saved one would hold it (the keys of UserInfo's save).
	public static void profile(string json)
	{
		JsonUtility.FromJsonOverwrite(json, com.absolute.data.UserInfo.instance);
	}

	public static T find<T>() where T : UnityEngine.Object
	{
		return UnityEngine.Object.FindObjectOfType<T>();
	}

	// A serialized (inspector) field: the widgets as the player sees them.
	public static T field<T>(object owner, string name)
	{
		for (Type type = owner.GetType(); type != null; type = type.BaseType)
		{
			System.Reflection.FieldInfo info = type.GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic
				| System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.DeclaredOnly);
			if (info != null)
			{
				return (T)info.GetValue(owner);
			}
		}
		throw new MissingFieldException(owner.GetType().Name, name);
	}

	public static string text(object owner, string name)
	{
		return field<TMPro.TMP_Text>(owner, name).text;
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
