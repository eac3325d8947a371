// Issue 7: summit climbs. The jobs through SummitSelector, SummitSessionManager and
// BikePlayerControllerSummit as the host's scenes join them, then the rules: GPX parsing,
// GeoUtils, the road spline and the elevation-gain noise threshold.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EndlessCycle.Server;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.TestKit;
using Object = UnityEngine.Object;

namespace Tests
{
    /// <summary>
    /// No class fixture: only the tests that need a server create one, with using, so it is
    /// disposed at the end of each test.
    /// </summary>
    public class SummitTests
    {
        const string Climb = "Col_du_Test.gpx";
        /// <summary>
        /// Returns the first live object of that type in the loaded scenes.
        /// </summary>
        static T Find<T>() where T : Object => Object.FindObjectOfType<T>();
        /// <summary>
        /// Horizontal distance, ignoring height, for measuring lengths along the road.
        /// </summary>
        static float Flat(Vector3 v) => new Vector2(v.x, v.z).magnitude;

        /// <summary>A signed-in current rider, the simulated trainer paired in BLE Management, and
        /// Navigation set as SummitSelector sets it.</summary>
        static string Setup(ServerFixture server, string gpx = Climb)
        {
            Fresh(server);
            string token = server.SignUp("Alice", "alice@example.org");
            SavePlayers(Rider("Alice", "alice@example.org", token));
            Load("Player Selector");
            PlayersDataManager.Instance.SetCurrentPlayer(PlayersDataManager.Instance.players[0]);
            Pair();
            Navigation.Instance.sessionType = Navigation.SessionType.SUMMIT;
            Navigation.Instance.summitGpxName = gpx;
            Navigation.Instance.sessionName = gpx.Replace('_', ' ');
            return token;
        }

        const string Summary = "Canvas/Menu/AfterTraining/EndItem/Stats/";

        /// <summary>Rides (game time 4x faster) until the session has ended; returns the time it
        /// ended, after its summary (computed on a worker thread) is shown.</summary>
        static float RideToTheEnd()
        {
            // At 4× game speed each Wait(1f) covers more of the ride. Time.time 3000 stops the
            // loop if the session never reaches Terminee.
            Time.timeScale = 4f;
            var life = Find<SessionLifeCycle>();
            while (life.sessionStatus != SessionLifeCycle.SessionStatus.Terminee && Time.time < 3000) Commands.Wait(1f);
            // The end time is taken before the scale goes back to 1, so it marks when the loop saw
            // the end.
            float ended = Time.time;
            Time.timeScale = 1f;
            for (int i = 0; i < 400 && Text(Summary + "Duration/Measure") == null; i++) { System.Threading.Thread.Sleep(5); Commands.Wait(0.05f); }
            return ended;
        }

        static void WithGpx(string name, IEnumerable<string> trackPoints, Action body)
        {
            // The file goes into the same folder the selector lists. The finally block deletes it
            // even when an assert fails, so the card count in the panel test stays equal to the
            // shipped files.
            string path = Path.Combine(Application.streamingAssetsPath, "gpx", name);
            File.WriteAllText(path, "<?xml version=\"1.0\"?><gpx version=\"1.1\" xmlns=\"http://www.topografix.com/GPX/1/1\"><trk><trkseg>"
                + string.Concat(trackPoints) + "</trkseg></trk></gpx>");
            try { body(); } finally { File.Delete(path); }
        }

        /// <summary>
        /// Invariant culture keeps a dot as the decimal mark; up to nine decimals are written, and
        /// a null elevation leaves out the ele element.
        /// </summary>
        static string Pt(double lat, double lon, double? ele) => string.Format(CultureInfo.InvariantCulture,
            "<trkpt lat=\"{0:0.#########}\" lon=\"{1:0.#########}\">{2}</trkpt>", lat, lon, ele == null ? "" : $"<ele>{ele.Value.ToString(CultureInfo.InvariantCulture)}</ele>");

