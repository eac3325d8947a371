using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.CompilerServices;

/// <summary>
/// Gère la connexion et la communication avec les appareils Bluetooth.
/// Cette classe est responsable de l'établissement et du maintien des connexions Bluetooth,
/// ainsi que du traitement des données reçues des appareils.
/// </summary>
[Serializable]
public class BluetoothConnector
{   
    private BluetoothDevice device;
    private BluetoothDataManager dataManager;
    private BluetoothDataManager bluetoothDataManager;

    public string GetDeviceId()
    {
        return device?.DeviceId;
    }

    // UUIDs pour les services et caractéristiques Bluetooth standards
    private const string CYCLING_POWER_SERVICE = "1818";
    private const string POWER_MEASUREMENT = "2A63";
    private const string FITNESS_MACHINE_ERG_SERVICE = "1826";
    private const string FITNESS_MACHINE_CONTROL_POINT = "2AD9"; // Fitness Machine Control Point
    private const string CYCLING_POWER_ERG_SERVICE = "1818";
    private const string CYCLING_POWER_CONTROL_POINT = "2A66"; // Cycling Power Control Point

    // Variables stockants les UUID du service & de la caractéristique permettant le calcul ERG
    private string THIS_DEVICE_ERG_SERVICE;
    private string THIS_DEVICE_ERG_CHARACTERISTIC;

    private const string CYCLING_SPEED_CADENCE_SERVICE = "1816";
    private const string CYCLING_MEASUREMENT = "2A5B";

    private const string HEART_RATE_SERVICE = "180D";
    private const string HEART_RATE_MEASUREMENT = "2A37";
    private List<BluetoothService> servicesToSubscribe = new List<BluetoothService>();
    /// <summary>
    /// Set to ERG or GRADE by whichever control command last succeeded; it is never reset on
    /// disconnection.
    /// </summary>
    private string CURRENT_HT_MODE = "NONE";             // NONE, 'ERG', 'GRADE'

    // Variables persistantes pour le calcul de la cadence
    private ushort? lastCrankRevs = null;
    private ushort? lastCrankEventTime = null;
    // Pour le calcul de la vitesse
    private uint? lastWheelRevs = null;
    private ushort? lastWheelEventTime = null;
    /// <summary>
    /// Wheel circumference in metres, used both for wheel-based speed and for the cadence-based
    /// estimate.
    /// </summary>
    private const float wheelCircumference = 2.105f;

    /// <summary>
    /// Constructeur de la classe BluetoothConnector
    /// </summary>
    /// <param name="device">L'appareil Bluetooth à connecter</param>
    /// <param name="dataManager">Le gestionnaire de données Bluetooth</param>
    public BluetoothConnector(BluetoothDevice device, BluetoothDataManager dataManager)
    {
        this.device = device;
        this.dataManager = dataManager;
    }

    /// <summary>
    /// Initialisation au démarrage
    /// </summary>
    private void Start()
    {
        if (dataManager == null)
        {
            Debug.LogError("Bco - Start : DataManager not found.");
            return;
        }
        Debug.Log("Bco - Start : DataManager found and initialized.");
    }

