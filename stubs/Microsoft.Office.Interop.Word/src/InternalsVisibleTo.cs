// The VSTO runtime stand-in (Microsoft.Office.Tools.Word) learns from the in-memory documents when
// they close, as the real runtime learns it from Word.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Microsoft.Office.Tools.Word")]
