// The host: runs the player on scene "Login" and takes typed commands from standard input
// (tree, set, click, call, wait, quit; see UnityStandIn.Commands).
using System;
using UnityStandIn;

Player.Start("Login");
Commands.Run(Console.In, Console.Out);
