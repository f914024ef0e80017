using System;

namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// ILocationService interface provides methods which helps to get the current location
	/// </summary>
	public interface ILocationService : IDisposable
	{
		/// <summary>
		/// Get current location.
		/// </summary>
		Location CurrentLocation { get; }

		/// <summary>
		/// Initialize the location service.
		/// </summary>
		void Initialize();

		/// <summary>
		/// Returns whether previous location is available.
		/// </summary>
		bool IsPreviousLocationAvailable();
	}
}
