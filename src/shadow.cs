/*
 * Empty component: its Start and Update do nothing.
 */
using UnityEngine;

public class shadow : MonoBehaviour
{
    void Start()
    {

    }

    void Update()
    {

    }
}
