/*
 * Manages world folders on disk. It resolves and caches the root folder that holds every world,
 * lists the worlds found there, and reads, creates, converts and renames single worlds. Each world
 * lives in a subfolder named by its mPath, with a binary settings file whose field order
 * WriteWorldSettings and ReadWorldData must keep in step. A folder with no settings file but with
 * a segment folder is still accepted as a world, with version 0. Convert packs each segment
 * subfolder into a zip file placed beside it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Ionic.Zip;

public class DiskWorld
{
	public DiskWorld(){}
	
	/// <summary>
	/// Cached root, resolved once by GetWorldsDir and reused after that, so later changes to
	/// settings.ini are not picked up.
	/// </summary>
	private static string WorldsDir = null;
	
	public static string GetWorldsDir()
	{
		// The root comes from the "world path" key of the "config" section if that path exists or
		// can be created; otherwise it falls back to a folder under
		// Application.persistentDataPath, created if missing.
		if( WorldsDir == null )
		{
			string worldDir = null;
			
			if( PersistentSettings.settingsIni != null )
			{
				if( PersistentSettings.settingsIni.ContainsSection( "config" ) )
				{
					PersistentSettings.settingsIni.SetSection( "config" );
					if( !PersistentSettings.settingsIni.ContainsKey( "world path" ) )
					{
						Debug.LogWarning("'world path' key not found in settings.ini");
					}
					string customPath = PersistentSettings.settingsIni.GetString( "world path", string.Empty ).Trim();
					// An empty or whitespace-only value, which includes a missing key, falls
					// through to the default path.
					if( !string.IsNullOrEmpty( customPath ) )
					{
						if(Directory.Exists( customPath ))
						{
							worldDir = customPath;
						}
						else
						{
							try
							{
								Directory.CreateDirectory( customPath );
								Debug.Log( "Disk thread: created path " + customPath );
								worldDir = customPath;
							}
							# pragma warning disable 0168
							catch( Exception e )
							# pragma warning restore 0168
							{
								Debug.LogWarning("Could not create path defined in ini file: " + customPath );
								Debug.LogWarning("Reason:" + e.Message);
							}
						}
					}
				}
				else
				{
					Debug.LogWarning("'config' section not found in settings.ini");	
				}
			}
			
			if( worldDir == null )
			{
				worldDir = Application.persistentDataPath + Path.DirectorySeparatorChar + DiskArchiver.WORLDS_DIR;
				if( !Directory.Exists( worldDir ) )
				{
					Directory.CreateDirectory( worldDir );
					Debug.Log( "Disk thread: created path " + worldDir );
				}
			}
			WorldsDir = worldDir;
			
			Debug.Log( "Worlds loaded from: " + worldDir );
		}
		return WorldsDir;
	}
	
	public static WorldData[] ReadAvailableWorlds()
	{
		// Each immediate subfolder of the root is a candidate world; one with neither a settings
		// file nor a segment folder is skipped, though the warning is still logged for it.
		string[] se = Directory.GetDirectories( GetWorldsDir() );
		List<WorldData> lss = new List<WorldData>();
		string[] vdq;
		foreach(string sz in se )
		{
			vdq = Directory.GetFiles( sz, DiskArchiver.WORLD_SETTINGS_FILE );
			if(vdq.Length == 0)
			{
				string[] ve = Directory.GetDirectories( sz, DiskArchiver.SEGMENT_DIR );
				if(ve.Length > 0)
				{
					DirectoryInfo di = new DirectoryInfo(sz);
					WorldData wd = new WorldData();
					// Without a settings file, the folder name serves as both display name and
					// path.
					wd.mName = wd.mPath = di.Name;
					wd.mnVersion = 0;
					lss.Add(wd);
				}
				Debug.LogWarning( DiskArchiver.WORLD_SETTINGS_FILE + " missing!");
			}
			else
			{
				WorldData wd = ReadWorldData( vdq[0] );
				lss.Add(wd);				
			}
		}
		return lss.ToArray();
	}
	
	/// <summary>
	/// Returns null when the folder is absent, or when it has neither a settings file nor a segment
	/// folder.
	/// </summary>
	public static WorldData ReadWorldDataDir( string dir )
	{
		string path = GetWorldsDir() + Path.DirectorySeparatorChar + dir;
		if(!Directory.Exists( path ))
		{
			return null;
		}
		string[] se = Directory.GetFiles( path, DiskArchiver.WORLD_SETTINGS_FILE );
		if(se.Length == 0)
		{
			string[] ahz = Directory.GetDirectories( path, DiskArchiver.SEGMENT_DIR );
			Debug.LogWarning( DiskArchiver.WORLD_SETTINGS_FILE + " missing!");
			if(ahz.Length > 0)
			{
				DirectoryInfo di = new DirectoryInfo(path);
				WorldData wd = new WorldData();
				wd.mName = wd.mPath = dir;
				wd.mnVersion = 0;
				return wd;				
			}
			return null;
		}
		return ReadWorldData( se[0] );
	}
	
	public static WorldData ReadWorldData( string path )
	{
		FileStream fs = File.OpenRead(path);
		BinaryReader reader = new BinaryReader(fs);
		WorldData worldData = new WorldData();
		
		FileInfo fileInfo = new FileInfo(path);
		// The world path is the name of the folder holding the file, not the file name.
		worldData.mPath = fileInfo.Directory.Name;
		
		try
		{
			// A read error or a signature other than 1 leaves the remaining fields at their
			// WorldData defaults, and that data is still returned.
			int signatureVersion = reader.ReadInt32();
			if(signatureVersion != 1)
			{
				//something went wrong here some time ago, fall back to init procedure
			}
			else
			{
				// Fields are read in exactly the order that WriteWorldSettings writes them.
				worldData.mnVersion = reader.ReadInt32();
				worldData.mName = reader.ReadString();
				worldData.mnWorldSeed = reader.ReadInt32();
				worldData.mrGravity = reader.ReadSingle();
				worldData.mrMovementSpeed = reader.ReadSingle();
				worldData.mrJumpSpeed = reader.ReadSingle();
				worldData.mrMaxFallingSpeed = reader.ReadSingle();
				worldData.meGameMode = (eGameMode)reader.ReadInt32();
				worldData.mInjectionSet = reader.ReadString();
			}
		}
		# pragma warning disable 0168
		catch(Exception e)
		# pragma warning restore 0168
		{
		}
		reader.Close();
		fs.Close();

		Debug.Log( "Read world data for directory: <" + worldData.mPath + "> (" + worldData.meGameMode + " style world)");
		return worldData;
	}
	
	public static void CreateWorldDirectory(WorldData data)
	{
		string worldDirectory = GetWorldsDir();
		if(!Directory.Exists( worldDirectory ))
		{
			Directory.CreateDirectory( worldDirectory );
			Debug.Log( "Disk thread: created path " + worldDirectory );
		}
		string newWorld = worldDirectory + Path.DirectorySeparatorChar + data.mPath;
		if(!Directory.Exists( newWorld ))
		{
			Directory.CreateDirectory( newWorld );
		}
	}
	
	public static WorldData CreateWorldData( string path, eGameMode gameMode )
	{
		if( string.IsNullOrEmpty( path ) )
		{
			throw new Exception( "Empty path received for world creation" );
		}
		WorldData data = new WorldData();
		
		//scrub out any invalid characters that might be a result of the os being set to some strange other language
		path = path.Replace( CustomObjectManager.mInvalidCharacters, string.Empty );
		
		// The cleaned path becomes both the display name and the folder name.
		data.mName = path;
		data.mPath = path;
		data.meGameMode = gameMode;
		
        // A new folder gets fresh world values and a settings file. For an existing folder, its
        // stored settings replace the values set above, gameMode included; if it has no settings
        // file, those values are kept with version 0.
        if (!Directory.Exists(GetWorldsDir() + Path.DirectorySeparatorChar + data.mPath)) {
            data.InitNewWorld();
            CreateWorldDirectory(data);
            WriteWorldSettings(data);
        } else {
            string settingsPath = GetWorldsDir() + Path.DirectorySeparatorChar + path + Path.DirectorySeparatorChar + DiskArchiver.WORLD_SETTINGS_FILE;
            WorldData oldData = null;
            if (File.Exists(settingsPath)) {
                oldData = ReadWorldData(settingsPath);
            }
            
            if (oldData != null) {
                data = oldData;
            } else {
                data.mnVersion = 0;
                Debug.LogWarning("Loading world " + data.mPath + " without a world.dat file");
            }
        }
		return data;
	}
	
	public static void WriteWorldSettings( WorldData data )
	{
		Debug.Log("Writing World Settings");
		
		string path = GetWorldsDir() + Path.DirectorySeparatorChar + data.mPath + Path.DirectorySeparatorChar + DiskArchiver.WORLD_SETTINGS_FILE;
		
		Debug.Log("World Settings Target : " + path);
		
		// File.Create overwrites any existing settings file.
		FileStream fs = File.Create(path);
		BinaryWriter writer = new BinaryWriter(fs);
		// The data version is always written as 1, whatever mnVersion holds, so a world read back
		// after this write reports version 1.
		writer.Write((int)1);								//Signature version
		writer.Write((int)1);								//Data Version
		writer.Write(data.mName);
		writer.Write(data.mnWorldSeed);
		writer.Write(data.mrGravity);
		writer.Write(data.mrMovementSpeed);
		writer.Write(data.mrJumpSpeed);
		writer.Write(data.mrMaxFallingSpeed);
		writer.Write((int)data.meGameMode);
		writer.Write(data.mInjectionSet);
		writer.Close();
		fs.Close();
		Debug.Log( "Saved world settings for " + data.mPath + " (movement speed: " + data.mrMovementSpeed + ")" );
	}
	
	public static bool Convert( WorldData data )
	{
		string segmentDirectory = GetWorldsDir() + Path.DirectorySeparatorChar + data.mPath + Path.DirectorySeparatorChar + DiskArchiver.SEGMENT_DIR;
		// Any zip file in the segment folder marks the world as converted, and nothing more is
		// done.
		string[] zips = Directory.GetFiles( segmentDirectory, "*.zip");
		if( zips.Length > 0 )
		{
			Debug.Log("World " + data.mPath + " already converted.");
			return false;
		}
		
		// Only subfolders whose names start with "d" are packed; for example, a subfolder d12
		// becomes d12.zip beside it.
		string[] drops = Directory.GetDirectories( segmentDirectory, "d*");
		Debug.Log("Converting world " + data.mPath + ", " + drops.Length + " directories to convert");
		foreach( string drop in drops )
		{
			ConvertCompress( drop );
		}
		
		// Rewriting the settings stamps data version 1.
		WriteWorldSettings( data );
		
		Debug.Log("Conversion complete!");
		return true;
	}
	
	private static void ConvertCompress( string segmentSubDir )
	{
		Debug.Log("Creating converted zip file " + segmentSubDir + ".zip");
		ZipFile newZip = new ZipFile();
		string[] dirs = Directory.GetFiles( segmentSubDir );
		foreach( string file in dirs )
		{
			// Each file goes into the archive root under its file name alone, and the source
			// folder and its files are left in place.
			newZip.AddFile( file, "." );
		}
		newZip.Save( segmentSubDir + ".zip" );
	}
	
	public static void RenameWorld( WorldData data, string newName )
	{
		string oldDirectory = GetWorldsDir() + Path.DirectorySeparatorChar + data.mPath;
		string newDirectory = GetWorldsDir() + Path.DirectorySeparatorChar + newName;
		// Directory.Move throws if the move fails, and then data keeps its old path and name,
		// because those fields are set only after the move.
		Directory.Move(oldDirectory, newDirectory);
		data.mPath = newName;
		data.mName = newName;
	}
}
