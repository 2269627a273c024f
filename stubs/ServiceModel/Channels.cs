// A stand-in for WCF (System.ServiceModel.Channels): the binding elements and message headers that
// the stand-in's channels use.
using System.Collections.ObjectModel;
using System.Linq;

namespace System.ServiceModel.Channels
{
	public class CustomBinding : Binding
	{
		public CustomBinding(Binding binding)
		{
			foreach (var element in binding.CreateBindingElements())
			{
				Elements.Add(element);
			}
		}

		public BindingElementCollection Elements { get; } = new BindingElementCollection();
	}

	public abstract class BindingElement
	{
	}

	public class TcpTransportBindingElement : BindingElement
	{
		public int ConnectionBufferSize { get; set; }
	}

	public class BindingElementCollection : Collection<BindingElement>
	{
		public T Find<T>() => this.OfType<T>().FirstOrDefault();
	}

	public abstract class AddressHeader
	{
		public static AddressHeader CreateAddressHeader(string name, string ns, object value) => new ValueAddressHeader(name, ns, value);

		internal abstract string Name { get; }
		internal abstract string Namespace { get; }
		internal abstract object Value { get; }

		private sealed class ValueAddressHeader : AddressHeader
		{
			public ValueAddressHeader(string name, string ns, object value)
			{
				Name = name;
				Namespace = ns;
				Value = value;
			}

			internal override string Name { get; }
			internal override string Namespace { get; }
			internal override object Value { get; }
		}
	}

	public sealed class RequestContext
	{
		internal RequestContext(Message requestMessage)
		{
			RequestMessage = requestMessage;
		}

		public Message RequestMessage { get; }
	}

	public sealed class Message
	{
		internal Message(MessageHeaders headers)
		{
			Headers = headers;
		}

		public MessageHeaders Headers { get; }
	}

	/// <summary>
	/// The headers of a request: those of the client's endpoint address.
	/// </summary>
	public sealed class MessageHeaders
	{
		private AddressHeader[] Headers { get; }

		internal MessageHeaders(AddressHeader[] headers)
		{
			Headers = headers;
		}

		public int FindHeader(string name, string ns) => Array.FindIndex(Headers, x => x.Name == name && x.Namespace == ns);

		/// <summary>
		/// Casts the stored object, so T must be a type the value given to CreateAddressHeader can
		/// be cast to; WCF instead deserializes the header into T.
		/// </summary>
		public T GetHeader<T>(int index) => (T)Headers[index].Value;
	}
}
