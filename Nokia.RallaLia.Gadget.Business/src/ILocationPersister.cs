namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// ILocationPersister interface provides methods for persisting the location.
	/// </summary>
	public interface ILocationPersister
	{
		/// <summary>
		/// Update the location.
		/// </summary>
		/// <param name="location"> updated location.</param>
		void UpdateLocation(Location location);

		/// <summary>
		/// Get the location.
		/// </summary>
		/// <returns> Returns the location being updated.</returns>
		Location GetLocation();

		/// <summary>
		/// Information whether location is available or not.
		/// </summary>
		/// <returns> Returns the location is available or not.</returns>
		bool IsLocationAvailable();
	}

}
