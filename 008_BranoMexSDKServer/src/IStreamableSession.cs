/*
 * Extends a session with disposal and with loading from or saving to a stream.
 */
using System;
using System.IO;

namespace BranoMex.SDK.Server
{
    public interface IStreamableSession : ISession, IDisposable
    {
        void LoadFromStream(Stream stream);
        void SaveToStream(Stream stream);
    }
}
