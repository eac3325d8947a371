// Issue 6: the FIT file written while riding, the end-of-ride Strava step and upload, the ride the
// server holds, FitCheck; then SessionData's rules (stats, distance, clamps, closing twice).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using EndlessCycle.Server;
using Host;
using UnityEngine;
using Xunit;
using static Tests.TestKit;

namespace Tests
{
    /// <summary>
    /// The tests share one ServerFixture for the whole class, so each test compares the server's
    /// ride list against a count taken beforehand rather than assuming it is empty. The first tests
    /// ride through the app's UI; the rule tests further down build SessionData directly and read
    /// the FIT file it writes.
    /// </summary>
    public class RecordingTests : IClassFixture<ServerFixture>
    {
        /// <summary>
        /// RideToSummary compares a card against Offline to decide which menu button leads to it.
        /// </summary>
        const string Catalogue = "Canvas/Workouts/AnaerobieSessions/Content/SessionCard(Clone)#2", Offline = "Canvas/Offline/Content/SessionCard(Clone)#5";
        const string Step = "Canvas/EndSteps/Strava/", Stats = "Canvas/Menu/AfterTraining/EndItem/Stats/";
        /// <summary>
        /// FIT global message numbers, used to pick records, laps, sessions and activities out of
        /// ReadFit's results.
        /// </summary>
        const int RecordNum = 20, LapNum = 19, SessionNum = 18, ActivityNum = 34;
        readonly ServerFixture server;
        public RecordingTests(ServerFixture server) => this.server = server;

        static SessionData Data => Commands.Find<SessionLifeCycle>("Canvas").sessionData;
        /// <summary>
        /// Assert.Single fails when the fit folder holds no file or more than one, so every test
        /// here expects exactly one ride file.
        /// </summary>
        static string FitFile => Assert.Single(Directory.GetFiles(Path.Combine(DataDir, "fit")));

        /// <summary>Session Selector -> the workout at card (or the free ride) -> start, ride, pause, stop, summary.</summary>
        static void RideToSummary(string card, float seconds)
        {
            // A null card means a free ride, which needs no workout pick and no Next step.
            if (card == null) Run("click Canvas/Menu/FreeRideButton");
            else
            {
                // The Offline card is reached through OfflineButton; any other card is reached
                // through WorkoutsButton.
                Run("click Canvas/Menu/" + (card == Offline ? "OfflineButton" : "WorkoutsButton"));
                Run("click " + card);
                Run("click Canvas/NextButton");
            }
            Run("click Canvas/StartItem/StartButton");
            Commands.Wait(seconds);
            Run("click Canvas/MenuButton");
            Run("click Canvas/Menu/DuringTraining/PauseButton");
            Run("click Canvas/Menu/DuringTraining/StopButton");
            SessionTests.Summary();
        }

        void LinkStrava(string email)
        {
            ServerState s = server.State;
            // Logs in with the fixed test password, then links Strava with a token that expires
            // six hours ahead, so it stays valid through the test.
            s.LinkStrava(s.NewStravaState(s.CheckPassword(email, "password1")), DateTimeOffset.UtcNow.AddHours(6).ToUnixTimeSeconds());
        }

        /// <summary>Back to menu, the Strava check's 2 s, then the upload (if any) settled.</summary>
        static void BackToMenu()
        {
            Run("click Canvas/Menu/AfterTraining/BackToMenuButton");
            // Three seconds covers the 2 s Strava check with some margin, and Settle then lets any
            // pending upload finish.
            Commands.Wait(3);
            Commands.Settle();
        }

