/*
 * Holds two materials and the list of spawned map tiles that MapGenerator fills and prunes and
 * that Connect refills on joining clients.
 */
using UnityEngine;
using System.Collections.Generic;

public class Build : MonoBehaviour
{
    public Material on;
    public Material off;
    RaycastHit hit = new RaycastHit();
    public List<GameObject> tiles = new List<GameObject>();
}
