using System;
using System.IO;
using Xunit;

// The game keeps its state in statics (TerrainData, WorldScript.instance, ...): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

static class TestSupport
{
	/// <summary>The repository root, where the game's Default/ data lives.</summary>
	public static readonly string Root = FindRoot();

	static string FindRoot()
	{
		for (string dir = AppContext.BaseDirectory; dir != null; dir = Path.GetDirectoryName(dir))
			if (Directory.Exists(Path.Combine(dir, "Default")) && Directory.Exists(Path.Combine(dir, "src"))) return dir;
		throw new DirectoryNotFoundException("repository root with Default/ not found");
	}

	/// <summary>A fresh empty folder under the system's temporary folder.</summary>
	public static string TempDir()
	{
		string dir = Path.Combine(Path.GetTempPath(), "gametests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(dir);
		return dir;
	}
}
