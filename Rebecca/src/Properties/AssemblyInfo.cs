/*
 * Assembly attributes that the SDK does not generate: the test assembly may reach the program's
 * internal classes (LangIniParser, the managers).
 */
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Tests")]
