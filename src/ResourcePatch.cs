/*
 * Marks the patch for saving when the tracker's saved IDs already hold its ID.
 */
using UnityEngine;

public class ResourcePatch : MonoBehaviour {
    public string ID;
    public bool needToSave;

    public void CheckID()
    {
        needToSave = FindObjectOfType<ResourceTracker>().savedIDs.Contains(ID);
    }
}
