/*
 * Disposable GPS contract: set up with control and data ports, then query location.
 */
using System;

namespace Nokia.RallaLia.Gadget.Business
{
	public interface IGPSService : IDisposable
	{
		void Initialize(string controlPort, string dataPort);
		bool IsValidNMEAStream();
		Location GetLocation();
	}
}
