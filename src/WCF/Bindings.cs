/*
 * Chooses and builds WCF bindings from a service URI. FormatURI turns a named-pipe URI into a TCP
 * URI when TCP is enabled. GetBindingType then maps the URI scheme and streaming flag to one of
 * four binding types, and CreateBinding builds the matching binding from the fixed sizes, timeouts
 * and security settings below. GetThrottlingBehavior supplies the concurrency caps for service
 * hosts.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Xml;

using RenlaVan.Interfaces.WCF;

namespace RenlaVan.Utilities.WCF
{
	internal static class Bindings
	{
		public static TimeSpan CloseTimeOut { get; } = TimeSpan.FromSeconds(1);

		/// <summary>
		/// The URI is returned unchanged when TCP is off. Otherwise the named-pipe prefix becomes
		/// the TCP prefix, and every ordinal, case-sensitive occurrence of "localhost" becomes
		/// host:port. For example, host "srv" with port 8000 gives "srv:8000".
		/// </summary>
		public static string FormatURI(string uri, bool enableTCP, string serviceHostNameOrIPAddress, int tcpPortNumber)
		{
			if (enableTCP)
			{
				uri = uri
						.Replace(WCFURI.NamedPipePrefixBinding, WCFURI.TCPPrefixBinding)
						.Replace(Constants.Localhost, string.Format("{0}:{1}", serviceHostNameOrIPAddress, tcpPortNumber));
			}
			return uri;
		}

		/// <summary>
		/// The prefix checks ignore case. A URI with neither prefix throws ArgumentException, so
		/// FormatURI must already have produced a recognised scheme.
		/// </summary>
		public static WCFBindingType GetBindingType(string uri, bool streamingMode)
		{
			if (uri.StartsWith(WCFURI.NamedPipePrefixBinding, StringComparison.OrdinalIgnoreCase))
			{
				if (!streamingMode)
				{
					return WCFBindingType.NamedPipe;
				}
				return WCFBindingType.NamedPipeStreamed;
			}
			if (uri.StartsWith(WCFURI.TCPPrefixBinding, StringComparison.OrdinalIgnoreCase))
			{
				if (!streamingMode)
				{
					return WCFBindingType.TCP;
				}
				return WCFBindingType.TCPStreamed;
			}
			throw new ArgumentException(string.Format("Can not determine binding from URI: {0}, StreamingMode: {1}", uri, streamingMode));
		}

		/// <summary>
		/// Any enum value outside the four handled cases yields null rather than an exception.
		/// </summary>
		public static Binding CreateBinding(WCFBindingType bindingType)
		{

			switch (bindingType)
			{
				case WCFBindingType.NamedPipe:
					return CreateNetNamedPipeBinding();

				case WCFBindingType.NamedPipeStreamed:
					return CreateNetNamedPipeBindingStreamed();

				case WCFBindingType.TCP:
					return CreateNetTcpBinding();

				case WCFBindingType.TCPStreamed:
					return CreateNetTcpBindingStreamed();

				default:
					return null;
			}
		}

		public static ServiceThrottlingBehavior GetThrottlingBehavior()
		{
			return new ServiceThrottlingBehavior
			{
				MaxConcurrentCalls = MaxConcurrentCalls,
				MaxConcurrentSessions = MaxConcurrentSessions,
			};
		}

		#region internals

		/// <summary>
		/// TimeSpan.MaxValue means send and receive never time out on any of these bindings.
		/// </summary>
		private static TimeSpan SendReceiveTimeout { get; } = TimeSpan.MaxValue;

		/// <summary>
		/// Buffered named-pipe binding with no security. Whole messages up to MessageSize
		/// (52,428,800 bytes) are held in memory.
		/// </summary>
		private static Binding CreateNetNamedPipeBinding()
		{
			return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
			{
				TransferMode = TransferMode.Buffered,
				MaxBufferSize = MessageSize,
				MaxBufferPoolSize = MessageSize,
				MaxReceivedMessageSize = MessageSize,
				SendTimeout = SendReceiveTimeout,
				ReceiveTimeout = SendReceiveTimeout,
				ReaderQuotas = XmlDictionaryReaderQuotas.Max,
			};
		}

		/// <summary>
		/// The streamed variant keeps the 50 MB buffer but lifts the received-message limit to
		/// long.MaxValue, because streamed bodies are not buffered whole.
		/// </summary>
		private static Binding CreateNetNamedPipeBindingStreamed()
		{
			return new NetNamedPipeBinding(NetNamedPipeSecurityMode.None)
			{
				TransferMode = TransferMode.Streamed,
				MaxBufferSize = MessageSize,
				MaxBufferPoolSize = MessageSize,
				MaxReceivedMessageSize = long.MaxValue,
				SendTimeout = SendReceiveTimeout,
				ReceiveTimeout = SendReceiveTimeout,
				ReaderQuotas = XmlDictionaryReaderQuotas.Max,
			};
		}

		/// <summary>
		/// The NetTcpBinding is wrapped in a CustomBinding so its TcpTransportBindingElement can be
		/// reached. That element's ConnectionBufferSize is then set to 81,920 bytes, a setting
		/// NetTcpBinding does not expose.
		/// </summary>
		private static Binding CreateNetTcpBinding()
		{
			var returnValue = new CustomBinding(new NetTcpBinding
			{
				TransferMode = TransferMode.Buffered,
				Security = { Mode = TCPSecurityMode },
				PortSharingEnabled = PortSharingEnabled,
				MaxBufferSize = MessageSize,
				MaxBufferPoolSize = MessageSize,
				MaxReceivedMessageSize = MessageSize,
				ListenBacklog = ListenBacklog,
				SendTimeout = SendReceiveTimeout,
				ReceiveTimeout = SendReceiveTimeout,
				ReliableSession = { Enabled = ReliableSession, InactivityTimeout = TimeSpan.MaxValue },
				ReaderQuotas = XmlDictionaryReaderQuotas.Max,
			});
			returnValue.Elements.Find<TcpTransportBindingElement>().ConnectionBufferSize = BufferSize;
			return returnValue;
		}

		/// <summary>
		/// The streamed TCP binding lifts buffer limits to int.MaxValue and the message limit to
		/// long.MaxValue. It uses the same transport security and connection buffer size as the
		/// buffered variant.
		/// </summary>
		private static Binding CreateNetTcpBindingStreamed()
		{
			var returnValue = new CustomBinding(new NetTcpBinding
			{
				TransferMode = TransferMode.Streamed,
				Security = { Mode = TCPSecurityMode },
				PortSharingEnabled = PortSharingEnabled,
				MaxBufferSize = int.MaxValue,
				MaxBufferPoolSize = int.MaxValue,
				MaxReceivedMessageSize = long.MaxValue,
				ListenBacklog = ListenBacklog,
				SendTimeout = SendReceiveTimeout,
				ReceiveTimeout = SendReceiveTimeout,
				ReliableSession = { Enabled = ReliableSession },
				ReaderQuotas = XmlDictionaryReaderQuotas.Max,
			});
			returnValue.Elements.Find<TcpTransportBindingElement>().ConnectionBufferSize = BufferSize;
			return returnValue;
		}

		private const SecurityMode TCPSecurityMode = SecurityMode.Transport;
		private const bool PortSharingEnabled = false;
		/// <summary>
		/// 50 MiB, which is 52,428,800 bytes.
		/// </summary>
		private const int MessageSize = 50 * 1024 * 1024;
		/// <summary>
		/// 80 KiB, which is 81,920 bytes, used as the TCP connection buffer.
		/// </summary>
		private const int BufferSize = 80 * 1024;
		private const int ListenBacklog = 100;
		private const int MaxConcurrentCalls = 64;
		private const int MaxConcurrentSessions = 40;
		private const bool ReliableSession = false;

		#endregion
	}
}
