/*
 * Exposes platform, device and frame-timing facts to the UI as datasets. Every Get… method follows
 * one pattern. It writes into the DATASET it was given, or into a new one when the argument is
 * null or not a DATASET. It stores one value under the key named by the matching public field,
 * then passes the dataset to _onDeferredCallback. Because a supplied dataset is written in place,
 * values from earlier Get… calls on the same DATASET stay in it next to the new one. The stored
 * types differ per key (enum, string, int, float, double), so each consumer must read a key with
 * its own type.
 */
using UnityEngine;

public class UIActionSystemCommands : UICommands
{
    /// <summary>
    /// Key names are public fields, so each instance can use its own dataset keys. Every Get…
    /// method reads its key at call time.
    /// </summary>
    public string PlatformKey = "platform";
    public string SystemLanguageKey = "systemlanguage";

    public string DeviceModelKey = "devicemodel";
    public string DeviceNameKey = "devicename";
    public string DeviceUniqueIdentifierKey = "deviceuniqueidentifier";

    public string GraphicsDeviceIDKey = "graphicsdeviceid";
    public string GraphicsDeviceNameKey = "graphicsdevicename";
    public string GraphicsDeviceVendorKey = "graphicsdevicevendor";
    public string GraphicsMemorySizeKey = "graphicsmemorysize";

    public string OperatingSystemKey = "operatingsystem";
    public string ProcessorCountKey = "processorcount";
    public string ProcessorTypeKey = "processortype";
    public string SystemMemorySizeKey = "systemmemorysize";

    public string DeltaTimeKey = "deltatime";
    public string FramesPerSecondKey = "framespersecond";

    #region public void GetXXX(object parm) functions

    /// <summary>
    /// Stores Application.platform as the enum value itself, not as a string, unlike
    /// GetSystemLanguage.
    /// </summary>
    public void GetPlatform(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[PlatformKey] = Application.platform;

        _onDeferredCallback(d);
    }

    public void GetSystemLanguage(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        // Language is stored as its enum name string.
        d[SystemLanguageKey] = Application.systemLanguage.ToString();

        _onDeferredCallback(d);
    }

    #region System Info stuff

    public void GetDeviceModel(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[DeviceModelKey] = SystemInfo.deviceModel;

        _onDeferredCallback(d);
    }

    public void GetDeviceName(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[DeviceNameKey] = SystemInfo.deviceName;

        _onDeferredCallback(d);
    }

    /// <summary>
    /// Unity's device identifier is stored exactly as returned; nothing here hashes or caches it.
    /// </summary>
    public void GetDeviceUniqueIdentifier(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[DeviceUniqueIdentifierKey] = SystemInfo.deviceUniqueIdentifier;

        _onDeferredCallback(d);
    }

    public void GetGraphicsDeviceID(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[GraphicsDeviceIDKey] = SystemInfo.graphicsDeviceID;

        _onDeferredCallback(d);
    }

    public void GetGraphicsDeviceName(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[GraphicsDeviceNameKey] = SystemInfo.graphicsDeviceName;

        _onDeferredCallback(d);
    }

    public void GetGraphicsDeviceVendor(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[GraphicsDeviceVendorKey] = SystemInfo.graphicsDeviceVendor;

        _onDeferredCallback(d);
    }

    /// <summary>
    /// graphicsMemorySize is an int in Unity but is stored here as a string. Processor count and
    /// system memory further down stay ints.
    /// </summary>
    public void GetGraphicsMemorySize(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[GraphicsMemorySizeKey] = SystemInfo.graphicsMemorySize.ToString();

        _onDeferredCallback(d);
    }

    public void GetOperatingSystem(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[OperatingSystemKey] = SystemInfo.operatingSystem;

        _onDeferredCallback(d);
    }

    public void GetProcessorCount(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[ProcessorCountKey] = SystemInfo.processorCount;

        _onDeferredCallback(d);
    }

    public void GetProcessorType(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[ProcessorTypeKey] = SystemInfo.processorType;

        _onDeferredCallback(d);
    }

    public void GetSystemMemorySize(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }
        d[SystemMemorySizeKey] = SystemInfo.systemMemorySize;

        _onDeferredCallback(d);
    }

    #endregion

    /// <summary>
    /// Time.deltaTime is the length of the last frame in seconds. The value therefore reflects the
    /// frame in which this runs, not an average.
    /// </summary>
    public void GetDeltaTime(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }

        d[DeltaTimeKey] = Time.deltaTime;

        _onDeferredCallback(d);
    }

    public void GetFramesPerSecond(object parm)
    {
        DATASET d = null;
        if (parm != null && parm is DATASET)
        {
            d = (DATASET)parm;
        }
        else
        {
            d = new DATASET();
        }

        // The threshold guards the division against zero or a tiny delta. With deltaTime 0.02, 1 /
        // 0.02 = 50 is stored. With deltaTime 0, which Unity reports while the time scale is 0,
        // the fixed 1e9 is stored. The result is a double taken from a single frame, with no
        // smoothing.
        if (Time.deltaTime > 0.000000001)
        {
            d[FramesPerSecondKey] = 1d / Time.deltaTime;
        }
        else
        {
            d[FramesPerSecondKey] = 1000000000d;
        }

        _onDeferredCallback(d);
    }

    #endregion
}
