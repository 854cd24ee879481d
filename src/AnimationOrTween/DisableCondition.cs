namespace AnimationOrTween
{
	public enum DisableCondition
	{
		/// <summary>
		/// Matches Direction values: -1 for reverse, 1 for forward.
		/// </summary>
		DisableAfterReverse = -1,	//do not disable after playing in reverse direction
		DoNotDisable = 0,			//do not disable the game object when animation finishes
		DisableAfterForward = 1,	//disable after playing in forward in direction, but not in reverse
	}
}
