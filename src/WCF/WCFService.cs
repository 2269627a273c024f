/*
 * Hosts one object as a WCF service at a single URI, with one endpoint per registered contract
 * interface sharing a binding chosen for that URI and streaming mode, plus an optional UDP
 * discovery endpoint. Interfaces can be added or cleared only while the host is stopped.
 * StartService builds and opens the host, StopService closes it and is also registered on the
 * dispose stack. The static helpers run inside a service operation and read the client id, IP
 * address and process name headers that WCFConnection attaches to its endpoint address.
 */
namespace RenlaVan.Utilities.WCF
{
    using System;
    using System.Collections.Generic;
    using System.ServiceModel;
    using System.ServiceModel.Description;
    using System.ServiceModel.Discovery;
    using System.ServiceModel.Channels;
    using RenlaVan.Interfaces.Dispose;
    using RenlaVan.Utilities.Dispose;

    public sealed class WCFService : DisposableObjectBase
    {
        private List<Type> Interfaces { get; } = new List<Type>();

        public bool ServiceStarted { get; private set; }

        private ServiceHost _serviceHost;

        public WCFService(IDisposeStack disposeStack)
            : base(disposeStack)
        {
            this.DisposeStack.Push(new DisposableAction(() => { this.StopService(); })); //We want to stop the service when it gets disposed
        }

        public static string FormatURI(string uri, bool enableTCP, string hostNameOrIPAddress, int tcpPortNumber)
        {
            return Bindings.FormatURI(uri, enableTCP, hostNameOrIPAddress, tcpPortNumber);
        }

        public static (TCallbackChannel callbackChannel, string clientId, string clientIPAddress, string clientProcessName) GetClientInformation<TCallbackChannel>()
        {
            // Only valid during a service operation; elsewhere OperationContext.Current is null.
            var context = GetCurrentOperationContext();

            var callbackChannel = context.GetCallbackChannel<TCallbackChannel>();
            var messageHeaders = context.RequestContext.RequestMessage.Headers;

            var index = messageHeaders.FindHeader(Constants.WCFClientId, string.Empty);
            // A header is absent when the client did not add it, for example a client not built on
            // WCFConnection; Constants supply the fallback values.
            var clientId = index >= 0 ? messageHeaders.GetHeader<string>(index) : Constants.Anonymous;

            index = messageHeaders.FindHeader(Constants.WCFClientIPAddress, string.Empty);
            var clientIPAddress = index >= 0 ? messageHeaders.GetHeader<string>(index) : Constants.UnknownIPAddress;

            index = messageHeaders.FindHeader(Constants.WCFClientProcessName, string.Empty);
            var clientProcessName = index >= 0 ? messageHeaders.GetHeader<string>(index) : Constants.UnknownProcess;

            return (callbackChannel, clientId, clientIPAddress, clientProcessName);
        }

        public static OperationContext GetCurrentOperationContext()
        {
            return OperationContext.Current;
        }

        public void ClearInterfacesToHost()
        {
            // Changes while started are ignored, since the endpoints are fixed once the host is
            // open.
            if (this.ServiceStarted)
            {
                return;
            }

            this.Interfaces.Clear();
        }

        public void AddInterfaceToHost(Type interfaceType)
        {
            if (this.ServiceStarted)
            {
                return;
            }

            // Takes effect at the next StartService; no duplicate check is made.
            this.Interfaces.Add(interfaceType);
        }

        public bool StartService(object singletonInstance, string serviceURI, bool streamingMode = false, bool discoverable = false)
        {
            // A second start returns false, unlike WCFConnection.ConnectToService, which reports
            // true when already connected.
            if (this.ServiceStarted)
            {
                return false;
            }

            var success = true;
            try
            {
                var binding = Bindings.CreateBinding(Bindings.GetBindingType(serviceURI, streamingMode));

                // The instance constructor makes the host serve every call with this one object.
                this._serviceHost = new ServiceHost(singletonInstance);
                this._serviceHost.Description.Behaviors.Add(Bindings.GetThrottlingBehavior());
                // With several interfaces, each contract gets its own endpoint at the same address
                // and binding.
                foreach (var interfaceType in this.Interfaces)
                {
                    this._serviceHost.AddServiceEndpoint(interfaceType, binding, serviceURI);
                }

                if (discoverable)
                {
                    // The discovery behavior plus a UDP discovery endpoint lets clients find the
                    // endpoints through WS-Discovery probes.
                    this._serviceHost.Description.Behaviors.Add(new ServiceDiscoveryBehavior());
                    this._serviceHost.AddServiceEndpoint(new UdpDiscoveryEndpoint());
                }

                this._serviceHost.Open();
                // Open can return without reaching Opened; that case is aborted and reported as
                // failure.
                if (this._serviceHost.State != CommunicationState.Opened)
                {
                    this._serviceHost.Abort();
                    this._serviceHost = null;
                    success = false;
                }
                else
                {
                    this.ServiceStarted = true;
                }
            }
            catch
            {
                /*Intentional*/
                if ((this._serviceHost != null) && (this._serviceHost.State == CommunicationState.Faulted))
                {
                    try
                    {
                        this._serviceHost.Abort();
                    }
                    catch
                    {
                        /*Intentional*/
                    }
                }

                // Whatever failed, the host is dropped and ServiceStarted stays false, so
                // StartService can be tried again.
                this._serviceHost = null;
                success = false;
            }

            return success;
        }

        public bool StopService()
        {
            if (!this.ServiceStarted)
            {
                return false;
            }

            var success = true;

            try
            {
                // Close waits up to Bindings.CloseTimeOut; a host not closed by then is aborted
                // before being disposed.
                this._serviceHost.Close(Bindings.CloseTimeOut);
                if (this._serviceHost.State != CommunicationState.Closed)
                {
                    this._serviceHost.Abort();
                }

                ((IDisposable)this._serviceHost).Dispose();

                this._serviceHost = null;
                this.ServiceStarted = false;
            }
            catch
            {
                /*Intentional*/
                if ((this._serviceHost != null) && (this._serviceHost.State == CommunicationState.Faulted))
                {
                    try
                    {
                        this._serviceHost.Abort();
                    }
                    catch
                    {
                        /*Intentional*/
                    }
                }

                // The host is dropped even when closing throws, and ServiceStarted with it, so
                // StartService can be called again.
                this._serviceHost = null;
                this.ServiceStarted = false;

                success = false;
            }

            return success;
        }

    }
}
