namespace RenlaVan.Interfaces.Dispatchers
{
	/// <summary>
	/// Dispatcher serves the lowest value first.
	/// </summary>
	public enum DispatcherPriority
	{
		AboveNormal,
		Normal,
		BelowNormal,
		Low,
		Idle,
	}
}
