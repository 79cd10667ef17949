/*
 * Entry point: enables visual styles and runs the main form on an STA thread.
 */
namespace ResScale;

internal static class Program
{
	[STAThread]
	private static void Main()
	{
		Application.EnableVisualStyles();
		Application.Run(new Form1());
	}
}
