/*
 * Loads an assembly from a file and creates its first type implementing ad2usbModule, returning
 * null if no type does.
 */
using System;
using System.Reflection;
using ad2usbgui.dynamic.api;

namespace ad2usbgui.api {
    public static class ModuleManager {        
        public static ad2usbModule getInstance(String fileName) {
            Assembly _assembly = Assembly.LoadFile(fileName);
            Type[] _types = _assembly.GetTypes();

            foreach (Type _type in _types) {
                // Matches by interface name only; CreateInstance needs a public parameterless
                // constructor.
                if (_type.GetInterface("ad2usbModule") != null) {
                    return Activator.CreateInstance(_type) as ad2usbModule;
                }
            }
            return null;
        }
    }
}
