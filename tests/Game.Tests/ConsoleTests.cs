using System.IO;
using UnityEngine;
using Xunit;

/// <summary>
/// Lines typed into the in-game console, run by Console against the commands ConsoleCommands registers.
/// </summary>
public class ConsoleTests
{
	static void TypeLine(string line)
	{
		Input.SetKey(KeyCode.BackQuote, true);
		Engine.Frame(0.016f);
		Input.SetKey(KeyCode.BackQuote, false);
		Input.Type(line + "\n");
		Engine.Frame(0.016f);
	}

	[Fact]
	public void TypedCommandReachesItsHandlerAndUnknownOnesAreTold()
	{
		TextWriter lOldOut = System.Console.Out;
		StringWriter lOut = new StringWriter();
		GameObject lGo = new GameObject("Console");
		// Without settings the debug command saves nothing.
		PersistentSettings.settingsIni = null;
		bool lbWas = HUDManager.mabDebugDisplays[0];
		try
		{
			lGo.AddComponent<Console>();
			lGo.AddComponent<ConsoleCommands>();
			Engine.Frame(0.016f); // ConsoleCommands.Start registers the commands
			System.Console.SetOut(lOut);

			TypeLine("debug segments");
			Assert.Equal(!lbWas, HUDManager.mabDebugDisplays[0]);
			Assert.False(Console.IsOpen);

			TypeLine("debug nonsense");
			TypeLine("bogus 1 2");
			string lsLog = lOut.ToString();
			Assert.Contains("Unknown debug parameter: nonsense", lsLog);
			Assert.Contains("Unknown command 'bogus'", lsLog);
		}
		finally
		{
			System.Console.SetOut(lOldOut);
			HUDManager.mabDebugDisplays[0] = lbWas;
			Object.DestroyImmediate(lGo);
			UIManager.TextFieldSubmit();
		}
	}
}
