/*
 * A trigger volume that counts qualifying Player colliders and, after a delay, toggles an object
 * or loads a scene. A collider qualifies when its tag equals targetTag; for Players, type must
 * match targetType and the "Male01" material name must match targetMat, when either is set. When
 * the count reaches the number of Player objects found in Start and switchToScene is set, input on
 * ControlManager is turned off and the scene loads. obj is set to switchObjTo on entry, and to the
 * opposite on exit when release is true.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.SceneManagement;

public class Door : MonoBehaviour 
{
	public float delay = 1f;
	public bool release = true;
	public Transform sceneCam;
	ControlManager cm;
	public string targetTag = "Player";
	public string targetType = "";
	public Material targetMat;
	public bool switchToScene = true;
	public string scene = "01";
	/// <summary>
	/// Decremented only when release is true, so without release each qualifying entry counts
	/// permanently.
	/// </summary>
	int inside = 0;
	public GameObject obj;
	public bool switchObjTo;
	public float objDelayMult = 1f;
	GameObject[] players;
	public AudioClip[] sounds;

	void Start () 
	{
		cm = sceneCam.GetComponent<ControlManager> ();
		players = GameObject.FindGameObjectsWithTag ("Player");
	}

	void OnTriggerEnter (Collider other)
	{
		if (other.tag == targetTag) 
		{
			if (targetType != "" && other.tag == "Player") 
			{
				// targetType is compared to the int type as a string, so "2" matches type 2. An
				// empty value disables the check.
				if (targetType !=
					"" + other.GetComponent<CharacterMovement> ().type)
					return;
			}

			if (targetMat != null && other.tag == "Player") 
			{
				// A prefix match accepts the " (Instance)" suffix Unity adds to instanced material
				// names.
				if (!other.transform.Find ("Male01").GetComponentInChildren<Renderer> ().material.name.StartsWith (targetMat.name, System.StringComparison.Ordinal)) 
				{
					return;
				}
			}
		
			if (other.tag == "Player") 
			{
				inside++;
				// With three Player objects, the third qualifying entry loads the scene. A player
				// who leaves and re-enters counts again.
				if (inside >= players.Length && switchToScene) 
				{
					StartCoroutine (DoAction ("Scene", true, 0, 1));
					cm.control = false;
				}
			}

			if (obj != null) 
			{
				StartCoroutine (DoAction ("Obj", switchObjTo, 0, objDelayMult));
			}
		}
	}

	void OnTriggerExit (Collider other)
	{
		if (release) 
		{
			if (other.tag == targetTag) 
			{
				if (targetType != "" && other.tag == "Player") 
				{
					if (targetType !=
						"" + other.GetComponent<CharacterMovement> ().type)
						return;
				}

				if (targetMat != null && other.tag == "Player") 
				{
					if (!other.transform.Find ("Male01").GetComponentInChildren<Renderer> ().material.name.StartsWith (targetMat.name, System.StringComparison.Ordinal)) 
					{
						return;
					}
				}

				if (other.tag == "Player") 
				{
					inside--;
				}

				if (obj != null) 
				{
					StartCoroutine (DoAction ("Obj", !switchObjTo, 1, objDelayMult));
				}
			}
		}
	}

	/// <summary>
	/// Plays sounds[soundIndex] when any sounds exist, waits delay × mult scaled seconds, then
	/// acts. Entry uses index 0 and exit index 1, so exits with sounds need two clips.
	/// </summary>
	IEnumerator DoAction(string act, bool active, int soundIndex, float mult)
	{
		if (sounds.Length > 0) 
		{
			cm.source.PlayOneShot (sounds [soundIndex]);
		}
		yield return new WaitForSeconds (delay * mult);
		if (act == "Obj") 
		{
			obj.SetActive (active);
		}
		if (act == "Scene") 
		{
			SceneManager.LoadScene (scene);
		}
	}

	/// <summary>
	/// Loads the scene with the same sound and delay, but leaves control unchanged.
	/// </summary>
	public void DoScene()
	{
		StartCoroutine (DoAction ("Scene", true, 0, 1));
	}
}
