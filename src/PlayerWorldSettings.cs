/*
 * Saves and loads each player's position and hotbar layout for the current world in a per-player
 * settings.dat, and creates that player's directory on disk. The file holds a version int and a
 * reserved int, then tagged blocks, each made of an int type, an int version and a fixed-size
 * payload. Save writes a world-position block and then a hotbar block, and Load passes each block
 * it finds to the matching reader. A block reader sets mbLoadFail on values it treats as unset,
 * and mbDataLoaded is raised only when no reader did. When the live hotbar does not exist, Save
 * writes back the arrays Load filled.
 */
using System;
using System.IO ;

public class PlayerWorldSettings {
  public static string PLAYERS_DIR = "Players" ;
  public static string SETTINGS_FILE = "settings.dat" ;
  /// <summary>
  /// Returns the per-player folder under the world path, joining the world path, Players and the
  /// name. An empty name falls back to Player, the name passes through ReplaceInvalidDiskChars, and
  /// the folder is created if absent. PlayerStats uses the same folder.
  /// </summary>
  public static string CheckAndCreatePlayerDirectory() {
    
    //get the username
    string lsUserName = PersistentSettings.UserName ;
    if ( String.IsNullOrEmpty(lsUserName)) {
      lsUserName ="Player";
    }
    UnityEngine.Debug.Log("Username ["+lsUserName+"]");
    lsUserName = CustomObjectManager.ReplaceInvalidDiskChars(lsUserName);
    UnityEngine.Debug.Log("Disk-safe username ["+lsUserName+"]");
    
    string lsSaveDir = WorldScript.GetWorldPath () + 
      PLAYERS_DIR + Path.DirectorySeparatorChar  +
      lsUserName ;
    if (! Directory.Exists (lsSaveDir)) Directory.CreateDirectory (lsSaveDir) ;
    return lsSaveDir ;
  }

  private enum DataBlock : int { WorldPosition = 0, HotbarConfig = 1 }
  public const int SETTINGS_VERSION = 0 ;

  public const int WORLDPOSITION_VERSION = 0 ;
  public long mnLoadedX ;
  public long mnLoadedY ;
  public long mnLoadedZ ;
  
  public const int HOTBARCONFIG_VERSION = 0 ;
  public ushort[,] maHotbarConfigCubeTypes ; // as we load in the hotbar before we know whether the blocktypelist is there
  public ushort[,] maHotbarConfigCubeValues ;  