    /// <summary>
    /// Lance la connexion à l'appareil Bluetooth et s'abonne aux services disponibles
    /// </summary>
    /// <param name="connectionCallback">Callback appelé avec le résultat de la connexion</param>
    public bool ConnectToDevice(Action<bool> connectionCallback)
    {
        Debug.Log("BCo - ConnectToDevice : " + device.DeviceId + " ");

        // Cleared before connecting so a reconnect does not subscribe the same service twice;
        // discovery callbacks may still add the same UUID more than once.
        servicesToSubscribe.Clear();

        BluetoothLEHardwareInterface.ConnectToPeripheral(device.DeviceId, (connectedName) =>
        {
            device.UpdateConnectionState(DeviceConnectionState.Connected);
            connectionCallback(true);
        },
        (address, serviceUuid) => {
            Debug.Log($"BCo - ConnectToDevice : Service trouvé - UUID: {serviceUuid}, 128bits: {address}");
                 if (BluetoothDataManager.interestingServiceUUIDs.Contains(serviceUuid))
                {
                    servicesToSubscribe.Add(new BluetoothService(serviceUuid, false));
                    Debug.Log($"BCo - ConnectToDevice : Service ajouté - UUID: {serviceUuid}");
                }

                // Ajout spécifique pour Coros (cadence)
                if (serviceUuid == "Cycling Power")
                {
                    servicesToSubscribe.Add(new BluetoothService(CYCLING_POWER_SERVICE, false));
                    Debug.Log($"BCo - ConnectToDevice : Service ajouté - UUID: 1818");
                }

                if (serviceUuid == "Cycling Speed and Cadence")
                {
                    servicesToSubscribe.Add(new BluetoothService(CYCLING_SPEED_CADENCE_SERVICE, false));
                    Debug.Log($"BCo - ConnectToDevice : Service ajouté - UUID: 1816");
                }

            //pour les keiser m3i
            if (serviceUuid == "Heart Rate")
                {
                    servicesToSubscribe.Add(new BluetoothService(HEART_RATE_SERVICE, false));
                    Debug.Log($"BCo - ConnectToDevice :Service ajouté - UUID: 180D");
                }
        },
        (address, serviceUUID, characteristicUUID) =>
        {
            Debug.Log($"BCo - ConnectToDevice : Caractéristiques trouvé - Service UUID: {serviceUUID} & Caractéristiques UUID: {characteristicUUID}");
            // Exemple : Cycling Power pour Zwift
            if (serviceUUID == "Cycling Power" || serviceUUID == CYCLING_POWER_ERG_SERVICE)
            {
                if (characteristicUUID == CYCLING_POWER_CONTROL_POINT && THIS_DEVICE_ERG_SERVICE == null)
                {
                    Debug.Log($"BCo - ConnectToDevice : Ajout ERG 'Zwift' : {CYCLING_POWER_ERG_SERVICE} & {CYCLING_POWER_CONTROL_POINT}");
                    THIS_DEVICE_ERG_SERVICE = CYCLING_POWER_ERG_SERVICE;
                    THIS_DEVICE_ERG_CHARACTERISTIC = CYCLING_POWER_CONTROL_POINT;
                }
            }

            // Exemple : Fitness Machine pour Decathlon Coach
            if (serviceUUID == "Cycling Power" || serviceUUID == FITNESS_MACHINE_ERG_SERVICE)
            {
                if (characteristicUUID == FITNESS_MACHINE_CONTROL_POINT)
                {
                    // The commands sent are Fitness Machine opcodes, so this control point takes
                    // priority; a Cycling Power control point is used only when the device has none.
                    if (THIS_DEVICE_ERG_SERVICE != FITNESS_MACHINE_ERG_SERVICE)
                    {
                        Debug.Log($"BCo - ConnectToDevice : Ajout ERG 'Decat' : {FITNESS_MACHINE_ERG_SERVICE} & {FITNESS_MACHINE_CONTROL_POINT}");
                        THIS_DEVICE_ERG_SERVICE = FITNESS_MACHINE_ERG_SERVICE;
                        THIS_DEVICE_ERG_CHARACTERISTIC = FITNESS_MACHINE_CONTROL_POINT;
                    }
                }
            }
        },

        (disconnectedDeviceId) =>
        {
            HandleDisconnection(disconnectedDeviceId);
            connectionCallback(false);
        });

        return true;
    }

    /// <summary>
    /// Déconnecte l'appareil Bluetooth
    /// </summary>
    /// <param name="deviceId">ID de l'appareil à déconnecter</param>
    public void DisconnectFromDevice(string deviceId)
    {
        Debug.Log($"BCo - DisconnectFromDevice : Déconnexion de : {deviceId}");
        BluetoothLEHardwareInterface.DisconnectPeripheral(deviceId, null);
        servicesToSubscribe.Clear();
        device.UpdateConnectionState(DeviceConnectionState.Available);
        // Removing this connector from the manager's list ends its use; a disconnect callback can
        // also run HandleDisconnection and remove it again.
        dataManager.connectors.Remove(this);
    }

    /// <summary>
    /// Gère la déconnexion inattendue d'un appareil
    /// </summary>
    /// <param name="deviceId">ID de l'appareil déconnecté</param>
    private void HandleDisconnection(string deviceId)
    {
        Debug.LogWarning($"BCo - HandleDisconnection : Déconnexion de {deviceId}");
        servicesToSubscribe.Clear();
        // Unlike a requested disconnect, an unexpected drop also clears the device's services and
        // notifies listeners, so the UI no longer shows them.
        device.Services.Clear();
        device.UpdateConnectionState(DeviceConnectionState.Available);
        dataManager.NotifyServicesChanged();
        dataManager.connectors.Remove(this);
    }

