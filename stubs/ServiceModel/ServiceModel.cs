// A stand-in for WCF (System.ServiceModel): hosts and channels meet in one process, with no sockets.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Threading.Tasks;
using System.Xml;

namespace System.ServiceModel
{
	[AttributeUsage(AttributeTargets.Interface | AttributeTargets.Class)]
	public sealed class ServiceContractAttribute : Attribute
	{
		public Type CallbackContract { get; set; }
	}

	[AttributeUsage(AttributeTargets.Method)]
	public sealed class OperationContractAttribute : Attribute
	{
		public bool IsOneWay { get; set; }
	}

	public enum CommunicationState
	{
		Created,
		Opened,
		Closed,
		Faulted,
	}

	public enum TransferMode
	{
		Buffered,
		Streamed,
	}

	public enum SecurityMode
	{
		None,
		Transport,
	}

	public enum NetNamedPipeSecurityMode
	{
		None,
	}

	// Mono checks that an exception thrown through a channel's proxy is serializable.
	[Serializable]
	public class CommunicationException : Exception
	{
		public CommunicationException()
		{
		}

		public CommunicationException(string message) : base(message)
		{
		}
	}

	[Serializable]
	public class FaultException : CommunicationException
	{
		public FaultException(FaultReason reason) : base(reason.ToString())
		{
		}
	}

	[Serializable]
	public class FaultException<TDetail> : FaultException
	{
		public FaultException(TDetail detail, FaultReason reason) : base(reason)
		{
			Detail = detail;
		}

		[field: NonSerialized]
		public TDetail Detail { get; }
	}

	public class FaultReason
	{
		private string Text { get; }

		public FaultReason(string text)
		{
			Text = text;
		}

		public override string ToString() => Text;
	}

	/// <summary>
	/// Open, Close, Abort and Dispose as WCF's hosts and factories have them.
	/// </summary>
	public abstract class CommunicationObject : IDisposable
	{
		public CommunicationState State { get; protected set; }

		public void Close(TimeSpan timeout) => Abort();

		public void Abort()
		{
			OnClosed();
			State = CommunicationState.Closed;
		}

		void IDisposable.Dispose() => Abort();

		protected virtual void OnClosed()
		{
		}
	}

	public class EndpointAddress
	{
		public EndpointAddress(Uri uri, params AddressHeader[] addressHeaders)
		{
			Uri = uri;
			Headers = addressHeaders;
		}

		internal Uri Uri { get; }
		internal AddressHeader[] Headers { get; }

		/// <summary>
		/// Scheme, port and path; the host is left out, as a listener answers to every name of its
		/// machine.
		/// </summary>
		internal static string Key(Uri uri) => $"{uri.Scheme}:{uri.Port}{uri.AbsolutePath.TrimEnd('/').ToLowerInvariant()}";
	}

	public abstract class Binding
	{
		public TimeSpan SendTimeout { get; set; }
		public TimeSpan ReceiveTimeout { get; set; }
		public TransferMode TransferMode { get; set; }
		public long MaxBufferPoolSize { get; set; }
		public long MaxReceivedMessageSize { get; set; }
		public int MaxBufferSize { get; set; }
		public XmlDictionaryReaderQuotas ReaderQuotas { get; set; }

		internal virtual IEnumerable<BindingElement> CreateBindingElements() => Enumerable.Empty<BindingElement>();
	}

	public class NetNamedPipeBinding : Binding
	{
		public NetNamedPipeBinding(NetNamedPipeSecurityMode securityMode)
		{
		}
	}

	public class NetTcpBinding : Binding
	{
		public NetTcpSecurity Security { get; } = new NetTcpSecurity();
		public OptionalReliableSession ReliableSession { get; } = new OptionalReliableSession();
		public bool PortSharingEnabled { get; set; }
		public int ListenBacklog { get; set; }

		internal override IEnumerable<BindingElement> CreateBindingElements() => new[] { new TcpTransportBindingElement() };
	}

	public class NetTcpSecurity
	{
		public SecurityMode Mode { get; set; }
	}

	public class OptionalReliableSession
	{
		public bool Enabled { get; set; }
		public TimeSpan InactivityTimeout { get; set; }
	}

	/// <summary>
	/// Hosts one instance; its open addresses are entered in a table of the process.
	/// </summary>
	public class ServiceHost : CommunicationObject
	{
		private static Dictionary<string, ServiceHost> OpenHosts { get; } = new Dictionary<string, ServiceHost>();

		public ServiceHost(object singletonInstance)
		{
			SingletonInstance = singletonInstance;
		}

		public ServiceDescription Description { get; } = new ServiceDescription();

		private object SingletonInstance { get; }

		private List<ServiceEndpoint> Endpoints { get; } = new List<ServiceEndpoint>();

		public void AddServiceEndpoint(Type implementedContract, Binding binding, string address)
		{
			AddServiceEndpoint(new ServiceEndpoint { Contract = implementedContract, Address = new Uri(address) });
		}

		public void AddServiceEndpoint(ServiceEndpoint endpoint)
		{
			Endpoints.Add(endpoint);
		}

