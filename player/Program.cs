// The start: does the Unity player's part headless. Builds the scenes, runs frames on a fixed
// step of game time, and reads the player's input from standard input, one command a line:
//   wait SECONDS | call Type.method [args] | show Type | quit
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

public class Program
{
	public const float STEP = 0.02f;

	public static int Main(string[] args)
	{
		string data = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".security-bingo");
		for (int i = 0; i < args.Length - 1; i++)
		{
			if (args[i] == "--data")
			{
				data = Path.GetFullPath(args[i + 1]);
			}
		}
		Server.GameServer server = boot(data);
		string line;
		while (!EngineLoop.quitRequested && (line = Console.ReadLine()) != null)
		{
			run(line);
		}
		EngineLoop.Quit();
		server.stop();
		return 0;
	}

	// Starts the server stand-in on the port the game's setting names, and the Login scene.
	// A test gives its own port; the game's setting is then pointed at it.
	public static Server.GameServer boot(string data, int port = 0)
	{
		Directory.CreateDirectory(data);
		Application.persistentDataPath = data;
		Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
		EngineLoop.Reset();
		Server.GameServer server = Server.GameServer.start(port == 0 ? serverPort() : port, Path.Combine(data, "server"));
		Scenes.register();
		EngineLoop.LoadScene("Login");
		if (port != 0)
		{
			JsonUtility.FromJsonOverwrite("{\"_baseUrl\":\"" + server.url + "\"}", AbsoluteWebServices.instance);
		}
		return server;
	}

	// The port of the server URL that AbsoluteWebServices' setting (its data file) names.
	public static int serverPort()
	{
		string setting = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", "AbsoluteWebServices.json"));
		return new Uri(System.Text.RegularExpressions.Regex.Match(setting, "http://[^\"]+").Value).Port;
	}

	public static void wait(float seconds)
	{
		for (float time = 0f; time < seconds - STEP / 2 && !EngineLoop.quitRequested; time += STEP)
		{
			EngineLoop.Frame(STEP);
			while (EngineLoop.busy)
			{
				System.Threading.Thread.Sleep(1);
				EngineLoop.Frame(0f);
			}
		}
	}

	public static void run(string line)
	{
		string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0 || words[0].StartsWith("#"))
		{
			return;
		}
		try
		{
			switch (words[0])
			{
				case "wait":
					wait(float.Parse(words[1], System.Globalization.CultureInfo.InvariantCulture));
					break;
				case "call":
					object result = call(words[1], words.Skip(2).ToArray());
					if (result != null)
					{
						Console.WriteLine("> " + result);
					}
					break;
				case "show":
					Console.WriteLine(JsonUtility.ToJson(find(findType(words[1])), true));
					break;
				case "quit":
					Application.Quit();
					break;
				default:
					Console.WriteLine("unknown command: " + words[0]);
					break;
			}
		}
		catch (Exception e)
		{
			Exception inner = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
			Console.WriteLine("error: " + inner);
		}
	}

	// Calls a public method of the live component of that type (or its static instance), as a tapped button would.
	public static object call(string target, string[] args)
	{
		int dot = target.LastIndexOf('.');
		string[] typeAndIndex = target.Substring(0, dot).Split('#');
		Type type = findType(typeAndIndex[0]);
		string name = target.Substring(dot + 1);
		MethodInfo method = type.GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.Static | BindingFlags.FlattenHierarchy)
			.Where(m => m.Name == name && m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length)
			.OrderBy(m => m.GetParameters().Length).FirstOrDefault();
		if (method == null)
		{
			throw new MissingMethodException(type.Name, name);
		}
		// Only the store answers a purchase: no command reaches its listener, nor the spin the game unlocks once paid.
		if (typeof(UnityEngine.Purchasing.IStoreListener).IsAssignableFrom(type) || method == typeof(DailySpinWheel).GetMethod(nameof(DailySpinWheel.premiumUnlock)))
		{
			throw new MethodAccessException(type.Name + "." + name + " is the store's to call");
		}
		ParameterInfo[] parameters = method.GetParameters();
		object[] values = new object[parameters.Length];
		for (int i = 0; i < parameters.Length; i++)
		{
			values[i] = i < args.Length ? convert(args[i], parameters[i].ParameterType) : parameters[i].DefaultValue;
		}
		return method.Invoke(method.IsStatic ? null : find(type, typeAndIndex.Length > 1 ? int.Parse(typeAndIndex[1]) : 0), values);
	}

	private static object convert(string value, Type type)
	{
		if (type.IsEnum)
		{
			return Enum.Parse(type, value, true);
		}
		if (value == "null")
		{
			return null;
		}
		if (type == typeof(LocationContext))
		{
			return ((LocationContext.Location)Enum.Parse(typeof(LocationContext.Location), value, true)).getContext();
		}
		return Convert.ChangeType(value, type, System.Globalization.CultureInfo.InvariantCulture);
	}

	public static Type findType(string name)
	{
		Type type = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.GetName().Name == "Security" || a.GetName().Name == "Stubs")
			.SelectMany(a => a.GetTypes()).FirstOrDefault(t => t.Name == name || t.FullName == name);
		if (type == null)
		{
			throw new TypeLoadException("no type " + name);
		}
		return type;
	}

	// The live component of that type (the index-th one, in the order made), else its static instance.
	public static object find(Type type, int index = 0)
	{
		object live = EngineLoop.liveObjects().Where(o => type.IsInstanceOfType(o) && o).ElementAtOrDefault(index);
		if (live != null)
		{
			return live;
		}
		MemberInfo member = type.GetMember("instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).FirstOrDefault()
			?? type.GetMember("_instance", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static | BindingFlags.FlattenHierarchy).FirstOrDefault();
		object value = member is PropertyInfo property ? property.GetValue(null) : (member as FieldInfo)?.GetValue(null);
		if (value == null)
		{
			throw new NullReferenceException("no live " + type.Name);
		}
		return value;
	}
}
