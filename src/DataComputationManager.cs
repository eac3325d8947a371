/*
 * Turns the rider's live Bluetooth readings into displayed power, cadence, heart rate, simulated
 * speed and distance. Power is stored on each OnDataUpdated event and reused every frame by
 * Update. Update feeds that power, the previous speed, the frame time and the current grade into
 * CyclingPhysics to get the new speed, then adds to the distance from it. Awake must run first,
 * because it finds the Bluetooth manager and builds the physics model that OnEnable and Update
 * depend on. The public properties expose the latest values to other components.
 */
using TMPro;
using UnityEngine;

public class DataComputationManager : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI powerText;
    [SerializeField] private TextMeshProUGUI speedText;
    [SerializeField] private TextMeshProUGUI cadenceText;
    [SerializeField] private TextMeshProUGUI heartRateText;
    [SerializeField] private TextMeshProUGUI distanceText;

    private BluetoothDataManager bluetoothDataManager;

    private CyclingPhysics cyclingPhysics;
    private GradeManager gradeManager;
    private float power;
	
	private float currentSpeedKMH = 0f;
    private float currentSpeedMS = 0f;
    public float CurrentSpeedKmh => currentSpeedKMH;
    public float CurrentSpeedMS => currentSpeedMS;

    private float distancekm = 0;
    public float Distancekm => distancekm;
    public float Power => power;
	
    private float cadence;
    public float Cadence => cadence;
    private float heartRate;
    public float HeartRate => heartRate;

    private void Awake()
    {
        InitializeDataComputationManager();
    }

    private void OnEnable()
    {
        if (bluetoothDataManager != null)
        {
            bluetoothDataManager.OnDataUpdated += UpdateDisplayedData;
            UpdateDisplayedData();
        }
        else
        {
            Debug.LogWarning("BluetoothDataDisplayer - BluetoothDataManager instance not found. Make sure it is initialized before this script.");
        }
    }

    private void Update()
    {
        UpdateSpeed();
    }

    public void OnDisable()
    {
        if (bluetoothDataManager != null)
        {
            // OnDisable and OnDestroy both unsubscribe. Removing a handler that is no longer
            // attached leaves the event unchanged, so running both is harmless.
            bluetoothDataManager.OnDataUpdated -= UpdateDisplayedData;
        }
    }

    private void OnDestroy()
    {
        if (bluetoothDataManager != null)
        {
            bluetoothDataManager.OnDataUpdated -= UpdateDisplayedData;
        }
    }

    private void InitializeDataComputationManager()
    {
        bluetoothDataManager = FindObjectOfType<BluetoothDataManager>(); 

        // A logged-in rider's weight is used; in demo mode, with no current player, the physics
        // uses a fixed 70 kg rider.
        if (!Navigation.Instance.isDemo)
        {
            cyclingPhysics = new CyclingPhysics(PlayersDataManager.Instance.GetCurrentPlayer().Weight);
        }
        else
        {
            cyclingPhysics = new CyclingPhysics(70);
        }
    }

    private void UpdateDisplayedData()
    {
        power = bluetoothDataManager.instantPower;
        powerText.text = power.ToString("F0");
        
        cadence = bluetoothDataManager.instantCadence;
        cadenceText.text = cadence.ToString("F0");

        heartRate = bluetoothDataManager.instantHeartRate;
        heartRateText.text = heartRate.ToString("F0");
    }


    private void UpdateSpeed()
    {
		// Speed carries over from the previous frame, so it rises or falls gradually rather than
		// jumping to match power. Wind is always passed as 0, and grade falls back to 0 when no
		// GradeManager exists.
		currentSpeedMS = cyclingPhysics.UpdateSpeedWithInertia(currentSpeedMS, power, deltaTime: Time.deltaTime, 
        GradeManager.Instance != null ? GradeManager.Instance.GetGrade() : 0, 0);
        currentSpeedKMH = currentSpeedMS * 3.6f;
		
		// Update speed display text
        speedText.text = currentSpeedKMH.ToString("F0");
		
        UpdateDistance();
    }

    private void UpdateDistance()
    {
        // Speed in km/h times seconds, divided by 3600 seconds per hour, gives kilometres. For
        // example, 36 km/h over a 0.02 s frame adds 0.0002 km, which is 0.2 m.
        distancekm += (currentSpeedKMH * Time.deltaTime) / 3600;
        DisplayDistance(distancekm);
    }

    private void DisplayDistance(float distancekm)
    {
        if (distancekm < 1f)
        {
            distanceText.text = (distancekm * 1000f).ToString("F0") + " m";
        }

        else
        {
            distanceText.text = distancekm.ToString("F2") + " km";
        }
    }
}
