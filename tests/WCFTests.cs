/*
 * Runs a WCF stub and its proxies against each other in one process. TestStub hosts ITestService
 * on a named pipe, or on TCP port 8731 when multi-PC is on. TestProxy calls IEchoService, and
 * TestProxyWithNotifications also subscribes for callbacks that TestSink raises as a Changed
 * notification on a dispatcher. The tests cover routing, client headers, fault rethrow,
 * reconnecting, callback filtering and resubscription, subscription snapshots, address conflicts
 * and URI and binding rules.
 */
using System;
using System.Linq;
using System.ServiceModel;
using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Interfaces.Notifications;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.MultiPC;
using RenlaVan.Utilities.Network;
using RenlaVan.Utilities.Notifications;
using RenlaVan.Utilities.Process;
using RenlaVan.Utilities.Tasks;
using RenlaVan.Utilities.WCF;
using Xunit;

namespace RenlaVan.Utilities.Tests
{
	/// <summary>
	/// The Ping operation that the proxies expose through ProxyItf comes from IPing.
	/// </summary>
	[ServiceContract]
	public interface IEchoService : IPing
	{
		[OperationContract]
		string Echo(string text);

		[OperationContract]
		string[] ClientInformation();
	}

	/// <summary>
	/// The CallbackContract lets the service call ITestCallbacks on a subscribed client, and
	/// ISubscription adds the subscription operations.
	/// </summary>
	[ServiceContract(CallbackContract = typeof(ITestCallbacks))]
	public interface ITestService : IEchoService, ISubscription
	{
	}

	public interface ITestCallbacks
	{
		[OperationContract]
		void Changed(string text);
	}

	public interface ITestNotifications
	{
		INotification<string> Changed { get; }
	}

	public sealed class TestStub : StubWithCallbacks<ITestCallbacks>, ITestService
	{
		public TestStub(IDisposeStack disposeStack, bool enableMultiPC) : base(disposeStack, enableMultiPC)
		{
		}

		protected override string RawURI => "net.pipe://localhost/RenlaVanTests/TestService";
		protected override int PortNumber => 8731;
		protected override bool StreamingMode => false;
		protected override bool Discoverable => true;

		public int NumberOfSubscribers => Subscriptions.SubscribersDetails.Count();

		/// <summary>
		/// The tests show that once a subscriber limits itself to "Changed", it gets only the
		/// callbacks fired under that name.
		/// </summary>
		public void FireCallback(string name, string text) => Subscriptions.FireCallback(name, x => x.Changed(text));

		protected override void RegisterInterfaces() => RegisterInterface(typeof(ITestService));

		protected override void SubscribeNotifications()
		{
		}

		/// <summary>
		/// The call runs inside Invoke. With rethrow on, the proxy sees "fail" as a
		/// FaultException&lt;ServerFault&gt; carrying the message and exception type; with rethrow
		/// off, it sees null.
		/// </summary>
		public string Echo(string text) => Invoke(() => text == "fail" ? throw new InvalidOperationException("broken") : text.ToUpperInvariant());

		public string[] ClientInformation()
		{
			// Reads the calling client's headers; the tests expect a GUID client id, the local IP
			// address and the process name.
			var clientInformation = WCFService.GetClientInformation<ITestCallbacks>();
			return new[] { clientInformation.clientId, clientInformation.clientIPAddress, clientInformation.clientProcessName };
		}
	}

	public sealed class TestProxy : Proxy<IEchoService>
	{
		/// <summary>
		/// Recovery and rethrow are tested in RecoverReconnectsAsANewClient and
		/// ServiceExceptionsSurfaceOnlyWithRethrow.
		/// </summary>
		public TestProxy(IDisposeStack disposeStack, bool multiPC, bool recover, bool rethrow) : base(disposeStack, new ServerModel(multiPC, "localhost"), recover, rethrow)
		{
		}

		protected override string RawURI => "net.pipe://localhost/RenlaVanTests/TestService";
		protected override int PortNumber => 8731;
		protected override bool StreamingMode => false;

		public string Echo(string text) => DoRemoteCall(x => x.Echo(text));
		public string[] ClientInformation() => DoRemoteCall(x => x.ClientInformation());
	}

	public sealed class TestSink : CallbacksSinkBase, ITestCallbacks, ITestNotifications
	{
		/// <summary>
		/// The notification stays private, and callers reach it only through
		/// ITestNotifications.Changed.
		/// </summary>
		private Notification<string> Changed { get; } = "Changed";

		public TestSink(IDisposeStack disposeStack, IDispatcher dispatcherForNotifications) : base(disposeStack, dispatcherForNotifications)
		{
		}

		INotification<string> ITestNotifications.Changed => Changed;

		/// <summary>
		/// The text arrives on the dispatcher passed to the base class, which is why the tests call
		/// WaitForIdle before checking.
		/// </summary>
		void ITestCallbacks.Changed(string text) => Raise(Changed, text);
	}

