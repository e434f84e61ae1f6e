using System.Runtime.CompilerServices;

// TemplatePreprocessor, the file system and registry adapters, the licence manager and the product
// info form are internal; the tests reach them directly.
[assembly: InternalsVisibleTo("BranoMex.Tests")]
