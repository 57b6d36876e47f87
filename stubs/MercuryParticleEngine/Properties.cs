// Stand-in for the Mercury particle engine: the tests read particle state the game never reads.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Bennu.Tests")]
