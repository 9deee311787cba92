// Stand-in for the game: the Pantheon.exe of each sample build in stubs/builds. It appends its
// arguments to played.txt beside itself, so that a run of Play can be seen. A managed exe rather
// than a shell script, since Mono starts it without the execute bit that a pack can't carry.
// Rebuild: mcs stubs/Game/Game.cs -out:stubs/builds/1.0.0.1/Pantheon.exe, then copy it to 1.0.0.2.
using System;
using System.IO;

static class Game
{
    static void Main(string[] args)
    {
        File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "played.txt"), string.Join(" ", args) + Environment.NewLine);
    }
}
