/*
 * Static factories, each returning a new gtRegKey around one of the predefined root keys of
 * Microsoft.Win32.Registry; every call makes a separate wrapper around the same shared key object.
 */
using Microsoft.Win32;

namespace GpsToolsNET {
    internal class gtRegistry {
        public static gtRegKey GetCurrentUser() {
            // The wrapper's Close calls Close on the shared root key object itself, not on a copy.
            return new gtRegKey(Registry.CurrentUser);
        }
        public static gtRegKey GetLocalMachine() {
            return new gtRegKey(Registry.LocalMachine);
        }
        public static gtRegKey GetClassesRoot() {
            return new gtRegKey(Registry.ClassesRoot);
        }
        public static gtRegKey GetUsers() {
            return new gtRegKey(Registry.Users);
        }
        public static gtRegKey GetPerformanceData() {
            return new gtRegKey(Registry.PerformanceData);
        }
        public static gtRegKey GetCurrentConfig() {
            return new gtRegKey(Registry.CurrentConfig);
        }
        public static gtRegKey GetDynData() {
            return new gtRegKey(Registry.DynData);
        }
        public gtRegistry() {
        }
    }
}
