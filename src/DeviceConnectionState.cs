/// <summary>
/// État de connexion d'un appareil Bluetooth ; NotAvailable tant qu'un scan ne l'a pas vu.
/// </summary>
public enum DeviceConnectionState
{
    NotAvailable,
    Available,
    Connected,
    Disconnecting
}