    /// <summary>
    /// S'abonne aux services disponibles et traite les données reçues
    /// </summary>
    /// <param name="onComplete">Callback appelé une fois tous les abonnements terminés</param>
    public void SubscribeToAvailableServices(Action onComplete = null)
    {
        Debug.Log($"BCo - SubscribeToAvailableServices : {device.DeviceName}");
        int asyncOps = 0;
        int totalAsyncOps = 0;

        // Counts completions of the asynchronous ERG requests; onComplete fires once every request
        // has succeeded. A request that never succeeds leaves it uncalled.
        Action tryComplete = () =>
        {
            asyncOps++;
            // If servicesToSubscribe holds the Fitness Machine service twice, this fires after
            // each request once asyncOps reaches the total.
            if (asyncOps >= totalAsyncOps)
                onComplete?.Invoke();
        };

        foreach (var service in servicesToSubscribe)
        {
            switch (service.UUID)
            {
                //POUR LE RIVAL
                case CYCLING_POWER_SERVICE:
                    Debug.Log("BCo - SubscribeToAvailableServices : Abonnement à la mesure de puissance");
                    SubscribeToPowerMeasurement(service);                    
                    break;

                //POUR LE WAHOO
                case FITNESS_MACHINE_ERG_SERVICE:
                    Debug.Log("BCo - SubscribeToAvailableServices : Demande de contrôle ERG");
                    totalAsyncOps++;
                    RequestERGControl(() =>
                    {
                        Debug.Log("BCo - SubscribeToAvailableServices : ERG controlé - Envoi d'une consigne de puissance");
                        device.AddService(FITNESS_MACHINE_ERG_SERVICE);
                        dataManager.NotifyServicesChanged();
                        service.IsConnected = true;
                        tryComplete();
                    });
                    break;           

                //POUR LES KEISER M3 I
                case HEART_RATE_SERVICE:
                    Debug.Log("BCo - SubscribeToAvailableServices : Abonnement à la mesure de fréquence cardiaque");
                    SubscribeToHeartRateMeasurement(service);
                    break;
                //POUR LES SENSORS WAHOO & WAHOO KICKR
                case CYCLING_SPEED_CADENCE_SERVICE:
                    Debug.Log("BCo - SubscribeToAvailableServices : Abonnement à la mesure de vitesse et cadence");
                    SubscribeToSpeedAndCadence(service);
                    break;

                default:
                    Debug.LogWarning($"BCo - SubscribeToAvailableServices : Service inconnu : {service.UUID}");
                    break;
            }
        }
        // With no asynchronous request started, completion is reported at once, since tryComplete
        // would never run.
        if (totalAsyncOps == 0) onComplete?.Invoke();
    }

    /// <summary>
    /// S'abonne aux mesures de puissance Bluetooth
    /// </summary>
    /// <param name="service">Service Bluetooth pour la puissance</param>
    private void SubscribeToPowerMeasurement(BluetoothService service)
    {
        BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(device.DeviceId, CYCLING_POWER_SERVICE, POWER_MEASUREMENT,
            (notifyAddress, notifyCharacteristic) =>
            {
                if (device == null)
                {
                    Debug.LogError($"BCo - SubscribeToPowerMeasurement : Device is null in SubscribeToPowerMeasurement callback.");
                    return;
                }
                device.AddService(CYCLING_POWER_SERVICE);
                dataManager.NotifyServicesChanged();
                service.IsConnected = true;
                // The power subscription marks the mode as ERG even though no target power has
                // been sent.
                CURRENT_HT_MODE = "ERG";               
            },
            (address, characteristicUUID, bytes) =>
            {
                if (dataManager == null)
                {
                    Debug.LogError($"BCo - SubscribeToPowerMeasurement : bluetoothDataManager is null in SubscribeToPowerMeasurement callback.");
                    return;
                }

                if (service == null)
                {
                    Debug.LogError("BCo - SubscribeToPowerMeasurement : Service is null in SubscribeToPowerMeasurement callback.");
                    return;
                }
                service.Value = DecodePowerData(bytes);
                dataManager.UpdateInstantPower(service.Value);
            });
    }

    /// <summary>
    /// Décode les données de puissance Bluetooth
    /// </summary>
    /// <param name="data">Données brutes à décoder</param>
    /// <returns>Puissance en watts</returns>
    private float DecodePowerData(byte[] data)
    {
        if (data.Length < 4)
            return 0;

        // Bytes 0-1 are the flags field, so the signed little-endian power in watts starts at byte
        // 2; packets shorter than 4 bytes yield 0 rather than throwing.
        short instantaneousPower = BitConverter.ToInt16(data, 2);
        return instantaneousPower;
    }

