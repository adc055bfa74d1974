using UnityEngine;

public class fl_AddScore : MonoBehaviour {

	public GameObject player;
	bool bAdded = false;
	// Use this for initialization
	void Start () {
		player = GameObject.Find("player");
	}
	
	// Update is called once per frame
	void Update () {
		// Scores once when the player is more than 1 unit past this obstacle on z; bAdded stops
		// repeat points.
		if(!bAdded && player.transform.localPosition.z - this.transform.localPosition.z > 1F){
			Global.score++;
			bAdded = true;
		}
	}
}
