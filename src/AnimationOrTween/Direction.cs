namespace AnimationOrTween
{
	public enum Direction
	{
		/// <summary>
		/// Reverse and Forward are -1 and 1, so the value can act as a sign.
		/// </summary>
		Reverse = -1,	//backwards
		Toggle = 0,		//whatever it currently is
		Forward = 1,	//forwards
	}
}
