using UnityEngine;

public class fl_AutoDestroy : MonoBehaviour {
	
	public GameObject player;
	// Use this for initialization
	void Start () {
		player = GameObject.Find("player");
	}
	
	// Update is called once per frame
	void Update () {
		// Removes this obstacle once the player is more than 10 units past it on z.
		if(player.transform.localPosition.z - this.transform.localPosition.z > 10F){
			Destroy(this.gameObject);	
		}
	}
}