  private bool mbLoadFail = false ;
  public bool mbDataLoaded = false ;
  //---------------------------------
  public PlayerWorldSettings() {
    // Sized 7 by 10 to match the fixed loops in LoadHotbarConfig and WriteHotbarConfig.
    maHotbarConfigCubeTypes  = new ushort[7, 10] ;
    maHotbarConfigCubeValues = new ushort[7, 10] ;
  }
  //---------------------------------
  public void Load() {
    string lsSaveDir = CheckAndCreatePlayerDirectory () ;
    string lsSaveFile = lsSaveDir + Path.DirectorySeparatorChar + SETTINGS_FILE ;
    // With no file, mbDataLoaded stays false and the arrays keep their zeros.
    if (! File.Exists (lsSaveFile)) {
      UnityEngine.Debug.Log("No player world settings found at:"+lsSaveFile);
      return ;
    }

    mbLoadFail = false ;
    
    BinaryReader reader = new BinaryReader (new FileStream (lsSaveFile, FileMode.Open, FileAccess.Read)) ;
    
    int settingsVersion = reader.ReadInt32() ;
    // Only version 0 is accepted; any other value throws before any block is read.
    if ( settingsVersion != SETTINGS_VERSION) {
      throw new System.NotImplementedException("PlayerWorldSettings Conversion from older version "+settingsVersion+" to newer version "+SETTINGS_VERSION+" not implemented");
    }
    
    // Read only to move past the reserved int; Save writes 2 here.
    int reserved = reader.ReadInt32() ;
    
    // read in block-by-block
    while (reader.BaseStream.Position != reader.BaseStream.Length) {
      DataBlock blockType = (DataBlock)reader.ReadInt32() ;
      int blockVersion = reader.ReadInt32() ;
      if (blockType==DataBlock.WorldPosition) LoadWorldPosition(reader, blockVersion) ;
      if (blockType==DataBlock.HotbarConfig)  LoadHotbarConfig (reader, blockVersion) ;
    }
    
    reader.Close() ;
    if ( ! mbLoadFail ) mbDataLoaded = true ;
    UnityEngine.Debug.Log("PlayerWorldSettings loaded for player "+PersistentSettings.UserName);
  }
  //---------------------------------
  private void LoadWorldPosition(BinaryReader reader, int blockVersion) {
    // Reads three longs, 24 bytes. Any zero coordinate marks the load as failed, and Save writes
    // all zeros when the player has not spawned yet.
    mnLoadedX = reader.ReadInt64() ;
    mnLoadedY = reader.ReadInt64() ;
    mnLoadedZ = reader.ReadInt64() ;
    if (mnLoadedX == 0 || mnLoadedY == 0 || mnLoadedZ == 0) mbLoadFail = true ;
  }

  
  private void LoadHotbarConfig(BinaryReader reader, int blockVersion) {
    // Reads 70 pairs of ushorts, 280 bytes. A zero cube type anywhere marks the load as failed,
    // including slots Save clamped up from negative types.
    for (int w = 0 ; w < 7 ; ++w) {
      for (int h = 0 ; h < 10 ; ++h) {
        ushort cubeType  = reader.ReadUInt16() ;
        ushort cubeValue = reader.ReadUInt16() ;
        maHotbarConfigCubeTypes[w,h] = cubeType ;
        maHotbarConfigCubeValues[w,h] = cubeValue ;
        if ( cubeType == 0) mbLoadFail = true ;
      }
    }
  }
  //---------------------------------
  public void CleanUp() {
    Save () ;
  }
  //---------------------------------
  public void Save () {

    string lsSaveDir = CheckAndCreatePlayerDirectory () ;
    string lsSaveFile = lsSaveDir + Path.DirectorySeparatorChar + SETTINGS_FILE ;
    // FileMode.Create replaces any previous file.
    BinaryWriter writer = new BinaryWriter (new FileStream (lsSaveFile, FileMode.Create, FileAccess.Write)) ;
    writer.Write (SETTINGS_VERSION) ;
    writer.Write (2) ; // reserved

    WriteWorldPosition (writer) ;
    WriteHotbarConfig  (writer) ;

    writer.Close () ;
  }

  private void WriteWorldPosition(BinaryWriter writer) {
    writer.Write((int)DataBlock.WorldPosition) ;
    writer.Write (WORLDPOSITION_VERSION) ;
    // Writes the local player's world coordinates, or zeros before the player spawns, which Load
    // then treats as no position.
    if (WorldScript.instance.mbPlayerSpawned) {
      writer.Write (WorldScript.instance.localPlayerInstance.mWorldX) ;
      writer.Write (WorldScript.instance.localPlayerInstance.mWorldY) ;
      writer.Write (WorldScript.instance.localPlayerInstance.mWorldZ) ;
    }
    else {
      writer.Write((long)0); // don't know where we are yet
      writer.Write((long)0);
      writer.Write((long)0);    
    }
  }

  
  private void WriteHotbarConfig(BinaryWriter writer) {
    writer.Write ((int)DataBlock.HotbarConfig) ;
    writer.Write (HOTBARCONFIG_VERSION) ;
    for (int w = 0 ; w < 7 ; ++w) {
      for (int h = 0 ; h < 10 ; ++h) {
        // Uses the live hotbar when it exists, clamping negative cube types to 0 before the ushort
        // cast.
        if (HotBarManager.maBlocks != null) {
          int cubeType = HotBarManager.maBlocks    [w,h] ;
          if ( cubeType < 0 )
            cubeType = 0 ;
          writer.Write ((ushort)(cubeType)) ;
          writer.Write (HotBarManager.maBlockValues [w,h]) ;
        }
        else { // save the default (we have a save/load of HBC from the settings layer
          writer.Write(maHotbarConfigCubeTypes[w,h]);
          writer.Write(maHotbarConfigCubeValues[w,h]);
        }
      }
    }
  }
  //---------------------------------
}
