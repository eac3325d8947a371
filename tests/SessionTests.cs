// Issue 5: Session Selector (catalogue, built-in workouts, FTP), structured workouts and free ride
// on Endless Session Purple, and the rules behind them (zones, scores, ERG, physics, formats).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Host;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.TestKit;
using BLE = BluetoothLEHardwareInterface;

namespace Tests
{
    /// <summary>
    /// xUnit builds one ServerFixture for the whole class, so accounts pile up across facts; Start
    /// therefore signs up a new random address each time instead of reusing one.
    /// </summary>
    public class SessionTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// Paths into the scene as listed by Screen(). "(Clone)" marks an instantiated card, and
        /// the tests append "#n" to reach a later card with the same name, as in Card + "#2".
        /// </summary>
        const string Tabs = "Canvas/Workouts/", Card = "/Content/SessionCard(Clone)", Offline = "Canvas/Offline/Content/SessionCard(Clone)";
        /// <summary>
        /// Steps is the left-panel list of phases and intervals. Stats holds the summary rows, each
        /// read through a Measure, Avg or Max child.
        /// </summary>
        const string Steps = "Canvas/LeftPanel/Steps/Viewport/Content/", Stats = "Canvas/Menu/AfterTraining/EndItem/Stats/";
        readonly ServerFixture server;
        public SessionTests(ServerFixture server) => this.server = server;

        /// <summary>A saved rider with an account (the current player unless demo), the simulated trainer
        /// and strap connected as BLE Management leaves them, then Session Selector.</summary>
        string Start(bool demo = false, string token = null) => Start(server, demo, token);
        /// <summary>
        /// The order matters: Fresh resets, the rider is saved with a token (a new sign-up unless
        /// one is given, such as "expired-token" to make the catalogue fetch fail), then Player
        /// Selector loads so PlayersDataManager exists. Pairing and Session Selector come last. It
        /// is internal static so other test classes can run it against their own fixture, and it
        /// returns the address so callers can look the account up on the server.
        /// </summary>
        internal static string Start(ServerFixture server, bool demo = false, string token = null)
        {
            Fresh(server);
            // The "N" format gives 32 hex digits with no hyphens, so each call gets a distinct
            // account on the shared server.
            string email = Guid.NewGuid().ToString("N") + "@example.org";
            SavePlayers(Rider("Alice", email, token ?? server.SignUp("Alice", email)));
            Load("Player Selector");
            // A demo rider is simply one that is never made the current player.
            if (!demo) PlayersDataManager.Instance.SetCurrentPlayer(PlayersDataManager.Instance.players[0]);
            Pair(strap: true);
            // Two connected addresses are the trainer and the strap; the session scenes are
            // reached only after both are up.
            Assert.Equal(2, BLE.ConnectedAddresses.Count);
            Load("Session Selector");
            return email;
        }

        /// <summary>
        /// Keeps the "text" lines under the content path whose element ends in /Top/Name, in screen
        /// order. It takes what follows the first ": ", and splitting with a count of 2 keeps any
        /// later colon inside the name.
        /// </summary>
        static List<string> Names(string content) =>
            Screen().Where(l => l.StartsWith("text " + content) && l.Contains("/Top/Name: ")).Select(l => l.Split(": ", 2)[1]).ToList();
        /// <summary>Runs frames until the summary is shown (its stats are computed on a worker thread).</summary>
        internal static void Summary()
        {
            // Polls at most 400 times. Each pass sleeps 5 ms of real time so the worker thread can
            // finish, then advances 0.05 s of game time so the main thread can show the result: at
            // most 2 s of sleep and 20 s of game time. If the summary never appears it returns
            // quietly and the caller's asserts fail.
            for (int i = 0; i < 400 && Text(Stats + "Duration/Measure") == null; i++) { System.Threading.Thread.Sleep(5); Commands.Wait(0.05f); }
        }
        /// <summary>
        /// The colour of the Next button's label; the tests read gray as "cannot go on" and white
        /// as "can go on".
        /// </summary>
        static Color NextLabel => Commands.Find<Button>("Canvas/NextButton").GetComponentInChildren<TMP_Text>().color;

