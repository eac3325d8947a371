/// <summary>
/// Plain holder for a service UUID, a connected flag and a float value, which is empty, false and
/// zero by default.
/// </summary>
public class BluetoothService
{
    public string UUID { get; set; }
    public bool IsConnected { get; set; }
    public float Value { get; set; }

    public BluetoothService()
    {
        UUID = "";
        IsConnected = false;
        Value = 0f;
    }

    public BluetoothService(string uuid, bool isConnected, float value = 0f)
    {
        UUID = uuid;
        IsConnected = isConnected;
        Value = value;
    }
}
