/*
 * Registers the in-game console commands at startup and routes each command's parameter string to
 * the game system that parses it. Each CreateCommand call passes this gameObject and a handler
 * name, which must match one of the methods below.
 */
using UnityEngine;

public class ConsoleCommands : MonoBehaviour
{
	void Start()
	{
		CreateCommand("workshop", "Workshop menu. usage: setname setbehaviour clearbehaviour selectslot", CmdParameterType.String, "Workshop");
		CreateCommand("sign", "Set sign text. usage: sign <text> - use \\n for newline", CmdParameterType.String, "Sign");
		CreateCommand("world", "Change world paramters. usage: world <parameter>", CmdParameterType.String, "World");
		CreateCommand("paint", "Paint a paintable block. usage: paint <r> <g> <b>  *values 0 to 15 only*", CmdParameterType.String, "Paint");
		CreateCommand("debug", "Show debug information", CmdParameterType.String, "DebugToggle");
		CreateCommand("cache", "Set cache state", CmdParameterType.String, "Cache");
		CreateCommand("flushcache", "flush any existing cached world data", CmdParameterType.String, "FlushCache");
		CreateCommand("orbit", "Start camera orbit mode", CmdParameterType.String, "Orbit");
		CreateCommand("teleport", "Teleport the player to coordinates", CmdParameterType.String, "Teleport");
		CreateCommand("kill", "Kill the player in survival mode", CmdParameterType.String, "Kill");
		CreateCommand("value", "Set the build value", CmdParameterType.String, "Value");
        CreateCommand("detail", "Tweak Detail Parameters", CmdParameterType.String, "Detail");
    }
	
	void CreateCommand(string command, string description, CmdParameterType type, string functionName)
	{
		Console.AddCommand(new ConsoleCommand(command, description, type, gameObject, functionName));
	}

    void Detail(string parameters) {
        CamDetail.instance.ParseCommand(parameters);
    }

        void Workshop(string parameters)
	{
		CustomObjectManager.instance.mWorkshopManager.mConsole.ParseCommand(parameters);
	}

	void Sign(string parameters)
	{
		// global:: is required because inside this class the name Sign resolves to the Sign
		// method, not the Sign type.
		global::Sign.SetTextConsole(parameters);
	}

	void World(string parameters)
	{
		WorldData.SetWorldParametersConsole(parameters);
	}

	void Paint(string parameters)
	{
		WorldScript.Paint(parameters);
	}

	void DebugToggle(string parameters)
	{
		// Only non-empty input is trimmed, so null or empty input passes straight to HUDManager.
		// Debug settings are written to disk only when the toggle was recognised.
		if(string.IsNullOrEmpty(parameters) == false) {
			parameters = parameters.Trim();
		}
		if(HUDManager.ConsoleToggle(parameters) == false) {
			Console.Log("Unknown debug parameter: "+parameters);
		} else {
			DiskArchiver.WriteDebugSettings();
		}
	}

	void Cache(string parameters)
	{
		DiskArchiver.ConsoleCache(parameters);
	}

	void FlushCache(string parameters)
	{
		SegmentManagerThread.instance.FlushCache();
		Console.Log("Cache being flushed. This may take a while!");
	}

	void Orbit(string parameters)
	{
		// Orbit and Value do nothing until the local player has spawned, because both act on
		// localPlayerInstance.
		if(WorldScript.instance.mbPlayerSpawned){
			WorldScript.instance.localPlayerInstance.ToggleOrbit();
		}
	}

	void Teleport(string parameters)
	{
		WorldScript.Teleport(parameters);
	}
	
	void Kill(string parameters)
	{
		WorldScript.Kill();
	}

	void Value(string parameters)
	{
		if(WorldScript.instance.mbPlayerSpawned){
			WorldScript.instance.localPlayerInstance.SetBuildValue(parameters);
		}
	}
}
