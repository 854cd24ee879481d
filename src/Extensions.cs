using UnityEngine;

public static class Extensions  {

	//Extensions.cs Current Contains
	//	Search() - Searches all the children of passed transform and returns any with a matched name


	public static Transform Search(this Transform target, string name)
	{
		// Depth-first search that checks the target itself first. It returns the first match in
		// child order, or null if nothing matches.
		if(target.name == name) return target;
		
		for(int i = 0; i < target.childCount; ++i)
		{
			Transform result = Search(target.GetChild(i), name);
			if(result != null) return result;
		}
		
		return null;
	}
	
}
