/*
 * Manages the client side of a WCF link: a channel factory and channel built from a service URI, a
 * binding picked for that URI and streaming mode, and an optional callback object for duplex
 * contracts. ConnectToService stores the URI, callback and mode so Reconnect can rebuild the
 * factory. Every remote call goes through InternalDoRemoteCall, which can reconnect once on a
 * communication failure. Each endpoint carries headers with a fresh client id, the local IP
 * address and the process name, and disposing the object disconnects.
 */
namespace RenlaVan.Utilities.WCF
{
    using System;
    using System.Diagnostics;
    using System.ServiceModel;
    using RenlaVan.Interfaces.Dispose;
    using RenlaVan.Utilities.Dispose;
    using RenlaVan.Utilities.Network;
    using RenlaVan.Utilities.Process;

    public class WCFConnection<TChannel> : DisposableObjectBase
    {
        private ChannelFactory<TChannel> ChannelFactory { get; set; }

        private string ServiceURI { get; set; }

        private object Callback { get; set; }

        private bool StreamingMode { get; set; }

        public bool Connected { get; private set; }

        public TChannel Channel { get; private set; }
        /// <summary>
        /// Default ping window for PingWithRetry, in seconds.
        /// </summary>
        protected const int MaxPingTimeInSeconds = 60;

        public WCFConnection(IDisposeStack disposeStack)
            : base(disposeStack)
        {
            this.DisposeStack.Push(new DisposableAction(this.DisconnectFromService)); //We want to disconnect from the service when the connection gets disposed
        }

        public virtual bool ConnectToService(string serviceURI, object callback = null, bool streamingMode = false)
        {
            // Returns true without comparing the URI, callback or mode, so connecting elsewhere
            // needs DisconnectFromService first.
            if (this.Connected)
            {
                return true;
            }

            var (success, channelFactory, channel) = Connect(serviceURI, callback, streamingMode);
            if (!success)
            {
                return false;
            }

            this.ServiceURI = serviceURI;
            this.Callback = callback;
            this.StreamingMode = streamingMode;
            this.ChannelFactory = channelFactory;
            this.Channel = channel;
            this.Connected = true;
            return true;
        }

        public virtual void DisconnectFromService()
        {
            if (!this.Connected)
            {
                return;
            }

            // The channel is cleared before its factory is closed and disposed, and all stored
            // settings are reset, so Reconnect refuses to run until ConnectToService is called
            // again.
            this.Channel = default;
            Disconnect(this.ChannelFactory);

            this.ChannelFactory = null;
            this.ServiceURI = string.Empty;
            this.Callback = null;
            this.StreamingMode = false;
            this.Connected = false;
        }

        public virtual bool Reconnect()
        {
            if (!this.Connected)
            {
                return false;
            }

            Disconnect(this.ChannelFactory);
            var (success, channelFactory, channel) = Connect(this.ServiceURI, this.Callback, this.StreamingMode);
            if (!success)
            {
                // After a failed reconnect Connected is false, so DoRemoteCall and PingWithRetry
                // throw InvalidOperationException until ConnectToService succeeds again.
                this.Connected = false;
                return false;
            }

            this.ChannelFactory = channelFactory;
            this.Channel = channel;
            return true;
        }

        public virtual bool PingWithRetry(Func<TChannel, bool> pingMethod, Func<bool> shouldIStop, int timeout = MaxPingTimeInSeconds)
        {
            if (!this.Connected)
            {
                throw new InvalidOperationException("Not Connected!");
            }

            try
            {
                var stopwatch = Stopwatch.StartNew();
                // Pings, then reconnects, with no pause, until a ping succeeds, shouldIStop
                // returns true or timeout seconds pass; with the default 60, attempts go on for
                // about a minute.
                while (!shouldIStop.Invoke() && stopwatch.Elapsed.TotalSeconds <= timeout)
                {
                    if (this.DoRemoteCall(pingMethod, false, false))
                    {
                        return true;
                    }

                    if (shouldIStop.Invoke())
                    {
                        return false;
                    }

                    // If this reconnect fails, the next DoRemoteCall throws because Connected is
                    // false, and the catch below turns that into false.
                    this.Reconnect();
                }

                return false;
            }
            catch
            {
                // Any exception, including one from pingMethod or shouldIStop, ends the loop with
                // false.
                return false;
            }
        }

        public TResult DoRemoteCall<TResult>(Func<TChannel, TResult> interfaceMethod, bool recover, bool rethrow)
        {
            if (!this.Connected)
            {
                throw new InvalidOperationException("Not Connected!");
            }

            // The local function captures the result. When the call fails and rethrow is false,
            // default(TResult) comes back, such as Guid.Empty or false, and callers cannot tell it
            // from a real default reply.
            var result = default(TResult);
            void action() => result = interfaceMethod(this.Channel);
            this.InternalDoRemoteCall(action, recover, rethrow);

            return result;
        }

        public bool DoRemoteCall(Action<TChannel> interfaceMethod, bool recover, bool rethrow)
        {
            if (!this.Connected)
            {
                throw new InvalidOperationException("Not Connected!");
            }

            return this.InternalDoRemoteCall(() => interfaceMethod(this.Channel), recover, rethrow);
        }

