using UnityEngine;

namespace Catastrophe
{
    /// <summary>
    /// Tells whether the device is weak enough to skip optional effects: at most
    /// LOW_END_MEMORY_MB of memory or a single processor.
    /// </summary>
    public class LowEndDeviceManager
    {
        public const int LOW_END_MEMORY_MB = 1024;

        private static LowEndDeviceManager sInstance;

        public static LowEndDeviceManager instance
        {
            get { return sInstance ?? (sInstance = new LowEndDeviceManager()); }
        }

        public bool isLowEndDevice()
        {
            return SystemInfo.systemMemorySize <= LOW_END_MEMORY_MB || SystemInfo.processorCount <= 1;
        }
    }
}
