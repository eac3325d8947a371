// Scene "BLE Management": the scan list with its device-button prefab, the connecting popup, the live
// values with their service icons, the next buttons and the back / player-selector buttons.
// BluetoothScanner creates the BluetoothDataManager itself (kept across scenes).
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void BleManagement()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            // Both scripts sit on the canvas itself, so the final Wire(canvas) reaches them.
            var scanner = canvas.AddComponent<BluetoothScanner>();
            var nav = canvas.AddComponent<BLESelectorNavButtons>();
            // Writes a private instance field of the scanner by name through reflection. A
            // misspelt name returns a null FieldInfo, and the call then throws.
            void Set(string field, object value) =>
                typeof(BluetoothScanner).GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(scanner, value);

            scanner.BLETitle = Text("Title", canvas.transform);
            scanner.BLESubtitle = Text("Subtitle", canvas.transform);
            Set("statusText", Text("DevicesTitle", canvas.transform));
            Button scan = Btn("ScanButton", canvas.transform);
            Set("scanButton", scan);
            // buttonText is the "Text" label child that Btn created under ScanButton.
            Set("buttonText", scan.GetComponentInChildren<TextMeshProUGUI>());
            Set("loader", Obj("Loader", canvas.transform));
            Set("availableDevicesContent", Obj("Devices", canvas.transform).transform);

            // Every device row cloned from this prefab has an Image, a Name text, a Services group
            // and a Button.
            GameObject row = Prefab("DeviceButton");
            row.AddComponent<Image>();
            Text("Name", row.transform);
            Transform services = Obj("Services", row.transform).transform;
            // The four service icons go under Services in this order, each named after its
            // service.
            foreach (string icon in new[] { "Power", "ERG", "Cadence&Pace", "Heartbeat" })
                Add<Image>(icon, services);
            row.AddComponent<Button>();
            Set("buttonPrefab", row);

            // One panel a live value: title, value(s) and the service icon coloured when connected.
            Transform Panel(string name, string titleField, params string[] values)
            {
                // GetField with no flags finds only public fields, so titleField must name a
                // public member. The value fields go through Set because they are private.
                Transform panel = Obj(name, canvas.transform).transform;
                typeof(BluetoothScanner).GetField(titleField).SetValue(scanner, Text("Title", panel));
                // Each value text is named after its field minus "Text" and starts at "--". For
                // example, "speedText" becomes a child "speed", and "powerText" becomes "power".
                foreach (string v in values) Set(v, Text(v.Replace("Text", ""), panel, "--"));
                return panel;
            }
            // The Icon image is added after the panel's texts and stored in the private image
            // field.
            Set("powerImage", Add<Image>("Icon", Panel("Power", "powerTitle", "powerText")));
            Set("targetPowerImage", Add<Image>("Icon", Panel("ERG", "ERGTitle", "targetPowerText")));
            Set("cadenceImage", Add<Image>("Icon", Panel("Cadence", "cadenceTitle", "cadenceText", "speedText")));
            Set("heartRateImage", Add<Image>("Icon", Panel("HeartRate", "heartRateTitle", "heartRateText")));

            Set("nextSceneButton", Btn("NextButton", canvas.transform));
            Set("nextSceneNoControlsButton", Btn("NextNoControlsButton", canvas.transform));
            nav.backButton = Btn("BackButton", canvas.transform, "<");
            nav.toPlayerSelectorButton = Btn("PlayerSelectorButton", canvas.transform);

            // The popup starts inactive, so its contents are hidden from Find until the scanner
            // shows it.
            GameObject popup = Obj("ConnexionPopup", canvas.transform, false);
            Set("connexionPopup", popup);
            scanner.connectingTitle = Text("Title", popup.transform);
            Set("connexionText", Text("Text", popup.transform));
            Set("connectingLoader", Obj("Loader", popup.transform));
            // The scanner never shows a disconnecting popup; its title is only translated.
            scanner.disconnectingTitle = Text("Title", Obj("DisconnexionPopup", canvas.transform, false).transform);
            // Wire fills only the fields still unset on the canvas scripts.
            Wire(canvas);
        }
    }
}