    /// <summary>
    /// Informe l'appareil qu'il peut être contrôlé via ERG (Ergomètre).
    /// </summary>
    /// <param name="onSuccess">Action à exécuter en cas de succès de la demande</param>
    public void RequestERGControl(Action onSuccess = null)
    {
        // Opcode 0x00 asks the trainer for control; it is sent before any target or simulation
        // command on this connection.
        byte[] requestControlCommand = new byte[] { 0x00 };
        // The write targets the service and characteristic chosen during discovery; if none were
        // found both are still null here.
        BluetoothLEHardwareInterface.WriteCharacteristic(device.DeviceId, THIS_DEVICE_ERG_SERVICE, THIS_DEVICE_ERG_CHARACTERISTIC, requestControlCommand, requestControlCommand.Length, true, (characteristicUUID) =>
        {
            Debug.Log($"Commande Request Control envoyée avec succès à {characteristicUUID} - [{string.Join(", ", requestControlCommand)}] - {BitConverter.ToString(requestControlCommand)}");
            CURRENT_HT_MODE = "ERG";
            onSuccess?.Invoke();
        });

    }


    /// <summary>
    /// Définit la puissance cible ERG pour l'appareil Bluetooth
    /// </summary>
    /// <param name="service">Service Bluetooth pour ERG</param>
    /// <param name="targetPower">Puissance cible en watts</param>
    public void SetTargetPower(BluetoothService service, int targetPower)
    {
        // Opcode 0x05 followed by the target in watts, low byte first; only the low 16 bits of
        // targetPower are sent, so negative or very large values wrap.
        byte[] targetPowerBytes = new byte[]
        {
            0x05,
            (byte)(targetPower & 0xFF),
            (byte)((targetPower >> 8) & 0xFF)
        };
        BluetoothLEHardwareInterface.WriteCharacteristic(device.DeviceId, THIS_DEVICE_ERG_SERVICE,  THIS_DEVICE_ERG_CHARACTERISTIC, targetPowerBytes, targetPowerBytes.Length, true, (characteristicUUID) =>
        {
            Debug.Log($"BCo - SetTargetPower : Commande Set Target Power envoyée avec succès à {characteristicUUID} - [{string.Join(", ", targetPowerBytes)}] - {BitConverter.ToString(targetPowerBytes)}");
            service.Value = targetPower;
            CURRENT_HT_MODE = "ERG";
        });
    }

    /// <summary>
    /// Envoie une consigne de simulation (pente, vent, résistance) au périphérique
    /// </summary>
    public void SetSimulation(BluetoothService service,
                             int slopeInTenths = 0,
                             float windKmH = 0f,
                             int crrRaw = 40,
                             int cdaRaw = 3200)
    {
        // — limiter –20.00 … +20.00 %
        slopeInTenths = Mathf.Clamp(slopeInTenths, -200, 200);
        short slope = (short)slopeInTenths;
        // Slope arrives in tenths of a percent and the command field is in hundredths, so 55 (5.5
        // %) becomes 550; the clamp to ±200 keeps the product inside a short.
        short grade = (short)(slope * 10);      // 1 FTMS = 0.01 %

        //  convertir vent km/h →  0.001 m/s
        float ms = windKmH / 3.6f;
        // Wind is sent in thousandths of m/s: 18 km/h is 5 m/s, sent as 5000; the clamp keeps the
        // cast to short from wrapping.
        int windFtms = Mathf.RoundToInt(ms * 1000f);
        windFtms = Mathf.Clamp(windFtms, -32768, 32767);

        // Crr / CW  (byte 5 et 6)
        int crrByte = Mathf.Clamp(crrRaw, 0, 255);  // crrRaw = 40‑>0.0040
        // Values above 255 are treated as ×10000 and scaled to the ×100 byte, so 3200 becomes 32;
        // values up to 255 are sent as they are.
        int cwByte = (cdaRaw > 255) ? Mathf.Clamp(cdaRaw / 100, 0, 255)   // 3200 → 32
                                    : Mathf.Clamp(cdaRaw, 0, 255);        // déjà ×100

        byte[] payload = new byte[7];
        // The layout is opcode, wind (2 bytes), grade (2 bytes), rolling resistance, drag
        // coefficient: seven bytes in all.
        payload[0] = 0x11;                                   // opcode Set Simulation
        // BitConverter follows the machine's byte order; these fields are written low byte first,
        // which holds on little-endian platforms.
        byte[] w = BitConverter.GetBytes((short)windFtms);
        payload[1] = w[0];
        payload[2] = w[1];
        byte[] g = BitConverter.GetBytes(grade);
        payload[3] = g[0];
        payload[4] = g[1];
        payload[5] = (byte)crrByte;
        payload[6] = (byte)cwByte;

        BluetoothLEHardwareInterface.WriteCharacteristic(
            device.DeviceId,
            THIS_DEVICE_ERG_SERVICE,
            THIS_DEVICE_ERG_CHARACTERISTIC,
            payload,
            payload.Length,
            true,                       // write‑with‑response
            (charUUID) =>
            {
                Debug.Log($"BCo - SetSimulation(0x11) envoyé à {charUUID} -> " +
                          $"slope={slopeInTenths} (dixièmes) gradeFtms={grade}, " +
                          $"wind={windKmH} km/h -> windFtms={windFtms}, crrByte={crrByte}, cwByte={cwByte} " +
                          $"payload=[{BitConverter.ToString(payload)}]");
                CURRENT_HT_MODE = "GRADE";
            });

        // The UI value is set at once, before the write is confirmed, and stays set even if the
        // write never succeeds.
        service.Value = slopeInTenths;              // pour l’UI
    }

