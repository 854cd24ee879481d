/*
 * Groups the copy-paste entries that belong to one injection type.
 */
using System.Collections.Generic;

public class InjectionList
{
	public eInjectionType meType;
	public List<CopyPasteEntry> maEntities;

	public InjectionList()
	{
		maEntities = new List<CopyPasteEntry>();
	}
}
