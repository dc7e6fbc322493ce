// Stand-in for Opencoding's in-game console (Opencoding.Console.DebugConsole): the console here is the host's
// command line, never drawn over the game.
namespace Opencoding.Console
{
	public static class DebugConsole
	{
		public static bool IsVisible => false;
	}
}
