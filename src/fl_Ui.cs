/*
 * Runs a scrolling game and its UI each frame. Update refreshes the score labels, moves the view,
 * backgrounds and player along z while playing, applies a capped vertical velocity to the player,
 * and spawns land and wood pieces ahead. It then rebuilds the shared Global.input touch slots from
 * Unity touches, raycasts slot 0 against the button layer, and dispatches a press by the name of
 * the object hit. A tap on no button restarts after a stop or kicks the player upward, and the
 * first tap starts the game and hides the title widgets. Rank submission goes through an OnGUI
 * window or a button, which post a form in the call_api coroutine and open a rank page with the
 * reply text.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class fl_Ui : MonoBehaviour {
	//보드
	public GameObject	goWood;
	public GameObject[]	goBackGround;
	public GameObject	goPlayer;
	public GameObject	goLand;
	public GameObject	goScore;
	public GameObject	goTopScore;
	public GameObject	goTitle;
	public GameObject	version;
	public GameObject	goGameOver;
	public GameObject	goShare;
	public GameObject	goRank;
	public GameObject	goRankBoard;
	public GameObject	goWriteBoard;
	public GameObject	goRestart;
	
	public string		strName = "Enter Name";
	public GUIStyle		guiWindow;
	public GUIStyle		guiButton;
	public GUIStyle		guiCloseButton;
	public GUIStyle		guiInput;
	public GUIStyle		guiLabel;
	
	/// <summary>
	/// Vertical range for each spawned wood piece; Random.RandomRange on floats picks a y in [-1.1,
	/// 6.2].
	/// </summary>
	private float woodMax = 6.2f;
	private float woodMin = -1.1f;
	private Vector3 vecPos = new Vector3( 0,0,0 );
	/// <summary>
	/// Z of the last land piece spawned; the restart branch resets it to these same values.
	/// </summary>
	private Vector3 vecLastLandPos = new Vector3( 2, -6, -11 );
	/// <summary>
	/// Last wood spawn position; its z steps by 5 for each new piece.
	/// </summary>
	private Vector3 vecLastWoodPos = new Vector3( 1, -6, 10 );
	/// <summary>
	/// The player moves by deltaTime*(1+vy), so with vy 0 it still rises at 1 unit/s.
	/// </summary>
	private float vy = 0;
	/// <summary>
	/// Accumulates time for the restart label blink, toggled every 0.5 s.
	/// </summary>
	private float fBlink = 0;
	private bool bShowRankGUI = false;
	private bool bShowWriteRankGUI = false;
	private bool bShowRankBoardGUI = false;

	/// <summary>
	/// Replaced with a new table before each call_api start; call_api enumerates it, so it must be
	/// non-null when the coroutine begins.
	/// </summary>
	private Hashtable htSession;
	static Dictionary<string, int> dicRNT;
	static	Dictionary<string, int> dicText;
	static	Dictionary<string, int> dicVein;
	/// <summary>
	/// Coroutine that posts the form to Global.web_root + apipath and waits for the reply. A
	/// non-empty reply without error marks the top score as registered and opens a rank page whose
	/// query carries the reply text; /write_rank opens a different page from other paths. Example:
	/// "/regist" gives apifunc "_regist" and looks up a public method "cb_regist".
	/// </summary>
	public IEnumerator call_api(string apipath, WWWForm form) {
		Debug.Log("IEnumerator");
		string url = Global.web_root + apipath;
		string apifunc = apipath.Replace("/", "_");
		UnityEngine.Debug.Log("call_api : " + apipath);
		System.Type thisType = this.GetType();
		System.Reflection.MethodInfo theMethod = thisType.GetMethod("cb" + apifunc);
		UnityEngine.Debug.Log("cb" + apifunc);

		Hashtable hts = new Hashtable();
		IDictionaryEnumerator Org = htSession.GetEnumerator();
		 
		while(Org.MoveNext())
		{
			UnityEngine.Debug.Log(Org.Key.ToString() + ":" + Org.Value.ToString());
			hts.Add(Org.Key, Org.Value);
		}

		WWW www = new WWW(url, form.data);
		yield return www;
		// An error or an empty body is only logged, so registedscore stays as it was and btn_rank
		// will offer the form again.
		if (!string.IsNullOrEmpty(www.error) || string.IsNullOrEmpty(www.text)) {
			Debug.Log(apifunc + " : Error - " + www.error);
		} else if(apipath == "/write_rank") {
			htSession["Cookie"] = null;
			Debug.Log("1 " + apifunc + " : " + www.text );
			// Setting registedscore to topscore makes the btn_rank test (topscore > registedscore)
			// false until a new best is reached.
			Global.registedscore = Global.topscore;
			Application.OpenURL("http://rank.example/temp_rank?sid=" + www.text);
		} else {
			htSession["Cookie"] = null;
			Debug.Log("2 " + apifunc + " : " + www.text );
			Global.registedscore = Global.topscore;
			Application.OpenURL("http://rank.example/?sid=" + www.text);
		}
	}

	/// <summary>
	/// Body of the rank window: the best score, a close button, a name field bound to strName, and
	/// SUBMIT, which hides the window and posts score and name to /regist.
	/// </summary>
	void DoMyWindow(int windowID) {	
		GUI.Label( new Rect( 0, 20, Screen.width, 100 ), "Your BEST Score is " + Global.topscore, guiLabel );
		if( GUI.Button( new Rect(Screen.width-90, 10, 80,80), string.Empty, guiCloseButton ) ) {
			Debug.Log("CLOSE");
			bShowRankGUI = false;
		}
		strName = GUI.TextField (new Rect(10, 140, Screen.width-230, 80), strName, guiInput);
		if( GUI.Button( new Rect(Screen.width-200, 130, 200, 100), "SUBMIT", guiButton ) ) {
			Debug.Log("SUBMIT");
			bShowRankGUI = false;
			htSession = new Hashtable();

			WWWForm form = new WWWForm();
			form.AddField( "score", Global.topscore.ToString() );
			form.AddField( "name", strName );
			StartCoroutine( call_api( "/regist", form ) );
		}
		// Make the window draggable using the rect above as the draggable area 
		GUI.DragWindow(new Rect(0,0, 10000,10000));
	}

	void OnGUI() {
		// GUI.Window has to be called on every OnGUI pass to stay visible, so clearing
		// bShowRankGUI hides it on the next pass.
		if( bShowRankGUI ) {
			GUI.Window(0, new Rect(0, (Screen.height-300)/2, Screen.width, 250), DoMyWindow, string.Empty, guiWindow);
		}
	}
	// Use this for initialization
	void Start () {
		version.SetActive( true );
		Application.targetFrameRate = 120;
		Screen.sleepTimeout = SleepTimeout.NeverSleep;
		Global.cameraUi = GameObject.Find("CameraUi").camera;

		//터치 초기화.
		for( int i=0; i<Global.input.Length; ++i ) {
			// Update casts these values back by key, so every key must exist before the first
			// Update; id -1 marks a free slot.
			Global.input[i] = new Hashtable() { {"id", -1}, {"on", false}, {"down", false}, {"up", false}, {"cancel", false}, {"onpos", new Vector3( 0, 0, 0 )}, {"lastpos", new Vector3( 0, 0, 0 )},
				{"name", string.Empty}, {"gameobject", null}, {"dragstart", false}, {"dragend", false}, {"dragstartpos", new Vector3( 0, 0, 0 )}, {"dragendpos", new Vector3( 0, 0, 0 )} };
		}
	}
	// Update is called once per frame
	void Update () {
		goScore.GetComponent<tk2dTextMesh>().text = Global.score.ToString();
		goTopScore.GetComponent<tk2dTextMesh>().text = Global.topscore.ToString();

		//이동.
		if( Global.bStop ) {
			// While stopped, the best score is raised to the final score and the restart label
			// alpha toggles between 0 and 1; e.g. two 0.3 s frames reach 0.6, toggle once and keep
			// 0.1.
			if( Global.score > Global.topscore ) {
				Global.topscore = Global.score;
			}
			fBlink += Time.deltaTime;
			if( fBlink > 0.5f ) {
				fBlink -= 0.5f;
				Color color = goRestart.GetComponent<tk2dTextMesh>().color;
				if( color.a == 1 ) {
					color.a = 0;
				} else {
					color.a = 1;
				}
				goRestart.GetComponent<tk2dTextMesh>().color = color;
			}
		} else {
			// The view advances 3 units/s; this transform and the backgrounds sit 2 ahead of
			// vecPos.z, and the player sits at vecPos.z.
			vecPos.z += Time.deltaTime * 3;
			var vec = transform.localPosition;
			vec.z = vecPos.z + 2;
			transform.localPosition = vec;
			for( int i=0; i<goBackGround.Length; ++i ) {
				vec = goBackGround[i].transform.localPosition;
				vec.z = vecPos.z + 2;
				goBackGround[i].transform.localPosition = vec;
			}
			vec = goPlayer.transform.localPosition;
			vec.z = vecPos.z;
			// Before the first tap the player only follows z, with no vertical motion.
			if( Global.bGameStart ) {
				vec.y += Time.deltaTime * (1 + vy);
				// Down is sent on each frame where 1+vy is negative, that is whenever vy is below
				// -1.
				if( Time.deltaTime * (1 + vy) < 0 ) {
					goPlayer.SendMessage( "Down" );
				}
				// Gravity is 2*9.8/s, so vy falls from 9.8 to 0 in 0.5 s; y is then clamped to
				// -4.5..6.5.
				vy -= Time.deltaTime * 9.8f * 2;
				if( vy < -9.8f ) {
					vy = -9.8f;
				}
				if( vy > 9.8f ) {
					vy = 9.8f;
				}
				if( vec.y > 6.5f ) {
					vec.y = 6.5f;
				}
				if( vec.y < -4.5f ) {
					vec.y = -4.5f;
				}
			}
			goPlayer.transform.localPosition = vec;
		}
		//블럭 추가.
		var vecMyPos = transform.localPosition;
		// Once the view passes the last land z, one piece is placed 10 further, at most one per
		// frame; with the view at z 2 after a reset, pieces land at -1 and then 9 on successive
		// frames.
		if( (vecMyPos.z - vecLastLandPos.z) > 0 ) {
			vecLastLandPos.z += 10;		//10칸.
			GameObject obj = (GameObject)GameObject.Instantiate(goLand);
			obj.transform.localPosition = vecLastLandPos;
		}

		if( Global.bGameStart ) {
			// Wood spawns only while the last piece is ahead of the view by less than 6, so pieces
			// stay 5 apart.
			if( (vecLastWoodPos.z - vecMyPos.z) > 0 ) {
				if( (vecLastWoodPos.z - vecMyPos.z) < 6 ) {
					vecLastWoodPos.z += 5;
					vecLastWoodPos.y = Random.RandomRange( woodMin, woodMax );
					GameObject obj = (GameObject)GameObject.Instantiate(goWood);
					obj.transform.localPosition = vecLastWoodPos;
				}
			}
		}

		//터치, 마우스 입력.
		int InputTouch = 10;
		bool bIsTouch = true;
		
		// Marks the slots that matched a live touch this frame; every unmarked slot is fully
		// cleared after the loop.
		bool[] bTouchSt = new bool[InputTouch];
		for( int i=0; i<Input.touchCount; ++i ) {
			for( int j=0; j<InputTouch; ++j ) {
				// A Began touch claims the first free slot in order; any other touch updates the
				// slot already holding its fingerId.
				if( Input.touches[i].phase == TouchPhase.Began && (int)Global.input[j]["id"] == -1 ) {
					bTouchSt[j] = true;
					Global.input[j]["on"] = true;
					Global.input[j]["onpos"] = new Vector3( Input.touches[i].position.x, Input.touches[i].position.y, 0 );
					Global.input[j]["dragstartpos"] = new Vector3( Input.touches[i].position.x, Input.touches[i].position.y, 0 );
					Global.input[j]["down"] = Global.input[j]["dragstart"] = true;
					Global.input[j]["up"] = false;
					Global.input[j]["dragend"] = false;
					Global.input[j]["id"] = Input.touches[i].fingerId;
					Global.input[j]["name"] = string.Empty;
					Global.input[j]["gameobject"] = null;
					break;
				}
				if( (int)Global.input[j]["id"] == Input.touches[i].fingerId ) {
					bTouchSt[j] = true;
					// A slot that reported up or cancel on the previous frame is released before
					// this frame's phase is read.
					if( (bool)Global.input[j]["up"] || (bool)Global.input[j]["cancel"] ) {
						Global.input[j]["on"] = false;
						Global.input[j]["id"] = -1;
						Global.input[j]["onpos"] = new Vector3( 0, 0, 0 );
						Global.input[j]["dragstartpos"] = new Vector3( 0, 0, 0 );
						Global.input[j]["name"] = string.Empty;
						Global.input[j]["gameobject"] = null;
					}
					
					if( (bool)Global.input[j]["dragend"] ) {
						Global.input[j]["dragstart"] = false;
					}
					Global.input[j]["dragend"] = false;
					// down is true only on the frame a touch began; on, up and cancel are
					// recomputed from the phase each frame.
					Global.input[j]["down"] = false;
					
					Global.input[j]["on"] = (Input.touches[i].phase == TouchPhase.Began ||
					                         Input.touches[i].phase == TouchPhase.Moved ||
					                         Input.touches[i].phase == TouchPhase.Stationary);
					if( (bool)Global.input[j]["on"] ) {
						// lastpos keeps the previous frame's position.
						Global.input[j]["lastpos"] = Global.input[j]["onpos"];
						Global.input[j]["onpos"] = new Vector3(Input.touches[i].position.x, Input.touches[i].position.y, 0);
					}
					Global.input[j]["up"] = ( Input.touches[i].phase == TouchPhase.Ended ||
					                          Input.touches[i].phase == TouchPhase.Canceled );
					Global.input[j]["cancel"] = ((bool)Global.input[j]["dragstart"] && ( Input.touches[i].phase == TouchPhase.Canceled));
					
					break;
				}
			}
		}
		for( int j=0; j<InputTouch; ++j ) {
			if( !bTouchSt[j] ) {
				Global.input[j]["id"] = -1;
				Global.input[j]["on"] = false;
				Global.input[j]["down"] = false;
				Global.input[j]["up"] = false;
				Global.input[j]["cancel"] = false;
				Global.input[j]["onpos"] = new Vector3( 0, 0, 0 );
				Global.input[j]["lastpos"] = new Vector3( 0, 0, 0 );
				Global.input[j]["name"] = string.Empty;
				Global.input[j]["gameobject"] = null;
				Global.input[j]["dragstart"] = false;
				Global.input[j]["dragend"] = false;
				Global.input[j]["dragstartpos"] = new Vector3( 0, 0, 0 );
				Global.input[j]["dragendpos"] = new Vector3( 0, 0, 0 );
			}
		}
		//back key -> quit application
		if (Input.GetKeyDown(KeyCode.Escape)) {
			Debug.Log("Escape!");
			Application.Quit();
		}

		if( InputTouch > 1 ) {
			// Only slot 0 drives the release handling and button dispatch below.
			InputTouch = 1;
		}
		//터치 달리는거 정리.
		for( int i=0; i<InputTouch; ++i ) {
			if( (bIsTouch) && ((int)Global.input[i]["id"] == -1) ) {
				continue;
			}
			// On the release frame, the drag end position is the last on position; a cancel also
			// drops dragstart.
			if( (bool)Global.input[i]["up"] ) {
				Global.input[i]["on"] = false;
				Global.input[i]["dragend"] = true;
				Global.input[i]["dragendpos"] = Global.input[i]["onpos"];
			}
			if( (bool)Global.input[i]["cancel"] ) {
				Global.input[i]["on"] = false;
				Global.input[i]["dragstart"] = false;
			}
		}

		for( int i=0; i<InputTouch; ++i ) {
			if( (bIsTouch) && ((int)Global.input[i]["id"] == -1) ) {
				continue;
			}
			//터치.
			if( (string)Global.input[i]["name"] == string.Empty ) {
				Global.touchRay = camera.ScreenPointToRay((Vector3)Global.input[i]["onpos"]);
				if (Physics.Raycast(Global.touchRay, out Global.touchHit, 100000.0f, Global.ButtonLayerMask)) {
					Global.input[i]["gameobject"] = Global.touchHit.collider.gameObject;
					Global.input[i]["name"] = Global.touchHit.collider.gameObject.name;
					Debug.Log("1 Touch:" + Global.touchHit.collider.gameObject.name);
				}
			}
			// Actions fire only on the down frame; an empty name (no button hit) falls to default,
			// which is the gameplay tap.
			if( (bool)Global.input[i]["down"] ) {
				Debug.Log("2 Touch:" + Global.input[i]["name"]);
				//터치 감지 하는 놈들.
				switch( (string)Global.input[i]["name"] ){
				case "btn_rankboard" :
					Debug.Log("btn_rankboard");
					Debug.Log("btn_rankboard 2");
					Application.OpenURL("http://rank.example");
				break;
				case "btn_writeboard" :
					bShowRankGUI = false;
					htSession = new Hashtable();

					WWWForm form2 = new WWWForm();
					form2.AddField( "score", Global.topscore.ToString() );
					StartCoroutine( call_api( "/write_rank", form2 ) );
					break;
				case "btn_rank" :
					Debug.Log("RANK");
					// The name form is offered only for a best score that is not yet registered;
					// otherwise the rank page opens.
					if( Global.topscore > Global.registedscore ) {
						bShowRankGUI = true;
					} else {
						Application.OpenURL("http://rank.example");
					}
				break;
				case "btn_share" :
					Debug.Log("SHARE");
					Application.OpenURL("http://rank.example/share");
				break;
				case "btn_map" :
					Debug.Log("MAP");
				break;
				default :
					Debug.Log("Tabbed");
					// Taps do nothing while the rank form is open.
					if( bShowRankGUI ) {
						break;
					}
					//del obj.
					if( Global.bStop ) {
						// Restart: destroys objects tagged Instant, resets the scroll, spawn
						// markers, player, velocity and blink, hides the restart label, zeroes the
						// score and clears the stop flag.
						GameObject[] objs = GameObject.FindGameObjectsWithTag("Instant");
						foreach( GameObject go in objs ) {
							GameObject.DestroyObject(go);
						}
						vecPos = new Vector3( 0, 0, 0 );
						vecLastLandPos = new Vector3( 2, -6, -11 );
						vecLastWoodPos = new Vector3( 1, -6, 10 );
						
						goPlayer.transform.localPosition = new Vector3( 2, 0, 0 );
						vy = 0;
						fBlink = 0;
						Color color = goRestart.GetComponent<tk2dTextMesh>().color;
						color.a = 0;
						goRestart.GetComponent<tk2dTextMesh>().color = color;

						Global.score = 0;
						Global.bStop = false;
					} else {
						// Each tap adds 9.8 to vy, so vy can exceed 9.8 for one frame of movement
						// before the clamp applies.
						vy += 9.8f;
						goPlayer.SendMessage( "Up" );
					}
					if( !Global.bGameStart ) {
						// First tap: the first wood goes 7 ahead of the player, and the title,
						// game-over, share, rank and version widgets are hidden.
						vecLastWoodPos = new Vector3( 1, -6, goPlayer.transform.localPosition.z + 7 );
						goTitle.SetActive( false );
						goGameOver.SetActive( false );
						goShare.SetActive( false );
						goRank.SetActive( false );
						goRankBoard.SetActive( false );
						goWriteBoard.SetActive( false );
						version.SetActive( false );
						Global.bGameStart = true;
					}
 				break;
				}
			}
			if( (bool)Global.input[i]["on"] ) {
				switch( (string)Global.input[i]["name"] ){
				}
			}
			if( (bool)Global.input[i]["up"] ) {
				switch( (string)Global.input[i]["name"] ){
				}
			}
		}
	}
}
