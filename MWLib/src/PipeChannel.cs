using System;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.Threading.Tasks;

namespace MWLib
{
    /// <summary>
    /// Works around faults of mono's named pipe transport (NetNamedPipeBinding, streamed), which
    /// the runtime and the editor talk over. Mono's listener serves one pipe instance at a time and
    /// makes the next one only after the last call's channel closed; the instances of a pipe name
    /// share one listening socket, which closes when the last instance closes. Its request channel
    /// keeps the connection of a call in one field, so calls from two threads at once would mix
    /// their connections and leave one the listener waits on for good, and every later call with
    /// it; and it applies no timeout of its own.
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
        /// The channel (from ChannelFactory.CreateChannel) with its calls made one at a time, each
        /// tried again while it fails to connect, and each failing with a TimeoutException when it
        /// has not ended within the channel's OperationTimeout (the binding's SendTimeout). Such a
        /// call goes on in the background, and the next call waits for it, again at most that long.
        /// Every call connects anew; one that connects just as the instance that answered the call
        /// before closes is reset ("Connection reset by peer", "The socket has been shut down")
        /// before its request is sent. Only failures thrown while the channel connects
        /// (NamedPipeRequestChannel.CreateClient) are tried again, so no request runs twice.
        /// </summary>
        public static T Create<T>(T channel)
        {
            return (T)new PipeChannel(typeof(T), channel).GetTransparentProxy();
        }

        public override IMessage Invoke(IMessage msg)
        {
            RealProxy proxy = RemotingServices.GetRealProxy(channel);
            Task<IMessage> call = Task.Run(() =>
            {
                lock (channel)
                {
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
            });
            if (!((IAsyncResult)call).AsyncWaitHandle.WaitOne(((IContextChannel)channel).OperationTimeout))
            {
                throw new TimeoutException("The call over the pipe was not answered in time.");
            }
            return call.GetAwaiter().GetResult();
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
