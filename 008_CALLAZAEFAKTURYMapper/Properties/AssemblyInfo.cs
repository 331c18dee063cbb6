using System.Runtime.CompilerServices;

// Testy zámkov, licencie a servisného kľúča (tests/Mapper) siahajú na internal triedy.
[assembly: InternalsVisibleTo("CALLAZA.EFAKTURY.Tests")]
