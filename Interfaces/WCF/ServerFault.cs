using System.Runtime.Serialization;

namespace RenlaVan.Interfaces.WCF
{
	/// <summary>
	/// Detail of the fault that a service sends back for an unhandled exception.
	/// </summary>
	[DataContract]
	public class ServerFault
	{
		[DataMember]
		public string Message { get; set; }

		[DataMember]
		public string ExceptionType { get; set; }

		[DataMember]
		public int HResult { get; set; }
	}
}