	public sealed class TestProxyWithNotifications : ProxyWithNotifications<ITestService, ITestCallbacks, ITestNotifications, TestSink>
	{
		/// <summary>
		/// The server model is fixed to local, non-multi-PC with recovery on and rethrow off, and
		/// the sink shares the proxy's stack and dispatcher.
		/// </summary>
		public TestProxyWithNotifications(IDisposeStack disposeStack, IDispatcher dispatcher)
			: base(disposeStack, dispatcher, new ServerModel(false, "localhost"), true, false, new TestSink(disposeStack, dispatcher))
		{
		}

		protected override string RawURI => "net.pipe://localhost/RenlaVanTests/TestService";
		protected override int PortNumber => 8731;
		protected override bool StreamingMode => false;
	}

	public class WCFTests
	{
		/// <summary>
		/// xUnit creates a new instance for each test, but TestLog.Initialize starts logging only
		/// the first time.
		/// </summary>
		public WCFTests()
		{
			TestLog.Initialize();
		}

		[Theory]
		[InlineData(false, "net.pipe://localhost/")]
		[InlineData(true, "net.tcp://localhost:8731/")]
		public void CallsReachTheServiceWithTheClientHeaders(bool multiPC, string uriStart)
		{
			using (var stack = new DisposeStack())
			{
				var stub = new TestStub(stack, multiPC);
				var proxy = new TestProxy(stack, multiPC, false, true);

				Assert.True(stub.Initialize());
				proxy.ProxyItf.Connect();

				// The binding follows multi-PC: a named pipe without it, and TCP on port 8731 with
				// it.
				Assert.StartsWith(uriStart, proxy.URI);
				Assert.True(proxy.ProxyItf.Ping());
				Assert.Equal("HELLO", proxy.Echo("hello"));
				var clientInformation = proxy.ClientInformation();
				// The first header is a client id in GUID form, and the other two must equal this
				// machine's IP address and process name.
				Assert.True(Guid.TryParse(clientInformation[0], out _));
				Assert.Equal(new[] { NetworkUtils.GetLocalIPAddress(), ProcessUtils.GetProcessName() }, clientInformation.Skip(1));
			}
		}

		[Fact]
		public void ServiceExceptionsSurfaceOnlyWithRethrow()
		{
			using (var stack = new DisposeStack())
			{
				new TestStub(stack, false).Initialize();
				var rethrowing = new TestProxy(stack, false, false, true);
				var quiet = new TestProxy(stack, false, false, false);
				rethrowing.ProxyItf.Connect();
				quiet.ProxyItf.Connect();

				var fault = Assert.Throws<FaultException<ServerFault>>(() => rethrowing.Echo("fail"));
				Assert.Equal("broken", fault.Detail.Message);
				Assert.Equal(typeof(InvalidOperationException).FullName, fault.Detail.ExceptionType);
				// With rethrow off, the failing call returns null instead of throwing.
				Assert.Null(quiet.Echo("fail"));
			}
		}

		[Fact]
		public void RecoverReconnectsAsANewClient()
		{
			using (var stack = new DisposeStack())
			{
				var stub = new TestStub(stack, false);
				var recovering = new TestProxy(stack, false, true, true);
				var notRecovering = new TestProxy(stack, false, false, true);
				stub.Initialize();
				recovering.ProxyItf.Connect();
				notRecovering.ProxyItf.Connect();
				var recoveringId = recovering.ClientInformation()[0];
				var notRecoveringId = notRecovering.ClientInformation()[0];

				stub.Terminate();
				// While the stub is down, both proxies throw CommunicationException on a call, but
				// Ping reports false instead of throwing.
				Assert.Throws<CommunicationException>(() => recovering.Echo("x"));
				Assert.Throws<CommunicationException>(() => notRecovering.Echo("x"));
				Assert.False(recovering.ProxyItf.Ping());
				stub.Initialize();

				// After the stub restarts, the recovering proxy connects again as a client with a
				// new id, while the other one keeps failing.
				Assert.NotEqual(recoveringId, recovering.ClientInformation()[0]);
				Assert.Throws<CommunicationException>(() => notRecovering.ClientInformation());
			}
		}

		[Fact]
		public void CallbacksOfInterestReachTheNotificationsAndReconnectResubscribes()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Notifications").DispatcherItf;
				var stub = new TestStub(stack, false);
				var proxy = new TestProxyWithNotifications(stack, dispatcher);
				var received = new System.Collections.Generic.List<string>();
				proxy.Notifications.Changed.Associate(stack, received.Add);
				stub.Initialize();
				proxy.ProxyItf.Connect();
				// A second Connect on an already connected proxy is accepted.
				proxy.ProxyItf.Connect();

				// Before SetCallbacksOfInterest the proxy receives every callback, so "all"
				// arrives; afterwards "other" is filtered out.
				stub.FireCallback("Changed", "all");
				proxy.SetCallbacksOfInterest(new[] { "Changed" });
				stub.FireCallback("Other", "other");
				stub.FireCallback("Changed", "changed");
				dispatcher.WaitForIdle();
				Assert.Equal(new[] { "all", "changed" }, received);

