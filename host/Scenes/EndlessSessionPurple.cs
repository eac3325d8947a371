// Scene "Endless Session Purple": a structured workout or a free ride on the endless road.
// SessionManager (steps, timers, ERG target, zones), SessionLifeCycle (start, pause, stop, summary,
// end steps with the Strava step and the upload), DataComputationManager and BluetoothDataDisplayer,
// the road, the bike, camera and light.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void EndlessSessionPurple()
        {
            Common();
            GameObject canvas = Obj("Canvas");
            // The lifecycle and manager scripts live on the canvas, and the data and sensor
            // scripts on its children, so the closing Wire(canvas) covers all four.
            var life = canvas.AddComponent<SessionLifeCycle>();
            var manager = canvas.AddComponent<SessionManager>();
            Obj("Data", canvas.transform).AddComponent<DataComputationManager>();
            Obj("Sensors", canvas.transform).AddComponent<BluetoothDataDisplayer>();

            // Chained assignments make one object shared by both scripts. TopBar is life.topBar,
            // and Effort is both life.topBarEffort and manager.intervalTimerObject.
            GameObject top = life.topBar = Obj("TopBar", canvas.transform);
            life.sessionTimer = Text("Timer", top.transform);
            life.sessionStatsAveragePower = Text("AvgPower", top.transform);
            life.sessionStatsAverageSpeed = Text("AvgSpeed", top.transform);
            life.sessionStatsAverageHeartRate = Text("AvgHeartRate", top.transform);
            manager.targetPowerText = Text("TargetPower", top.transform);
            GameObject effort = life.topBarEffort = manager.intervalTimerObject = Obj("Effort", top.transform);
            manager.intervalText = Text("Interval", effort.transform);
            manager.targetText = Text("Counter", effort.transform);
            manager.intervalTimerText = Text("IntervalTimer", effort.transform);
            manager.intervalProgressBar = Slider("Progress", effort.transform);

            // LeftPanel, Steps and FreeRide are each one object held by both SessionLifeCycle and
            // SessionManager.
            GameObject left = life.leftPanel = manager.leftPanel = Obj("LeftPanel", canvas.transform);
            manager.sessionName = Text("SessionName", left.transform);
            GameObject ftp = Obj("FTP", left.transform);
            manager.ftpTitle = Text("Title", ftp.transform);
            manager.ftpDisplay = Text("Value", ftp.transform);
            manager.increaseFTPbutton = Btn("Up", ftp.transform);
            manager.lowerFTPbutton = Btn("Down", ftp.transform);
            GameObject steps = life.stepsDisplay = manager.stepsDisplay = Obj("Steps", left.transform);
            ((RectTransform)steps.transform).sizeDelta = new Vector2(400, 900);
            // The step list's content sits at "Canvas/LeftPanel/Steps/Viewport/Content".
            manager.content = Obj("Content", Obj("Viewport", steps.transform).transform).transform;
            // FreeRide starts hidden while Steps is shown, so the structured view is what appears
            // first.
            GameObject freeRide = life.freeRideDisplay = manager.freeRideDisplay = Obj("FreeRide", left.transform, false);
            manager.freerideZonesContent = Obj("Zones", freeRide.transform).transform;

            GameObject manual = life.manualTargetPowerManager = manager.manualTargetPowerManager = Obj("ManualTarget", canvas.transform);
            // The Image on the ManualTarget object itself is what the manager keeps as
            // manualTargetPowerManagerBack.
            manager.manualTargetPowerManagerBack = manual.AddComponent<Image>();
            manager.manualTargetPowerDisplay = Text("Value", manual.transform);
            manager.increaseTargetPowerButton = Btn("Up", manual.transform);
            manager.lowerTargetPowerButton = Btn("Down", manual.transform);
            manager.manualTargetPowerTimer = Text("Timer", manual.transform);

            // Adaptative starts inactive. Its two buttons' labels are the "Text" children Btn
            // made.
            GameObject adaptative = manager.adaptativeGameObject = Obj("Adaptative", canvas.transform, false);
            manager.adaptativeText = Text("Text", adaptative.transform);
            manager.adaptativeIncreaseTargetPowerButton = Btn("Up", adaptative.transform);
            manager.adaptativeIncreaseTargetPowerButtonText = manager.adaptativeIncreaseTargetPowerButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            manager.adaptativeLowerTargetPowerButton = Btn("Down", adaptative.transform);
            manager.adaptativeLowerTargetPowerButtonText = manager.adaptativeLowerTargetPowerButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();

            // The start item holds the disclaimer texts and the start button, all shown from the
            // start.
            GameObject start = life.startItem = Obj("StartItem", canvas.transform);
            life.disclaimerTitle = Text("DisclaimerTitle", start.transform);
            life.disclaimerContent = Text("DisclaimerContent", start.transform);
            life.disclaimenConsent = Text("DisclaimerConsent", start.transform);
            life.startButton = Btn("StartButton", start.transform);

            life.openMenuButton = Btn("MenuButton", canvas.transform);
            // The menu starts hidden. Inside it, Pause is active while Resume and Stop start
            // inactive.
            GameObject menu = life.menuObject = Obj("Menu", canvas.transform, false);
            life.sessionTitle = manager.sessionTitle = Text("Title", menu.transform);
            life.closeMenuButton = Btn("CloseButton", menu.transform);
            GameObject during = life.ActionsDuringTraining = Obj("DuringTraining", menu.transform);
            life.pauseButton = Btn("PauseButton", during.transform);
            life.resumeButton = Btn("ResumeButton", during.transform, "", false);
            life.stopButton = Btn("StopButton", during.transform, "", false);
            // AfterTraining starts inactive and holds the summary, the back-to-menu button and the
            // free-ride button.
            GameObject after = life.ActionsAfterTraining = Obj("AfterTraining", menu.transform, false);
            EndItem(life, manager, after.transform);
            life.backtomenu = Btn("BackToMenuButton", after.transform);
            life.continueToFreeride = manager.continueToFreeride = Btn("ContinueFreeRideButton", after.transform);

            // The FTP step is a hidden sibling of the Strava step inside the hidden EndSteps.
            GameObject end = EndSteps(life, canvas.transform);
            GameObject ftpStep = Obj("FTP", end.transform, false);
            manager.FTPinput = Input("FTPInput", ftpStep.transform);
            manager.ignoreFTP = Btn("IgnoreButton", ftpStep.transform);
            manager.changeFTP = Btn("ChangeButton", ftpStep.transform);

            // The prefabs' children are built right after them: Phase gets Title then Duration,
            // and Interval gets a Back image then Text.
            manager.phasePrefab = Prefab("Phase");
            Text("Title", manager.phasePrefab.transform);
            Text("Duration", manager.phasePrefab.transform);
            manager.intervalPrefab = Prefab("Interval");
            Obj("Back", manager.intervalPrefab.transform).AddComponent<Image>();
            Text("Text", manager.intervalPrefab.transform);
            GameObject zone = Prefab("ZoneButton");
            zone.AddComponent<Image>();
            Text("Title", zone.transform);
            Text("Power", zone.transform);
            // For the zone row the manager keeps the Button component, not the GameObject.
            manager.zoneButtonPrefab = zone.AddComponent<Button>();

            // One road prefab is shared by the manager and the RoadGenerator placed at the scene
            // root.
            manager.roadPrefab = RoadSection();
            manager.roadGenerator = Add<RoadGenerator>("Road");
            manager.roadGenerator.roadPrefab = manager.roadPrefab;
            manager.directionalLight = Add<Light>("Directional Light");
            // The light colours for easy, medium and hard effort, as RGB from 0 to 1.
            manager.lightEasy = new Color(0.85f, 1f, 0.85f);
            manager.lightMedium = new Color(1f, 0.95f, 0.75f);
            manager.lightHard = new Color(1f, 0.75f, 0.7f);

            GameObject bike = Obj("Bike");
            // The bike is tagged "Player". It gets a CharacterController before the scripts that
            // drive it.
            bike.tag = "Player";
            bike.AddComponent<CharacterController>();
            bike.AddComponent<BikeInputSimulator>();
            var rider = bike.AddComponent<BikePlayerController>();
            // The wheel list holds the front wheel first, then the rear.
            rider.wheels = new System.Collections.Generic.List<Transform> { Obj("FrontWheel", bike.transform).transform, Obj("RearWheel", bike.transform).transform };

            GameObject cam = Obj("Main Camera");
            // The "MainCamera" tag is what Camera.main looks up.
            cam.tag = "MainCamera";
            cam.AddComponent<Camera>();
            var follow = cam.AddComponent<CameraFollow>();
            follow.target = bike.transform;
            follow.sessionManager = manager;
            // Only scripts under the canvas are wired. The bike, camera and road objects keep just
            // what was set above.
            Wire(canvas);
        }

        /// <summary>The summary shown after the ride: Stats/X/Measure|Avg|Max with their titles.</summary>
        static void EndItem(SessionLifeCycle life, SessionManager manager, Transform parent)
        {
            GameObject item = life.endItem = Obj("EndItem", parent);
            manager.sessionDoneKudos = Text("Kudos", item.transform);
            Transform stats = Obj("Stats", item.transform).transform;
            manager.sessionDoneAvgTitle = Text("AvgTitle", stats);
            manager.sessionDoneMaxTitle = Text("MaxTitle", stats);
            // Row builds Stats/<name>/Title and hands the new text back through ref, straight into
            // the manager's field. The measure texts are then added after Title.
            Transform Row(string name, ref TMPro.TextMeshProUGUI title)
            {
                Transform row = Obj(name, stats).transform;
                title = Text("Title", row);
                return row;
            }
            // For example, this yields ".../Stats/Duration/Title" stored in
            // sessionDoneDurationTitle, followed by a "Measure" sibling.
            Text("Measure", Row("Duration", ref manager.sessionDoneDurationTitle));
            Text("Measure", Row("Distance", ref manager.sessionDoneDistanceTitle));
            Transform speed = Row("Speed", ref manager.sessionDoneSpeedTitle);
            Text("Avg", speed); Text("Max", speed);
            Transform power = Row("Power", ref manager.sessionDonePowerTitle);
            Text("Avg", power); Text("Max", power);
            Transform bpm = Row("BPM", ref manager.sessionDoneHeartRateTitle);
            Text("Avg", bpm); Text("Max", bpm);
            // The Score row has Measure and Label texts instead of Avg and Max.
            Transform score = Row("Score", ref manager.sessionDoneExecutionTitle);
            Text("Measure", score); Text("Label", score);
            // The estimated-FTP labels sit in their own "FTP" group under Stats, with no title.
            Transform estimated = Obj("FTP", stats).transform;
            manager.sessionDoneFTPAvglabel = Text("AvgLabel", estimated);
            manager.sessionDoneFTPMaxlabel = Text("MaxLabel", estimated);
        }

        /// <summary>One 100 m section of road (its mesh gives RoadGenerator the length), with its material.</summary>
        static GameObject RoadSection()
        {
            GameObject road = Prefab("RoadSection");
            // A flat quad 6 units wide (x from -3 to 3) and 100 units long along z, built from two
            // triangles over the four corners.
            road.AddComponent<MeshFilter>().sharedMesh = new Mesh
            {
                vertices = new[] { new Vector3(-3, 0, 0), new Vector3(3, 0, 0), new Vector3(-3, 0, 100), new Vector3(3, 0, 100) },
                triangles = new[] { 0, 2, 1, 1, 2, 3 }
            };
            // The road gets a new material using the built-in Standard shader, named "Road".
            road.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Standard")) { name = "Road" };
            return road;
        }

        /// <summary>The end steps of a ride: the Strava step (its Strava component, link and ignore
        /// buttons) and the loader.</summary>
        static GameObject EndSteps(SessionLifeCycle life, Transform canvas)
        {
            // EndSteps starts hidden. Its Strava step is active inside it, as is the Loader.
            GameObject end = life.endSteps = Obj("EndSteps", canvas, false);
            GameObject strava = life.step1Strava = Obj("Strava", end.transform);
            // The Strava component sits on the Strava step object, and its auth button label is
            // that button's "Text" child.
            var link = strava.AddComponent<Strava>();
            link.authButton = Btn("StravaButton", strava.transform);
            link.authButtonText = link.authButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            life.ignoreStrava = Btn("IgnoreButton", strava.transform);
            life.endLoader = Obj("Loader", end.transform);
            return end;
        }
    }
}
