using System;
using System.ServiceModel;
using System.Windows.Forms;
using System.Xml;
using MWLib;

namespace MW3g
{
    static class program
    {
        public static FormMain main = null;
        public static FormMain form1 = null;

        /// <summary>
        /// args[0] is the process id of the runtime that started the editor. The pipe the runtime
        /// calls is open before the window is built, and so is the channel back to the runtime
        /// that the window asks for its devices.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            ServiceHost host = new ServiceHost(typeof(MW3gPipe), new Uri("net.pipe://localhost/MW3g"));
            host.AddServiceEndpoint(typeof(IMacroWorks3g), PipeBinding(), "PipeMW3g");
            host.Open();
            FormMain.MW3rProxy = PipeChannel.Create(new ChannelFactory<IMacroWorks3r>(PipeBinding(), new EndpointAddress("net.pipe://localhost/MW3r/PipeMW3r")).CreateChannel());

            Application.EnableVisualStyles();
            main = new FormMain(args);
            form1 = main;
            Application.Run(main);
            host.Abort();
        }

        /// <summary>
        /// The runtime's quotas, one-day receive timeout and 20 s send timeout (after which
        /// PipeChannel ends a call); named pipes under mono need streamed transfer on both ends.
        /// </summary>
        static NetNamedPipeBinding PipeBinding()
        {
            XmlDictionaryReaderQuotas readerQuotas = new XmlDictionaryReaderQuotas();
            readerQuotas.MaxStringContentLength = int.MaxValue;
            readerQuotas.MaxArrayLength = int.MaxValue;
            readerQuotas.MaxDepth = int.MaxValue;
            readerQuotas.MaxBytesPerRead = int.MaxValue;
            readerQuotas.MaxNameTableCharCount = int.MaxValue;

            NetNamedPipeBinding binding = new NetNamedPipeBinding();
            binding.ReceiveTimeout = TimeSpan.FromDays(1.0);
            binding.ReaderQuotas = readerQuotas;
            binding.MaxReceivedMessageSize = int.MaxValue;
            binding.MaxBufferPoolSize = int.MaxValue;
            binding.MaxBufferSize = int.MaxValue;
            binding.TransferMode = TransferMode.Streamed;
            binding.SendTimeout = TimeSpan.FromSeconds(20);
            return binding;
        }
    }
}
