// The launcher: starts the app on the stand-in phone, then runs one command a line from stdin and prints the screen.
using System;
using AndroidHost;

static class Program
{
	static void Main()
	{
		// What the app logs goes to stderr, as logcat would be apart from the screen.
		var screen = Console.Out;
		Console.SetOut(Console.Error);
		Phone.Start();
		screen.WriteLine(Phone.Screen());
		string line;
		while ((line = Console.ReadLine()) != null)
		{
			screen.WriteLine("> " + line);
			var error = Phone.Run(line);
			if (error.Length > 0)
				screen.WriteLine(error);
			screen.WriteLine(Phone.Screen());
		}
	}
}
