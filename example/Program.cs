// The start: builds the workshop scene and plays it from commands, one a line, read from standard
// input or from the file named on the command line; after each command it prints the screen.
using System;
using System.IO;

namespace IxriNo.Prototype.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.OutputEncoding = System.Text.Encoding.UTF8;
            var input = args.Length > 0 ? File.OpenText(args[0]) : Console.In;
            var game = new Driver();
            Console.Write(game.Screen());
            string line;
            while (!game.Quit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith('#')) continue;
                Console.WriteLine("> " + line);
                Console.Write(game.Run(line));
            }
            if (game.Quit) Console.WriteLine("(the game has quit)");
        }
    }
}
