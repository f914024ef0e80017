/*
 * Checks whether the BIOS manufacturer value under HKEY_LOCAL_MACHINE contains an expected string,
 * ignoring case; the key path, value name and expected text are fields that SetRegistryEntries can
 * replace before the check.
 */
using Microsoft.Win32;

namespace Nokia.RallaLia.Gadget.Business
{
    public class RegistryPersister
    {
        private string manufacturerKeyPath = @"HARDWARE\DESCRIPTION\System\BIOS";
        private string deviceKeyName = "SystemManufacturer";
        private string deviceKeyValue = "NOKIA";

        public virtual bool IsValidHardware()
        {
            bool validDevice = false;
            using (RegistryKey localMachine = Registry.LocalMachine)
            {
                using (RegistryKey subKey = localMachine.OpenSubKey(manufacturerKeyPath))
                {
                    // A missing key or a missing value leaves the result false rather than
                    // throwing.
                    if (subKey != null)
                    {
                        object manInfo = subKey.GetValue(deviceKeyName);
                        if (manInfo != null)
                        {
                            // Both sides are lowercased, so any manufacturer text that holds the
                            // expected string, in any case, counts as a match.
                            validDevice = manInfo.ToString().ToLower().Contains(deviceKeyValue.ToLower());
                        }
                    }
                }
            }
            return validDevice;
        }

        // overwrite the default values for TESTING purposes only
        internal void SetRegistryEntries(string keyPath, string keyName, string keyValue)
        {
            manufacturerKeyPath = keyPath;
            deviceKeyName = keyName;
            deviceKeyValue = keyValue;
        }
    }
}
