// FitCheck.cs
// Quick test script to confirm Dynastream.Fit.Portable is working in Unity

using UnityEngine;
using Dynastream.Fit;


public class FitCheck : MonoBehaviour
{
    void Start()
    {
        // Only confirms that the FIT assembly loads; no file is read.
        Debug.Log("FIT SDK loaded | Protocol " + Fit.ProtocolVersion.ToString());
    }
}
