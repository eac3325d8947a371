using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Gestionnaire central de toutes les données Bluetooth.
/// Récupère, centralise et distribue les données des capteurs.
/// Gère plusieurs appareils simultanément via les BluetoothConnectors.
/// </summary>
public class BluetoothDataManager : MonoBehaviour
{
    public static BluetoothDataManager Instance { get; private set; }

    // Liste des appareils trouvés avec leurs services actifs
    private List<BluetoothDevice> devices = new List<BluetoothDevice>();
    public List<BluetoothConnector> connectors = new List<BluetoothConnector>();

    private string bluetoothFilePath;

    // Variables de données actuelles
    public float instantPower { get; set; } = 0f;
    public float instantTargetPower { get; set; } = 0f;
    public float instantSpeed { get; set; } = 0f;
    public float instantCadence { get; set; } = 0f;
    public float instantHeartRate { get; set; } = 0f;
    public string currentHTMode { get; set; } = "NONE"; // ERG, GRADE ou NONE
    public int targetGrade { get; set; } = 0;

    // Événements pour notifier les changements de données
    public event Action OnDataUpdated;
    public event Action OnServicesChanged;

    // Variable pou activer la connection Bluetooth
    public bool isBluetoothActivated = false;

    // Services d'intérêt pour le scan
    public static string[] interestingServiceUUIDs = new string[]
{
    "180D", // Heart Rate
    "1816", // Cadence
    "1826", // Fitness Machine
    "1818"  // Power
};

    // Logs de scan Bluetooth
    private List<string> scanLogs;

    // Variable permettant d'activer l'utilisation du bluetooth
    public bool isBluetoothAllowed = true; // Permet d'activer tout le bluetooth en cas de message d'alerte

    private void Awake()
    {
        // Only the first instance survives and persists across scene loads; any later copy
        // destroys itself before its Start can load or rewrite the file.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Initialiser bluetoothFilePath
            bluetoothFilePath = System.IO.Path.Combine(Application.persistentDataPath, "bluetooth.json");
            scanLogs = new List<string>();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // S'assurer que bluetoothFilePath est correctement défini
        if (string.IsNullOrEmpty(bluetoothFilePath))
        {
            // Covers the case where Awake returned without setting the path, so the file
            // operations below still get a valid location.
            bluetoothFilePath = System.IO.Path.Combine(Application.persistentDataPath, "bluetooth.json");
            Debug.Log("BluetoothDataManager - bluetoothFilePath initialisé: " + bluetoothFilePath);
        }

        // Utiliser directement bluetoothFilePath au lieu d'appeler des méthodes qui pourraient causer un problème
        EnsureBluetoothFileExists();
        LoadDevicesFromLocalData();
        // Order matters: devices must be loaded from the file before their states are reset, and
        // the reset is then written back so stale Connected states never survive a restart.
        InitDevicesConnectionStates();

        // Initialiser le Bluetooth sans se connecter immédiatement
        InitializeBLE();
    }

    /// <summary>
    /// Vérifie si le fichier bluetooth.json existe et est prêt à être utilisé
    /// </summary>
    private bool IsBluetoothFileReady()
    {
        if (string.IsNullOrEmpty(bluetoothFilePath))
        {
            Debug.LogWarning("bluetoothFilePath est null ou vide.");
            return false;
        }

        if (!System.IO.File.Exists(bluetoothFilePath))
        {
            Debug.LogWarning($"Le fichier {bluetoothFilePath} n'existe pas encore.");
            return false;
        }

        return true;
    }

    // Create the file if it does not exist
    public void EnsureBluetoothFileExists()
    {
        // Vérifier que le fichier existe
        if (!System.IO.File.Exists(bluetoothFilePath))
        {
            // Créer le fichier avec une structure vide
            try
            {
                // An empty container is written so that the first load parses a valid, empty
                // Devices list rather than failing on a missing file.
                var emptyContainer = new BluetoothDevicesContainer { Devices = new List<BluetoothDevice>() };
                string json = JsonUtility.ToJson(emptyContainer, true);

                System.IO.File.WriteAllText(bluetoothFilePath, json);
            }
            catch (Exception e)
            {
                Debug.LogError($"Error creating BLE file: {e.Message}");
            }
        }
    }

