// Starts GameplayScene and plays it from standard input, one command a line, until the input ends
// or the game quits.
using System;
using UnityEngine;

Host.Start();
string line;
while (!Engine.quit && (line = Console.ReadLine()) != null)
{
    string output = Host.Run(line);
    if (output != null) Console.WriteLine(output);
}
