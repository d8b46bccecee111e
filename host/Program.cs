// The host's part in place of Unity: builds scene 0 through the project's start, then reads the
// player's commands from standard input (one a line) until `quit` or the end of input. Debug.Log
// lines and what each command did go to standard output. GALAXYMERGE_DATA names the profile folder.
using System;
using GalaxyMerge;
using UnityEngine.Headless;

Scene0.Register();
Player.LoadScene(0);
Commands.Run(Console.In, Console.Out);
