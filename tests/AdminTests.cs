// Issue 8: the Admin screen: ERG target and live power, slope buttons, GPX road, FIT test upload.
using System.IO;
using System.Linq;
using Host;
using UnityEngine;
using Xunit;
using static Tests.TestKit;
using BLE = BluetoothLEHardwareInterface;

namespace Tests
{
    /// <summary>
    /// All tests here share one ServerFixture, so earlier rides may still be on the server when a
    /// test starts.
    /// </summary>
    public class AdminTests : IClassFixture<ServerFixture>
    {
        readonly ServerFixture server;
        public AdminTests(ServerFixture server) => this.server = server;

        /// <summary>Alice chosen on Player Selector, the trainer paired as BLE Management does, then Admin.</summary>
        void OpenAdmin(bool trainer, string token = "")
        {
            Fresh(server);
            // The default empty token gives a rider the server does not know. Only the FIT test
            // passes a token from SignUp.
            Player alice = Rider("Alice", "alice@example.org", token);
            SavePlayers(alice);
            Load("Player Selector");
            PlayersDataManager.Instance.SetCurrentPlayer(alice);
            if (trainer) Pair();
            Load("Admin");
            Assert.Equal("Admin", Scene);
        }

        [Fact]
        public void ErgTargetStartsAtHalfFtpAndStepsOnTheTrainer()
        {
            OpenAdmin(trainer: true);
            // As opened, before the trainer's next notice (which shows BluetoothDataManager's target).
            Assert.Equal("125 W", Text("Canvas/ERG/Target"));
            Assert.Equal("0 %", Text("Canvas/Slope/Target"));
            Run("click Canvas/ERG/Plus");
            Run("click Canvas/ERG/Plus");
            Run("click Canvas/ERG/Minus");
            // The presses move the target by 10 W each: 125 + 10 + 10 − 10 = 135. With 5 W steps
            // the result would be 130.
            Assert.Equal("135 W", Text("Canvas/ERG/Target"));
            // Ten seconds give the simulated trainer time to approach 135 W. The shown power must
            // then lie within 4 W of the simulated one, and that within 130 to 140 W.
            Commands.Wait(10f);
            Assert.Equal((135, "ERG"), (BLE.SimulatedTargetPower, BLE.SimulatedMode));
            Assert.InRange(float.Parse(Text("Canvas/Power").Replace(" W", "")), BLE.SimulatedPower - 4, BLE.SimulatedPower + 4);
            Assert.InRange(BLE.SimulatedPower, 130, 140);
        }

        [Theory]
        [InlineData("Slope2", 2f, "2 %")]
        [InlineData("Slope5", 5f, "5 %")]
        [InlineData("Slope10", 10f, "10 %")]
        [InlineData("SlopeNeg5", -5f, "-5 %")]
        public void SlopeButtonsSetTheTrainerGrade(string button, float grade, string shown)
        {
            OpenAdmin(trainer: true);
            Run("click Canvas/Slope/" + button);
            // The short wait lets the grade reach the simulated trainer before the simulator's
            // state is read.
            Commands.Wait(0.5f);
            Assert.Equal((grade, "SIM"), (BLE.SimulatedGrade, BLE.SimulatedMode));
            Assert.Equal(shown, Text("Canvas/Slope/Target"));
            Run("click Canvas/Slope/Slope0");
            Commands.Wait(0.5f);
            Assert.Equal((0f, "0 %"), (BLE.SimulatedGrade, Text("Canvas/Slope/Target")));
        }

        [Fact]
        public void FirstGpxClimbIsListedBuiltAndFramed()
        {
            OpenAdmin(trainer: false);
            string[] climbs = Directory.GetFiles(Path.Combine(Application.streamingAssetsPath, "gpx"), "*.gpx")
                .Select(Path.GetFileName).ToArray();
            // The list is numbered from 1, and every line, the last included, ends with a newline.
            Assert.Equal("Pistes GPX disponibles:\n" + string.Concat(climbs.Select((c, i) => $"{i + 1}. {c}\n")), Text("Canvas/GpxTracks"));
            int points = Commands.Find<GpxLoader>("Admin").LoadGpx(climbs[0]).Count;
            Mesh road = Commands.Find<MeshFilter>("Admin").sharedMesh;
            // The road mesh has two vertices for each point the loader returns for the first
            // climb.
            Assert.Equal(2 * points, road.vertices.Length);
            Transform camera = Camera.main.transform;
            Assert.Equal(new Vector3(0, 50, 0), camera.position);
            // Checking the origin at the bounds' own height tests only x and z, that is, whether
            // the road passes under the camera standing at (0, 50, 0) and looking straight down.
            Assert.True(road.bounds.Contains(new Vector3(0, road.bounds.center.y, 0)));
            Assert.True(Vector3.Dot(camera.forward, Vector3.down) > 0.99f);
        }

        [Fact]
        public void FitTestUploadsA33SampleRideToTheServer()
        {
            string token = server.SignUp("Alice", "alice@example.org");
            OpenAdmin(trainer: false, token);
            int before = server.State.Rides().Count;
            Run("click Canvas/FitTestButton");
            Commands.Settle();
            // Counting before the click and skipping that many rides isolates the one upload even
            // when other tests left rides on the shared server.
            EndlessCycle.Server.Ride ride = server.State.Rides().Skip(before).Single();
            string file = Directory.GetFiles(Path.Combine(DataDir, "fit"), "*.fit").Single();
            Assert.Equal(("alice@example.org", "Test FIT", Path.GetFileName(file)), (ride.Email, ride.Fields["sessionName"], ride.FitFileName));
            Assert.Equal(File.ReadAllBytes(file), ride.Fit);
            // In the FIT profile, global message 20 is the record message, so this counts the 33
            // samples of the test ride.
            Assert.Equal(33, CountMessages(ride.Fit, 20));
        }

        /// <summary>Data messages of one global number in a FIT file (normal headers only).</summary>
        static int CountMessages(byte[] fit, int global)
        {
            var size = new int[16]; var num = new int[16];
            // Byte 0 is the header length, and bytes 4 to 7 hold the data length, read in machine
            // byte order. Adding them stops the walk before the trailing CRC.
            int count = 0, end = fit[0] + System.BitConverter.ToInt32(fit, 4);
            for (int i = fit[0]; i < end;)
            {
                int h = fit[i++], local = h & 0x0F;
                // Header bit 0x40 marks a definition message; the low four bits name one of 16
                // local types, which index size and num.
                if ((h & 0x40) != 0)
                {
                    // After the reserved and architecture bytes comes the global number, read low
                    // byte first. Then comes the field count, then three bytes per field, with the
                    // size as the middle one.
                    num[local] = fit[i + 2] | fit[i + 3] << 8;
                    int fields = fit[i + 4];
                    size[local] = Enumerable.Range(0, fields).Sum(f => fit[i + 5 + 3 * f + 1]);
                    // For example, three fields of sizes 4, 2 and 1 store 7 as that local type's
                    // data size and move i on by 5 + 9 = 14.
                    i += 5 + 3 * fields;
                }
                else { if (num[local] == global) count++; i += size[local]; }
            }
            return count;
        }
    }
}
