/*
 * Stand-in for the Cubeshelf app that the setup installs: the real app is not in this repo. The
 * setup embeds this build as Cubeshelf.exe; it prints one line with its arguments and exits.
 */
using System;

namespace Cubeshelf
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            Console.WriteLine("Cubeshelf stand-in started with arguments: " + string.Join(" ", args));
        }
    }
}
