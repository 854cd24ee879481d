/*
 * Holds the XML-stored settings of one schematic; path and cubeData are left out of the XML, and
 * the constructor gives every field a default, with a rarity weight of 1.
 */
using System.Xml.Serialization;
using UnityEngine;

public class InjectionData
{
	[XmlIgnore]
	public string path;
	public string name;
	public string creator;
	public string description;
	public Vector3 anchor;
	/// <summary>
	/// InjectionFolder adds only positive weights to its folder total.
	/// </summary>
	public int rarityWeight;
	public bool foundation;
	public ushort foundationBlock;
	public ushort foundationValue;
	public bool rotate;
	public bool mirror;
	public bool randomiseLeaves;

	// this value is not fixed when reading from XML, instead set ont spawn.
	[XmlIgnore]
	public CopyPasteEntry cubeData;
	
	public InjectionData()
	{
		this.path = string.Empty;
		this.name = string.Empty;
		this.creator = string.Empty;
		this.description = string.Empty;
		this.anchor = Vector3.zero;
		this.rarityWeight = 1;
		this.foundation = false;
		this.foundationBlock = 0;
		this.foundationValue = 0;
		this.rotate = false;
		this.mirror = false;
		this.randomiseLeaves = false;
	}
}
