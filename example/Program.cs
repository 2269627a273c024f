/*
 * Hosts a greeter WCF service and calls it from the same process. GreeterStub answers Greet
 * through its base Invoke, then hands a Greeted callback to its subscriptions. GreeterProxy makes
 * the call through DoRemoteCall. Its GreeterSink receives the callback and raises it as the
 * Greeted notification. Main wires these together, registering every disposable on one
 * DisposeStack so that leaving its using block releases them all. It then prints the ping result,
 * the answer and the callback, waiting up to five seconds for the callback.
 */
using System;
using System.IO;
using System.ServiceModel;
using System.Threading;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Interfaces.Process;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Logging;
using RenlaVan.Utilities.MultiPC;
using RenlaVan.Utilities.Notifications;
using RenlaVan.Utilities.Process;
using RenlaVan.Utilities.WCF;

namespace RenlaVan.Example
{
	/// <summary>
	/// CallbackContract ties IGreeterCallbacks to this contract; the ServiceModel classes read the
	/// attribute in GetCallbackChannel to build the proxy through which the service calls the
	/// client.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(IGreeterCallbacks))]
	public interface IGreeter : IPing, ISubscription
	{
		[OperationContract]
		string Greet(string name);
	}

	public interface IGreeterCallbacks
	{
		/// <summary>
		/// Because the call is one-way, the ServiceModel channel proxy returns without waiting for
		/// it to be served, so Greet never blocks on the client's handler.
		/// </summary>
		[OperationContract(IsOneWay = true)]
		void Greeted(string name);
	}

	public interface IGreeterNotifications
	{
		INotification<string> Greeted { get; }
	}

	public sealed class GreeterStub : StubWithCallbacks<IGreeterCallbacks>, IGreeter
	{
		public GreeterStub(IDisposeStack disposeStack, bool enableMultiPC) : base(disposeStack, enableMultiPC, true)
		{
		}

		/// <summary>
		/// GreeterProxy uses the same RawURI and PortNumber. Listeners are matched on scheme, port
		/// and path, so if the two disagree, the proxy's first call fails.
		/// </summary>
		protected override string RawURI => "net.pipe://localhost/RenlaVan/Greeter";
		protected override int PortNumber => 8732;
		protected override bool StreamingMode => false;
		protected override bool Discoverable => false;

		protected override void RegisterInterfaces() => RegisterInterface(typeof(IGreeter));

		protected override void SubscribeNotifications()
		{
		}

		public string Greet(string name)
		{
			var answer = Invoke(() => $"Hello, {name}!");
			// The callback is keyed by its name, so only subscribers interested in "Greeted"
			// receive it. Because the callback is one-way, it can reach the client before or after
			// the answer does.
			Subscriptions.FireCallback(nameof(IGreeterCallbacks.Greeted), x => x.Greeted(name));
			return answer;
		}
	}

	public sealed class GreeterSink : CallbacksSinkBase, IGreeterCallbacks, IGreeterNotifications
	{
		/// <summary>
		/// A string can be assigned here only through an implicit conversion on
		/// Notification&lt;string&gt;, which builds the notification from the name "Greeted".
		/// </summary>
		private Notification<string> Greeted { get; } = "Greeted";

		public GreeterSink(IDisposeStack disposeStack, IDispatcher dispatcherForNotifications) : base(disposeStack, dispatcherForNotifications)
		{
		}

		/// <summary>
		/// Outsiders get only the INotification view for subscribing; the private property keeps
		/// the raising side inside the sink.
		/// </summary>
		INotification<string> IGreeterNotifications.Greeted => Greeted;

		/// <summary>
		/// Turns each service callback into a Greeted notification through the base Raise, which
		/// was given the dispatcher meant for notifications.
		/// </summary>
		void IGreeterCallbacks.Greeted(string name) => Raise(Greeted, name);
	}

	public sealed class GreeterProxy : ProxyWithNotifications<IGreeter, IGreeterCallbacks, IGreeterNotifications, GreeterSink>
	{
		/// <summary>
		/// The sink is built with the same stack and dispatcher, so it is disposed with everything
		/// else and its notifications use this dispatcher.
		/// </summary>
		public GreeterProxy(IDisposeStack disposeStack, IDispatcher dispatcher, IServerModel serverModel)
			: base(disposeStack, dispatcher, serverModel, true, true, new GreeterSink(disposeStack, dispatcher))
		{
		}

		protected override string RawURI => "net.pipe://localhost/RenlaVan/Greeter";
		protected override int PortNumber => 8732;
		protected override bool StreamingMode => false;

		public string Greet(string name) => DoRemoteCall(x => x.Greet(name));
	}

	/// <summary>
	/// Serves a greeter and calls it: -name=text, -logfolder=folder, -multipc=true for net.tcp.
	/// </summary>
	public static class Program
	{
		public static void Main(string[] args)
		{
			ICommandLineArguments arguments = new CommandLineArguments(args);
			// When -multipc is absent, the value is false, so the stub and the ServerModel both
			// take the non-multi-PC path.
			var multiPC = arguments.GetArgumentValue("multipc", false);

			using (var disposeStack = new DisposeStack())
			{
				IDisposeStack stack = disposeStack;
				// When -logfolder is absent, logs go to a RenlaVanExample folder under the system
				// temp path.
				var logFolder = arguments.GetArgumentValue("logfolder", Path.Combine(Path.GetTempPath(), "RenlaVanExample"));
				LogMessage.Initialize<LogFile>(stack, new LoggingConfiguration { LogFolder = logFolder }, false);
				IDispatcher dispatcher = new Dispatcher(stack, "Example", "Example notifications");
				// The event is pushed on the stack, so it is disposed when the using block ends.
				var callbackArrived = stack.Push(new ManualResetEventSlim());
				// The handler writes this before setting the event; it is read only if Wait
				// returns true.
				var callback = string.Empty;

				var stub = new GreeterStub(stack, multiPC);
				var proxy = new GreeterProxy(stack, dispatcher, new ServerModel(multiPC, "localhost"));
				// The handler is associated before Connect and Greet, so any Greeted callback
				// finds it already in place.
				proxy.Notifications.Greeted.Associate(stack, x => { callback = x; callbackArrived.Set(); });
				// The service must be listening before the proxy's first call; otherwise, the
				// channel finds no endpoint, throws a CommunicationException and faults its
				// factory.
				stub.Initialize();
				proxy.ProxyItf.Connect();

				Console.WriteLine($"Service: {stub.URI}");
				Console.WriteLine($"Ping: {proxy.ProxyItf.Ping()}");
				Console.WriteLine($"Answer: {proxy.Greet(arguments.GetArgumentValue("name", "World"))}");
				Console.WriteLine($"Callback: Greeted {(callbackArrived.Wait(TimeSpan.FromSeconds(5)) ? callback : "<none>")}");
				// Logging is terminated while the dispatcher and the proxies on the stack are
				// still alive.
				LogMessage.Terminate();
			}
		}
	}
}
