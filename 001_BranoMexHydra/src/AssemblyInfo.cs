using System.Runtime.CompilerServices;

// InternalPluginDescriptor is internal: the example host (stubs/HydraHost) describes plug-in
// types through it, as does the test project.
[assembly: InternalsVisibleTo("HydraHost")]
[assembly: InternalsVisibleTo("BranoMex.Tests")]
