/*
 * Base client proxy over a WCFConnection. ConnectToStub builds the URI from the server model and
 * opens the connection, and the DoRemoteCall overloads route calls through it. The overloads
 * without flags use the recover and rethrow settings fixed at construction. Disconnection is
 * registered on the dispose stack. Until a connection exists, every remote call returns the
 * default value or false instead of throwing.
 */
using System;

using RenlaVan.Interfaces.Dispose;
using RenlaVan.Interfaces.MultiPC;
using RenlaVan.Interfaces.WCF;
using RenlaVan.Utilities.Dispose;

namespace RenlaVan.Utilities.WCF
{
	public abstract class SimpleProxy<TChannel>
		:DisposableObjectBase
		, ISimpleProxy
	{
		#region construction

		protected SimpleProxy(IDisposeStack disposeStack, IServerModel serverModel, bool recoverRemoteCall, bool rethrowExceptionOnRemoteCall)
			: base(disposeStack)
		{
			ServerModel = serverModel;
			RecoverRemoteCall = recoverRemoteCall;
			RethrowExceptionOnRemoteCall = rethrowExceptionOnRemoteCall;
			// Registers disconnection so disposing the stack closes the channel.
			// DisconnectFromStub does nothing if a connection was never made.
			DisposeStack.Push(new DisposableAction(DisconnectFromStub));
		}

		#endregion
		#region family

		protected virtual WCFConnection<TChannel> InternalConnectToStub()
		{
			// An existing connection is reconnected rather than replaced.
			var connection = Connection ?? new WCFConnection<TChannel>(DisposeStack);
			connection.ConnectToService(URI, null, StreamingMode);

			return connection;
		}

		protected virtual void InternalDisconnectFromStub()
		{
			Connection.DisconnectFromService();
		}

		protected TResult DoRemoteCall<TResult>(Func<TChannel, TResult> interfaceMethod)
		{
			// If ConnectToStub has not yet run, or the server was unavailable, this returns
			// default(TResult), for example 0, false or null.
			return Connection == null ? default(TResult) : Connection.DoRemoteCall(interfaceMethod, RecoverRemoteCall, RethrowExceptionOnRemoteCall);
		}

		protected TResult DoRemoteCall<TResult>(Func<TChannel, TResult> interfaceMethod, bool recoverRemoteCall, bool rethrowExceptionOnRemoteCall)
		{
			return Connection == null ? default(TResult) : Connection.DoRemoteCall(interfaceMethod, recoverRemoteCall, rethrowExceptionOnRemoteCall);
		}

		protected bool DoRemoteCall(Action<TChannel> interfaceMethod, bool recoverRemoteCall, bool rethrowExceptionOnRemoteCall)
		{
			return Connection != null && Connection.DoRemoteCall(interfaceMethod, recoverRemoteCall, rethrowExceptionOnRemoteCall);
		}

		protected bool DoRemoteCall(Action<TChannel> interfaceMethod)
		{
			return Connection != null && Connection.DoRemoteCall(interfaceMethod, RecoverRemoteCall, RethrowExceptionOnRemoteCall);
		}

		protected abstract string RawURI { get; }

		protected abstract int PortNumber { get; }

		protected abstract bool StreamingMode { get; }

		protected void ConnectToStub()
		{
			// If the server is unavailable, Connection stays null and later remote calls quietly
			// return defaults.
			if (!ServerModel.Available)
			{
				return;
			}
			// MultiPCEnabled switches the URI to TCP. A null HostName falls back to "localhost",
			// which FormatURI then replaces with "localhost:port".
			URI = WCFConnection.FormatURI(RawURI, ServerModel.MultiPCEnabled, ServerModel.HostName ?? Constants.Localhost, PortNumber);
			Connection = InternalConnectToStub();
		}

		protected void DisconnectFromStub()
		{
			if (Connection == null)
			{
				return;
			}
			InternalDisconnectFromStub();
		}

		#endregion
		#region ISimpleProxy

		IServerModel ISimpleProxy.ServerModel => ServerModel;

		void ISimpleProxy.Connect()
		{
			ConnectToStub();
		}

		void ISimpleProxy.Disconnect()
		{
			DisconnectFromStub();
		}

		#endregion
		#region dependencies

		protected IServerModel ServerModel { get; }

		private bool RecoverRemoteCall { get; }

		private bool RethrowExceptionOnRemoteCall { get; }

		public string URI { get; private set; }

		#endregion
		#region internals

		private WCFConnection<TChannel> Connection { get; set; }

		#endregion
	}
}
