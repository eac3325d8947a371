/*
 * Holds one phase's scene object together with its interval objects.
 */
using System.Collections.Generic;
using UnityEngine;

public class PhaseUIReferences
{
    public GameObject phaseObject;
    public List<GameObject> intervalObjects = new List<GameObject>();

    public PhaseUIReferences() { }
}
