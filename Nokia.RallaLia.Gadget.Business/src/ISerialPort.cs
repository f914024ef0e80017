using System;

namespace Nokia.RallaLia.Gadget.Business
{
	/// <summary>
	/// Serial Data Received Event Handler for getting serial data
	/// </summary>
	/// <param name="data"></param>
	public delegate void SerialDataReceivedEventHandler(string data);
	
	/// <summary>
	/// ISerialPort interface is used to implement the serial port bridge 
	/// </summary>
	public interface ISerialPort : IDisposable
	{
		/// <summary>
		/// Event Handler for getting new data.
		/// </summary>
		event SerialDataReceivedEventHandler DataReceived;

		/// <summary>
		///  Name of the serial port.
		/// </summary>
		/// <returns> Returns the Serial Port Name.</returns>
		string PortName { get; }

		/// <summary>
		/// Initialize the serial port.
		/// </summary>
		/// <param name="serialPortName"> Port name for serial port.</param>
		void Initialize(string serialPortName);

		/// <summary>
		/// Open the Serial Port.
		/// </summary>
		void Open();

		/// <summary>
		/// To know whether serial connection is open or not.
		/// </summary>
		/// <returns> Returns whether the serial port is open or not.</returns>
		bool IsOpen();

		/// <summary>
		/// Close the Serial Port.
		/// </summary>
		void Close();

		/// <summary>
		/// Read Line from Serial port.
		/// </summary>
		/// <returns></returns>
		string ReadLine();

		/// <summary>
		/// Read existing data from Serial Port.
		/// </summary>
		/// <returns></returns>
		string ReadExisting();

		/// <summary>
		/// Write the sentence.
		/// </summary>
		/// <param name="sentence"> Sentence that to be transmitted to serial port.</param>
		void Write(string sentence);
		
		/// <summary>
		/// Write a line to serial port.
		/// </summary>
		/// <param name="sentence">Line to be written to serial port.</param>
		void WriteLine(string sentence);
		
		/// <summary>
		/// Write an AT command to the serial port.
		/// </summary>
		/// <param name="command">AT command to be written to serial port.</param>
		void WriteATCommand(string command);	
	}
}