        private static (bool, ChannelFactory<TChannel>, TChannel) Connect(string serviceURI, object callback, bool streamingMode)
        {
            var success = false;
            ChannelFactory<TChannel> channelFactory = null;
            var channel = default(TChannel);

            try
            {
                var binding = Bindings.CreateBinding(Bindings.GetBindingType(serviceURI, streamingMode));
                // A new Guid is made on each Connect, so every reconnect presents a different
                // client id; WCFService.GetClientInformation looks these headers up by the same
                // names with an empty namespace.
                var endpoint = new EndpointAddress(new Uri(serviceURI),
                    System.ServiceModel.Channels.AddressHeader.CreateAddressHeader(Constants.WCFClientId, string.Empty, Guid.NewGuid().ToString()),
                    System.ServiceModel.Channels.AddressHeader.CreateAddressHeader(Constants.WCFClientIPAddress, string.Empty, NetworkUtils.GetLocalIPAddress()),
                    System.ServiceModel.Channels.AddressHeader.CreateAddressHeader(Constants.WCFClientProcessName, string.Empty, ProcessUtils.GetProcessName())
                );
                // A contract type without ServiceContractAttribute yields null here, the member
                // access throws, and the catch turns that into failure.
                var channelShape = (ServiceContractAttribute)Attribute.GetCustomAttribute(typeof(TChannel), typeof(ServiceContractAttribute));
                if (channelShape.CallbackContract != null)
                {
                    if (callback == null)
                    {
                        throw new InvalidOperationException("ServiceContract has a CallbackContract, so you need to give me a callback instance!");
                    }

                    // A duplex factory is required when the contract declares a callback contract;
                    // the callback object receives the service's calls.
                    channelFactory = new DuplexChannelFactory<TChannel>(callback, binding, endpoint);
                }
                else
                {
                    channelFactory = new ChannelFactory<TChannel>(binding, endpoint);
                }

                // CreateChannel opens the factory if needed, so the factory state tells whether
                // the connection came up.
                channel = channelFactory.CreateChannel();
                success = channelFactory.State == CommunicationState.Opened;
                if (!success)
                {
                    channelFactory.Abort();
                }
            }
            catch
            {
                // Only a faulted factory is aborted and disposed here; the result is failure
                // either way.
                if ((channelFactory != null) && (channelFactory.State == CommunicationState.Faulted))
                {
                    try
                    {
                        channelFactory.Abort();
                    }
                    catch
                    {
                        /*Intentional*/
                    }

                    ((IDisposable)channelFactory).Dispose();
                }

                channelFactory = null;
            }

            return (success, channelFactory, channel);
        }

        private static void Disconnect(ChannelFactory channelFactory)
        {
            try
            {
                // A faulted factory cannot be closed gracefully, so it is aborted; otherwise Close
                // gets Bindings.CloseTimeOut, and a close that has not finished by then is
                // aborted.
                if (channelFactory.State == CommunicationState.Faulted)
                {
                    channelFactory.Abort();
                }
                else
                {
                    channelFactory.Close(Bindings.CloseTimeOut);
                    if (channelFactory.State != CommunicationState.Closed)
                    {
                        channelFactory.Abort();
                    }
                }
            }
            catch
            {
                if (channelFactory.State == CommunicationState.Faulted)
                {
                    try
                    {
                        channelFactory.Abort();
                    }
                    catch
                    {
                        /*Intentional*/
                    }
                }
            }

            ((IDisposable)channelFactory).Dispose();
        }

        private bool InternalDoRemoteCall(Action actionUsingChannel, bool recover, bool rethrow)
        {
            var success = false;
            Exception exception = null;

            // One attempt, or two when recover is true. Trace with recover true: a
            // CommunicationException sets recoverNow and drops count to 1, the second pass
            // reconnects and retries, and another failure drops it to 0 and ends the loop.
            var count = 1;
            if (recover)
            {
                count += 1;
            }

            var recoverNow = false;
            while (count > 0)
            {
                if (recoverNow)
                {
                    // A failed reconnect ends the attempts and keeps the earlier exception for
                    // rethrow.
                    if (!this.Reconnect())
                    {
                        break;
                    }
                }

                try
                {
                    // An unopened factory is sent down the CommunicationException path so that it
                    // triggers a reconnect when recover is true.
                    if (this.ChannelFactory.State != CommunicationState.Opened)
                    {
                        throw new CommunicationException();
                    }

                    actionUsingChannel(); //Do not doit outside the try/catch so that WCF exceptions are also caches
                    success = true;
                    break;
                }
                catch (FaultException e)
                {
                    //In case of a fault exception we don't want to do a reconnection because this should be a "business" exception
                    exception = e;
                    break;
                }
                catch (CommunicationException e1)
                {
                    // FaultException derives from CommunicationException, which is why it is
                    // caught first; only other communication failures reach here and ask for
                    // recovery.
                    exception = e1;
                    recoverNow = true;
                }
                catch (Exception e1) //any other exception we don't want to do a reconnection because this should be a "business" exception
                {
                    exception = e1;
                    break;
                }

                count -= 1;
            }

            // Without rethrow, every failure, a business fault included, shows up only as the
            // false result.
            if (!success && (exception != null) && rethrow)
            {
                throw exception;
            }

            return success;
        }
    }
}
