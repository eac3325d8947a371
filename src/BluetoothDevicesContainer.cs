using System.Collections.Generic;
using System;
using UnityEngine;


/// <summary>
/// Conteneur pour sauvegarder et restaurer une liste d'appareils Bluetooth.
/// Permet la sérialisation et désérialisation des données d'appareils Bluetooth en JSON,
/// ce qui facilite la persistance entre les sessions d'utilisation de l'application.
/// </summary>
[Serializable]
public class BluetoothDevicesContainer
{
    /// <summary>
    /// The whole list is serialised as one unit, so this field must stay public for the JSON
    /// serialiser.
    /// </summary>
    public List<BluetoothDevice> Devices;
}