				stub.Terminate();
				Assert.False(proxy.ProxyItf.Ping());
				stub.Initialize();
				Assert.True(proxy.ProxyItf.Ping());
				// Right after the restart the stub lists two subscribers, and after the next
				// firing it lists one. "again" still arrives, so the proxy has subscribed again.
				Assert.Equal(2, stub.NumberOfSubscribers);
				stub.FireCallback("Other", "other");
				stub.FireCallback("Changed", "again");
				dispatcher.WaitForIdle();

				Assert.Equal(1, stub.NumberOfSubscribers);
				Assert.Equal(new[] { "all", "changed", "again" }, received);
			}
		}

		[Fact]
		public void AProxyThatIsNotConnectedFailsItsCallsAndKeepsItsCallbacksOfInterest()
		{
			using (var stack = new DisposeStack())
			{
				IDispatcher dispatcher = new Dispatcher(stack, "Id", "Notifications").DispatcherItf;
				var stub = new TestStub(stack, false);
				var proxy = new TestProxyWithNotifications(stack, dispatcher);
				var received = new System.Collections.Generic.List<string>();
				proxy.Notifications.Changed.Associate(stack, received.Add);
				stub.Initialize();

				// With a null host name, Connect fails without throwing and Ping returns false.
				proxy.ProxyItf.ServerModel.HostName = null;
				proxy.ProxyItf.Connect();
				Assert.False(proxy.ProxyItf.Ping());

				// The interest set while disconnected is kept and applied on the next successful
				// Connect, so only "changed" arrives.
				proxy.SetCallbacksOfInterest(new[] { "Changed" });
				proxy.ProxyItf.ServerModel.HostName = "localhost";
				proxy.ProxyItf.Connect();
				stub.FireCallback("Other", "other");
				stub.FireCallback("Changed", "changed");
				dispatcher.WaitForIdle();
				Assert.Equal(new[] { "changed" }, received);
			}
		}

		[Fact]
		public void SubscribersDetailsAreASnapshot()
		{
			var subscriptions = new WCFSubscriptions<ITestCallbacks, int>();
			subscriptions.AddSubscription(1, (null, "Id1", "IP", "Process"), Constants.AllCallbacks);

			// The enumerator is created and advanced before the second subscription is added, yet
			// it yields only "Id1;IP;Process". It reads the subscribers as they were before the
			// addition.
			using (var details = subscriptions.SubscribersDetails.GetEnumerator())
			{
				Assert.True(details.MoveNext());
				subscriptions.AddSubscription(2, (null, "Id2", "IP", "Process"), Constants.AllCallbacks);
				Assert.Equal("Id1;IP;Process", details.Current);
				Assert.False(details.MoveNext());
			}
		}

		[Fact]
		public void ASecondStubOnTheSameAddressFailsToStart()
		{
			using (var stack = new DisposeStack())
			{
				var first = new TestStub(stack, false);
				var second = new TestStub(stack, false);

				Assert.True(first.Initialize());
				// A second stub on the same address fails to initialize and stays unstarted, and
				// it starts once the first one terminates.
				Assert.False(second.Initialize());
				Assert.False(second.Started);
				first.Terminate();
				Assert.True(second.Initialize());
			}
		}

		[Fact]
		public void ConnectionRulesAndBindings()
		{
			using (var stack = new DisposeStack())
			{
				var connection = new WCFConnectionWithSubscription<ITestService>(stack);

				// On a connection with subscription, the overload without subscription arguments
				// throws; the full overload returns false here, and DoRemoteCall then throws
				// because nothing is connected.
				Assert.Throws<InvalidOperationException>(() => connection.ConnectToService("net.pipe://localhost/X"));
				Assert.False(connection.ConnectToService("net.pipe://localhost/X", null, Constants.AllCallbacks));
				Assert.Throws<InvalidOperationException>(() => connection.DoRemoteCall(x => x.Ping(), false, true));
			}

			// Only pipe and TCP schemes map to a binding, and the scheme is matched without regard
			// to case. With a pipe, the flag selects the streamed binding.
			Assert.Throws<ArgumentException>(() => Bindings.GetBindingType("http://localhost/X", false));
			Assert.Equal(WCFBindingType.NamedPipeStreamed, Bindings.GetBindingType("NET.PIPE://localhost/X", true));
			Assert.Equal(WCFBindingType.TCP, Bindings.GetBindingType("net.tcp://host:1/X", false));
			// With multi-PC on, FormatURI keeps the path and moves it to net.tcp at the given host
			// and port; with it off, the URI is returned unchanged.
			Assert.Equal("net.tcp://host:5/X", WCFConnection.FormatURI("net.pipe://localhost/X", true, "host", 5));
			Assert.Equal("net.pipe://localhost/X", WCFConnection.FormatURI("net.pipe://localhost/X", false, "host", 5));
		}
	}
}