        [Fact]
        public void LoggedInRiderSeesTheCatalogueInFourTabsAndAValidatedFtp()
        {
            Start();
            // 250 is the FTP the field starts with for a freshly signed-up account.
            Assert.Equal("250", Commands.Find<TMP_InputField>("Canvas/FTPInput").text);
            Run("click Canvas/Menu/WorkoutsButton");
            // No error text means the catalogue fetch succeeded.
            Assert.Null(Text(Tabs + "Error/Text"));
            Assert.Equal(new[] { "Pyramide lactique", "Sprints courts" }, Names(Tabs + "AnaerobieSessions"));
            Assert.Equal("19min ", Text(Tabs + "AnaerobieSessions" + Card + "#2/Second/Duration"));
            var sprints = Commands.Find<Button>(Tabs + "AnaerobieSessions" + Card + "#2").transform;
            Assert.True(sprints.Find("Top/Premium").gameObject.activeSelf);
            // The second anaerobic card draws a chart of 8 children and a blue type badge.
            Assert.Equal(8, sprints.Find("Chart").childCount);
            Assert.Equal(Color.blue, sprints.Find("Second/TypeCard/back").GetComponent<Image>().color);
            // Switching tabs shows that tab's list and clears the anaerobic one, so every list is
            // checked against a tab that is actually open.
            foreach (var (tab, names) in new[] { ("Puissance", "Force en côte"), ("Seuil", "Seuil 3 x 10|Tempo long"), ("Endurance", "Sortie aérobie|Récupération active") })
            {
                Run($"click {Tabs}{tab}Tab");
                Assert.Equal(names.Split('|'), Names(Tabs + tab + "Sessions"));
                Assert.Empty(Names(Tabs + "AnaerobieSessions"));
            }
            // Next stays gray until a card is picked. An FTP of 9 turns it gray again and 10 turns
            // it white, so 10 is the lowest value accepted here.
            Assert.Equal(Color.gray, NextLabel);
            Run($"click {Tabs}EnduranceSessions{Card}");
            Assert.Equal(Color.white, NextLabel);
            Run("type Canvas/FTPInput 9");
            Assert.Equal(Color.gray, NextLabel);
            Run("type Canvas/FTPInput 10");
            Assert.Equal(Color.white, NextLabel);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ADemoRiderOrAFailedFetchGetsTheErrorPanelAndTheBuiltInWorkouts(bool demo)
        {
            // A demo rider has no token, while "expired-token" makes the signed-in fetch fail;
            // both must end on the built-in workouts.
            Start(demo, demo ? null : "expired-token");
            Run("click Canvas/Menu/WorkoutsButton");
            Assert.NotNull(Text(Tabs + "Error/Text"));
            // Only the demo case also shows the Demo panel; each panel has its own OfflineButton,
            // chosen below.
            Assert.Equal(demo, Text(Tabs + "Demo/Text1") != null);
            Assert.Empty(Names(Tabs + "AnaerobieSessions"));
            Run($"click {Tabs}{(demo ? "Demo" : "Error")}/OfflineButton");
            Assert.Equal(new[] { "Free Ride", "Test FTP", "FTP Workout", "Intervals 1", "Recup Active" }, Names("Canvas/Offline"));
            // The third built-in card, "FTP Workout", lasts 59 minutes.
            Assert.Equal("59min ", Text(Offline + "#3/Second/Duration"));
        }

        [Fact]
        public void NextSavesTheFtpAndACatalogueWorkoutRunsToItsSummary()
        {
            string email = Start();
            Run("click Canvas/Menu/WorkoutsButton");
            Run($"click {Tabs}AnaerobieSessions{Card}#2");
            // Typing 240 and pressing Next must save the FTP in two places: players.json locally
            // and the account on the server.
            Run("type Canvas/FTPInput 240");
            Run("click Canvas/NextButton");
            Assert.Equal("Endless Session Purple", Scene);
            Assert.Contains("\"FTP\": 240", File.ReadAllText(Path.Combine(DataDir, "players.json")));
            Assert.Equal(240, server.State.CheckPassword(email, "password1").Ftp);

            Assert.Equal("Sprints courts", Text("Canvas/LeftPanel/SessionName"));
            // Targets scale with the new FTP: 132 W is 0.55 × 240 and 432 W is 1.8 × 240.
            Assert.Equal("8 min at 132 W", Text(Steps + "Interval(Clone)/Text"));
            Assert.Equal("15 s at 432 W", Text(Steps + "Interval(Clone)#2/Text"));
            Assert.Equal("Sprints", Text(Steps + "Phase(Clone)#2/Title"));
            // The trainer already holds the first interval's target before Start is pressed.
            Assert.Equal(132, BLE.SimulatedTargetPower);
            Run("click Canvas/StartItem/StartButton");
            // After 240 s of the 8-minute warm-up the progress is 240/480 = 0.5. The warm-up
            // colour is kept to compare against the sprint's.
            Commands.Wait(240);
            Assert.Equal("03:59", Text("Canvas/TopBar/Effort/IntervalTimer"));
            Assert.Equal(0.5f, Commands.Find<Slider>("Canvas/TopBar/Effort/Progress").value, 2);
            Color warm = Commands.Find<Image>("Canvas/TopBar/Effort/Progress/Background").color;
            // 240 + 245 = 485 s, which is 5 s into the first 15 s sprint that starts at 480 s.
            Commands.Wait(245);
            Assert.Equal(("Sprint", "1/6", "432"), (Text("Canvas/TopBar/Effort/Interval"), Text("Canvas/TopBar/Effort/Counter"), Text("Canvas/TopBar/TargetPower")));
            Assert.Equal(432, BLE.SimulatedTargetPower);
            Assert.NotEqual(warm, Commands.Find<Image>("Canvas/TopBar/Effort/Progress/Fill").color);
            // At 515 s the first sprint has ended; the recovery holds 108 W (0.45 × 240) while the
            // counter already reads 2/6.
            Commands.Wait(30);
            Assert.Equal(("2/6", 108), (Text("Canvas/TopBar/Effort/Counter"), BLE.SimulatedTargetPower));

            // At 1145 s the ride is past the 19 minutes shown on the card, so the workout has
            // ended and the summary is awaited.
            Commands.Wait(630);
            Summary();
            Assert.Null(Text("Canvas/TopBar/Effort/Counter"));
            Assert.StartsWith("19min ", Text(Stats + "Duration/Measure"));
            Assert.Matches(@"^\d+\.\d\d km$", Text(Stats + "Distance/Measure"));
            foreach (string row in new[] { "Speed/Avg", "Speed/Max", "Power/Avg", "Power/Max", "BPM/Avg", "BPM/Max" })
                Assert.Matches(@"^\d+(\.\d)? (km/h|W|BPM)$", Text(Stats + row));
            Assert.InRange(int.Parse(Text(Stats + "Score/Measure")), 50, 100);
            Assert.Contains("button Canvas/Menu/AfterTraining/ContinueFreeRideButton", Screen());
            // Continuing a finished workout rides on freely: the workout does not end it again.
            Run("click Canvas/Menu/AfterTraining/ContinueFreeRideButton");
            // Three seconds after continuing, the end-of-training button is gone and stays gone;
            // the finished workout does not close the ride a second time.
            Commands.Wait(3);
            Assert.DoesNotContain("button Canvas/Menu/AfterTraining/ContinueFreeRideButton", Screen());
        }

        [Fact]
        public void ChoosingACatalogueWorkoutDropsTheDetailsOfTheWorkoutChosenBefore()
        {
            Start();
            Run("click Canvas/Menu/OfflineButton");
            // The built-in workout is picked first, so it leaves its details in Navigation.
            Run($"click {Offline}#3");
            // This address is set before the catalogue card is chosen, so the catalogue workout's
            // details are not fetched. The check below then shows whether the earlier built-in
            // details were dropped or left behind.
            Environment.SetEnvironmentVariable("WEB_SERVER_URL", "http://127.0.0.1:9");
            Run("click Canvas/Offline/BackButton");
            Run("click Canvas/Menu/WorkoutsButton");
            Run($"click {Tabs}AnaerobieSessions{Card}#2");
            Commands.Settle();
            // The new choice is the second catalogue card, and the details from the built-in
            // choice must no longer be there.
            Assert.Equal(2, Navigation.Instance.sessionId);
            Assert.Null(Navigation.Instance.sessionDetails);
        }

        [Fact]
        public void PhasesWithoutIntervalsKeepTheWorkoutAndRecordNoIntervalOfTheirOwn()
        {
            Start();
            // Every phase lasts 10 s; only the phases given intervals carry any.
            Phase Steady(string title, params Interval[] intervals) => new Phase { title = title, duration = 10, intervals = intervals };
            Navigation.Instance.sessionType = Navigation.SessionType.FTP;
            // A 30 s session in which the middle phase holds the only interval, at a resistance of
            // 1, between two phases that have none.
            Navigation.Instance.sessionDetails = JsonUtility.ToJson(new Session { name = "Paliers", duration = 30, phases = new[]
            {
                Steady("Libre"), Steady("Seuil", new Interval { title = "Seuil", duration = 10, resistance = 1f }), Steady("Retour"),
            } });
            Load("Endless Session Purple");
            Assert.Equal("Paliers", Text("Canvas/LeftPanel/SessionName"));
            Run("click Canvas/StartItem/StartButton");
            // 35 s runs past the 30 s session, so it ends on its own.
            Commands.Wait(35);
            Summary();
            Assert.Empty(EngineLoop.Exceptions);
            // The log counts only the one real interval; the empty phases add nothing.
            Assert.Contains("Nbr d'intervals : 1\n", File.ReadAllText(Path.Combine(DataDir, "Player.log")));

            // Details that don't read as a session give a free ride, whose frames don't look for phases.
            Navigation.Instance.sessionDetails = "{";
            Load("Endless Session Purple");
            Run("click Canvas/StartItem/StartButton");
            Commands.Wait(5);
            Assert.Equal("Freeride", Text("Canvas/LeftPanel/SessionName"));
            Assert.Empty(EngineLoop.Exceptions);
        }

        [Fact]
        public void BuiltInWorkoutButtonsPauseStopThenContinueInFreeRide()
        {
            Start();
            Run("click Canvas/Menu/OfflineButton");
            // The third built-in card, "FTP Workout", is ridden with the account's 250 W FTP.
            Run($"click {Offline}#3");
            Run("click Canvas/NextButton");
            // 0.55 × 250 = 137.5, and RoundToInt gives 138.
            Assert.Equal("10 min at 138 W", Text(Steps + "Interval(Clone)/Text"));
            Run("click Canvas/StartItem/StartButton");
            // FTP Up adds 5 W and the target is recomputed: round(0.55 × 255 = 140.25) = 140.
            Run("click Canvas/LeftPanel/FTP/Up");
            Assert.Equal(("255 W", 140), (Text("Canvas/LeftPanel/FTP/Value"), BLE.SimulatedTargetPower));
            // Each Adaptative step moves the target by 5 W: 140 → 145, then two steps down to 135.
            Run("click Canvas/Adaptative/Up");
            Assert.Equal(("145", 145), (Text("Canvas/TopBar/TargetPower"), BLE.SimulatedTargetPower));
            Run("click Canvas/Adaptative/Down");
            Run("click Canvas/Adaptative/Down");
            Assert.Equal(135, BLE.SimulatedTargetPower);

            Commands.Wait(10);
            Run("click Canvas/MenuButton");
            Run("click Canvas/Menu/DuringTraining/PauseButton");
            // While paused the timer text must not change over 5 s; after resuming it must.
            string paused = Text("Canvas/TopBar/Timer");
            Commands.Wait(5);
            Assert.Equal(paused, Text("Canvas/TopBar/Timer"));
            Run("click Canvas/Menu/DuringTraining/ResumeButton");
            Commands.Wait(5);
            Assert.NotEqual(paused, Text("Canvas/TopBar/Timer"));
            Run("click Canvas/Menu/DuringTraining/PauseButton");
            Run("click Canvas/Menu/DuringTraining/StopButton");
            Summary();
            // Stopping ends the workout and its side panel, but the summary still has power stats.
            Assert.Null(Text("Canvas/LeftPanel/SessionName"));
            Assert.NotNull(Text(Stats + "Power/Avg"));

            Run("click Canvas/Menu/AfterTraining/ContinueFreeRideButton");
            // Continuing after the stop gives free ride with seven zone buttons. The first shows
            // 125 W, half of the 250 W FTP, just as zone 1's target is 100 at 200 W in the zones
            // test.
            Assert.Equal(7, Screen().Count(l => l.StartsWith("button Canvas/LeftPanel/FreeRide/Zones/ZoneButton(Clone)")));
            Assert.Equal("125 W", Text("Canvas/LeftPanel/FreeRide/Zones/ZoneButton(Clone)/Power"));
            Run("click Canvas/LeftPanel/FreeRide/Zones/ZoneButton(Clone)#4");
            Assert.Equal(242, BLE.SimulatedTargetPower);
            // The ride timer keeps running after continuing, unlike the paused case above.
            string continued = Text("Canvas/TopBar/Timer");
            Commands.Wait(3);
            Assert.NotEqual(continued, Text("Canvas/TopBar/Timer"));
        }

        [Fact]
        public void FreeRideFromTheMenuOffersSevenZonesAndAManualTarget()
        {
            Start();
            Run("click Canvas/Menu/FreeRideButton");
            Assert.Equal("Endless Session Purple", Scene);
            Assert.Equal("Freeride", Text("Canvas/LeftPanel/SessionName"));
            string zones = "Canvas/LeftPanel/FreeRide/Zones/ZoneButton(Clone)";
            // Zone 1 targets 125 W (0.5 × 250) and zone 7 targets 500 W (2 × 250); the trainer
            // takes zone 1 before Start.
            Assert.Equal(("Récupération", "125 W", "500 W"), (Text(zones + "/Title"), Text(zones + "/Power"), Text(zones + "#7/Power")));
            Assert.Equal(125, BLE.SimulatedTargetPower);
            Run("click Canvas/StartItem/StartButton");
            Run($"click {zones}#7");
            Assert.Equal(500, BLE.SimulatedTargetPower);
            // A manual step lowers the zone 7 target by 5 W, and both the label and the trainer
            // follow.
            Run("click Canvas/ManualTarget/Down");
            Assert.Equal(("495", 495), (Text("Canvas/ManualTarget/Value"), BLE.SimulatedTargetPower));
            Commands.Wait(20);
            Run("click Canvas/MenuButton");
            Run("click Canvas/Menu/DuringTraining/PauseButton");
            Run("click Canvas/Menu/DuringTraining/StopButton");
            Summary();
            // Free ride records no intervals, and stats with no intervals score 1, shown as 100,
            // as the stats test below checks.
            Assert.Equal("100", Text(Stats + "Score/Measure"));
        }

        [Fact]
        public void ADemoRiderRidesWithTheDemoFtpOnAnEndlessRoad()
        {
            Start(demo: true);
            Run("click Canvas/Menu/OfflineButton");
            Run($"click {Offline}#3");
            // The FTP typed for the demo rider is the one used, not the account's 250.
            Run("type Canvas/FTPInput 200");
            Run("click Canvas/NextButton");
            Assert.Equal(("Endless Session Purple", "200 W"), (Scene, Text("Canvas/LeftPanel/FTP/Value")));
            // 170 W is 0.85 × 200 for the second interval; the trainer holds the first, 110 W,
            // which is 0.55 × 200.
            Assert.Equal("8 min at 170 W", Text(Steps + "Interval(Clone)#2/Text"));
            Assert.Equal(110, BLE.SimulatedTargetPower);
            Run("click Canvas/StartItem/StartButton");
            Commands.Wait(120);
            Assert.Empty(EngineLoop.Exceptions);
            // Speed from CyclingPhysics (70 kg in demo) and the trainer's power: near the steady speed.
            float steady = new CyclingPhysics(70).ComputeSpeed(BLE.SimulatedPower) * 3.6f;
            // The shown speed must be within 1.5 km/h of the steady speed for the trainer's
            // current power.
            Assert.InRange(float.Parse(Text("Canvas/Data/speedText")), steady - 1.5f, steady + 1.5f);
            float bike = GameObject.FindGameObjectWithTag("Player").transform.position.z;
            // After 120 s the bike has moved 500–1200 m along +z. The distance readout, in metres
            // before its unit, tracks that z within 5 m.
            Assert.InRange(bike, 500, 1200);
            Assert.InRange(float.Parse(Text("Canvas/Data/distanceText").Split(' ')[0]), bike - 5, bike + 5);
            Transform[] roads = GameObject.Find("Road").transform.Cast<Transform>().ToArray();
            // The road pieces must reach more than 250 m ahead of the bike, with none left more
            // than 200 m behind, so pieces move forward as it rides.
            Assert.True(roads.Max(r => r.position.z) > bike + 250 && roads.Min(r => r.position.z) > bike - 200);
        }

        // ---- rules ----

        [Theory]
        [InlineData(0, 1, 0, 110, 100)]
        [InlineData(109, 1, 0, 110, 100)]
        [InlineData(110, 2, 110, 150, 130)]
        [InlineData(150, 3, 150, 180, 166)]
        [InlineData(209, 4, 180, 210, 194)]
        [InlineData(210, 5, 210, 240, 226)]
        [InlineData(299, 6, 240, 300, 270)]
        [InlineData(5000, 7, 300, 2000, 400)]
        public void ZonesTileTheFtpAndABoundaryBelongsToTheUpperZone(int watts, int zone, int low, int high, int target)
        {
            Fresh();
            var zones = new UserZones(200);
            Zone z = zones.zonesList[zone - 1];
            // With FTP 200, zone 1 spans 0–110. The value 110 itself falls in zone 2, and 5000 W
            // lands in zone 7, whose upper limit is 2000.
            Assert.Equal((zone, low, high, target), (zones.GetZone(watts), z.lowPowerLimit, z.highPowerLimit, z.powerTarget));
            Assert.Equal(z.backColor, zones.GetBackColor(watts));
        }

        [Theory]
        [InlineData(194, 194, 300, 1f, 162.96f)]    // in the target zone: the power ratio; 5 min: 0.84
        [InlineData(194, 215, 3600, 0.9f, 215f)]    // another zone but within 5 % (ratio capped at 1); 1 h: 1
        [InlineData(194, 178, 1200, 0.734f, 169.1f)] // within 10 % of the zone's bounds; 20 min: 0.95
        [InlineData(194, 150, 180, 0f, 120f)]       // too far off; 3 min: 0.8
        [InlineData(100, 100, 60, 1f, 70f)]         // 1 min: 0.7
        public void IntervalScoreAndFtpEstimate(int target, float avg, float duration, float score, float ftp)
        {
            Fresh();
            // Arguments are the target, the duration in seconds, then the same average three
            // times. EstimatedFTP is the average times a factor for the duration, e.g. 194 × 0.84
            // = 162.96.
            var interval = new IntervalComputedData(target, duration, avg, avg, avg, new UserZones(200));
            // The scores are tiers times a power ratio capped at 1: 1 in zone, 0.9 near it, 0.8
            // further off, e.g. 0.8 × 178/194 ≈ 0.734.
            Assert.Equal(score, interval.Score, 3);
            Assert.Equal(ftp, interval.EstimatedFTP.Value, 1);
        }

        [Fact]
        public void IntervalStatsWeighByZoneAndDurationAndEstimateFtpFromLongIntervals()
        {
            Fresh();
            var zones = new UserZones(200);
            var intervals = new List<IntervalComputedData>
            {
                new IntervalComputedData(100, 600, 100, 100, 100, zones),   // zone 1, score 1, weight 0.5
                new IntervalComputedData(166, 300, 140, 140, 140, zones),   // zone 3, score 0.8 × 140/166, weight 1.5
                new IntervalComputedData(300, 60, 300, 300, 300, zones),    // zone 7, weight 1, too short for the FTP
            };
            // The score is the mean of interval scores weighted by zone weight × duration. The 60
            // s zone 7 interval counts at full score but is kept out of the FTP estimates.
            var stats = new IntervalStats(intervals, 100f);
            Assert.Equal((0.5f * 600 + 1.5f * 300 * 0.8f * 140 / 166 + 60) / (0.5f * 600 + 1.5f * 300 + 60), stats.Score, 4);
            Assert.Equal((106, 117), (stats.AverageEstimatedFTP, stats.HighestEstimatedFTP));
            // With 200 as the second argument instead of 100, both estimates come out 0.
            Assert.Equal((0, 0), (new IntervalStats(intervals, 200f).AverageEstimatedFTP, new IntervalStats(intervals, 200f).HighestEstimatedFTP));
            // A null list or a session with no intervals scores 1, never 0.
            Assert.Equal(1f, new IntervalStats(null, 200f).Score);
            Assert.Equal(1f, new SessionStats(DateTime.UtcNow, new List<SessionDataLog>(), 0, 0, new List<IntervalComputedData>(), 200f).Score);
        }

        [Theory]
        [InlineData(0.5f, 250, 125)]
        [InlineData(0.5f, 249, 124)]
        [InlineData(0.55f, 250, 138)]
        [InlineData(0.85f, 250, 212)]
        public void ErgTargetIsTheRoundedShareOfFtpAndFtpChangesDropManualSteps(float resistance, int ftp, int target)
        {
            Fresh();
            var erg = new ERGManager(resistance, ftp);
            // The target is RoundToInt(resistance × FTP), which rounds halves to even: 124.5 →
            // 124, 137.5 → 138, 212.5 → 212.
            Assert.Equal(target, erg.GetTargetPower());
            erg.IncreaseTargetPower(5);
            Assert.Equal(target + 5, erg.GetTargetPower());
            // Changing the FTP recomputes the target from the resistance and drops the earlier +5.
            erg.IncreaseFTP(10);
            Assert.Equal(Mathf.RoundToInt(resistance * (ftp + 10)), erg.GetTargetPower());
        }

        [Fact]
        public void CyclingPhysicsSettlesOnTheSpeedThePowerHolds()
        {
            var physics = new CyclingPhysics(70);
            float flat = physics.ComputeSpeed(200);
            // 200 W on the flat settles between 34.3 and 34.7 km/h for 70 kg; the second and third
            // arguments each slow that by more than 1 m/s.
            Assert.InRange(flat * 3.6f, 34.3f, 34.7f);
            Assert.True(physics.ComputeSpeed(200, 50) < flat - 1);
            Assert.True(physics.ComputeSpeed(200, 0, 20) < flat - 1);                   // a headwind
            // Arguments are speed, power and time step; with the fourth argument of 150, 20 W
            // cannot hold 1 m/s and the speed stops at 0 instead of going negative.
            Assert.Equal(0f, physics.UpdateSpeedWithInertia(1f, 20f, 1f, 150));        // too little power uphill: no rolling back
            float v = 0;
            // 6000 steps of 0.05 s are 300 s of riding from rest, enough to converge on the
            // ComputeSpeed value within one decimal.
            for (int i = 0; i < 6000; i++) v = physics.UpdateSpeedWithInertia(v, 200, 0.05f);
            Assert.Equal(flat, v, 1);
            // With no power, 1 m/s drops straight to 0, while 5 m/s only coasts down a little in
            // one step.
            Assert.Equal(0f, physics.UpdateSpeedWithInertia(1f, 0, 0.05f));
            Assert.True(physics.UpdateSpeedWithInertia(5f, 0, 0.05f) is > 4.9f and < 5f);
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(98)]
        public void BuiltInSessionsRoundTripThroughJsonUtility(int id)
        {
            string json = new DefaultSessions().GetSessionByIndex(id);
            Session session = JsonUtility.FromJson<Session>(json);
            // Writing the parsed session back must give the identical string, so the built-in JSON
            // is already in JsonUtility's field order and layout.
            Assert.Equal(json, JsonUtility.ToJson(session));
            // Every phase's duration equals the sum of its intervals; 98 is still a valid index
            // and 99 returns null.
            Assert.All(session.phases, p => Assert.Equal(p.duration, p.intervals.Sum(i => i.duration)));
            Assert.Null(new DefaultSessions().GetSessionByIndex(99));
        }

        [Theory]
        [InlineData(45, "45s", "45s")]
        [InlineData(60, "01min ", "00s")]
        [InlineData(125, "02min ", "02min 05s")]
        [InlineData(3600, "01h00", "00min 00s")]
        [InlineData(3725, "01h02", "01h 02min 05s")]
        [InlineData(90000, "01h00", "25h 00min 00s")]
        public void CardAndTimerDurationFormats(int seconds, string card, string timer)
        {
            Fresh();
            // Cards drop seconds from a minute up ("02min " with a trailing space) and show hours
            // as "HHhMM". SessionLifeCycle and SessionManager must format timers identically.
            Assert.Equal(card, new GameObject().AddComponent<SessionSelector>().GetDurationString(seconds));
            Assert.Equal(timer, new GameObject().AddComponent<SessionLifeCycle>().FormatDuration(seconds));
            Assert.Equal(timer, new GameObject().AddComponent<SessionManager>().FormatDuration(seconds));
        }
    }
}
