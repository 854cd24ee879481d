/*
 * Packs one cube edit: byte x, y and z coordinates (0 to 255 each), type and val values, and a
 * command from the byte constants below.
 */
using UnityEngine;

public struct BuildOrder
{
    public const byte BUILD   = 0x00;
    public const byte DELETE  = 0x01;
    public const byte SOURCE  = 0x02;
    public const byte REPLACE = 0x03;
    public const byte MODEL   = 0x04;
    public const byte REGEN   = 0x05;

    public byte x, y, z, flag;
    public ushort type, val;
    public byte command;
};
