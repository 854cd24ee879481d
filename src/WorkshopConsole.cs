/*
 * Handles the workshop console command for the workshop the local player is currently in.
 * ParseCommand splits the text on whitespace, filters it and dispatches on the lowercased first
 * word. The handlers edit the workshop's name or behaviour list and then call MarkDirty, or hand
 * slot selection, imports and deletion to the custom object manager. Nothing runs unless the
 * player has a workshop.
 */
using System;
using UnityEngine;

public class WorkshopConsole
{
	public WorkshopConsole ()
	{
	}

	public void ParseCommand( string parameters )
	{
		Workshop workshop = WorldScript.instance.localPlayerInstance.mWorkshop;
		if ( workshop == null )
		{
			Console.Log( "workshop command only works inside a workshop" );
			return;
		}

		// Split with no arguments splits on whitespace. Filter's result decides what counts as a
		// token.
		string[] split = parameters.Split();
		split = ConsoleHelper.Filter( split );
		if ( split.Length == 0 )
		{
			Console.Log( "usage: setname setbehaviour clearbehaviour import selectslot delete" );
			return;
		}

		// Subcommands are matched case-insensitively.
		string command = split[0].ToLower();
		switch( command )
		{
			case "setname": SetName( workshop, split, parameters ); break;
			case "setbehaviour": SetBehaviour( workshop, split ); break;
			case "clearbehaviour": ClearBehaviour( workshop, split ); break;
			case "import": Import( workshop, split, parameters ); break;
			case "selectslot": SelectSlot( workshop, split ); break;
			case "delete": DeleteWorkshop( workshop, split ); break;

			default:
				Console.Log( "Unknown command " + split[0] );
				Console.Log( "usage: setname setbehaviour clearbehaviour import selectslot delete" );
				break;
		}
	}

	/// <summary>
	/// Takes the name from the raw parameters rather than the tokens so spaces inside it survive.
	/// For example, "  setname My Ship " is trimmed to "setname My Ship", and dropping the first 7
	/// characters and trimming leaves "My Ship".
	/// </summary>
	private void SetName( Workshop workshop, string[] commands, string parameters )
	{
		string name = parameters.Trim();
		name = name.Substring( commands[0].Length ).Trim();
		workshop.mName = name;
		workshop.MarkDirty();
		Console.Log( "Design name changed to \"" + name + "\"" );
	}

	/// <summary>
	/// With no argument, lists every behaviour name from 0 up to Num. Otherwise it matches the name
	/// case-insensitively, using Num as the not-found marker. It then adds the behaviour or
	/// overwrites the existing one. An overwrite with no numbers given resets size and speed to 1.
	/// </summary>
	private void SetBehaviour( Workshop workshop, string[] commands )
	{
		if ( commands.Length == 1 )
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			for ( int i = 0; i < (int)eCustomObjectBehaviours.Num; i++ )
			{
				sb.Append( ((eCustomObjectBehaviours)i).ToString() );
				if ( i < (int)eCustomObjectBehaviours.Num-1 )
					sb.Append( ", " );
			}

			Console.Log( "Available behaviours: " + sb.ToString() );
			return;
		}

		string behaviour = commands[1].ToLower();
		float size = 1.0f;
		float speed = 1.0f;
		eCustomObjectBehaviours eBehaviour = eCustomObjectBehaviours.Num;
		for ( int i = 0; i < (int)eCustomObjectBehaviours.Num; i++ )
		{
			if ( behaviour.Equals( ((eCustomObjectBehaviours)i).ToString().ToLower() ) )
			{
				eBehaviour = (eCustomObjectBehaviours)i;
				break;
			}
		}

		if ( eBehaviour == eCustomObjectBehaviours.Num )
		{
			Console.Log( "Unknown behaviour " + commands[1] );
			return;
		}

		if ( commands.Length > 2 )
		{
			if ( !ParseSizeAndSpeed( commands, eBehaviour, out size, out speed ) )
				return;
		}

		CustomObjectBehaviour cob = workshop.GetBehaviour( eBehaviour );
		if ( cob == null )
		{
			cob = new CustomObjectBehaviour();
			cob.mBehaviour = eBehaviour;
			cob.mSize = size;
			cob.mSpeed = speed;
			workshop.AddBehaviour( cob );
			Console.Log( "Behaviour " + eBehaviour.ToString() + " added" );
		}
		else
		{
			cob.mBehaviour = eBehaviour;
			cob.mSize = size;
			cob.mSpeed = speed;
			Console.Log( "Behaviour " + eBehaviour.ToString() + " updated" );
		}
		
