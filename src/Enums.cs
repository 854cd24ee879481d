using System;

/// <summary>
/// eAccessPermission
/// </summary>
public enum eAccessPermission
{
    Private,             // ONLY Owner(s) can build
    InviteOnly,          // ONLY Invited players (and owner(s)) can build
    FriendsOnly,         // ONLY Friends (and Owner(s)) can build
    BuildPermissionLevel,// ONLY players with build permission (see SetPermission()) can build
    Open                 // Anyone can build
}

/// <summary>
/// eBlockBuildAudioType
/// </summary>
public enum eBlockBuildAudioType
{
    Canvas = 0,
    Metal,
    Stone,
    Wood,
    Dirt,
    /// <summary>
    /// NumTypes stays last. It is 5, the number of materials.
    /// </summary>
    NumTypes
}

/// <summary>
/// eBlockDestroyAudioType
/// </summary>
public enum eBlockDestroyAudioType
{
    /// <summary>
    /// None takes 0, so each material's value here differs from eBlockBuildAudioType (Dirt is 1
    /// here, 4 there), and a cast between the two enums does not map like to like.
    /// </summary>
    None = 0,
    Dirt,
    Stone,
    Metal,
    Wood,
    Canvas,
    /// <summary>
    /// Num counts None too, so it is 6 with five materials.
    /// </summary>
    Num,
}

/// <summary>
/// eBlockWalkAudioType
/// </summary>
public enum eBlockWalkAudioType
{
    Dirt = 0,
    Concrete,
    Sand,
    Gravel,
    Wood,
    Metal,
    /// <summary>
    /// Num is 6, the number of walk surfaces. Keep it last.
    /// </summary>
    Num,
}

/// <summary>
/// eBuildPermission
/// </summary>
public enum eBuildPermission
{
    /// <summary>
    /// Declared from most to least privileged, Admin 0 to MutedVisitor 5.
    /// </summary>
    Admin,                 // Player can lock/unlock/permission levels
    TrustedBuilder,        // Player can build without any restrictions
    Builder,               // Player can build subject to building restrictions
    GamePlayer,            // Player can make game decisions and trigger actions (drive vehicles etc)
    Visitor,               // Player has [Game and Build] restrictions
    MutedVisitor           // Player has [Mute, Game and Build] restrictions
}

/// <summary>
/// Set the Additional details of these objects in GetCustomObjectInfo(),
/// and specify the behaviours in the xml file. Names are not case sensitive.
/// </summary>
public enum eCustomObjectBehaviours
{
    RotateCCW = 0,
    RotateCW,
    Wind,
    Twizzle,
    Squish,
    Planetary,
    Piston,
    Orbit,
    Jiggle,
    GrowShrink,
    Dervish,
    Dangle,
    RandomiseFacing,
    Small,
    Big,
    Unified,
    Fountain,
    Smoke,
    Fire,
    GreenSmoke,
    Invisible,
    SlowFall,
    Passable,
    Ladder,
    Conveyor,
    JumpPad,
    FaceForwards,
    Door,
    Factory,
    /// <summary>
    /// Num stays last and equals the behaviour count, 29. Values are implicit, so inserting a
    /// behaviour earlier shifts every later value.
    /// </summary>
    Num
}

public enum eCustomObjectLoadOrderType
{
    Buildable = 0,
    NonBuildable,
    Import
}

public enum eCustomObjectNonBuildable
{
    Sawblade    = 0,
    Braain      = 1,
    MonsterEmitter  = 2,
    AutoTurret  = 3,
    AutoTurretBase = 4,
    ZombieHead  = 5,
    ZombieBody  = 6,
    ZombieArm   = 7,
    ZombieLeg   = 8,
    HealthStation   = 9,
    HealthStationStack      = 10,
    SolarPanel              = 11,
    SolarStack              = 12,
    Capacitor               = 13,
    CapacitorStack          = 14,
    Metal                   = 15,
    MetalStack              = 16,
    Harvester               = 17,
    HarvesterStack          = 18,
    Wasp                    = 19,
    WaspStack               = 20,
    /// <summary>
    /// Num is 21 only while the explicit values run 0 to 20 without gaps. A new entry needs the
    /// next number and must go before Num.
    /// </summary>
    Num
}

/// <summary>
/// Custom Object Usage State.
/// </summary>
public enum eCustomObjectUsageState
{
    Normal = 0,
    HighPoly,
    OverUsed,
    Dynamic
}

/// <summary>
/// eGameMode
/// </summary>
public enum eGameMode
{
    eCreative = 0,
    eSurvival
}

public enum eGameObjectWrapperType
{
    StaticModel = 0,
    Entity,
    DynamicCustom,
    Item,
}

/// <summary>
/// eInjectionType
/// </summary>
public enum eInjectionType
{
    eNone = 0,
    eTree,
    eTallTower,
    eArchWay,
    eHouse,
    eSciFi,
    /// <summary>
    /// Counts eNone as well, so it is 6 with five structure types.
    /// </summary>
    eNumWorldInjectionTypes,
}

/// <summary>
/// eNetworkConnectionState
/// </summary>
public enum eNetworkConnectionState
{
    NotConnected = 0,
    Connecting,
    Handshake,      // Transitioning to game state
    Loading,        // Loading map and gameobjects
    Playing,        // In game
    Closing,        // We are disconnecting...
    FailedToConnect
}

/// <summary>
/// eNetworkConnectionSteamState
/// </summary>
public enum eNetworkConnectionSteamState
{
    NotConnected = 0,
    PendingAuthentication,
    Authenticated,
}

/// <summary>
/// Struct holding perlin terrain generation methods.
/// </summary>
public struct ePerlinMethods
{
    // Standard with very small scale channel multiplier
    public const byte Standard = 0;
    // Small variation on the standard, cool terrain.
    public const byte RidgedMF = 1;
}