        [Fact]
        public void ARideWritesItsFitFileRecordBySecondWhileItRuns()
        {
            SessionTests.Start(server);
            Run("click Canvas/Menu/FreeRideButton");
            // The lower bound is moved back one second because the file name stamp keeps only
            // whole seconds.
            DateTime clicked = DateTime.UtcNow.AddSeconds(-1);
            Run("click Canvas/StartItem/StartButton");
            Commands.Wait(300);
            DateTime stamp = DateTime.ParseExact(Path.GetFileName(FitFile), "'Activity_'yyyyMMdd_HHmmss'.fit'", CultureInfo.InvariantCulture);
            Assert.InRange(stamp, clicked, DateTime.UtcNow);
            byte[] bytes;
            // The file is opened with FileShare.ReadWrite because the running ride still holds it
            // open for writing.
            using (var f = new FileStream(FitFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) { bytes = new byte[f.Length]; f.ReadExactly(bytes); }
            var records = ReadFit(bytes).Where(m => m.Global == RecordNum).Select(m => m.Fields).ToList();
            List<SessionDataLog> logs = Data.SessionDataLogs;
            // After 300 s there are about 300 logs; at least 200 records must be on disk, and
            // never more than the number logged.
            Assert.InRange(records.Count, 200, logs.Count);     // what the stream has flushed so far
            // Consecutive logs lie one second apart, within a small tolerance.
            Assert.All(logs.Zip(logs.Skip(1)), p => Assert.InRange(p.Second.Timestamp - p.First.Timestamp, 0.999f, 1.06f));
            for (int i = 0; i < records.Count; i++)
            {
                SessionDataLog log = logs[i];
                // Each record carries exactly the fields 3, 4, 5, 6, 7 and 253, and no others.
                Assert.Equal(new long[] { 3, 4, 5, 6, 7, 253 }, records[i].Keys.Order().Select(k => (long)k));
                // Field 253 holds the FIT-epoch seconds of startTime plus the log's timestamp.
                Assert.Equal(Fit(Data.startTime.AddSeconds(log.Timestamp)), records[i][253]);
                // Power goes to field 7, cadence to 4 and heart rate to 3, each rounded to a whole
                // number.
                Assert.Equal(new[] { log.Power, log.Cadence, log.BPM }.Select(v => (long)Math.Round(v.Value)), new[] { 7, 4, 3 }.Select(k => records[i][k]));
                // Field 6 is speed in mm/s, and 1 mm/s is 0.0036 km/h, so a raw 10000 reads as 36
                // km/h.
                Assert.InRange(records[i][6] * 0.0036f - log.SpeedKMH.Value, -0.01f, 0.01f);
            }
            // The distance integrated from the records' speeds follows the game's own distance.
            Assert.InRange(records[^1][5] / 100f / (logs[records.Count - 1].DistanceKM.Value * 1000), 0.97f, 1.03f);
        }

        /// <summary>
        /// A linked account uploads as soon as the ride is left. An unlinked one stops on the
        /// Strava step and sends only after Ignore. A demo ride never sends.
        /// </summary>
        [Theory]
        [InlineData("linked", Catalogue, "2", "FTP Workout: Sprints courts")]
        [InlineData("unlinked", Offline, "Offline Session", "FTP Workout: Recup Active")]
        [InlineData("demo", Offline, null, null)]
        public void BackToMenuUploadsAtOnceWhenLinkedAfterIgnoreWhenNotAndNeverInDemo(string mode, string card, string id, string name)
        {
            string email = SessionTests.Start(server, demo: mode == "demo");
            if (mode == "linked") LinkStrava(email);
            RideToSummary(card, 20);
            int before = server.State.Rides().Count;
            BackToMenu();
            if (mode == "unlinked")
            {
                // The unlinked ride waits on the end-step scene, and nothing has been sent yet.
                Assert.Equal(("Endless Session Purple", before), (Scene, server.State.Rides().Count));
                Assert.Equal("Se connecter à Strava", Text(Step + "StravaButton/Text"));
                Run("click " + Step + "IgnoreButton");
            }
            Assert.Equal("Session Selector", Scene);
            List<Ride> sent = server.State.Rides().Skip(before).ToList();
            Assert.Equal(mode == "demo" ? 0 : 1, sent.Count);
            // An offline ride reports "Offline Session" as its sessionId.
            if (id != null) Assert.Equal((email, id, name), (sent[0].Email, sent[0].Fields["sessionId"], sent[0].Fields["sessionName"]));
        }

        [Fact]
        public void TheServerHoldsTheRideWithItsSummaryAndAFitFileThatReadsBack()
        {
            SessionTests.Start(server);
            RideToSummary(Catalogue, 500);
            SessionData data = Data;
            // Reads the first word of a displayed stat in the current culture, the same way it is
            // shown on screen.
            float Shown(string row) => float.Parse(Text(Stats + row).Split(' ')[0], CultureInfo.CurrentCulture);
            var summary = new[] { "Power/Avg", "Power/Max", "BPM/Avg", "BPM/Max", "Speed/Avg", "Speed/Max", "Score/Measure" }.Select(Shown).ToList();
            Commands.Wait(30); // time on the end screen is not ridden time
            BackToMenu();
            // This account is not linked, so the Strava step appears and has to be dismissed
            // before the upload.
            Run("click " + Step + "IgnoreButton");
            Ride ride = server.State.Rides().Last();
            float Field(string name) => float.Parse(ride.Fields[name], CultureInfo.InvariantCulture);
            Assert.Equal(("2", "FTP Workout: Sprints courts", "FTP"), (ride.Fields["sessionId"], ride.Fields["sessionName"], ride.Fields["sessionType"]));
            // The server's summary fields must equal the numbers the end screen displayed.
            Assert.Equal(summary, new[] { "avgPower", "maxPower", "avgBPM", "maxBPM", "avgSpeed", "maxSpeed", "executionScore" }.Select(Field));
            Assert.Equal((data.Stats.HighestEstimatedFTP, data.Stats.AverageEstimatedFTP), ((int)Field("maxEstimatedFTP"), (int)Field("avgEstimatedFTP")));
            // Duration stays at 500–501 s even though 30 s were spent on the end screen.
            Assert.InRange(Field("duration"), 500, 501);

            Assert.Equal(Path.GetFileName(FitFile), ride.FitFileName);
            // The server keeps both the local file's name and its exact bytes.
            Assert.Equal(File.ReadAllBytes(FitFile), ride.Fit);
            var fit = ReadFit(ride.Fit);
            // The file holds one record per log, then ends with a lap, a session and an activity
            // message, in that order.
            Assert.Equal(data.SessionDataLogs.Count, fit.Count(m => m.Global == RecordNum));
            Assert.Equal(new[] { LapNum, SessionNum, ActivityNum }, fit.Skip(fit.Count - 3).Select(m => m.Global));
            // The second-to-last message is the session message.
            Dictionary<int, long> session = fit[^2].Fields;
            // Duration is stored in milliseconds, so 500 s becomes 500000.
            Assert.Equal(Field("duration") * 1000, session[7]);
            // Distance is stored in centimetres (km × 100000) and may differ by up to 50 cm.
            Assert.InRange(session[9] - Field("distance") * 100000, -50, 50);
            Assert.Equal(new[] { Field("avgPower"), Field("maxPower"), Field("avgBPM"), Field("maxBPM") }, new[] { 20, 21, 16, 17 }.Select(k => (float)session[k]));
        }

        [Fact]
        public void FitCheckLogsTheProtocolVersion()
        {
            Fresh();
            SavePlayers(Rider("Alice", "alice@example.org"));
            Load("Admin");
            // Loading the Admin scene writes the FIT SDK's protocol version into Player.log.
            Assert.Contains("FIT SDK loaded | Protocol " + Dynastream.Fit.Fit.ProtocolVersion, File.ReadAllText(Path.Combine(DataDir, "Player.log")));
        }

        // ---- rules ----

        /// <summary>A new SessionData (its FIT file opened) with logs (timestamp, power, cadence, km/h, bpm).</summary>
        static SessionData Logged(params (float t, float? w, float? rpm, float? kmh, float? bpm)[] logs)
        {
            Fresh();
            new GameObject("Navigation").AddComponent<Navigation>();
            var data = new SessionData(DateTime.UtcNow);
            // Each tuple becomes a log with its speed in km/h; the fifth argument, between speed
            // and bpm, is always null here.
            foreach (var l in logs) data.AddData(new SessionDataLog(l.t, l.w, l.rpm, l.kmh, null, l.bpm));
            return data;
        }

        /// <summary>Runs SendStatsV2 to its upload (which finalizes the file; nothing listens) and reads the file.</summary>
        static List<(int Global, Dictionary<int, long> Fields)> Finalize(SessionData data, float km = 0)
        {
            // One MoveNext advances the enumerator to its first yield, which is far enough to
            // finalize the file; the rest is never run.
            data.SendStatsV2("token", "1", "Test", 60, km).MoveNext();
            return ReadFit(File.ReadAllBytes(FitFile));
        }

        [Fact]
        public void RunningAveragesAndMaximaCountOnlyPresentValuesAndIntervalsStartClean()
        {
            // Power 100, 300, 200 gives an average of 200 and a max of 300. Only 36 and 18 km/h
            // are present, so speed averages 27. Heart rate 120 and 140 averages 130.
            SessionData data = Logged((0, 100, 80, 36, 120), (1, 300, null, null, null), (2, 200, 90, 18, 140));
            Assert.Equal((200f, 300f, 27f, 36f, 130f, 140f), (data.AveragePower, data.MaxPower, data.AverageSpeed, data.MaxSpeed, data.AverageBPM, data.MaxBPM));
            var zones = new UserZones(200);
            // The first interval covers the three logs: average 200, max 300, min 100.
            IntervalComputedData first = data.AddFinishedInterval(3, 200, zones);
            data.AddData(new SessionDataLog(3, 400));
            // The second interval covers only the 400 W log, so none of the first interval's
            // values carry over into it.
            IntervalComputedData second = data.AddFinishedInterval(1, 400, zones);
            Assert.Equal((200f, 300f, 100f, 400f, 400f, 400f), (first.AvgPower, first.MaxPower, first.MinPower, second.AvgPower, second.MaxPower, second.MinPower));
            // The overall average takes in all four logs: (100 + 300 + 200 + 400) / 4 = 250.
            Assert.Equal((250f, 400f), (data.AveragePower, data.MaxPower));
        }

        /// <summary>
        /// Each record adds km/h ÷ 3.6 × 100 × gap in seconds, in centimetres; 18 km/h over 2 s is
        /// 5 m/s × 2 = 10 m = 1000 cm.
        /// </summary>
        [Theory]
        [InlineData("0 2", "18 18", "0 1000", 0)]          // 5 m/s over 2 s
        [InlineData("0 5 3", "36 36 36", "0 5000 5000", 0)] // a timestamp going back adds nothing
        [InlineData("0 1 3", "36 - 36", "0 - 2000", 0)]    // a record without speed restarts the gap
        [InlineData("0 2", "36 36", "0 2000", 1.5f)]       // a distance given at upload wins over the records'
        public void DistanceAccumulatesSpeedTimesTheGapSinceThePreviousRecord(string times, string speeds, string cm, float km)
        {
            float?[] kmh = speeds.Split(' ').Select(s => s == "-" ? (float?)null : float.Parse(s)).ToArray();
            SessionData data = Logged(times.Split(' ').Select((t, i) => (float.Parse(t), (float?)null, (float?)null, kmh[i], (float?)null)).ToArray());
            var fit = Finalize(data, km);
            // A record written without field 5 shows as "-", matching the records that had no
            // speed.
            var distances = fit.Where(m => m.Global == RecordNum).Select(m => m.Fields.TryGetValue(5, out long v) ? v.ToString() : "-");
            Assert.Equal(cm, string.Join(" ", distances));
            Dictionary<int, long> session = fit.Single(m => m.Global == SessionNum).Fields;
            // Session distance is the upload's km × 100000 (1.5 km becomes 150000) when one is
            // given, and otherwise the last record's distance.
            Assert.Equal(km > 0 ? km * 100000 : long.Parse(cm.Split(' ')[^1]), session[9]);
            // Session max speed is in mm/s, so 36 km/h becomes 10000.
            Assert.Equal((long)Math.Round(kmh.Max().Value / 3.6 * 1000), session[15]);
        }

        [Theory]
        [InlineData(-5, -3, 40, 0, 0, 40)]
        [InlineData(70000, 300, 255, 65534, 254, 254)]   // held at 65535, which the encoder keeps off FIT's invalid 0xFFFF
        [InlineData(123.6f, 253.6f, 60.4f, 124, 254, 60)]
        public void PowerClampsTo65535AndCadenceAndHeartRateTo254(float w, float rpm, float bpm, int power, int cadence, int heart)
        {
            var fit = Finalize(Logged((0, w, rpm, null, bpm)));
            var record = fit.Single(m => m.Global == RecordNum).Fields;
            var session = fit.Single(m => m.Global == SessionNum).Fields;
            // The same clamped values appear in the record and as both the session average and the
            // session max.
            Assert.Equal((power, cadence, heart), ((int)record[7], (int)record[4], (int)record[3]));
            Assert.Equal((power, power, heart, heart), ((int)session[20], (int)session[21], (int)session[16], (int)session[17]));
        }

        [Fact]
        public void FinalizingTwiceLeavesTheClosedFileAsItWas()
        {
            SessionData data = Logged((0, 150, 90, 30, 130), (1, 160, 91, 31, 131));
            Finalize(data);
            byte[] closed = File.ReadAllBytes(FitFile);
            // A second finalize does not rewrite the file, and reading it back still gives the two
            // records.
            var again = Finalize(data);
            data.AddData(new SessionDataLog(2, 400));
            Assert.Equal(closed, File.ReadAllBytes(FitFile));
            Assert.Equal(2, again.Count(m => m.Global == RecordNum));
            // A log added after closing still updates the in-memory stats, but the file stays
            // unchanged.
            Assert.Equal(400f, data.MaxPower);
        }

        // ---- a small FIT reader ----

        static uint Fit(DateTime utc) => (uint)Math.Floor((utc - new DateTime(1989, 12, 31, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds);

        /// <summary>
        /// Bitwise CRC-16 over the first count bytes, in the reflected form with polynomial 0xA001,
        /// as FIT uses.
        /// </summary>
        static ushort Crc(byte[] b, int count)
        {
            int crc = 0;
            for (int i = 0; i < count; i++)
            {
                crc ^= b[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            return (ushort)crc;
        }

        /// <summary>The data messages of a FIT file (global number, field number -> raw value). A closed
        /// file must have its header, data size and both CRCs right; an open one (data size 0) is read as
        /// far as it goes.</summary>
        static List<(int Global, Dictionary<int, long> Fields)> ReadFit(byte[] fit)
        {
            // The header must have length byte 14, ".FIT" at bytes 8–11, and at bytes 12–13 a CRC
            // of the first 12 bytes.
            Assert.Equal((14, ".FIT", Crc(fit, 12)), (fit[0], System.Text.Encoding.ASCII.GetString(fit, 8, 4), BitConverter.ToUInt16(fit, 12)));
            // Bytes 4–7 hold the data size; 0 means the file is still open, so reading runs to the
            // end of the bytes.
            int size = BitConverter.ToInt32(fit, 4), end = size == 0 ? fit.Length : 14 + size;
            // A closed file is header + data + 2 CRC bytes long, and a CRC run over the whole
            // file, its own CRC included, comes out to 0.
            if (size > 0) Assert.Equal((end + 2, 0), (fit.Length, (int)Crc(fit, fit.Length)));
            var defs = new Dictionary<int, (int Global, (int Num, int Size)[] Fields)>();
            var messages = new List<(int, Dictionary<int, long>)>();
            for (int i = 14; i < end;)
            {
                // The low 4 bits of the record header are the local message type; bit 0x40 marks a
                // definition message.
                int header = fit[i++], local = header & 0x0F;
                if ((header & 0x40) != 0)
                {
                    // A definition cut short at the end of an open file stops the reading.
                    if (i + 5 > end || i + 5 + 3 * fit[i + 4] > end) break;
                    // The global number is read little-endian from bytes 2–3, and byte 4 gives the
                    // field count; each field takes 3 bytes (number, size, base type).
                    defs[local] = (fit[i + 2] | fit[i + 3] << 8,
                        Enumerable.Range(0, fit[i + 4]).Select(f => ((int)fit[i + 5 + 3 * f], (int)fit[i + 6 + 3 * f])).ToArray());
                    i += 5 + 3 * fit[i + 4];
                    continue;
                }
                // A data message uses the latest definition given for its local type.
                var def = defs[local];
                // A data message cut short at the end of an open file also stops the reading.
                if (i + def.Fields.Sum(f => f.Size) > end) break;
                var fields = new Dictionary<int, long>();
                foreach (var (num, width) in def.Fields)
                {
                    long v = 0;
                    // Field bytes are joined little-endian into one value.
                    for (int b = 0; b < width; b++) v |= (long)fit[i + b] << (8 * b);
                    fields[num] = v;
                    i += width;
                }
                messages.Add((def.Global, fields));
            }
            return messages;
        }
    }
}
