/*
 * Animates the balloon and ends the game. Each frame it steps through a texture flipbook at four
 * frames per second, choosing the rising or falling array by bUp. Up and Down switch between the
 * arrays and restart the frame index. Game over is triggered either when the balloon hits anything
 * or when its height equals -4.5. Both paths set Global.bStop, play the crash clip, show the end
 * panels and clear Global.bGameStart.
 */
using UnityEngine;

public class fl_Baloon : MonoBehaviour {
	public Texture[] texUp;
	public Texture[] texDown;
	public AudioClip sndBurn;
	public AudioClip sndCrash;
	public GameObject goGameOver;
	public GameObject goShare;
	public GameObject goRankBoard;
	public GameObject goWriteBoard;
    bool bUp = false;
	float elapsed = 0F;
	int index = 0;
	float fps = 4.0f;
	// Use this for initialization
	void Start () {
	
	}
	
	
	// Update is called once per frame
	void Update () {
		
		//Animation to Up and down
		elapsed += Time.deltaTime;
		if(elapsed > 1F / fps) {
			// Subtracting the interval instead of zeroing keeps leftover time; with fps 4 an
			// elapsed of 0.3 leaves 0.05 toward the next frame.
			elapsed -= 1F / fps;
			index++;
			if(bUp) {
				if(index >= texUp.Length){
					index = 0;
				}
				renderer.material.mainTexture = texUp[index];
			}else{
				if(index >= texDown.Length){
					index = 0;
				}
				renderer.material.mainTexture = texDown[index];
			}
		}
		//Check if baloon reach to bound which is at -4.5.
		if(!Global.bStop){
			if(transform.localPosition.y == -4.5F){
				Global.bStop = true;
				audio.Stop();
				audio.clip = sndCrash;
				audio.Play();
				//When game over, it shows gameover, share and rank.
				goGameOver.SetActive(true);
				goShare.SetActive(true);
				goRankBoard.transform.localPosition = new Vector3(0.1F, 0.8F, 2.14F);
				goWriteBoard.transform.localPosition = new Vector3(0.1F, 2.0F, 2.14F);
				goRankBoard.SetActive(true);
				goWriteBoard.SetActive(true);	
				Global.bGameStart = false;
			}
		}
	}
	
	void OnCollisionEnter(Collision collision){
		// Prevents a later collision from replaying the crash sound and moving the boards again.
		if(Global.bStop){
			return;
		}
		 Debug.Log ("Died");
		Global.bStop = true;
		audio.Stop();
		audio.clip = sndCrash;
		audio.Play();
		//When game over, it shows gameover, share and rank.
		goGameOver.SetActive(true);
		goShare.SetActive(true);
		goRankBoard.transform.localPosition = new Vector3(0.1F, 0.8F, 2.14F);
		goWriteBoard.transform.localPosition = new Vector3(0.1F, 2.0F, 2.14F);
		goRankBoard.SetActive(true);
		goWriteBoard.SetActive(true);	
		Global.bGameStart = false;
	}
	
	void NextRotate(){
		iTween.RotateTo(gameObject, iTween.Hash("z", 358F, "islocal", true, "time", 0.4F, "easetype", "easeOutCirc", "ignoretimescale", true));	
	}
	
	void Up(){
		Quaternion q = new Quaternion();
		q.eulerAngles = new Vector3(0, 90, 0);
		transform.localRotation = q;
		// NextRotate runs on completion, so the spin reaches z 179 in 0.2s and then z 358 in 0.4s.
		iTween.RotateTo(gameObject, iTween.Hash("z", 179F, "islocal", true, "time", 0.2F, "easetype", "linear", "ignoretimescale", true, "oncomplete", "NextRotate"));	
		// The rotation restarts on every call, but the burn sound and index reset happen only at
		// the start of a rise.
		if(bUp){
			return;	
		}
		bUp = true;
		index = 0;
		
		audio.Stop();
		audio.clip = sndBurn;
		audio.Play();
	}
	void Down(){
		if(!bUp){
			return;	
		}
		bUp = false;
		index = 0;
	}
}