        [Fact]
        public void SummitPanelListsEachClimbAsACardAndOpensIt()
        {
            // No server here: the rider has no token and only the card list and scene switch are
            // checked.
            Fresh();
            SavePlayers(Rider("Alice", "alice@example.org"));
            Load("Player Selector");
            PlayersDataManager.Instance.SetCurrentPlayer(PlayersDataManager.Instance.players[0]);
            Load("Session Selector");
            Run("click Canvas/Menu/SummitButton");

            const string card = "Canvas/Summit/Climbs/GpxCard(Clone)";
            // There must be one card button per .gpx file in StreamingAssets.
            Assert.Equal(Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "gpx"), "*.gpx").Length,
                Screen().Count(l => l.StartsWith("button Canvas/Summit/Climbs/")));
            Assert.Equal("Col_du_Test", Text(card + "/Name"));
            // Card figures use a decimal comma, unlike the "m+" figures in the summary.
            Assert.Equal("5,07 km", Text(card + "/Second/Distance"));
            Assert.Equal("328 m", Text(card + "/Second/Deniv"));
            Assert.Equal("6,48 %", Text(card + "/Second/TypeCard/Type"));
            Assert.Equal(new Color(1f, 0.65f, 0f), Commands.Find<Image>(card + "/Second/TypeCard/back").color);
            Texture2D profile = Commands.Find<Image>(card + "/Chart").sprite.texture;
            Assert.Equal((512, 160), (profile.width, profile.height));
            // Unity counts pixel rows from the bottom, so an opaque row 20 and a clear row 158
            // mean the profile is filled below its curve.
            Assert.Equal((1f, 0f), (profile.GetPixel(256, 20).a, profile.GetPixel(256, 158).a));

