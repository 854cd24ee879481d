/*
 * Declares Segment read and write methods over BinaryReader and BinaryWriter; the reader returns
 * null.
 */
using System.IO;

public class NetworkPacketSegment
{
	public NetworkPacketSegment()
	{
	
	}
	
	public Segment DeserialiseSegment( BinaryReader reader )
	{
		return null;
	}
	
	public void SerialiseSegment( BinaryWriter writer, Segment segment )
	{
	}
}
