using System;

namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// Type of updating the location.
	/// </summary>
	/// <param name="location"></param>
	public delegate void NewLocatioHandler(Location location);

	
	/// <summary>
	/// IGPSReader interface is used to do the operations over the serial port.
	/// </summary>
	public interface IGPSReader : IDisposable
	{ 
		/// <summary>
		/// Get the location.
		/// </summary>
		/// <returns> Returns the location.</returns>
		Location GetLocation();

		/// <summary>
		/// Initialize location reader.
		/// </summary>
		/// <param name="dataPortName"> Serial port to connect to GPS device.</param>
		void Initialize(string dataPortName);

		/// <summary>
		/// Validate the GPS Data.
		/// </summary>
		/// <returns> Whether the NMEA stream is valid.</returns>
		bool IsValidNMEAStream();

		/// <summary>
		/// Starting to listen from Serial Port.
		/// </summary>
		void StartListening();

		/// <summary>
		/// Stop listening from the serial port.
		/// </summary>
		void StopListening();
	}
}