		workshop.MarkDirty();
	}

	/// <summary>
	/// Reads arguments from index 2 in order: size only if the behaviour has a size stat, then
	/// speed only if it has a speed stat. Extra arguments are ignored. For a speed-only behaviour,
	/// "setbehaviour name 2" sets speed 2 and leaves size 1. A missing argument surfaces as
	/// IndexOutOfRangeException.
	/// </summary>
	private bool ParseSizeAndSpeed( string[] commands, eCustomObjectBehaviours eBehaviour, out float size, out float speed )
	{
		int i = 2;
		size = 1.0f;
		speed = 1.0f;
		try
		{
			if ( CustomObjectBehaviour.HasSizeStat( eBehaviour ) ){
				size = float.Parse( commands[i] );
				i++;
			}

			if ( CustomObjectBehaviour.HasSpeedStat( eBehaviour ) ){
				speed = float.Parse( commands[i] );
				i++;
			}

			return true;
		}
		catch ( FormatException )
		{
			Console.Log( "size and/or speed parameter could not be parsed" );
			return false;
		}
		catch ( IndexOutOfRangeException )
		{
			Console.Log( "Missing size or speed parameter" );
			return false;
		}
	}

	private void ClearBehaviour( Workshop workshop, string[] commands )
	{
		if ( commands.Length == 1 )
		{
			Console.Log( "usage: clearbehaviour <behaviour>" );
			return;
		}

		string sb = commands[1].ToLower();
		eCustomObjectBehaviours eBehaviour = eCustomObjectBehaviours.Num;
		for ( int i = 0; i < (int)eCustomObjectBehaviours.Num; i++ )
		{
			if ( sb.Equals( ((eCustomObjectBehaviours)i).ToString().ToLower() ) )
			{
				eBehaviour = (eCustomObjectBehaviours)i;
				break;
			}
		}

		if ( eBehaviour == eCustomObjectBehaviours.Num )
		{
			Console.Log( "Unknown behaviour " + commands[1] );
			return;
		}

		// The presence check only picks the message; RemoveBehaviour would silently do nothing
		// otherwise.
		CustomObjectBehaviour cob = workshop.GetBehaviour( eBehaviour );
		if ( cob == null )
		{
			Console.Log( "Design does not have behaviour " + eBehaviour.ToString() );
			return;
		}

		workshop.RemoveBehaviour( eBehaviour );
		workshop.MarkDirty();
		Console.Log( "Behaviour " + eBehaviour.ToString() + " removed" );
	}

	private void Import( Workshop workshop, string[] commands, string parameters )
	{
		if ( commands.Length == 1 )
		{
			Console.Log( "usage: import <library design path>" );
			return;
		}

		// Keeps spaces in the path the same way SetName keeps them in the name.
		string path = parameters.Trim();
		path = path.Substring( commands[0].Length ).Trim();

		// The workshop's entity ID is passed where the load job takes a slot number, with the
		// Import load type.
		CustomObjectManager.instance.QueueDesignLoadJob( path, workshop.mnID, eCustomObjectLoadOrderType.Import );
		Console.Log( "Import not finished yet" );
	}

	private void SelectSlot( Workshop workshop, string[] commands )
	{
		if ( commands.Length == 1 )
		{
			Console.Log( "usage: selectslot <slot number>" );
			return;
		}

		ushort slot = 0;
		try
		{
			// The broad catch also covers negative values and values above 65535, which
			// ushort.Parse rejects.
			slot = ushort.Parse( commands[1] );
		}
		catch ( Exception )
		{
			Console.Log( "failed to parse slot number" );
			return;
		}

		// Only custom cube types can be selected as slots.
		if ( !CubeHelper.IsCustom( slot ) )
		{
			Console.Log( "slot number not a custom!" );
			return;
		}

		WorldFrustrum frustrum = WorldScript.instance.localPlayerInstance.mPlayerFrustrum;
		CustomObjectManager.instance.mWorkshopManager.HandleSlotSelect( frustrum, workshop, slot );
		Console.Log( "Buildable slot " + slot + " selected" );
		return;
	}

	/// <summary>
	/// Any arguments after delete are ignored.
	/// </summary>
	private void DeleteWorkshop( Workshop workshop, string[] commands )
	{
		CustomObjectManager.instance.mWorkshopManager.DeleteWorkshop( workshop );
		Console.Log( "Workshop deleted" );
	}
}
