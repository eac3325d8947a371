/*
 * Drives the Bluetooth pairing screen: it finds or creates a BluetoothDataManager, runs timed
 * device scans, lists the devices found as buttons with service icons, and connects to a device
 * when its button is clicked. A scan goes from StartScanning to ChangeScanStatus(true) and then to
 * the AutoEndScan coroutine, which stops the scan after three seconds and rebuilds the list. The
 * manager owns the device records and the live readings. This component only reads them and links
 * each device to its list button through UIButton. The manager's OnDataUpdated and
 * OnServicesChanged events push new readings and service changes into the labels, the indicator
 * images and the gate on the next-scene button.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// Expects the serialized references below to be assigned in the Inspector; several methods use
/// them without null checks, so an unassigned field throws there. Update spins two loaders, one
/// driven by isScanning and one by isConnecting.
/// </summary>
public class BluetoothScanner : MonoBehaviour
{
    /// <summary>
    /// Header attributes only group the fields in the Inspector and have no effect at run time.
    /// </summary>
    [Header("Scan")]

    [SerializeField] private TextMeshProUGUI statusText;

    /// <summary>
    /// Disabled while a scan runs, so a click cannot start a second scan and a second AutoEndScan
    /// on top of the first.
    /// </summary>
    [SerializeField] private Button scanButton;

    /// <summary>
    /// Label that ChangeScanStatus and StopScanning switch between the literals "Scanning..." and
    /// "Scan".
    /// </summary>
    [SerializeField] private TextMeshProUGUI buttonText;

    /// <summary>
    /// Parent of the device buttons; ClearDeviceButtons destroys every child here, so anything else
    /// placed under it is destroyed too.
    /// </summary>
    [SerializeField] private Transform availableDevicesContent;

    /// <summary>
    /// Scan spinner, shown only during a scan and turned in Update; its rotation is reset to
    /// identity when the scan ends, so each scan starts from the same angle.
    /// </summary>
    [SerializeField] private GameObject loader;

    /// <summary>
    /// Template cloned once per available device; UpdateDeviceButtons expects a Button, a
    /// TextMeshProUGUI in its children and an optional "Services" child holding "Power", "ERG",
    /// "Cadence&amp;Pace" and "Heartbeat" images.
    /// </summary>
    [Header("Device")]
    [SerializeField] private GameObject buttonPrefab;

    /// <summary>
    /// The texts are rewritten on each OnDataUpdated and the images are tinted on each
    /// OnServicesChanged.
    /// </summary>
    [Header("Data")]
    [SerializeField] private TextMeshProUGUI powerText;
    [SerializeField] private Image powerImage;
    [SerializeField] private TextMeshProUGUI targetPowerText;
    [SerializeField] private Image targetPowerImage;
    [SerializeField] private TextMeshProUGUI speedText;
    [SerializeField] private TextMeshProUGUI cadenceText;
    [SerializeField] private Image cadenceImage;
    [SerializeField] private TextMeshProUGUI heartRateText;
    [SerializeField] private Image heartRateImage;

    /// <summary>
    /// Both buttons load scene 4 through the Navigation component; only nextSceneButton is gated on
    /// the manager's required services.
    /// </summary>
    [Header("Navigation")]
    [SerializeField] private Button nextSceneButton;
    [SerializeField] private Button nextSceneNoControlsButton;

    /// <summary>
    /// Hidden in Start and shown by ShowConnectingPopup while a connection attempt is pending.
    /// </summary>
    [Header("Connexion Pop Up")]
    [SerializeField] private GameObject connexionPopup;
    [SerializeField] private TextMeshProUGUI connexionText;
    [SerializeField] private GameObject connectingLoader;

    /// <summary>
    /// Static labels filled once from LocalizationManager at the end of Start.
    /// </summary>
    [Header("Trads")]
    public TMPro.TextMeshProUGUI BLETitle;
    public TMPro.TextMeshProUGUI BLESubtitle;
    public TMPro.TextMeshProUGUI powerTitle;
    public TMPro.TextMeshProUGUI ERGTitle;
    public TMPro.TextMeshProUGUI cadenceTitle;
    public TMPro.TextMeshProUGUI heartRateTitle;
    public TMPro.TextMeshProUGUI connectingTitle;
    public TMPro.TextMeshProUGUI disconnectingTitle;

    // Colors
    private Color connectedColor = new Color32(64, 100, 239, 255);
    /// <summary>
    /// Same RGBA as connectedColor but a separate field: connectedColor tints connected devices and
    /// present services, while actionColor tints the enabled next-scene button.
    /// </summary>
    private Color actionColor = new Color32(64, 100, 239, 255);

    // BLE Services UUIDs
    private string[] serviceUUIDs = new string[] {
        "1818",  // Power
        "1826",  // ERG
        "1816",  // Speed and cadence
        "180D"   // Heart rate
    };

    /// <summary>
    /// Set only by this component's own InitializeBLE callback; it stays false when Bluetooth was
    /// already active at Start, which keeps OnDestroy from shutting down Bluetooth that another
    /// screen started.
    /// </summary>
    private bool isInitialized = false;
    /// <summary>
    /// True from ChangeScanStatus(true) until the scan ends; it spins the loader and tells
    /// OnDestroy that a scan must be stopped.
    /// </summary>
    private bool isScanning = false;
    /// <summary>
    /// Set through ShowConnectingPopup; spins the connecting loader while a connection is pending.
    /// </summary>
    private bool isConnecting = false;
    /// <summary>
    /// Found or created in Start; the other methods read it, several without a null check, so they
    /// depend on Start having run.
    /// </summary>
    private BluetoothDataManager bluetoothDataManager;

    /// <summary>
    /// Order matters: the manager must exist before scanning, subscribing or updating the
    /// next-scene button, and the popup and labels are set last.
    /// </summary>
    void Start()
    {
        // Récupérer ou créer le BluetoothDataManager
        bluetoothDataManager = FindObjectOfType<BluetoothDataManager>();
        // With no manager in the scene, a new GameObject is created to host one, so the rest of
        // Start can rely on a non-null manager.
        if (bluetoothDataManager == null)
        {
            GameObject bluetoothManagerObject = new GameObject("BluetoothDataManager");
            bluetoothDataManager = bluetoothManagerObject.AddComponent<BluetoothDataManager>();
        }

        // Ne réinitialiser que si Bluetooth n'est pas déjà activé
        if (!bluetoothDataManager.isBluetoothActivated)
        {
            // Initialization is requested only when the manager reports Bluetooth inactive, and
            // isInitialized takes the callback's success flag, so it records whether this screen
            // brought Bluetooth up.
            bluetoothDataManager.InitializeBLE((success) =>
            {
                if (success)
                {
                    Debug.Log("BSc - Bluetooth initialisé avec succès");
                    isInitialized = true;
                }
                else
                {
                    Debug.LogError("BSc - Erreur lors de l'initialisation du Bluetooth");
                    isInitialized = false;
                }
            });
        }

        // The scan button and the automatic call below share StartScanning; the scan starts right
        // away, without checking isInitialized.
        scanButton.onClick.AddListener(StartScanning);

        // Démarrer automatiquement le scan si possible
        StartScanning();

        // Paired with the removals in OnDestroy; without them the manager could invoke these
        // handlers on a destroyed component.
        bluetoothDataManager.OnDataUpdated += UpdateUIFromDataManager;
        bluetoothDataManager.OnServicesChanged += OnServicesChanged;

        // Mettre à jour l'état du bouton "Next Scene"
        UpdateNextSceneButton();

        // Configurer le bouton pour charger la scène suivante
        if (nextSceneButton != null)
        {
            // Trouver le Navigation Manager
            Navigation navigationManager = FindObjectOfType<Navigation>();
            // Both navigation listeners are attached only when a Navigation component is found;
            // otherwise the two buttons do nothing when clicked.
            if (navigationManager != null)
            {
                nextSceneButton.onClick.AddListener(() =>
                {
                    Debug.Log("BluetoothScanner - NextScene button clicked");
                    // Both buttons go to the same scene index and differ only in that
                    // nextSceneButton stays disabled until the required services are present.
                    navigationManager.GoToScene(4);
                });

                nextSceneNoControlsButton.onClick.AddListener(() =>
                {
                    Debug.Log("BluetoothScanner - NextSceneNoControls button clicked");
                    navigationManager.GoToScene(4);
                });
            }
            else
            {
                Debug.LogError("BluetoothScanner - Navigation manager not found!");
            }
        }
        // The popup starts hidden; ShowConnectingPopup toggles it afterwards.
        connexionPopup.SetActive(false);

        UpdateTextWithLocalized();
    }

    /// <summary>
    /// Both spinners turn at 200 degrees per second scaled by Time.deltaTime, so their speed does
    /// not depend on frame rate: at 60 fps each frame adds about 3.3 degrees.
    /// </summary>
    public void Update()
    {
        // Animation du loader de scan
        if (isScanning && loader != null)
        {
            loader.transform.Rotate(Vector3.forward * 200 * Time.deltaTime);
        }

        // Animation du loader de connexion
        if (isConnecting && connectingLoader != null)
        {
            connectingLoader.transform.Rotate(Vector3.forward * 200 * Time.deltaTime);
        }
    }


    /// <summary>
    /// Starts a fixed-length scan. The UI switches to its scanning state first, which also clears
    /// the old device buttons, then the manager scans and AutoEndScan schedules the stop.
    /// </summary>
    public void StartScanning()
    {
        if (bluetoothDataManager == null)
        {
            Debug.LogWarning("BluetoothDataManager is null in StartScanning");
            return;
        }

        ChangeScanStatus(true);
        bluetoothDataManager.ScanDevices();
        StartCoroutine(AutoEndScan());
    }

    /// <summary>
    /// Ends the scan after three seconds of scaled time (WaitForSeconds follows Time.timeScale).
    /// StopScanning halts the manager's scan, then ChangeScanStatus(false) restores the button and
    /// rebuilds the device list from what was found.
    /// </summary>
    private System.Collections.IEnumerator AutoEndScan()
    {
        yield return new WaitForSeconds(3);
        Debug.Log("Auto end scan");
        StopScanning();
        ChangeScanStatus(false);
    }

    /// <summary>
    /// Tolerates a missing manager or label. It only tells the manager to stop and resets the flag
    /// and the label, leaving the loader and the button's interactivity to ChangeScanStatus(false).
    /// </summary>
    public void StopScanning()
    {
        if (bluetoothDataManager != null)
        {
            bluetoothDataManager.StopScan();
        }
        isScanning = false;
        if (buttonText != null)
        {
            buttonText.text = "Scan";
        }
    }

    /// <summary>
    /// Switches the scan UI between its two states; ending a scan is where the device list is
    /// rebuilt, so devices appear only once the scan stops.
    /// </summary>
    public void ChangeScanStatus(bool scanning)
    {
        if (scanning)
        {
            // Actions lors du début du scan
            isScanning = true;
            buttonText.text = "Scanning...";
            scanButton.interactable = false;
            // Clear les boutons de device truc
            ClearDeviceButtons();
            loader.SetActive(true);
        }
        else
        {
            // Actions lors de l'arrêt du scan
            isScanning = false;
            buttonText.text = "Scan";
            scanButton.interactable = true;
            loader.SetActive(false);
            loader.transform.rotation = Quaternion.identity;
            UpdateDeviceButtons();
        }
    }

    /// <summary>
    /// Rebuilds the list from scratch: all old buttons are cleared, then one button is instantiated
    /// for each device from GetAvailableDevices, labelled, given service icons and a color, and
    /// linked back to its device.
    /// </summary>
    public void UpdateDeviceButtons()
    {
        if (bluetoothDataManager == null)
        {
            Debug.LogWarning("BluetoothDataManager is null in UpdateDeviceButtons");
            return;
        }

        ClearDeviceButtons();

        // Ajoute les nouveaux boutons de device
        foreach (BluetoothDevice device in bluetoothDataManager.GetAvailableDevices())
        {
            // Instantiate with a parent places the clone under the list content; SetActive(true)
            // makes the clone visible even if the template is kept inactive.
            GameObject newButton = Instantiate(buttonPrefab, availableDevicesContent);
            newButton.SetActive(true);
            Button buttonComponent = newButton.GetComponent<Button>();
            TextMeshProUGUI buttonText = newButton.GetComponentInChildren<TextMeshProUGUI>();
            buttonText.text = device.DeviceName;

            // Configure les images de services
            Transform servicesTransform = newButton.transform.Find("Services");
            // The Services child and each icon under it are optional, and any that is missing is
            // skipped.
            if (servicesTransform != null)
            {
                Transform powerTransform = servicesTransform.Find("Power");
                if (powerTransform != null)
                {
                    // Each icon is shown only when the device's Services contains the serviceUUIDs
                    // entry at its position: 0 power, 1 ERG, 2 speed and cadence, 3 heart rate.
                    // Reordering that array would swap the icons here and in
                    // UpdateExistingDeviceButtons.
                    powerTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[0]));
                }

                Transform ergTransform = servicesTransform.Find("ERG");
                if (ergTransform != null)
                {
                    ergTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[1]));
                }

                Transform cadenceTransform = servicesTransform.Find("Cadence&Pace");
                if (cadenceTransform != null)
                {
                    cadenceTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[2]));
                }

                Transform heartRateTransform = servicesTransform.Find("Heartbeat");
                if (heartRateTransform != null)
                {
                    heartRateTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[3]));
                }
            }

            // Else enregistre la coleur du boutin en fonction isConnected du device
            if (device.IsConnected)
            {
                // Connected devices get connectedColor and others white;
                // UpdateExistingDeviceButtons applies the same rule later without a rebuild.
                buttonComponent.image.color = connectedColor;
            }
            else
            {
                buttonComponent.image.color = Color.white;
            }

            // Copies are taken so the listener keeps the id and name the button was built with.
            string localDeviceId = device.DeviceId;
            string localDeviceName = device.DeviceName;
            buttonComponent.onClick.AddListener(() => OnDeviceButtonClick(localDeviceId, localDeviceName));

            // Links the device to its button so OnServicesChanged can recolor it in place;
            // ClearDeviceButtons breaks the link again.
            device.UIButton = newButton;
        }
    }

    /// <summary>
    /// Shows the popup, then hands the connection to the manager; when the manager calls back, the
    /// list is rebuilt to show the new connection state and the popup is hidden.
    /// </summary>
    private void OnDeviceButtonClick(string deviceId, string deviceName)
    {
        Debug.Log("Clic sur " + deviceId);
        if (bluetoothDataManager == null)
        {
            Debug.LogError("BluetoothDataManager est null");
            return;
        }

        // Afficher le pop-up de connexion
        ShowConnectingPopup(true, deviceName);

        bluetoothDataManager.OnDeviceButtonClick(deviceId, (success) =>
        {
            ClearDeviceButtons();
            UpdateDeviceButtons();

            // Masquer le pop-up de connexion
            ShowConnectingPopup(false, null);
        });
    }


    /// <summary>
    /// The parameter has the same name as the field, so the this. prefix is what makes the
    /// assignment reach the field that Update reads to spin the connecting loader.
    /// </summary>
    private void ShowConnectingPopup(bool isConnecting, string deviceName = null)
    {
        this.isConnecting = isConnecting;
        connexionText.text = "Connecting to " + deviceName + "...";
        connexionPopup.SetActive(isConnecting);
    }

    /// <summary>
    /// Removes every child of the list content, then nulls UIButton on every device the manager
    /// knows, not only the available ones, so no device keeps a link to a button being destroyed.
    /// </summary>
    private void ClearDeviceButtons()
    {
        // Détruit les anciens boutons
        if (availableDevicesContent != null)
        {
            foreach (Transform child in availableDevicesContent)
            {
                if (child != null)
                {
                    // Destroy is deferred to the end of the frame, so the children stay in place
                    // while this loop enumerates them.
                    Destroy(child.gameObject);
                }
            }
        }

        // Nettoie les références UI dans le BluetoothDataManager
        if (bluetoothDataManager != null)
        {
            foreach (BluetoothDevice bluetoothDevice in bluetoothDataManager.GetAllDevices())
            {
                if (bluetoothDevice != null)
                {
                    bluetoothDevice.UIButton = null;
                }
            }
        }
    }

    /// <summary>
    /// Stops any running scan and shuts Bluetooth down only if this screen initialized it and no
    /// device stays connected for the next scenes; the manager then no longer reports it active. It
    /// then detaches from the manager's events.
    /// </summary>
    private void OnDestroy()
    {
        // On vérifie si l'objet est toujours valide
        if (this == null) return;

        // The AutoEndScan coroutine stops when the component is destroyed and never reaches its
        // own stop, so a running scan is stopped directly here.
        if (isScanning)
        {
            StopScanning();
        }

        // On désinitialise le Bluetooth
        if (isInitialized && bluetoothDataManager.GetConnectedDevicesCount() == 0)
        {
            // The flag is cleared before the DeInitialize callback runs, so the Start of the next
            // BluetoothScanner sees Bluetooth as inactive and initializes it again.
            bluetoothDataManager.isBluetoothActivated = false;
            BluetoothLEHardwareInterface.DeInitialize(() =>
            {
                Debug.Log("Bluetooth déinitialisé");
                isInitialized = false;
            });

        }

        // Handlers are removed last because the manager may outlive this screen.
        if (bluetoothDataManager != null)
        {
            bluetoothDataManager.OnDataUpdated -= UpdateUIFromDataManager;
            bluetoothDataManager.OnServicesChanged -= OnServicesChanged;
        }
    }

    /// <summary>
    /// Handler for OnDataUpdated. Power, target power and heart rate use the default number format,
    /// while speed and cadence use F0, so a speed of 27.6 shows as "28 km/h".
    /// </summary>
    private void UpdateUIFromDataManager()
    {
        powerText.text = bluetoothDataManager.instantPower.ToString() + " W";
        targetPowerText.text = bluetoothDataManager.instantTargetPower.ToString() + " W";
        speedText.text = bluetoothDataManager.instantSpeed.ToString("F0") + " km/h";
        cadenceText.text = bluetoothDataManager.instantCadence.ToString("F0") + " rpm";
        heartRateText.text = bluetoothDataManager.instantHeartRate.ToString() + " bpm";
    }

    /// <summary>
    /// Handler for OnServicesChanged: refreshes the service indicators, the next-scene gate and the
    /// existing device buttons in place, without rebuilding the list.
    /// </summary>
    private void OnServicesChanged()
    {
        UpdateServicesImages();
        UpdateNextSceneButton();
        UpdateExistingDeviceButtons();
    }

    /// <summary>
    /// Each of the four indicators takes connectedColor when the manager reports its service and
    /// white otherwise.
    /// </summary>
    private void UpdateServicesImages()
    {
        if (bluetoothDataManager.hasPowerService())
        {
            powerImage.color = connectedColor;
        }
        else
        {
            powerImage.color = Color.white;
        }
        if (bluetoothDataManager.hasERGService())
        {
            targetPowerImage.color = connectedColor;
        }
        else
        {
            targetPowerImage.color = Color.white;
        }
        if (bluetoothDataManager.hasCadenceService())
        {
            cadenceImage.color = connectedColor;
        }
        else
        {
            cadenceImage.color = Color.white;
        }
        if (bluetoothDataManager.hasHeartRateService())
        {
            heartRateImage.color = connectedColor;
        }
        else
        {
            heartRateImage.color = Color.white;
        }
    }

    /// <summary>
    /// Enables nextSceneButton only when the manager's HasRequiredServices is true, tinting it
    /// actionColor with white text; otherwise the button is white with gray text.
    /// </summary>
    private void UpdateNextSceneButton()
    {
        if (nextSceneButton != null && bluetoothDataManager != null)
        {
            bool hasServices = bluetoothDataManager.HasRequiredServices();
            nextSceneButton.interactable = hasServices;

            // Mettre à jour la couleur du bouton
            nextSceneButton.image.color = hasServices ? actionColor : Color.white;

            // Également mettre à jour la couleur du texte si le bouton n'est pas interactif
            TextMeshProUGUI buttonText = nextSceneButton.GetComponentInChildren<TextMeshProUGUI>();
            if (buttonText != null)
            {
                buttonText.color = hasServices ? Color.white : Color.gray;
            }

            Debug.Log($"BluetoothScanner - NextScene button interactable: {hasServices}");
        }
        else
        {
            Debug.LogWarning("BluetoothScanner - nextSceneButton or bluetoothDataManager is null");
        }
    }

    /// <summary>
    /// Recolors the buttons that already exist and re-evaluates their service icons through the
    /// UIButton links; devices whose link was cleared are skipped.
    /// </summary>
    private void UpdateExistingDeviceButtons()
    {
        foreach (BluetoothDevice device in bluetoothDataManager.GetAllDevices())
        {
            if (device.UIButton != null)
            {
                Button buttonComponent = device.UIButton.GetComponent<Button>();
                if (buttonComponent != null)
                {
                    buttonComponent.image.color = device.IsConnected ? connectedColor : Color.white;
                }

                // Mettre à jour les icônes de Services
                Transform servicesTransform = device.UIButton.transform.Find("Services");
                if (servicesTransform != null)
                {
                    Transform powerTransform = servicesTransform.Find("Power");
                    if (powerTransform != null)
                    {
                        powerTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[0]));
                    }

                    Transform ergTransform = servicesTransform.Find("ERG");
                    if (ergTransform != null)
                    {
                        ergTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[1]));
                    }

                    Transform cadenceTransform = servicesTransform.Find("Cadence&Pace");
                    if (cadenceTransform != null)
                    {
                        cadenceTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[2]));
                    }

                    Transform heartRateTransform = servicesTransform.Find("Heartbeat");
                    if (heartRateTransform != null)
                    {
                        heartRateTransform.GetComponent<Image>().gameObject.SetActive(device.Services.Contains(serviceUUIDs[3]));
                    }
                }
            }
        }
    }

    // Méthode pour obtenir le transform du contenu des appareils
    public Transform GetContentTransform()
    {
        // Exposes the list parent so other code can reach the device buttons.
        return availableDevicesContent;
    }

    // Méthode pour obtenir un appareil par son ID
    public BluetoothDevice GetDeviceById(string deviceId)
    {
        // Delegates to the manager and relies on Start having set bluetoothDataManager.
        return bluetoothDataManager.GetDevice(deviceId);
    }

    /// <summary>
    /// Fills the static labels from LocalizationManager.Instance keys. On a TextMeshProUGUI field,
    /// GetComponentInChildren checks the component's own GameObject first and so returns that same
    /// text, while for the two buttons it finds their child label.
    /// </summary>
    private void UpdateTextWithLocalized()
    {
        // Title
        BLETitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_title");

        // Subtitle
        BLESubtitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_subtitle");

        // Scan Button
        scanButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_scan_button");

        // Status Text
        statusText.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_right_title");

        // Power Title
        powerTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("power");

        // ERG Title
        ERGTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ERG");

        // Cadence Title
        cadenceTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("cadence");

        // Heart Rate Title
        heartRateTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("heart_rate");

        // Next Scene Button
        nextSceneButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_select_training_button");

        // Next Scene No Controls Button
        nextSceneNoControlsButton.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_skip_selection_button");

        // Connecting Title
        connectingTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_connecting");

        // Disconnecting Title
        disconnectingTitle.GetComponentInChildren<TextMeshProUGUI>().text = LocalizationManager.Instance.GetLocalizedValue("ble_disconnecting");
    }
}
