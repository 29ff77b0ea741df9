/*
 * Turns a chunk's biome noise value into a biome name. When the chunk is destroyed, it detaches
 * resource patches flagged for saving so they outlive their chunk.
 */
using UnityEngine;
using System.Linq;

public class ChunkIdentifier : MonoBehaviour {
    public float pValue;
    public string biomeName;

    public void SetName()
    {
        // Every bound is exclusive, so a value of exactly 0, 0.2, 0.4, 0.6, 0.8 or 1, or any value
        // outside 0–1, leaves biomeName unchanged.
        if (pValue > 0.0f && pValue < 0.2f)
        {
            biomeName = "Oasis";
        }
        else if (pValue > 0.2f && pValue < 0.4f)
        {
            biomeName = "Desert";
        }
        else if (pValue > 0.4f && pValue < 0.6f)
        {
            biomeName = "Forest";
        }
        else if (pValue > 0.6f && pValue < 0.8f)
        {
            biomeName = "Tundra";
        }
        else if (pValue > 0.8f && pValue < 1.0f)
        {
            biomeName = "Rarething";
        }
    }

    void OnDestroy(){
        GetComponentsInChildren<ResourcePatch>().ToList().ForEach(x =>
        {
            if (x.needToSave)
            {
                // Unparenting keeps the patch alive when Unity destroys this chunk's children.
                x.transform.parent = null;
                x.enabled = true;
            }
        });
    }
}