    /// <summary>
    /// Met à jour la puissance cible ERG
    /// </summary>
    /// <param name="targetPower">Nouvelle puissance cible en watts</param>
    public void UpdateTargetPower(int targetPower)
    {
        UpdateTargetPower(targetPower, false);
    }

    /// <summary>
    /// Met à jour la puissance cible ERG
    /// </summary>
    /// <param name="targetPower">Nouvelle puissance cible en watts</param>
    /// <param name="skipInterfaceUpdate">Si true, ne met pas à jour l'interface utilisateur</param>
    public void UpdateTargetPower(int targetPower, bool skipInterfaceUpdate)
    {
        Debug.Log($"BCo - UpdateTargetPower : Commande ERG recue pour {targetPower} W (skipInterfaceUpdate: {skipInterfaceUpdate})");
        // The ERG service found here may still be waiting for its control request, and IsConnected
        // is false until that request succeeds.
        var ergService = servicesToSubscribe.FirstOrDefault(s => s.UUID == FITNESS_MACHINE_ERG_SERVICE);
        Debug.Log($"BCo - UpdateTargetPower : Service ERG trouvé : {ergService != null}");

        if (ergService != null)
        {
            Debug.Log($"BCo - UpdateTargetPower : Service ERG connecté : {ergService.IsConnected}");
        }

        // Vérifier directement si le service est connecté dans la device
        bool serviceExists = device.HasService(FITNESS_MACHINE_ERG_SERVICE);
        Debug.Log($"BCo - UpdateTargetPower : Device a le service ERG : {serviceExists}");

        if (ergService != null && ergService.IsConnected)
        {
            Debug.Log("BCo - UpdateTargetPower : Envoi de la commande SetTargetPower");
            SetTargetPower(ergService, targetPower);
            if (!skipInterfaceUpdate)
            {
                dataManager.UpdateTargetPower(targetPower);
            }
        }
        else if (serviceExists)
        {
            // Si le service existe dans le device mais pas dans servicesToSubscribe, l'ajouter
            Debug.Log("BCo - UpdateTargetPower : Service ERG dans device mais pas dans servicesToSubscribe, tentative de création du service");
            // The stored value here is the target in watts, and SetTargetPower overwrites it once
            // the write succeeds.
            var newErgService = new BluetoothService(FITNESS_MACHINE_ERG_SERVICE, true, targetPower);
            servicesToSubscribe.Add(newErgService);
            SetTargetPower(newErgService, targetPower);
            if (!skipInterfaceUpdate)
            {
                dataManager.UpdateTargetPower(targetPower);
            }
        }
        else
        {
            Debug.LogWarning("BCo - UpdateTargetPower : Service ERG non connecté, impossible d'envoyer la puissance cible.");
            Debug.LogWarning($"BCo - UpdateTargetPower : Services disponibles dans le device : {string.Join(", ", device.Services)}");
        }
    }

