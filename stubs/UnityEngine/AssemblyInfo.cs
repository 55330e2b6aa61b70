// Unity engine stand-in: the player program and the tests reach the loop's inside (roots, scene objects).
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Player")]
[assembly: InternalsVisibleTo("Game.Tests")]
