namespace AnimationOrTween
{
	public enum EnableCondition
	{
		/// <summary>
		/// DoNothing is 0, the default.
		/// </summary>
		DoNothing = 0,		//do not enable or do anything
		EnableThenPlay,		//enable the game object, then play the animation normally
	}
}