    ///////////////////////////
    /// Update / Send GRADE ///
    ///////////////////////////
    /// <summary>
    /// Met à jour la pente cible (mode simulation)
    /// </summary>
    /// <param name="grade">Nouvelle pente cible en dixièmes de pourcent</param>
    public void UpdateTargetGrade(int grade, float windKmH = 0f, int crrRaw = 40, int cdaRaw = 3200)
    {
        UpdateTargetGrade(grade, windKmH, crrRaw, cdaRaw, false);
    }

    public void UpdateTargetGrade(int grade, float windKmH = 0f, int crrRaw = 40, int cdaRaw = 3200,
                               bool skipInterfaceUpdate = false)
    {
        Debug.Log($"BCo - UpdateTargetGrade : Commande Grade recue pour {grade} W (skipInterfaceUpdate: {skipInterfaceUpdate})");
        var ergService = servicesToSubscribe.FirstOrDefault(s => s.UUID == FITNESS_MACHINE_ERG_SERVICE);
        Debug.Log($"BCo - UpdateTargetGrade : Service Grade trouvé : {ergService != null}");

        if (ergService != null)
        {
            Debug.Log($"BCo - UpdateTargetGrade : Service Grade connecté : {ergService.IsConnected}");
        }

        // Vérifier directement si le service est connecté dans la device
        bool serviceExists = device.HasService(FITNESS_MACHINE_ERG_SERVICE);
        Debug.Log($"BCo - UpdateTargetGrade : Device a le service Grade : {serviceExists}");

        if (ergService != null && ergService.IsConnected)
        {
            Debug.Log("BCo - UpdateTargetGrade : Envoi de la commande SetGrade");
            SetSimulation(ergService, grade, windKmH, crrRaw, cdaRaw);
            if (!skipInterfaceUpdate)
                {
                dataManager.UpdateGrade(grade);
                }
        }
        else if (serviceExists)
        {
            // Si le service existe dans le device mais pas dans servicesToSubscribe, l'ajouter
            Debug.Log("BCo - UpdateTargetGrade : Service ERG dans device mais pas dans servicesToSubscribe, tentative de création du service");
            // The grade is sent to the same Fitness Machine control point used for ERG, so power
            // and grade control share one service entry.
            var newErgService = new BluetoothService(FITNESS_MACHINE_ERG_SERVICE, true, grade);
            servicesToSubscribe.Add(newErgService);
            SetSimulation(newErgService, grade, windKmH, crrRaw, cdaRaw);
            if (!skipInterfaceUpdate)
                {
                dataManager.UpdateGrade(grade);
                }
        }
        else
        {
            Debug.LogWarning("BCo - UpdateTargetGrade : Service GRADE non connecté, impossible d'envoyer la puissance cible.");
            Debug.LogWarning($"BCo - UpdateTargetGrade : Services disponibles dans le device : {string.Join(", ", device.Services)}");
        }
    }

