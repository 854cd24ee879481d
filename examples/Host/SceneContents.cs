// The contents of each scene (see Scenes.cs for the form of a line).
static partial class Scenes
{
	static Scenes()
	{
		contents["Boot"] = new[]
		{
			"BootStrap: BootStrap",
		};
	}
}
