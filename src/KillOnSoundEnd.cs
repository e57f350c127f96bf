using UnityEngine;

public class KillOnSoundEnd : MonoBehaviour {

	// Use this for initialization
	void Start () {
	    // Without an AudioSource only this component is removed and the object remains. Otherwise
	    // the object is destroyed on the first frame its clip is not playing, which includes a
	    // clip that never started.
	    if(!audio) {
            Destroy(this);
        }
	}
	
	// Update is called once per frame
	void Update () {
        if (!audio.isPlaying) {
            GameObject.Destroy(gameObject);
        }
	}
}
