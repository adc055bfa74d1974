// Replacement of the iTween library: Hash and RotateTo, as fl_Baloon calls them. RotateTo turns the
// local z rotation ("islocal" and "ignoretimescale" are how it always works here).
using System;
using System.Collections;
using UnityEngine;

public class iTween : MonoBehaviour {
	Hashtable args;
	float from, elapsed;

	public static Hashtable Hash(params object[] args) {
		Hashtable hash = new Hashtable();
		for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
		return hash;
	}

	// Turns to "z" over "time" with "easetype" linear or easeOutCirc, then sends "oncomplete";
	// replaces a turn that is running on the same object.
	public static void RotateTo(GameObject target, Hashtable args) {
		iTween tween = target.GetComponent<iTween>() ?? target.AddComponent<iTween>();
		tween.args = args;
		tween.from = target.transform.localRotation.eulerAngles.z;
		tween.elapsed = 0;
	}

	void Update() {
		if (args == null) return;
		elapsed += Time.deltaTime;
		float done = Math.Min(elapsed / Convert.ToSingle(args["time"]), 1), eased = done;
		if ((string)args["easetype"] == "easeOutCirc") eased = (float)Math.Sqrt(1 - (done - 1) * (done - 1));
		Quaternion q = transform.localRotation;
		q.eulerAngles.z = from + (Convert.ToSingle(args["z"]) - from) * eased;
		transform.localRotation = q;
		if (done < 1) return;
		string oncomplete = (string)args["oncomplete"];
		args = null;
		if (oncomplete != null) gameObject.SendMessage(oncomplete);
	}
}