    // Load devices from the file
    public void LoadDevicesFromLocalData()
    {
        Debug.Log("BluetoothDataManager - LoadDevicesFromLocalData() - bluetoothFilePath: " + bluetoothFilePath);

        // S'assurer que la liste est vide avant de charger
        devices.Clear();

        // A missing file or a null path leaves the list empty instead of throwing; the path is
        // only set in Awake or Start.
        if (!IsBluetoothFileReady())
        {
            devices = new List<BluetoothDevice>();
            return;
        }

        // Lecture du fichier JSON
        try
        {
            string json = System.IO.File.ReadAllText(bluetoothFilePath);

            Debug.Log($"BluetoothDataManager - Fichier JSON lu, taille: {json?.Length ?? 0} caractères");

            if (string.IsNullOrEmpty(json))
            {
                Debug.LogWarning("Le fichier JSON est vide.");
                devices = new List<BluetoothDevice>();
                return;
            }

            // Désérialisation du conteneur
            BluetoothDevicesContainer container = JsonUtility.FromJson<BluetoothDevicesContainer>(json);

            if (container == null)
            {
                Debug.LogWarning("La désérialisation a échoué, container est null.");
                devices = new List<BluetoothDevice>();
                return;
            }

            // A file whose Devices field is absent yields an empty list, never null, so later
            // loops need no null check.
            devices = container.Devices ?? new List<BluetoothDevice>();

            Debug.Log($"BluetoothDataManager - {devices.Count} devices chargés depuis le fichier");

            // Réinitialiser les propriétés temporaires pour chaque appareil
            foreach (var device in devices)
            {
                // Null entries stay in the list; only the warning marks them, so later loops that
                // dereference each device can still hit them.
                if (device != null)
                {
                    device.OnAfterDeserialize();
                }
                else
                {
                    Debug.LogWarning("Un device dans la liste est null.");
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"Error reading file: {e.Message}");
            Debug.LogError($"Stack trace: {e.StackTrace}");
            devices = new List<BluetoothDevice>();
        }
    }

    // Init the devices tatus upon start
    public void InitDevicesConnectionStates()
    {
        // Mettre d'abord à jour les états de connexion dans la liste des appareils
        foreach (var device in devices)
        {
            // Vérifier si un connector actif existe pour cet appareil
            var existingConnector = connectors.FirstOrDefault(c => c.GetDeviceId() == device.DeviceId);
            if (existingConnector != null)
            {
                Debug.Log($"BDM - InitDevicesConnectionStates : Nettoyage de {device.DeviceName}");
            }

            // Réinitialiser tous les appareils à l'état non disponible
            device.UpdateConnectionState(DeviceConnectionState.NotAvailable);
        }

        // Nettoyer tous les connectors au démarrage
        CleanupConnectors();

        // Sauvegarder les modifications
        UpdateLocalData();
    }

    // Initialisation générale du Bluetooth
    public void InitializeBLE(Action<bool> callback = null)
    {
        // Both success and error handlers only set flags and invoke the optional callback; no scan
        // or connection starts here, the UI triggers those later.
        BluetoothLEHardwareInterface.Initialize(true, false,
            () => {
                isBluetoothActivated = true;
                callback?.Invoke(true);
            },
            (error) => {
                isBluetoothActivated = false;
                // An initialization error also clears isBluetoothAllowed, so one failure disables
                // Bluetooth globally until something sets it back.
                isBluetoothAllowed = false;
                callback?.Invoke(false);
                Debug.LogError("Erreur d'initialisation Bluetooth : " + error);
            }, false);
    }

    // Save the devices in the local file
    public void UpdateLocalData()
    {
        try
        {
            // Avant de sauvegarder, s'assurer que les propriétés temporaires sont converties
            foreach (var device in devices)
            {
                // Each device gets its pre-save hook before JsonUtility writes it, matching the
                // post-load hook called when reading.
                device.OnBeforeSerialize();
            }

            var container = new BluetoothDevicesContainer { Devices = devices };
            string json = JsonUtility.ToJson(container, true);
            System.IO.File.WriteAllText(bluetoothFilePath, json);
        }
        catch (Exception e)
        {
            Debug.LogError($"Error updating BLE file: {e.Message}");
        }
    }

    // Scan for peripherals with services
    public void ScanDevices()
    {
        BluetoothLEHardwareInterface.ScanForPeripheralsWithServices(interestingServiceUUIDs,
            // Callback quand un périphérique est trouvé
            (deviceId, deviceName) => {
                string logs = $"[BDM] Scan - Device found: {deviceName} ({deviceId}) at {DateTime.Now:HH:mm:ss}";
                scanLogs.Add(logs);
                Debug.Log(logs);

                // Lookup is by DeviceId, so a device seen repeatedly during one scan stays a
                // single entry; an unseen ID is added with the name reported at that moment.
                var existingDevice = devices.FirstOrDefault(d => d.DeviceId == deviceId);
                if (existingDevice != null)
                {
                    // Ne pas remplacer l'état s'il est actuellement connecté
                    if (existingDevice.ConnectionState != DeviceConnectionState.Connected)
                    {
                        existingDevice.UpdateConnectionState(DeviceConnectionState.Available);
                    }
                }
                else
                {
                    var newDevice = new BluetoothDevice(deviceId, deviceName);
                    newDevice.UpdateConnectionState(DeviceConnectionState.Available);
                    devices.Add(newDevice);
                }
            },

            // Callback for service updates
            (deviceId, deviceName, rssi, advertisingData) => {
                // Convert advertising data to a readable format
                string adDataText = "null";
                if (advertisingData != null)
                {
                    // Formats bytes as space-separated hex pairs, e.g. {0x0A, 0xFF} becomes "0A
                    // FF"; a zero-length array is logged as "empty" to tell it apart from null.
                    adDataText = advertisingData.Length > 0 ? BitConverter.ToString(advertisingData).Replace("-", " ") : "empty";
                }

                // Log the information to the console
                string logs = $"[BDM] Scan - Services : {deviceName} ({deviceId}) - RSSI: {rssi} - AdData: ({adDataText}) at {DateTime.Now:HH:mm:ss}";
                scanLogs.Add(logs);
                Debug.Log(logs);
            },
            false, false, 255);
    }

    // Stop scanning
    public void StopScan()
    {
        BluetoothLEHardwareInterface.StopScan();
        // Devices found during the scan are persisted only here, so a scan ended some other way
        // does not save them.
        UpdateLocalData();
    }

    // Get all devices for List Screen
    public List<BluetoothDevice> GetAllDevices()
    {
        return devices;
    }

    // État pour les devices ouverts actuellement : paires / vues
    public List<BluetoothDevice> GetAvailableDevices()
    {
        // Retourner TOUS les appareils disponibles et connectés
        return devices.Where(device =>
            device.ConnectionState == DeviceConnectionState.Available ||
            device.ConnectionState == DeviceConnectionState.Connected).OrderByDescending(device => device.ConnectionState == DeviceConnectionState.Connected).ToList();
    }

    // Méthode unique pour connecter ou déconnecter avec callback
    public void OnDeviceButtonClick(string deviceId, Action<bool> callback = null)
    {
        Debug.Log($"BDM - Clic sur {deviceId}");
        var device = devices.FirstOrDefault(d => d.DeviceId == deviceId);
        if (device == null)
        {
            Debug.LogError($"Device with ID {deviceId} not found");
            return;
        }

        // Déterminer l'action à effectuer en fonction de l'état actuel
        if (device.IsConnected) // Correspond à Connected
        {
            Debug.Log($"BDM - Deconnexion de {deviceId}");
            DisconnectDevice(device, callback); // Passer le callback
        }
        else
        {
            Debug.Log($"BDM - Connexion de {deviceId}");
            ConnectDevice(device, callback); // Passer le callback
        }
    }



    // BDM - Method to connect to a device
    public void ConnectDevice(BluetoothDevice device, Action<bool> callback = null)
    {
        Debug.Log($"BDM - ConnectDevice : {device?.DeviceId}");
        if (device != null)
        {
            Debug.Log($"BDM - ConnectDevice : Connexion à : {device.DeviceName}");
            if (device.IsConnected)
            {
                Debug.Log($"BDM - ConnectDevice : Device {device.DeviceName} is already connected");
                return; // déjà connecté
            }

            // Obtenir ou créer un connector pour cet appareil
            BluetoothConnector connector = GetOrCreateConnectorForDevice(device, true);

            // Se connecter à l'appareil
            Debug.Log("BDM - ConnectDevice : Lancement de la connexion...");
            // The callback runs only after the connect attempt ends; success marks the device
            // Connected before any service is known, so the has*Service checks stay false until
            // the subscription below fills Services.
            connector.ConnectToDevice(success =>
            {
                if (success)
                {
                    // Mettre à jour l'état de connexion dans l'appareil
                    device.UpdateConnectionState(DeviceConnectionState.Connected);
                    Debug.Log($"BDM - ConnectDevice : Device {device.DeviceName} connection successful");

                    // Simple attente avant de découvrir les services
                    StartCoroutine(Delayed(2f, () =>
                    {
                        Debug.Log("BDM - ConnectDevice : delais attendu, souscription aux services");
                        // Passes the captured success value, which is always true on this branch.
                        connector.SubscribeToAvailableServices(() => { callback?.Invoke(success); UpdateLocalData(); });
                    }));
                }
                else
                {
                    // Si la connexion échoue Mettre à jour l'état de connexion dans l'appareil
                    device.UpdateConnectionState(DeviceConnectionState.Available);
                    Debug.Log($"BDM - ConnectDevice : Device {device.DeviceName} connection failed");
                    callback?.Invoke(false);
                    UpdateLocalData();
                }
            });
        }
    }

    /// <summary>
    /// Runs on this MonoBehaviour, so the delayed action is dropped if the object is destroyed or
    /// disabled first.
    /// </summary>
    private IEnumerator Delayed(float delayInSeconds, Action onComplete)
    {
        yield return new WaitForSeconds(delayInSeconds);
        onComplete?.Invoke();
    }
    // Méthode pour déconnecter un appareil
    public void DisconnectDevice(BluetoothDevice deviceToRemove, Action<bool> callback = null)
    {
        Debug.Log($"BDM - DisconnectDevice : {deviceToRemove?.DeviceId}");
        if (deviceToRemove != null)
        {
            // Disconnecting is set before the connector call and replaced by Available right
            // after, with no wait for the link to drop, so observers only briefly see the
            // intermediate state.
            deviceToRemove.UpdateConnectionState(DeviceConnectionState.Disconnecting);

            // Déconnecter via le connector
            var connector = GetOrCreateConnectorForDevice(deviceToRemove, false);

            connector.DisconnectFromDevice(deviceToRemove.DeviceId);

            // Mettre à jour l'état de l'appareil
            deviceToRemove.UpdateConnectionState(DeviceConnectionState.Available);
            // Clearing Services makes every has*Service check and the command forwarding skip this
            // device from now on.
            deviceToRemove.Services.Clear();

            // Supprimer le connector de la liste
            connectors.Remove(connector);

            // Listeners are told about the service change before the caller's callback runs and
            // before the file is written.
            NotifyServicesChanged();
            callback?.Invoke(true);

            // Mise à jour des données locales
            UpdateLocalData();
        }
    }

    // Mettre à jour la puissance instantanée
    public void UpdateInstantPower(float power)
    {
        instantPower = power;
        OnDataUpdated?.Invoke();
    }

    // Mettre à jour la vitesse instantanée
    public void UpdateInstantSpeed(float speed)
    {
        instantSpeed = speed;
        OnDataUpdated?.Invoke();
    }

    // Mettre à jour la cadence instantanée
    public void UpdateInstantCadence(float cadence)
    {
        instantCadence = cadence;
        OnDataUpdated?.Invoke();
    }

    // Mettre à jour la fréquence cardiaque instantanée
    public void UpdateInstantHeartRate(float heartRate)
    {
        instantHeartRate = heartRate;
        OnDataUpdated?.Invoke();
    }

    // Mettre à jour la puissance cible pour ERG
    public void UpdateTargetPower(float targetPower)
    {
        // Switching to ERG also overwrites the mode shown by the UI, even when no trainer receives
        // the command.
        currentHTMode = "ERG";
        instantTargetPower = targetPower;
        OnDataUpdated?.Invoke();

        // Répercuter la commande de la puissance cible à l'appareil dans son connector dédié
        foreach (var conn in connectors)
        {
            // A command goes only to connectors whose device is both known and connected and
            // exposes Fitness Machine or Power; other connectors are skipped without a log.
            if (conn.GetDeviceId() != null)
            {
                var dev = GetDevice(conn.GetDeviceId());
                if (dev != null && dev.IsConnected)
                {
                    if (dev.HasService("1826") || dev.HasService("1818"))
                    {
                        Debug.Log($"BDM - UpdateTargetPower : Transmission de la commande {targetPower}W au connecteur {conn.GetDeviceId()}");
                        // The float target is truncated, not rounded, e.g. 249.9 W is sent as 249.
                        conn.UpdateTargetPower((int)targetPower, true);
                    }
                }
            }
        }
    }

    // Mettre à jour la pente simulée en pourcent pour mode grade
    public void UpdateGrade(int grade)
    {
        currentHTMode = "GRADE";
        targetGrade = grade;
        OnDataUpdated?.Invoke();

        // Répercuter la commande de pente à l'appareil dans son connector dédié
        foreach (var conn in connectors)
        {
            if (conn.GetDeviceId() != null)
            {
                var dev = GetDevice(conn.GetDeviceId());
                if (dev != null && dev.IsConnected)
                {
                    if (dev.HasService("1826") || dev.HasService("1818"))
                    {
                        Debug.Log($"BDM - UpdateGrade : Transmission de la commande {targetGrade}% au connecteur {conn.GetDeviceId()}");
                        // The grade is sent as a whole percent; the remaining arguments are fixed
                        // values passed on every call.
                        conn.UpdateTargetGrade(targetGrade, 0f, 40, 3200, true);
                    }
                }
            }
        }
    }

    // Obtenir un appareil par ID
    public BluetoothDevice GetDevice(string deviceId)
    {
        return devices.FirstOrDefault(d => d.DeviceId == deviceId);
    }

    // Vérifier si un appareil spécifique est dans la liste
    public bool HasDevice(string deviceId)
    {
        return devices.Any(d => d.DeviceId == deviceId);
    }

    // Supprimer tous les appareils de la liste
    public void ClearDevices()
    {
        // Clears the list and writes an empty device list to the file; existing connectors are
        // left untouched.
        devices.Clear();
        UpdateLocalData();
    }

    // Obtenir le nombre d'appareils connectés
    public int GetConnectedDevicesCount()
    {
        return devices.Count(device => device.IsConnected);
    }

    // Obtenir ou créer un connector pour un appareil spécifique
    public BluetoothConnector GetOrCreateConnectorForDevice(BluetoothDevice device, bool createIfDoesnotExist)
    {
        // Chercher un connector existant pour ce device
        var existingConnector = connectors.FirstOrDefault(c => c.GetDeviceId() == device.DeviceId);
        if (existingConnector != null)
        {
            return existingConnector;
        }

        // Ou en créer un nouveau
        if (createIfDoesnotExist)
        {
            var newConnector = new BluetoothConnector(device, this);
            connectors.Add(newConnector);
            return newConnector;
        }
        else
        {
            return null;
        }

    }

    // Nettoyer tous les connectors
    public void CleanupConnectors()
    {
        connectors.Clear();
    }

    // Vérifier si au moins un appareil a les services requis
    public bool HasRequiredServices()
    {
        // Requires a single connected device exposing both Power and Fitness Machine; two separate
        // devices each having one service do not satisfy it.
        return devices.Any(device =>
            device.IsConnected &&
            device.HasService("1818") &&
            device.HasService("1826"));
    }

    // Vérifier la présence d'un service de puissance pour afficher la puissance
    public bool hasPowerService()
    {
        return devices.Any(device =>
            device.IsConnected &&
            device.HasService("1818"));
    }

    // Vérifier la présence d'un service ergomètre pour afficher la puissance cible et les commandes HT
    public bool hasERGService()
    {
        return devices.Any(device =>
            device.IsConnected &&
            device.HasService("1826"));
    }

    // Vérifier la présence d'un service cadence pour afficher la cadence
    public bool hasCadenceService()
    {
        return devices.Any(device =>
            device.IsConnected &&
            device.HasService("1816"));
    }

    // Vérifier la présence d'un service de FC pour afficher la FC
    public bool hasHeartRateService()
    {
        return devices.Any(device =>
            device.IsConnected &&
            device.HasService("180D"));
    }

    public void NotifyServicesChanged()
    {
        OnServicesChanged?.Invoke();
    }
}