    /// <summary>
    /// S'abonne aux mesures de vitesse et cadence Bluetooth
    /// </summary>
    /// <param name="service">Service Bluetooth pour vitesse et cadence</param>
    private void SubscribeToSpeedAndCadence(BluetoothService service)
    {
        BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(
            device.DeviceId,
            CYCLING_SPEED_CADENCE_SERVICE,
            CYCLING_MEASUREMENT,
            (notifyAddress, notifyCharacteristic) =>
            {
                device.AddService(CYCLING_SPEED_CADENCE_SERVICE);
                dataManager.NotifyServicesChanged();
                service.IsConnected = true;
            },
            (address, characteristicUUID, data) =>
            {
                service.Value = DecodeCadenceFromCSC(data);
                dataManager.UpdateInstantCadence(service.Value);
                // Estimation plus stable de la vitesse à partir de la cadence
                // A speed-only sensor sends no crank data; its speed then comes from the wheel.
                float instantSpeed = (data[0] & 0x02) != 0 ? EstimateSpeedFromCadence(service.Value) : DecodeSpeedFromCSC(data);
                dataManager.UpdateInstantSpeed(instantSpeed);
            }
        );
    }
    /// <summary>
    /// Décode la cadence à partir d'une mesure Cycling Speed and Cadence
    /// </summary>
    /// <param name="data">Données brutes reçues</param>
    /// <returns>Cadence en tours/min</returns>
    private float DecodeCadenceFromCSC(byte[] data)
    {
        int offset = 0;
        byte flags = data[offset++];

        bool hasCrank = (flags & 0x02) != 0;
        if (hasCrank)
        {
            // bit 0 = 0x01 -> wheelData présent AVANT crankData
            bool hasWheel = (flags & 0x01) != 0;
            if (hasWheel)
                offset += 6;          // skip uint32+uint16

            // With wheel data present, crank data starts after the 1-byte flags plus 6 wheel
            // bytes, at offset 7; otherwise at offset 1. The packet length is never checked, so a
            // short packet throws here.
            ushort crankRevs = BitConverter.ToUInt16(data, offset);   // uint16
            offset += 2;
            ushort crankEventTime = BitConverter.ToUInt16(data, offset);   // uint16

            float cadence = 0f;
            if (lastCrankRevs.HasValue && lastCrankEventTime.HasValue)
            {
                // Deltas are taken between consecutive packets, so the first packet after
                // connecting always returns 0 and only seeds the stored values.
                int deltaRevs = crankRevs - lastCrankRevs.Value;
                int deltaTime = crankEventTime - lastCrankEventTime.Value;

                // gestion du rollover 16 bits
                if (deltaRevs < 0) deltaRevs += 0x10000;
                if (deltaTime < 0) deltaTime += 0x10000;

                // A repeated packet with the same event time gives deltaTime 0 and returns cadence
                // 0 instead of dividing by zero.
                if (deltaTime > 0)
                {
                    // Example: 2 revolutions over 2048 ticks is 2 s, or 1/30 min, giving 60 rpm.
                    float minutes = deltaTime / 1024f / 60f;   // 1 tick = 1/1024 s
                    cadence = deltaRevs / minutes;
                }
            }

            // The previous values are replaced even when no cadence could be computed, so each
            // packet becomes the reference for the next.
            lastCrankRevs = crankRevs;
            lastCrankEventTime = crankEventTime;
            return cadence;
        }

        return 0f;
    }

    private float DecodeSpeedFromCSC(byte[] data)
    {
        int offset = 0;
        byte flags = data[offset++];
        bool wheelDataPresent = (flags & 0x01) != 0;
        Debug.Log($"[CSC] Flags: {flags:X2} (bit0: {(flags & 0x01) != 0}, bit1: {(flags & 0x02) != 0})");

        if (wheelDataPresent)
        {
            uint cumulativeWheelRevs = BitConverter.ToUInt32(data, offset);
            offset += 4;
            ushort wheelEventTime = BitConverter.ToUInt16(data, offset);

            Debug.Log($"[CSC] WheelDataPresent: {wheelDataPresent}, cumulativeWheelRevs: {cumulativeWheelRevs}, wheelEventTime: {wheelEventTime}, lastWheelRevs: {lastWheelRevs}, lastWheelEventTime: {lastWheelEventTime}");
            float instantSpeed = 0f;
            if (lastWheelRevs.HasValue && lastWheelEventTime.HasValue)
            {
                // Correction du rollover 32 bits
                long deltaRevs = (long)cumulativeWheelRevs - (long)lastWheelRevs.Value;
                int deltaTime = wheelEventTime - lastWheelEventTime.Value;
                // Wheel revolutions are a 32-bit counter, so the wrap correction adds 2^32 and
                // uses long arithmetic to avoid overflow.
                if (deltaRevs < 0) deltaRevs += 0x100000000;
                if (deltaTime < 0) deltaTime += 0x10000;
                Debug.Log($"[CSC] deltaRevs: {deltaRevs}, deltaTime: {deltaTime}");
                if (deltaTime > 0)
                {
                    float deltaTimeSeconds = deltaTime / 1024f;
                    // Example: 3 revolutions in 1024 ticks is 3 × 2.105 m in 1 s, 6.315 m/s, about
                    // 22.7 km/h.
                    instantSpeed = (deltaRevs * wheelCircumference) / deltaTimeSeconds * 3.6f;
                    Debug.Log($"[CSC] Calculated speed: {instantSpeed} km/h");
                }
            }

            lastWheelRevs = cumulativeWheelRevs;
            lastWheelEventTime = wheelEventTime;

            return instantSpeed;
        }
        else
        {
            Debug.Log("[CSC] Wheel Revolution Data NOT present in this packet.");
        }

        return 0f;
    }

    private void UpdateSpeedText(float instantSpeed)
    {
        dataManager.UpdateInstantSpeed(instantSpeed);
    }

    private void UpdateCadenceText(float instantCadence)
    {
        dataManager.UpdateInstantCadence(instantCadence);
    }