            Run("click " + card);
            Assert.Equal("Summit Session", Scene);
            Assert.Equal((Navigation.SessionType.SUMMIT, Climb, "Col du Test.gpx"),
                (Navigation.Instance.sessionType, Navigation.Instance.summitGpxName, Navigation.Instance.sessionName));
            Assert.True(Find<RoadSplineGenerator>().GetSplinePointCount() > 100);
        }

        [Fact]
        public void RidingMovesTheBikeAlongTheRoadWithGradeAndElevationGain()
        {
            using var server = new ServerFixture();
            Setup(server);
            Load("Summit Session");
            var road = Find<RoadSplineGenerator>();
            var summit = Find<SummitSessionManager>();
            var bike = Find<BikePlayerControllerSummit>();
            int n = summit.gpxPoints.Count, last = road.GetSplinePointCount() - 1;
            // The spline has 20 lead-in points, then the climb from index 20 to 19 + n, then 25
            // run-out points, giving 20 + n + 25.
            Vector3 p0 = road.GetSplinePoint(0), start = road.GetSplinePoint(20), finish = road.GetSplinePoint(19 + n);
            Assert.Equal(20 + n + 25, road.GetSplinePointCount());
            // The lead-in is 200 m long and the run-out 500 m, both measured flat, and both keep
            // the height of their end of the climb.
            Assert.Equal(200f, Flat(start - p0), 0);
            Assert.Equal(500f, Flat(road.GetSplinePoint(last) - finish), 0);
            Assert.All(Enumerable.Range(0, 21), i => Assert.Equal(p0.y, road.GetSplinePoint(i).y));
            Assert.All(Enumerable.Range(19 + n, 26), i => Assert.Equal(finish.y, road.GetSplinePoint(i).y));
            Assert.True(finish.y - start.y > 300);
            List<Vector3> portals = Object.FindObjectsOfType<PortalTrigger>().Select(p => p.transform.position).ToList();
            // Exactly two portals sit on the road, one at the climb's first point and one at its
            // last.
            Assert.Equal(2, portals.Count);
            Assert.Contains(portals, p => Vector3.Distance(p, start) < 0.01f);
            Assert.Contains(portals, p => Vector3.Distance(p, finish) < 0.01f);
            // The bike sits 3.75 m above the road, within 5 m of the first spline point.
            Assert.Equal(p0.y + 3.75f, bike.transform.position.y, 3);
            Assert.True(Flat(bike.transform.position - p0) < 5f);
            // Before any ride is uploaded, no best-time rows are on screen.
            Assert.DoesNotContain(Screen(), l => l.Contains("PersonalBest") || l.Contains("AllTimeBest"));

            Commands.Wait(120f);
            // Paused like Navigation pauses on focus loss: one frame where nothing moves, so the
            // grade shown is the one under the bike.
            Time.timeScale = 0f;
            Commands.Wait(0.05f);
            int idx = bike.GetCurrentSplineIndex();
            Vector3 onRoad = bike.transform.position - Vector3.up * 3.75f;
            // Distance along the road: whole segments up to the bike's index, plus the part to its
            // road point. The app's distance must agree within 1 m.
            float along = Enumerable.Range(0, idx).Sum(i => Vector3.Distance(road.GetSplinePoint(i), road.GetSplinePoint(i + 1)))
                + Vector3.Distance(road.GetSplinePoint(idx), onRoad);
            Assert.True(along > 400f);
            Assert.InRange(along - Find<DataComputationManager>().Distancekm * 1000f, -1f, 1f);

            // The slope in percent is rounded to one decimal before comparing with the label and
            // the colour.
            float grade = Mathf.RoundToInt(road.GetSlopeAtIndex(idx) * 10f) / 10f;
            Assert.True(grade > 3f);
            Assert.Equal(grade.ToString(), Text("Canvas/Grade/Value"));
            Assert.Equal(road.GetColorForSlope(grade), summit.gradeImage.color);
            byte[] sent = BluetoothLEHardwareInterface.ControlPointWrites.Last();
            Assert.Equal(0x11, sent[0]);
            // Bytes 3–4 hold the grade as a little-endian signed value in hundredths of a percent,
            // e.g. 4.5 % is sent as 450.
            Assert.Equal(grade, (short)(sent[3] | sent[4] << 8) / 100f, 3);
            Assert.Equal("SIM", BluetoothLEHardwareInterface.SimulatedMode);

            // On a climb that only rises, the gain so far equals the height of the bike's spline
            // point above the start.
            Assert.Equal(road.GetSplinePoint(idx).y - p0.y, summit.GetElevationGainMeters(), 2);
            Assert.Equal(summit.GetElevationGainMetersRounded() + " m+", Text("Canvas/Elevation"));
        }

        [Fact]
        public void PortalsTimeTheAscentAndTheEndUploadsIt()
        {
            using var server = new ServerFixture();
            Setup(server);
            Load("Summit Session");
            var summit = Find<SummitSessionManager>();
            var bike = Find<BikePlayerControllerSummit>();
            Run("click Canvas/StartItem/Start");
            Time.timeScale = 4f;
            while (Text("Canvas/Ascent/Timer") == "--" && Time.time < 200) Commands.Wait(0.25f);
            Assert.InRange(bike.GetCurrentSplineIndex(), 19, 20);
            float started = Time.time;

            float ended = RideToTheEnd();
            var road = Find<RoadSplineGenerator>();
            int n = summit.gpxPoints.Count;
            float ascent = summit.GetAscentElapsedSeconds();
            // The ascent time must match the game time between the start portal and the end,
            // within −5 to +2 s.
            Assert.InRange(ascent - (ended - started), -5f, 2f);
            // The gain counted up to the last segment of the climb, the one the finish portal ends.
            float gain = road.GetSplinePoint(18 + n).y - road.GetSplinePoint(0).y;
            Assert.True(gain > 320f);
            string timer = Text("Canvas/Ascent/Timer");
            Assert.Equal(Find<SessionLifeCycle>().FormatDuration(ascent), timer);
            Assert.Equal(timer, Text("Canvas/SessionTimer"));
            // The summary shows the ascent as whole minutes and seconds, truncated.
            Assert.Equal($"{(int)ascent / 60}min {(int)ascent % 60}s", Text(Summary + "Duration/Measure"));
            // The summary gain is printed with two decimals, so it is compared to within 0.011 m.
            Assert.Equal(gain, float.Parse(Text(Summary + "Denivelé/Measure").Replace(" m+", ""), CultureInfo.InvariantCulture), 0.011f);
            Commands.Wait(5f);
            // Five seconds after the end the ascent timer has not moved.
            Assert.Equal(timer, Text("Canvas/Ascent/Timer"));

            Run("click Canvas/Menu/AfterTraining/BackToMenu");
            Commands.Wait(3f);
            // Skipping Strava lets the upload go through. The server must then hold exactly one
            // ride with the summit fields, the gain rounded to whole metres.
            Run("click Canvas/EndSteps/Strava/IgnoreButton");
            Dictionary<string, string> ride = server.State.Rides().Single().Fields;
            Assert.Equal(("SUMMIT", "0", Mathf.RoundToInt(gain).ToString()), (ride["sessionType"], ride["sessionId"], ride["denivPositif"]));
            Assert.Equal(ascent, float.Parse(ride["ascentTime"], CultureInfo.InvariantCulture), 0.01f);
        }

        [Fact]
        public void AfterUploadsTheClimbShowsThePersonalAndAllTimeBest()
        {
            using var server = new ServerFixture();
            string bob = server.SignUp("Bob", "bob@example.org");
            string alice = Setup(server);
            // Times in seconds: Alice 800 and 1000, Bob 700. Bob signs up before Setup, and his
            // token still resolves afterwards.
            foreach (var (token, seconds) in new[] { (alice, "800"), (bob, "700"), (alice, "1000") })
            {
                Account a = server.State.ByToken(token);
                server.State.AddRide(new Ride { AccountId = a.Id, Username = a.Username, Fit = new byte[0],
                    Fields = new Dictionary<string, string> { ["sessionType"] = "SUMMIT", ["sessionId"] = "0", ["ascentTime"] = seconds } });
            }
            // A workout picked, then the climb from its card: the climb's id is asked, not the workout's.
            Load("Session Selector");
            Run("click Canvas/Menu/WorkoutsButton");
            Run("click Canvas/Workouts/AnaerobieSessions/Content/SessionCard(Clone)#2");
            Run("click Canvas/Workouts/BackButton");
            Run("click Canvas/Menu/SummitButton");
            Run("click Canvas/Summit/Climbs/GpxCard(Clone)");
            Commands.Settle();
            // Alice's best is her 800 s ride, shown as 13min 20sec.
            Assert.Equal("13min 20sec", Text("Canvas/Ascent/PersonalBest/Time"));
            string[] rows = { "First", "Second", "Third", "Label" };
            // One row per rider, best first: Bob's 700 s, then Alice's 800 s (her 1000 s is not
            // listed). The empty third row shows "--".
            Assert.Equal(new[] { "1. Bob", "2. Alice", "3. --", null }, rows.Select(r => Text($"Canvas/Ascent/AllTimeBest/{r}/Name")));
            // The unnamed Label row shows the mean of all three rides: (800 + 700 + 1000) / 3 ≈
            // 833 s = 13min 53sec.
            Assert.Equal(new[] { "11min 40sec", "13min 20sec", "--", "13min 53sec" }, rows.Select(r => Text($"Canvas/Ascent/AllTimeBest/{r}/Chrono")));
        }

        [Fact]
        public void GpxLoaderParsesTrackPointsAndDropsConsecutiveDuplicates()
        {
            Fresh();
            var loader = new GameObject("Loader").AddComponent<GpxLoader>();
            var points = new[]
            {
                Pt(45, 6, 100), Pt(45, 6, 100), Pt(45.00000005, 6, 101),   // the same place twice, then 5.6 mm away
                Pt(45.0001, 6, null), "<trkpt lat=\"x\" lon=\"6\"/>", Pt(45, 6, 100), Pt(45.0002, 6.0001, 120.5),
            };
            WithGpx("Loader_Test.gpx", points, () =>
            {
                Assert.Contains("Loader_Test.gpx", loader.GetAvailableTracks());
                List<GpxPoint> track = loader.LoadGpx("Loader_Test.gpx");
                // The repeat of the first point and the one 5.6 mm away are dropped even though
                // its elevation differs. A missing ele reads as 0, a point with an unreadable
                // latitude is skipped, and returning to an earlier place later is kept.
                Assert.Equal(new[] { (45.0, 6.0, 100.0), (45.0001, 6.0, 0.0), (45.0, 6.0, 100.0), (45.0002, 6.0001, 120.5) },
                    track.Select(p => (p.latitude, p.longitude, p.elevation)));
                // Clearing the list returned by one load must not shorten the next; a missing file
                // gives an empty list.
                track.Clear();
                Assert.Equal(4, loader.LoadGpx("Loader_Test.gpx").Count);
            });
            Assert.Empty(loader.LoadGpx("Missing.gpx"));
        }

        [Theory]
        [InlineData(0.001, 0, 0, 0, 111.195)]
        [InlineData(0, 0.001, 0, 78.626, 0)]
        [InlineData(-0.001, 0.002, 50, 157.252, -111.195)]
        public void GeoUtilsConvertsAboutTheOrigin(double dLat, double dLon, double dEle, float east, float north)
        {
            var origin = new GpxPoint(45, 6, 800);
            var point = new GpxPoint(45 + dLat, 6 + dLon, 800 + dEle);
            Vector3 p = GeoUtils.LatLonToUnity(point, origin);
            // At 45° latitude, 0.001° of latitude is 111.195 m north and 0.001° of longitude is
            // 78.626 m east. y is the elevation difference from the origin.
            Assert.Equal(east, p.x, 0.01f);
            Assert.Equal(north, p.z, 0.01f);
            Assert.Equal((float)dEle, p.y);
            float distance = GeoUtils.CalculateDistance(origin, point);
            Assert.Equal(Mathf.Sqrt(east * east + north * north), distance, 0.01f);
            // Slope is rise over flat distance in percent. Going the computed direction and
            // distance from the origin must land back within 1e-7 degrees.
            Assert.Equal((float)dEle / distance * 100f, GeoUtils.CalculateSlope(origin, point), 0.001f);
            GpxPoint back = GeoUtils.GeneratePointAtDistance(origin, GeoUtils.CalculateDirection(origin, point), distance, point.elevation);
            Assert.Equal(point.latitude, back.latitude, 1e-7);
            Assert.Equal(point.longitude, back.longitude, 1e-7);
        }

        [Fact]
        public void RoadSplineKeepsTheLeadInFlatAndGivesSlopeAndLength()
        {
            Fresh();
            var road = new GameObject("Road").AddComponent<RoadSplineGenerator>();
            road.forceFlatLengthAtStartMeters = 25f;   // points 11.12 m apart, 0.5 m higher each
            // Six points 0.0001° of latitude apart (11.12 m) and 0.5 m higher each, with heights
            // taken relative to the first.
            road.GenerateRoad(Enumerable.Range(0, 6).Select(i => new GpxPoint(45 + i * 0.0001, 6, 800 + 0.5 * i)).ToList());
            const float step = 11.1195f;
            // The first 25 m are forced flat, so points 0–2 (at 0, 11.1 and 22.2 m) sit at 0.
            // Point 3 then carries the 1.5 m held back.
            Assert.Equal(new[] { 0f, 0f, 0f, 1.5f, 2f, 2.5f }, Enumerable.Range(0, 6).Select(i => (float)Math.Round(road.GetSplinePoint(i).y, 3)));
            // Slope at index 2 is 1.5 / 11.12 = 13.49 %, the rest 0.5 / 11.12 = 4.5 %; index −1
            // gives 0.
            Assert.Equal(new[] { 0f, 0f, 13.49f, 4.5f, 4.5f, 4.5f, 0f },
                new[] { 0, 1, 2, 3, 4, 5, -1 }.Select(i => (float)Math.Round(road.GetSlopeAtIndex(i), 2)));
            float length = 2 * step + new Vector2(step, 1.5f).magnitude + 2 * new Vector2(step, 0.5f).magnitude;
            Assert.Equal(length, road.GetTotalSplineLength(), 2);
            // Twelve vertices for six spline points: two per point.
            Assert.Equal(12, road.GetComponent<MeshFilter>().sharedMesh.vertices.Length);
        }

        [Fact]
        public void ElevationGainIgnoresABumpButAddsUpSmallRises()
        {
            using var server = new ServerFixture();
            const double tenMetres = 10 / 111194.93;    // degrees of latitude
            // Points 10 m apart. The first rise is a +0.05/−0.05 bump, then ten +0.05 m steps (0.5
            // m), ten +0.5 m steps (5 m), and two flat.
            double[] rises = new[] { 0.05, -0.05 }.Concat(Enumerable.Repeat(0.05, 10)).Concat(Enumerable.Repeat(0.5, 10)).Concat(new[] { 0.0, 0.0 }).ToArray();
            var points = rises.Select((r, i) => Pt(45 + (i + 1) * tenMetres, 6, 800 + rises.Take(i + 1).Sum())).Prepend(Pt(45, 6, 800));
            WithGpx("Noise_Test.gpx", points, () =>
            {
                Setup(server, "Noise_Test.gpx");
                Load("Summit Session");
                Run("click Canvas/StartItem/Start");
                RideToTheEnd();
                // Spline index 44 is 20 lead-in points plus the last of the 25 track points; its
                // height is the net 5.5 m.
                Assert.Equal(5.5f, Find<RoadSplineGenerator>().GetSplinePoint(44).y, 3);
                // The bump adds nothing, while the small 0.05 m steps do add up: 0.5 + 5 = 5.5 m.
                Assert.Equal(5.5f, Find<SummitSessionManager>().GetElevationGainMeters(), 3);
                Assert.Equal("5.50 m+", Text(Summary + "Denivelé/Measure"));
            });
        }
    }
}
