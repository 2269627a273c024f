namespace RenlaVan.Interfaces.Notifications
{
	/// <summary>
	/// The argument of notifications that carry none.
	/// </summary>
	public sealed class NoArgument
	{
		public static NoArgument Instance { get; } = new NoArgument();
	}
}
