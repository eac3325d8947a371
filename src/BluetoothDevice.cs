/*
 * Holds one Bluetooth device's identity, connection state and the set of service UUIDs found on
 * it. Unity's serializer cannot store a HashSet, so the public Services set is mirrored into the
 * private services list. AddService keeps the two in step at runtime. OnBeforeSerialize and
 * OnAfterDeserialize rebuild one from the other whenever Unity saves or loads the object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class BluetoothDevice : ISerializationCallbackReceiver
{
    public string DeviceId;
    public string DeviceName;
    [SerializeField] private DeviceConnectionState connectionState;
    public DeviceConnectionState ConnectionState
    {
        get => connectionState;
        private set => connectionState = value;
    }

    // Services disponibles sur le périphérique
    [SerializeField] private List<string> services = new ();
    /// <summary>
    /// This set is the working copy that lookups use. Only the services list is written to disk,
    /// and this set is rebuilt from it after loading.
    /// </summary>
    public HashSet<string> Services { get; set; } = new ();

    /// <summary>
    /// Marked NonSerialized, so the UI button and the signal strength are lost on save and must be
    /// set again after loading.
    /// </summary>
    [NonSerialized] public GameObject UIButton;
    [NonSerialized] public int RSSI;

    /// <summary>
    /// A new device starts in the NotAvailable state with no services until UpdateConnectionState
    /// and AddService are called.
    /// </summary>
    public BluetoothDevice(string deviceId, string deviceName)
    {
        DeviceId = deviceId;
        DeviceName = deviceName;
        Services = new HashSet<string>();
        connectionState = DeviceConnectionState.NotAvailable;
    }

    public void UpdateConnectionState(DeviceConnectionState newState)
    {
        Debug.Log($"BDe - UpdateConnectionState : {DeviceName} ({DeviceId}) - {ConnectionState} => {newState}");
        ConnectionState = newState;
    }

    public void AddService(string serviceUUID)
    {
        // A UUID already in the set is ignored, so adding the same service twice leaves one entry
        // in both collections.
        if (!Services.Contains(serviceUUID))
        {
            Services.Add(serviceUUID);
            if (!services.Contains(serviceUUID))
            {
                services.Add(serviceUUID);
            }
        }
    }

    public bool HasService(string serviceUUID)
    {
        return Services.Contains(serviceUUID);
    }
    /// <summary>
    /// The list is cleared and refilled from the set, skipping null or empty strings, so what is
    /// saved matches the set exactly.
    /// </summary>
    public void OnBeforeSerialize()
    {
        // Avec IL2CPP, l'AOT ne peut pas générer le code pour sérialiser HashSet<T> génériquement.
        // On convertit donc en List<string> avant la sérialisation.
        if (services == null) services = new List<string>();
        services.Clear();
        if (Services != null)
        {
            foreach (var s in Services)
            {
                if (!string.IsNullOrEmpty(s)) services.Add(s);
            }
        }
        Debug.Log($"BluetoothDevice - OnBeforeSerialize: {DeviceName} - {services.Count} services sérialisés");
    }

    /// <summary>
    /// This is the reverse of OnBeforeSerialize: the set is cleared and refilled from the saved
    /// list, and empty entries are dropped again.
    /// </summary>
    public void OnAfterDeserialize()
    {
        if (Services == null) Services = new HashSet<string>();
        Services.Clear();
        if (services != null)
        {
            foreach (var s in services)
            {
                if (!string.IsNullOrEmpty(s)) Services.Add(s);
            }
        }
        Debug.Log($"BluetoothDevice - OnAfterDeserialize: {DeviceName} - {Services.Count} services restaurés");
    }

    public override string ToString()
    {
        return $"{DeviceName} ({DeviceId}) - Services: {Services.Count}, Connected: {IsConnected}";
    }

    public bool IsConnected => ConnectionState == DeviceConnectionState.Connected;
}
