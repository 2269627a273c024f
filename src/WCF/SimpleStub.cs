/*
 * Server-side base that hosts a WCF service on a URI made from RawURI, the multi-PC flag, the
 * resolved local host name and PortNumber. Derived classes register their contracts in
 * RegisterInterfaces and add setup or teardown through InternalInitialize and InternalTerminate.
 * Client requests run on a per-class dispatcher through Invoke or Post. Invoke turns any exception
 * into a FaultException carrying a ServerFault for the client. Terminate is pushed on the dispose
 * stack, so disposal stops the service.
 */
using System;
using System.ServiceModel;
using System.Threading;

using RenlaVan.Interfaces.Dispatchers;
using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispatchers;
using RenlaVan.Utilities.Dispose;
using RenlaVan.Utilities.Extensions;
using RenlaVan.Utilities.Network;

namespace RenlaVan.Utilities.WCF
{
	public abstract class SimpleStub
		: DisposableObjectBase
	{
		public bool Started => WCFService.ServiceStarted;

		#region construction

		protected SimpleStub(IDisposeStack disposeStack, bool enableMultiPC, bool logRequests)
			: base(disposeStack)
		{
			EnableMultiPC = enableMultiPC;
			// Resolved once at construction. Initialize puts it into the URI when multi-PC is
			// enabled.
			HostNameOrIPAddress = NetworkUtils.ResolveHostNameViaDNS(Constants.Localhost);

			WCFService = new WCFService(DisposeStack);

			ConcreteClassName = GetType().Name;
			// The dispatcher name is the fixed prefix plus the concrete type name, for example
			// "WCFClientRequestsDispatcher" plus "MyStub". This keeps one dispatcher per stub
			// class distinguishable.
			Dispatcher = new Dispatcher(DisposeStack, Constants.WCFClientRequestsDispatcher + ConcreteClassName, "WCF Client Requests for " + ConcreteClassName).WithLogging(logRequests);

			DisposeStack.Push(new DisposableAction(() => Terminate()));
		}

		protected virtual void InternalInitialize()
		{
		}

		protected virtual void InternalTerminate()
		{
		}

		protected void SetThreadName<TCallbackChannel>((TCallbackChannel, string, string, string) clientInfo)
		{
			// A thread is named only once. Later calls on an already named thread leave the name
			// alone, since .NET permits a thread name to be set only once on older runtimes.
			if (!string.IsNullOrEmpty(Thread.CurrentThread.Name))
			{
				return;
			}
			// The three client fields are the id, IP address and process name, as logged in
			// StubWithCallbacks.
			Thread.CurrentThread.Name = $"{URI} for Client {clientInfo.Item2};{clientInfo.Item3};{clientInfo.Item4}";
		}
		#endregion
		#region family

		protected abstract string RawURI { get; }

		protected abstract int PortNumber { get; }

		protected abstract bool StreamingMode { get; }

		protected abstract bool Discoverable { get; }

		protected abstract void RegisterInterfaces();

		protected void RegisterInterface(Type type)
		{
			WCFService.AddInterfaceToHost(type);
		}
		#endregion
		#region interfaced

		public bool Initialize()
		{
			// Calling Initialize again while the service is running does nothing and reports
			// success.
			if (WCFService.ServiceStarted)
			{
				return true;
			}
			URI = WCFService.FormatURI(RawURI, EnableMultiPC, HostNameOrIPAddress, PortNumber);

			// The interface list is cleared and rebuilt before each start, so a restart does not
			// register a contract twice. Registration must come before StartService.
			WCFService.ClearInterfacesToHost();
			RegisterInterfaces();
			InternalInitialize();

			return WCFService.StartService(this, URI, StreamingMode, Discoverable);
		}

		public bool Terminate()
		{
			if (!WCFService.ServiceStarted)
			{
				return true;
			}
			// Derived teardown runs while the service is still up, before StopService.
			InternalTerminate();
			return WCFService.StopService();
		}

		public void Invoke(Action action)
		{
			// Any exception from the dispatched action reaches the WCF client as
			// FaultException<ServerFault> instead of a generic fault.
			RethrowAsFaultException(() => Dispatcher.Invoke(action));
		}

		public TResult Invoke<TResult>(Func<TResult> function)
		{
			return RethrowAsFaultException(() => Dispatcher.Invoke(function));
		}

		/// <summary>
		/// Post does not wrap exceptions, because the caller does not wait for the action to
		/// finish.
		/// </summary>
		public void Post(Action action)
		{
			Dispatcher.Post(action);
		}

		public void Suspend()
		{
			Dispatcher.Suspend();
		}

		public void Resume()
		{
			Dispatcher.Resume();
		}

		#endregion
		#region dependencies

		protected IDispatcher Dispatcher { get; }

		private bool EnableMultiPC { get; }

		private string HostNameOrIPAddress { get; }

		public string URI { get; private set; }

		private WCFService WCFService { get; }

		private string ConcreteClassName { get; }

		#endregion
		#region internals

		/// <summary>
		/// Wraps the action as a function that returns true, so both Invoke forms share one catch
		/// block.
		/// </summary>
		private void RethrowAsFaultException(Action action)
		{
			RethrowAsFaultException(() =>
				{
					action.Invoke();
					return true;
				});
		}

		private TResult RethrowAsFaultException<TResult>(Func<TResult> function)
		{
			try
			{
				return function.Invoke();
			}
			catch (Exception exception)
			{
				// The fault keeps the original message, full type name and HResult, while the
				// reason names the stub class.
				throw new FaultException<ServerFault>(new ServerFault
														{
															Message = exception.Message,
															ExceptionType = exception.GetType().FullName,
															HResult = exception.HResult,
														}, new FaultReason($"{ConcreteClassName} caught an unhandled exception."));
			}
		}

		#endregion
	}
}
