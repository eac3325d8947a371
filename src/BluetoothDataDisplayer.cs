/*
 * Fills on-screen text fields with the live readings held by a BluetoothDataManager found in the
 * scene, and refreshes them each time that manager raises OnDataUpdated. Start subscribes, then
 * draws once right away so the fields show current values before the next event arrives. OnDestroy
 * removes the handler. Start also records whether a SummitSessionManager is present, and looks for
 * a SessionManager only when it is not.
 */
using UnityEngine;
using TMPro;

public class BluetoothDataDisplayer : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI powerText;
    [SerializeField] private TextMeshProUGUI speedText;
    [SerializeField] private TextMeshProUGUI cadenceText;
    [SerializeField] private TextMeshProUGUI heartRateText;
    [SerializeField] private TextMeshProUGUI distanceText;

    private BluetoothDataManager bluetoothDataManager;

    private SummitSessionManager summitSessionManager;
    private SessionManager sessionManager;
    private bool isSummitSession;

    private void Start()
    {
        bluetoothDataManager = FindObjectOfType<BluetoothDataManager>();

        if (bluetoothDataManager != null)
        {
            // The handler takes no arguments and reads the manager's public fields directly, so
            // the call right after subscribing shows the same data an event would.
            bluetoothDataManager.OnDataUpdated += UpdateDisplayedData;
            
            UpdateDisplayedData();
        }
        else
        {
            Debug.LogWarning("BluetoothDataDisplayer - BluetoothDataManager instance not found. Make sure it is initialized before this script.");
        }

        summitSessionManager = FindObjectOfType<SummitSessionManager>(); 
        if (summitSessionManager == null)
        {
            isSummitSession = false;
            sessionManager = FindObjectOfType<SessionManager>();

            if (sessionManager == null)
            {
                Debug.LogWarning("InstantDataDisplayer - SessionManager instance not found. Make sure it is initialized before this script.");
            }
        }
        else
        {
            isSummitSession = true;
        }
    }

    private void OnDestroy()
    {
        if (bluetoothDataManager != null)
        {
            bluetoothDataManager.OnDataUpdated -= UpdateDisplayedData;
        }
    }

    /// <summary>
    /// The distance is in kilometres; below 1 km it is shown in metres.
    /// </summary>
    private void DisplayDistance(float distanceKm)
    {
        // Example: 0.4567 km shows as "457 m", and 1.234 km shows as "1.23 km" with two decimals.
        if (distanceKm < 1f)
        {
            distanceText.text = (distanceKm * 1000f).ToString("F0") + " m";
        }

        else
        {
            distanceText.text = distanceKm.ToString("F2") + " km";
        }
    }

    private void UpdateDisplayedData()
    {
        if (bluetoothDataManager == null) return;

        // Each field is optional, and an unassigned text component is skipped, so a layout can
        // show any subset of readings. Power uses the default number format, while the other
        // readings are rounded to whole numbers.
        if (powerText != null)
        {
            powerText.text = bluetoothDataManager.instantPower.ToString();
        }

        if (speedText != null)
        {
            speedText.text = bluetoothDataManager.instantSpeed.ToString("F0");
        }

        if (cadenceText != null)
        {
            cadenceText.text = bluetoothDataManager.instantCadence.ToString("F0");
        }

        if (heartRateText != null)
        {
            heartRateText.text = bluetoothDataManager.instantHeartRate.ToString("F0");
        }

    }

    
}
