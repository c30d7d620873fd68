using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;

namespace MWLib
{
    /// <summary>
    /// Works around a fault of mono's named pipe transport (NetNamedPipeBinding, streamed), which
    /// the runtime and the editor talk over. Mono's listener serves one pipe instance at a time and
    /// makes the next one only after the last call's channel closed; the instances of a pipe name
    /// share one listening socket, which closes when the last instance closes.
    /// </summary>
    public class PipeChannel : RealProxy, IRemotingTypeInfo
    {
        object channel;

        PipeChannel(Type contract, object channel)
            : base(contract)
        {
            this.channel = channel;
        }

        /// <summary>
        /// The channel (from ChannelFactory.CreateChannel) with each call tried again while it fails
        /// to connect. Every call connects anew; one that connects just as the instance that answered
        /// the call before closes is reset ("Connection reset by peer", "The socket has been shut
        /// down") before its request is sent. Only failures thrown while the channel connects
        /// (NamedPipeRequestChannel.CreateClient) are tried again, so no request runs twice.
        /// </summary>
        public static T Create<T>(T channel)
        {
            return (T)new PipeChannel(typeof(T), channel).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            RealProxy proxy = RemotingServices.GetRealProxy(channel);
            for (int attempt = 1; ; attempt++)
            {
                try
                {
                    return proxy.Invoke(msg);
                }
                catch (Exception ex) when (attempt < 10 && ex.StackTrace.Contains("NamedPipeRequestChannel.CreateClient"))
                {
                }
            }
        }

        /// <summary>
        /// Casts as the channel does (IClientChannel for its events).
        /// </summary>
        public bool CanCastTo(Type fromType, object o)
        {
            return fromType.IsInstanceOfType(channel);
        }

        public string TypeName { get; set; }
    }
}
