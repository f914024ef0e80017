using System;

namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// Type of device change.
	/// </summary>
	public delegate void DeviceChangedHandler();


	/// <summary>
	/// IHardwareDetector interface is for detecting hardware device
	/// </summary>
	public interface IHardwareDetector : IDisposable
	{
		/// <summary>
		///  Initialize hardware detector
		/// </summary>
		void Initialize();

		/// <summary>
		/// raised when the device changed.
		/// </summary>
		event DeviceChangedHandler DeviceChanged;

		/// <summary>
		/// Start to listen the devices.
		/// </summary>
		void StartDeviceChangeWatcher();

		/// <summary>
		/// Valid Hardware.
		/// </summary>
		/// <returns> Returns whether Valid or not.</returns>
		bool ValidHardware { get; }

		/// <summary>
		/// GPS Data.
		/// </summary>
		/// <returns> Returns GPS data serial port name.</returns>
		string GPSDataSerialPortName{ get; }

		/// <summary>
		/// GPS Device Control.
		/// </summary>
		/// <returns> Returns GPS control serial port name.</returns>
		string GPSControlSerialPortName { get; }
	}
}
