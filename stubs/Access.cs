// Stand-in: the example host and the tests reach the engine's internals, as the engine's own
// editor would.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Example")]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
