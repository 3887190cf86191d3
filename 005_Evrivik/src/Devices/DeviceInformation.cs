/*
 * Describes what a device supports: a set of supported functions, a name, internal and external
 * drive lists and a list of actions. Functions are stored as dictionary keys, so the indexer
 * reports whether a key is present, and setting it false removes the key. The array constructor
 * enables the given functions, or every enum value when passed null, and then adds default drives
 * for the file-system functions. The parameterless constructor leaves everything empty.
 */
using System;
using System.Collections.Generic;

namespace Evrivik.Devices
{
    public class DeviceInformation
    {
        Dictionary<DeviceFunction, bool> supportedFunctions;
        List<string> internalDrives;
        List<string> externalDrives;
        List<DeviceAction> mActions;
        string name = string.Empty;

        public DeviceInformation()
        {
            supportedFunctions = new Dictionary<DeviceFunction, bool>();
            internalDrives = new List<string>();
            externalDrives = new List<string>();
            mActions = new List<DeviceAction>();
        }

        public DeviceInformation(DeviceFunction[] functions)
            : this()
        {
            if (functions != null)
            {
                foreach (DeviceFunction f in functions)
                {
                    // Duplicates in the array do no harm, since the setter just overwrites the
                    // key.
                    this[f] = true;
                }
            }
            else
            {
                // if null was passed, all possible 
                // functions are supported...
                Array functionValues = Enum.GetValues(typeof(DeviceFunction));
                if (functionValues != null)
                {
                    foreach (object oFunction in functionValues)
                    {
                        this[(DeviceFunction)oFunction] = true;
                    }
                }
            }
            // Must run after the functions are set, because it reads them to choose the drives.
            CreateDefaultFileSystemDrives();
        }

        /// <summary>
        /// Built with the parameterless constructor, so it has no functions and no drives; it is
        /// one shared mutable instance, and changes made through it are seen by every user of
        /// Default.
        /// </summary>
        public static readonly DeviceInformation Default = new DeviceInformation();

        public bool this[DeviceFunction function]
        {
            get
            {
                bool dummy;
                // Only presence matters; a stored value is always true, because setting false
                // removes the key.
                if (supportedFunctions.TryGetValue(function, out dummy))
                {
                    return true;
                }
                return false;
            }
            set
            {
                if (!value)
                {
                    supportedFunctions.Remove(function);
                }
                else
                {
                    supportedFunctions[function] = true;
                }

            }
        }
        /// <summary>
        /// Copies the keys into a new array, so changing the array doesn't change support; the
        /// order follows the dictionary's enumeration.
        /// </summary>
        public DeviceFunction[] SupportedFunctions
        {
            get
            {
                DeviceFunction[] res = new DeviceFunction[supportedFunctions.Keys.Count];
                int i = 0;
                foreach (DeviceFunction f in supportedFunctions.Keys)
                {
                    res[i++] = f;
                }
                return res;
            }
        }

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        /// <summary>
        /// Returns the live list, so additions by callers change this instance.
        /// </summary>
        public List<string> InternalDrives
        {
            get { return internalDrives; }
        }
        public List<string> ExternalDrives
        {
            get { return externalDrives; }
        }


        public List<DeviceAction> Actions
        {
            get { return mActions; }
        }


        /// <summary>
        /// Adds "0:" and "1:" only when the matching file-system function is supported.
        /// </summary>
        private void CreateDefaultFileSystemDrives()
        { 
            if (this[DeviceFunction.FileSystemInternal])
            {
                internalDrives.Add("0:");
            }
            if (this[DeviceFunction.FileSystemExternal])
            {
                externalDrives.Add("1:");
            }
        }
    }
}
