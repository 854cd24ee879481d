/*
 * Holds one world's settings: identity, seed, movement physics values and game mode, plus two
 * static generation choices shared by all instances. InitNewWorld stamps the current format
 * version and draws a seed from WorldScript's random source. A console command reads the active
 * world's settings from WorldScript.instance and changes one movement value through a matching
 * setter. It then asks WorldScript to save the settings.
 */
using System;
using UnityEngine;

public class WorldData
{
	public const int WORLD_VERSION = 1;
	public string mPath;
	public string mName;
	public int mnVersion;
	public int mnWorldSeed;
	public float mrGravity = 0.3f;
	public float mrMaxFallingSpeed = 50f;
	public float mrMovementSpeed = 6f;
	public float mrJumpSpeed = 3f;
	public eGameMode meGameMode;
	public string mInjectionSet = "Basic";
	public WorldData()
	{

	}

	public enum eTreeLevel
	{
		eDisable = 0,
		eNone = 1,
		eFew = 2,
		eNormal = 3,
		eMany = 4,
		eForest = 5
	}

	public enum eCaveType
	{
		eNone = 0,
		eSmall = 1,
		eMedium = 2,
		eLarge = 3,
		eInsane = 4
	}

	/// <summary>
	/// Static, so these values are shared by every WorldData instance instead of being held per
	/// world.
	/// </summary>
	public static eTreeLevel meTreeLevel = eTreeLevel.eNone;

	public static eCaveType meCaveType = eCaveType.eNone;


	public void InitNewWorld()
	{
		mnVersion = WORLD_VERSION;

		mnWorldSeed = WorldScript.random.Next();
	}

	/// <summary>
	/// Splits the input on whitespace and dispatches on the first word, ignoring case. When nothing
	/// remains after filtering, it prints usage and the current values and returns without saving.
	/// For example, if filtering keeps both tokens of "Gravity 0.5", SetGravity receives them and
	/// sets mrGravity to 0.5.
	/// </summary>
	public static void SetWorldParametersConsole(string parameters)
	{
		string[] _strings = parameters.Split ();
		_strings = ConsoleHelper.Filter (_strings);
		
		WorldData data = WorldScript.instance.mWorldData;
		
		if (_strings.Length == 0) {
			Console.Log ("world parameter usage: gravity movementspeed maxfallspeed jumpspeed");
			Console.Log ("Gravity: " + data.mrGravity);
			Console.Log ("Movement Speed: " + data.mrMovementSpeed);
			Console.Log ("Maximum Fall Speed: " + data.mrMaxFallingSpeed);
			Console.Log ("Jump Speed: " + data.mrJumpSpeed);
			return;	
		}
		
		string s = _strings [0].ToLower ();
		
		switch (s) {
		case "gravity":
			SetGravity (data, _strings);
			break;
		case "movementspeed":
			SetMovementSpeed (data, _strings);
			break;
		case "maxfallspeed":
			SetMaxFallSpeed (data, _strings);
			break;
		case "jumpspeed":
			SetJumpSpeed (data, _strings);
			break;
		default:
			Console.Log ("Unknown command " + _strings [0]);
			Console.Log ("world parameter usage: gravity movementspeed maxfallspeed jumpspeed");
			break;
		}
		
		// Reached after every dispatch, including unknown commands and failed parses, so the
		// settings are saved even when nothing changed.
		WorldScript.instance.SaveWorldSettings ();
	}
	
	#region method set up
	/// <summary>
	/// Requires exactly the command word and one number. float.Parse follows the current culture,
	/// and on any parse failure the old value stays. The other three setters follow the same
	/// pattern.
	/// </summary>
	public static void SetGravity (WorldData data, string[] commands)
	{
		if (commands.Length != 2) {
			Console.Log ("usage: gravity <gravity-amount>");
			return;
		}
		
		try {
			float gravity = 0.0f;
			gravity = float.Parse (commands [1]);
			data.mrGravity = gravity;
			Console.Log ("Gravity set to " + gravity);
		} catch {
			Console.Log ("Could not parse " + commands [1]);
		}
	}
	
	public static void SetMovementSpeed (WorldData data, string[] commands)
	{
		if (commands.Length != 2) {
			Console.Log ("usage: movementspeed <speed-amount>");
			return;
		}
		
		try {
			float speed = 0.0f;
			speed = float.Parse (commands [1]);
			data.mrMovementSpeed = speed;
			Console.Log ("Movement Speed set to " + speed);
		} catch {
			Console.Log ("Could not parse " + commands [1]);
		}
	}
	
	public static void SetMaxFallSpeed (WorldData data, string[] commands)
	{
		if (commands.Length != 2) {
			Console.Log ("usage: maxfallspeed <speed-amount>");
			return;
		}
		
		try {
			float speed = 0.0f;
			speed = float.Parse (commands [1]);
			data.mrMaxFallingSpeed = speed;
			Console.Log ("Maximum falling speed set to " + speed);
		} catch {
			Console.Log ("Could not parse " + commands [1]);
		}
	}
	
	public static void SetJumpSpeed (WorldData data, string[] commands)
	{
		if (commands.Length != 2) {
			Console.Log ("usage: jumpspeed <speed-amount>");
			return;
		}
		
		try {
			float speed = 0.0f;
			speed = float.Parse (commands [1]);
			data.mrJumpSpeed = speed;
			Console.Log ("Jump Speed set to " + speed);
		} catch {
			Console.Log ("Could not parse " + commands [1]);
		}
	}
	#endregion
}
