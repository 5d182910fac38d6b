// Stand-in for the Unity engine: lets the editor stand-in and the host reach the engine stand-in's internals.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("UnityEditor")]
[assembly: InternalsVisibleTo("UnityHost")]
