using System;

// Valid types for a debug console command parameter

public enum CmdParameterType
{
    /// <summary>
    /// None is 0, the default for an unset parameter; later types number upwards from it.
    /// </summary>
    None  = 0,
    Integer,
    String,
    Float,
    GameObject,
    Vector3,
    Vector2,
}
