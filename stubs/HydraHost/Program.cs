// Stand-in for the Hydra host application, which is not part of this product: the example host
// loads a plug-in assembly, describes each plug-in type through InternalPluginDescriptor, checks
// its name and the interfaces it answers to, creates the instance and reports what it found.
// Usage: mono HydraHost.exe [plug-in assembly]   (without one it reads its own SamplePlugins.cs)
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using BranoMex.Hydra;
using BranoMex.Hydra.CrossPlatform;

namespace HydraHost
{
    public class Program : IHYCrossPlatformHost
    {
        public static void Main(string[] args)
        {
            Assembly plugins = args.Length > 0 ? Assembly.LoadFrom(args[0]) : typeof(Program).Assembly;
            // The interfaces a host can ask for: Hydra's own and those the plug-in assembly declares.
            Type[] known = typeof(IPlugin).Assembly.GetExportedTypes().Concat(plugins.GetExportedTypes())
                .Where(t => t.IsInterface && t.IsDefined(typeof(GuidAttribute), false)).ToArray();
            Type[] types = plugins.GetExportedTypes()
                .Where(t => t.IsClass && !t.IsAbstract && typeof(IPlugin).IsAssignableFrom(t)).ToArray();
            Console.WriteLine("{0}: {1} plug-in type(s)", plugins.GetName().Name, types.Length);
            var host = new Program();
            foreach (Type type in types)
            {
                var descriptor = new InternalPluginDescriptor(type);
                Console.WriteLine("plug-in \"{0}\" (type {1}), user data \"{2}\", type check {3}", descriptor.Name,
                    type.FullName, descriptor.UserData, descriptor.CheckPluginType(type.Name) ? "ok" : "FAILED");
                var answers = known.Where(i => { Guid id = i.GUID; return descriptor.CheckPluginInterface(ref id); });
                Console.WriteLine("  interfaces: {0}", String.Join(", ", answers.Select(i => i.Name).DefaultIfEmpty("none")));
                try
                {
                    object instance = descriptor.CreateInstance();
                    if (instance is IHYCrossPlatformPlugin plugin)
                        plugin.Host = host;
                    Console.WriteLine("  created: {0}", instance);
                }
                catch (TargetInvocationException e)
                {
                    Console.WriteLine("  refused: {0}: {1}", e.InnerException.GetType().Name, e.InnerException.Message);
                }
            }
        }
    }
}
