// Scene "Admin": ERG target with + and −, the slope target and its five buttons, the live power,
// the GPX list (the first climb's road is built on the Admin object), the FIT test button and
// FitCheck (logs the FIT protocol version).
using UnityEngine;
using static Host.SceneKit;

namespace Host
{
    public static partial class Scenes
    {
        static void Admin()
        {
            Common();
            Add<Camera>("Main Camera").tag = "MainCamera";
            var admin = Add<Admin>("Admin");
            Add<FitCheck>("FitCheck");
            Transform canvas = Obj("Canvas").transform;

            Transform erg = Obj("ERG", canvas).transform;
            admin.ergConsigne = Text("Target", erg);
            admin.increasePower = Btn("Plus", erg, "+");
            admin.decreasePower = Btn("Minus", erg, "−");

            Transform slope = Obj("Slope", canvas).transform;
            admin.slopeConsigne = Text("Target", slope);
            admin.Slope0 = Btn("Slope0", slope, "0 %");
            admin.Slope2 = Btn("Slope2", slope, "2 %");
            admin.Slope5 = Btn("Slope5", slope, "5 %");
            admin.Slope10 = Btn("Slope10", slope, "10 %");
            admin.SlopeNeg5 = Btn("SlopeNeg5", slope, "-5 %");

            admin.instantPowerDisplay = Text("Power", canvas);
            admin.gpxTracksList = Text("GpxTracks", canvas);
            admin.fitTestButton = Btn("FitTestButton", canvas, "Test FIT");
            Wire(admin.gameObject);
        }
    }
}
