/*
 * Keeps saved resource IDs and writes them back joined by semicolons with the IDs of active
 * patches marked to save, first occurrences kept: saved 12,2;9,9 plus a marked 12,2 stays
 * 12,2;9,9.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class ResourceTracker : MonoBehaviour {
    public List<string> savedIDs = new List<string>();

    public void LoadResourcesFromSaveString(string save)
    {
        savedIDs = string.IsNullOrEmpty(save) ? new List<string>() : save.Split(';').ToList();
    }

    public string GetResourceSaveString()
    {
        var patches = GameObject.FindGameObjectsWithTag("Resource").Select(x => x.GetComponent<ResourcePatch>());
        return string.Join(";", savedIDs.Concat(patches.Where(x => x.needToSave).Select(x => x.ID)).Distinct());
    }
}
