namespace BranoMex.SDK
{
    using System;

    /// <summary>Marker for every channel, client or server side.</summary>
    public interface IChannel
    {
    }

    /// <summary>Marker for the request a channel hands to Message.InitializeRequest/FinalizeRequest.</summary>
    public interface IRequest
    {
    }

    public interface IHttpClientChannel : IHttpRequest
    {
    }

    /// <summary>A channel that can fetch the RODL of the server it talks to.</summary>
    public interface IRodlAccess
    {
        BranoMex.SDK.Rodl.RodlLibrary RetrieveRodl();
    }

    /// <summary>Marker for channels that can run several requests at once.</summary>
    public interface IMultiThreadAwareChannel
    {
    }

    /// <summary>Marker for every service implementation and generated proxy.</summary>
    public interface IROService
    {
    }

    /// <summary>Marker for the asynchronous interfaces of generated proxies.</summary>
    public interface IROService_Async
    {
    }

    /// <summary>Marker for event sink interfaces.</summary>
    public interface IROEventSink
    {
    }

    public interface IROEventSinkHandlers
    {
        int Count { get; }
        IROEventSink this[int index] { get; }
    }

    /// <summary>Creates instances of one type without reflection on its constructors.</summary>
    public interface ITypeActivator
    {
        object CreateInstance();
    }

    /// <summary>Types that write and read their own layout through a Serializer.</summary>
    public interface ISerializable
    {
        void Write(Serializer serializer);
        void Read(Serializer serializer);
    }

    /// <summary>The factory a Serializer uses to create complex types by name.</summary>
    public interface ITypeFactory : IROSerializerTypeFactory
    {
    }

    public delegate void ThreadPoolCallback(ThreadPool pool);

    public interface IThreadPool : IDisposable
    {
        void QueueItem(ThreadPoolCallback callback);
    }
}

namespace BranoMex.SDK
{
    /// <summary>A channel that can run over TLS, with its TLS settings.</summary>
    public interface ISecureConnectionChannel
    {
        BranoMex.InternetPack.SslConnectionFactory SslOptions { get; }
    }
}
