/*
 * Parses the arguments, builds a Host with echo on, then runs each line from the named file or
 * standard input; blank lines and lines starting with "#" are skipped, others are printed with ">
 * " first, and a failing command prints its message while the loop moves on.
 */
using System;
using System.IO;

namespace RainCycler.Example
{
    // Starts Rain Cycler in the host and reads commands, one a line, from a file or standard input
    public static class Program
    {
        public static int Main(string[] args)
        {
            string file = null;
            string game = Path.Combine(Directory.GetCurrentDirectory(), "game");
            bool passiveSkillHud = false;
            for (int i = 0; i < args.Length; i++)
            {
                // Any other argument becomes the command file and the last one wins, so does
                // "--game" when nothing follows it.
                if (args[i] == "--with-passiveskillhud") passiveSkillHud = true;
                else if (args[i] == "--game" && i + 1 < args.Length) game = args[++i];
                else file = args[i];
            }
            Host host = new Host(game, passiveSkillHud, echo: true);
            TextReader input = file != null ? File.OpenText(file) : Console.In;
            string line;
            while ((line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                Console.WriteLine("> " + line);
                try { host.Run(line); }
                catch (Exception e) { Console.WriteLine("error: " + e.Message); }
            }
            return 0;
        }
    }
}
