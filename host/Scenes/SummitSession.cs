// Scene "Summit Session": a GPX climb ridden on the road spline between a start and a finish
// portal, with the ascent timer and best times, the grade and elevation gain, the ride data, the
// session menu and its end panel.
using UnityEngine;
using UnityEngine.UI;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void SummitSession()
        {
            Common();
            // Add makes a named object holding the component and returns that component, which is
            // why the camera below reaches its object through follow.gameObject.
            Add<RoadSplineGenerator>("Road");
            GameObject bike = Obj("Bike");
            bike.AddComponent<BikePlayerControllerSummit>();
            // The collider stands on the road, under the bike's pivot (3.75 m up: the controller's
            // height offsets), so the portals see the bike pass.
            bike.AddComponent<CharacterController>().center = new Vector3(0f, -2.75f, 0f);

            GameObject canvas = Obj("Canvas");
            // The portal prefabs stay unset: the manager then makes its own portals.
            var summit = Add<SummitSessionManager>("SummitSessionManager");
            // The manager is given the bike GameObject itself, the same object whose transform the
            // camera follows.
            summit.player = bike;
            GameObject ascent = Obj("Ascent", canvas.transform);
            summit.ascentUserName = Text("UserName", ascent.transform);
            summit.ascentTimerText = Text("Timer", ascent.transform);
            summit.personalBestTimeContainer = Obj("PersonalBest", ascent.transform);
            summit.persoBestTime = Text("Time", summit.personalBestTimeContainer.transform);
            summit.allTimeBestContainer = Obj("AllTimeBest", ascent.transform, false);
            // Each rank row gets a Chrono text; only First, Second and Third also get a Name, so
            // the Label row ends up with Chrono alone.
            foreach (string rank in new[] { "First", "Second", "Third", "Label" })
            {
                Transform row = Obj(rank, summit.allTimeBestContainer.transform).transform;
                Text("Chrono", row);
                if (rank != "Label") Text("Name", row);
            }
            // The grade image sits under the canvas, and the grade value text is made as its
            // child.
            summit.gradeImage = Add<Image>("Grade", canvas.transform);
            summit.gradeText = Text("Value", summit.gradeImage.transform);
            summit.elevationGainText = Text("Elevation", canvas.transform);

            var follow = Add<CameraFollow>("Main Camera");
            follow.gameObject.AddComponent<Camera>();
            // The camera both follows the bike's transform and holds a reference to the summit
            // manager.
            follow.target = bike.transform;
            follow.summitSessionManager = summit;

            // Data and Sensors are only created with their components; no field in this builder
            // points at them.
            Obj("Data", canvas.transform).AddComponent<DataComputationManager>();
            Obj("Sensors", canvas.transform).AddComponent<BluetoothDataDisplayer>();

            var life = canvas.AddComponent<SessionLifeCycle>();
            life.startItem = Obj("StartItem", canvas.transform);
            life.startButton = Btn("Start", life.startItem.transform);
            life.disclaimerTitle = Text("DisclaimerTitle", life.startItem.transform);
            life.disclaimerContent = Text("DisclaimerContent", life.startItem.transform);
            life.disclaimenConsent = Text("DisclaimerConsent", life.startItem.transform);
            life.sessionTimer = Text("SessionTimer", canvas.transform);
            life.openMenuButton = Btn("MenuButton", canvas.transform);
            life.menuObject = Obj("Menu", canvas.transform, false);
            life.sessionTitle = Text("Title", life.menuObject.transform);
            life.closeMenuButton = Btn("Close", life.menuObject.transform);
            // The assignment in parentheses hands DuringTraining to SessionLifeCycle and yields
            // it, so its transform can parent the pause, resume and stop buttons and the three
            // averages.
            Transform during = (life.ActionsDuringTraining = Obj("DuringTraining", life.menuObject.transform)).transform;
            life.pauseButton = Btn("Pause", during);
            life.resumeButton = Btn("Resume", during);
            life.stopButton = Btn("Stop", during);
            life.sessionStatsAveragePower = Text("AveragePower", during);
            life.sessionStatsAverageSpeed = Text("AverageSpeed", during);
            life.sessionStatsAverageHeartRate = Text("AverageHeartRate", during);
            Transform after = (life.ActionsAfterTraining = Obj("AfterTraining", life.menuObject.transform, false)).transform;
            life.backtomenu = Btn("BackToMenu", after);
            life.continueToFreeride = Btn("ContinueFreeride", after);
            // EndItem is a child of AfterTraining, so the end statistics live inside the
            // after-training part of the menu.
            life.endItem = Obj("EndItem", after);
            Transform stats = Obj("Stats", life.endItem.transform).transform;
            foreach (string stat in new[] { "Duration/Measure", "Distance/Measure", "Speed/Avg", "Speed/Max", "Power/Avg", "Power/Max", "BPM/Avg", "BPM/Max", "Denivelé/Measure" })
            {
                // Each entry is group/field: for "Speed/Avg", part is ["Speed", "Avg"], so an Avg
                // text goes under a new Speed object; the later "Speed/Max" finds that object with
                // stats.Find and adds Max beside Avg instead of making a second Speed.
                string[] part = stat.Split('/');
                Text(part[1], stats.Find(part[0]) ?? Obj(part[0], stats).transform);
            }
            // EndSteps gets the lifecycle component only after every one of its fields above is
            // set, and runs before Wire.
            EndSteps(life, canvas.transform);
            Wire(canvas);
        }
    }
}