    /// <summary>
    /// S'abonne aux mesures de fréquence cardiaque Bluetooth
    /// </summary>
    /// <param name="service">Service Bluetooth pour fréquence cardiaque</param>
    private void SubscribeToHeartRateMeasurement(BluetoothService service)
    {
        BluetoothLEHardwareInterface.SubscribeCharacteristicWithDeviceAddress(
            device.DeviceId,
            HEART_RATE_SERVICE,
            HEART_RATE_MEASUREMENT,
            (notifyAddress, notifyCharacteristic) =>
            {
                device.AddService(HEART_RATE_SERVICE);
                dataManager.NotifyServicesChanged();
                service.IsConnected = true;
            },
            (address, characteristicUUID, data) =>
            {
                service.Value = DecodeHeartRateData(data);
                dataManager.UpdateInstantHeartRate(service.Value);
            }
        );
    }

    /// <summary>
    /// Décode les données de fréquence cardiaque selon le protocole Bluetooth standard
    /// </summary>
    /// <param name="data">Données brutes à décoder</param>
    /// <returns>Fréquence cardiaque en BPM</returns>
    private float DecodeHeartRateData(byte[] data)
    {
        if (data == null || data.Length < 2)
        {
            Debug.LogWarning("Données de fréquence cardiaque invalides");
            return 0f;
        }

        // Premier octet contient les flags
        byte flags = data[0];
        bool isHeartRateValueSizeLong = (flags & 0x01) != 0;
        bool isSensorContactDetected = (flags & 0x02) != 0;
        bool isEnergyExpendedPresent = (flags & 0x08) != 0;
        bool areRRIntervalsPresent = (flags & 0x10) != 0;

        // Position dans le tableau de données
        int offset = 1;

        // Lecture de la fréquence cardiaque (format uint8 ou uint16)
        float heartRate;
        if (isHeartRateValueSizeLong)
        {
            // A 16-bit heart rate needs 3 bytes, but only 2 are checked, so a 2-byte packet with
            // this flag throws.
            heartRate = BitConverter.ToUInt16(data, offset);
            offset += 2;
        }
        else
        {
            heartRate = data[offset];
            offset++;
        }

        // Vérification du contact avec la peau
        if (isSensorContactDetected)
        {
            Debug.Log($"Capteur de fréquence cardiaque en contact : {heartRate} bpm");
        }
        else
        {
            Debug.Log($"Capteur de fréquence cardiaque sans contact : {heartRate} bpm");
        }

        // Lecture de l'énergie dépensée (si présente)
        if (isEnergyExpendedPresent && data.Length > offset + 1)
        {
            ushort energyExpended = BitConverter.ToUInt16(data, offset);
            Debug.Log($"Énergie dépensée : {energyExpended} kJ");
            offset += 2;
        }

        // Lecture des intervalles RR (si présents)
        if (areRRIntervalsPresent)
        {
            // Les intervalles RR sont au format uint16 et représentent des intervalles
            // en 1/1024 seconde entre les battements cardiaques
            List<float> rrIntervals = new List<float>();

            // Reads whole 2-byte RR intervals only; a trailing odd byte is ignored.
            while (offset + 1 < data.Length)
            {
                float rrInterval = BitConverter.ToUInt16(data, offset) / 1024.0f; // Conversion en secondes
                rrIntervals.Add(rrInterval);
                offset += 2;
            }

            if (rrIntervals.Count > 0)
            {
                Debug.Log($"Intervalles RR : {string.Join(", ", rrIntervals.Select(x => x.ToString("F3")))} secondes");
            }
        }

        return heartRate;
    }

    /// <summary>
    /// Estime la vitesse à partir de la cadence (RPM) en se basant sur la circonférence de la roue.
    /// </summary>
    /// <param name="cadenceRpm">Cadence en tours/minute (float)</param>
    /// <returns>Vitesse estimée en km/h</returns>
    private float EstimateSpeedFromCadence(float cadenceRpm)
    {
        // Rapport entre le pédalier et la roue
        float rapport = 2.9411764f;

        // Circonférence de la roue (en mètres)
        float roueMetres = wheelCircumference; // 2.105f (constante de la classe)

        // Distance parcourue par tour de pédalier (en mètres)
        float metresParTour = rapport * roueMetres;

        // Vitesse (km/h) = cadence(RPM) * distance par tour * 60 / 1000
        return cadenceRpm * metresParTour * 60f / 1000f;
    }

}
