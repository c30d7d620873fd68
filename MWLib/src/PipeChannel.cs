using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;

namespace MWLib
{
    /// <summary>
    /// Works around two faults of mono's named pipe transport (NetNamedPipeBinding, streamed), which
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

        /// <summary>
        /// Aborts the host and closes the pipe instance its listeners still wait on: mono's listener
        /// closes nothing when it closes, so in the same process a host opened again on that pipe
        /// (the editor started again) cannot make its own instance ("All pipe instances are busy")
        /// and tries again every 100 ms for as long as it is open.
        /// </summary>
        public static void CloseHost(ServiceHost host)
        {
            List<IChannelListener> listeners = new List<IChannelListener>();
            foreach (ChannelDispatcherBase dispatcher in host.ChannelDispatchers)
            {
                listeners.Add(dispatcher.Listener);
            }
            host.Abort();
            foreach (IChannelListener listener in listeners)
            {
                FieldInfo field = listener.GetType().GetField("active_server", BindingFlags.Instance | BindingFlags.NonPublic);
                IDisposable server = field == null ? null : (IDisposable)field.GetValue(listener);
                if (server != null)
                {
                    server.Dispose();
                }
            }
        }
    }
}
