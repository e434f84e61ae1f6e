namespace BranoMex.SDK.Native
{
    using System;
    using System.IO;
    using System.IO.Pipes;

    /// <summary>
    /// The platform's named pipes: System.IO.Pipes (on Mono under Unix these are Unix domain
    /// sockets, so both ends must run on that runtime).
    /// </summary>
    public class NativePipeImplementation
    {
        private static readonly NativePipeImplementation fServices = new NativePipeImplementation();

        public static NativePipeImplementation GetServices()
        {
            return fServices;
        }

        /// <summary>Connects to the pipe named path on server ("." or empty for this machine).</summary>
        public Stream Connect(string server, string path)
        {
            var pipe = new NamedPipeClientStream(String.IsNullOrEmpty(server) ? "." : server, path, PipeDirection.InOut);
            pipe.Connect(30000);
            return pipe;
        }
    }
}