		public void Open()
		{
			var keys = Endpoints.Where(x => x.Address != null).Select(x => EndpointAddress.Key(x.Address)).Distinct().ToArray();
			lock (OpenHosts)
			{
				if (keys.Any(OpenHosts.ContainsKey))
				{
					State = CommunicationState.Faulted;
					throw new CommunicationException("There is already a listener on " + string.Join(", ", keys));
				}

				foreach (var key in keys)
				{
					OpenHosts.Add(key, this);
				}
			}

			State = CommunicationState.Opened;
		}

		protected override void OnClosed()
		{
			lock (OpenHosts)
			{
				foreach (var key in OpenHosts.Where(x => x.Value == this).Select(x => x.Key).ToArray())
				{
					OpenHosts.Remove(key);
				}
			}
		}

		/// <summary>
		/// The instance that serves the method at the address, from the open host whose endpoint
		/// there has a contract holding the method.
		/// </summary>
		internal static object FindService(Uri address, MethodInfo method)
		{
			var key = EndpointAddress.Key(address);
			lock (OpenHosts)
			{
				if (OpenHosts.TryGetValue(key, out var host) &&
					host.Endpoints.Any(x => x.Address != null && EndpointAddress.Key(x.Address) == key && method.DeclaringType.IsAssignableFrom(x.Contract)))
				{
					return host.SingletonInstance;
				}
			}

			throw new CommunicationException($"There was no endpoint listening at {address} that could accept {method.Name}.");
		}
	}

	public abstract class ChannelFactory : CommunicationObject
	{
		internal object Callback { get; set; }
	}

	public class ChannelFactory<TChannel> : ChannelFactory
	{
		public ChannelFactory(Binding binding, EndpointAddress remoteAddress)
		{
			RemoteAddress = remoteAddress;
		}

		private EndpointAddress RemoteAddress { get; }

		public TChannel CreateChannel()
		{
			State = CommunicationState.Opened;
			return (TChannel)new ChannelProxy(typeof(TChannel), this, method =>
			{
				try
				{
					return (ServiceHost.FindService(RemoteAddress.Uri, method), new OperationContext(this, typeof(TChannel), RemoteAddress.Headers));
				}
				catch (CommunicationException)
				{
					// As a WCF channel does, the factory faults when the service can't be reached.
					State = CommunicationState.Faulted;
					throw;
				}
			}).GetTransparentProxy();
		}
	}

	public class DuplexChannelFactory<TChannel> : ChannelFactory<TChannel>
	{
		public DuplexChannelFactory(object callbackObject, Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
			Callback = callbackObject;
		}
	}

	/// <summary>
	/// The context of the call being served, on the thread that serves it.
	/// </summary>
	public sealed class OperationContext
	{
		[ThreadStatic]
		private static OperationContext _current;

		internal OperationContext(ChannelFactory factory, Type channelType, AddressHeader[] headers)
		{
			Factory = factory;
			ChannelType = channelType;
			RequestContext = new RequestContext(new Message(new MessageHeaders(headers)));
		}

		public static OperationContext Current
		{
			get { return _current; }
			internal set { _current = value; }
		}

		public RequestContext RequestContext { get; }

		private ChannelFactory Factory { get; }

		private Type ChannelType { get; }

		/// <summary>
		/// The client's callback, whose calls fail once the client's factory is closed; default
		/// for a client without one.
		/// </summary>
		public T GetCallbackChannel<T>()
		{
			if (Factory.Callback == null)
			{
				return default(T);
			}

			var callbackContract = ChannelType.GetCustomAttribute<ServiceContractAttribute>().CallbackContract;
			return (T)new ChannelProxy(callbackContract, Factory, method => (Factory.Callback, null)).GetTransparentProxy();
		}
	}

	/// <summary>
	/// Serves each call of a channel on a thread-pool thread, as WCF serves calls on its own
	/// threads; the caller waits unless the operation is one-way.
	/// </summary>
	internal sealed class ChannelProxy : RealProxy
	{
		private const string InternalError = "The server was unable to process the request due to an internal error.";

		private ChannelFactory Factory { get; }

		private Func<MethodInfo, (object, OperationContext)> Resolve { get; }

		public ChannelProxy(Type channelType, ChannelFactory factory, Func<MethodInfo, (object, OperationContext)> resolve)
			: base(channelType)
		{
			Factory = factory;
			Resolve = resolve;
		}

		public override IMessage Invoke(IMessage message)
		{
			var call = (IMethodCallMessage)message;
			var method = (MethodInfo)call.MethodBase;
			if (Factory.State != CommunicationState.Opened)
			{
				throw new CommunicationException("The communication object has been closed.");
			}

			var (target, context) = Resolve(method);
			var served = Task.Run(() => Serve(method, target, call.Args, context));
			var isOneWay = method.GetCustomAttribute<OperationContractAttribute>()?.IsOneWay ?? false;
			return new ReturnMessage(isOneWay ? null : served.GetAwaiter().GetResult(), null, 0, call.LogicalCallContext, call);
		}

		private static object Serve(MethodInfo method, object target, object[] arguments, OperationContext context)
		{
			OperationContext.Current = context;
			try
			{
				return method.Invoke(target, arguments);
			}
			catch (TargetInvocationException exception)
			{
				// Faults reach the caller as they are; anything else is hidden, as WCF does.
				throw exception.InnerException as FaultException ?? new FaultException(new FaultReason(InternalError));
			}
			finally
			{
				OperationContext.Current = null;
			}
		}
	}
}
