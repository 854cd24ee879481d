using System.IO;
using Xunit;

/// <summary>
/// Lines typed into the game scene's console, run by Console against the commands ConsoleCommands registers.
/// </summary>
public class ConsoleTests
{
	/// <summary>
	/// "debug segments" turns the segment figures on and closes the console; a debug parameter that does not
	/// exist is told in the console's lines.
	/// </summary>
	[Fact]
	public void ATypedCommandActsAndABadArgumentIsTold()
	{
		bool lbWas = HUDManager.mabDebugDisplays[0];
		TextWriter lOldOut = System.Console.Out;
		StringWriter lOut = new StringWriter();
		using (new GameScene(eGameMode.eCreative))
		{
			try
			{
				GameScene.Command("debug segments");
				Assert.Equal(!lbWas, HUDManager.mabDebugDisplays[0]);
				Assert.False(Console.IsOpen);

				System.Console.SetOut(lOut);
				GameScene.Command("debug nonsense");
			}
			finally
			{
				System.Console.SetOut(lOldOut);
				HUDManager.mabDebugDisplays[0] = lbWas;
			}
			Assert.Contains("Console: Unknown debug parameter: nonsense", lOut.ToString());
		}
	}
}
