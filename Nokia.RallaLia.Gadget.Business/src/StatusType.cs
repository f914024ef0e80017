namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// Status type for location.
	/// </summary>
	public enum StatusType
	{
		/// <summary>
		/// Negative value marks data that was received but rejected.
		/// </summary>
		InvalidData = -1,
		UnavailableData = 0,
		ValidData = 4
	}
}
