/*
 * Empty component with no behaviour yet.
 */
using UnityEngine;

public class ItemDrops : MonoBehaviour {

	void Start () {
        
	}
	
	void Update () {
		
	}
}
