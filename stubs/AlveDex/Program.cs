// Stand-in for the game AlveDex, which can't be had here: it only prints the
// arguments that the launcher started it with. Its file version comes from the
// build: dotnet build stubs/AlveDex -p:Version=1.0.1 -o <release folder>
using System;

namespace AlveDex
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            Console.WriteLine("AlveDex stand-in started with: " + string.Join(" ", args));
        }
    }
}
