using System.Runtime.CompilerServices;

// Testy zámkov (tests/Mapper) siahajú na internal triedy.
[assembly: InternalsVisibleTo("CALLAZA.EFAKTURY.Tests")]
