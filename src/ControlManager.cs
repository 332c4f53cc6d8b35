/*
 * Sits on the main camera and turns mouse input into play. A left click on a "Player" selects it,
 * and a click on untagged ground sends the selected character to the marker. Clicks on props or
 * guards within maxDist and line of sight trigger a disguise or a shot, depending on the
 * character's type. Hover raycasts move a cursor object and set "_OutlineColor" on one tracked
 * hovered transform at a time. The camera follows the selected Player, or the midpoint of
 * allPlayers. CharacterMovement, Door and Explode use its source and sounds, call Kill, and clear
 * control to end input.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityStandardAssets.ImageEffects;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

public class ControlManager : MonoBehaviour 
{
	public AudioClip[] sounds;
	[System.NonSerialized]
	public AudioSource source;
	/// <summary>
	/// Start adds the single "Player"-tagged object when the list is empty. The camera uses only
	/// the first and last entries. With clickOnlyList set, only listed objects can be selected or
	/// hover-highlighted.
	/// </summary>
	public List<GameObject> allPlayers = new List<GameObject>();
	public LayerMask lm;
	public bool constraintX = true;
	/// <summary>
	/// Shapeshift with shift true sets this to null, so a disguised character must be clicked again
	/// before it can act.
	/// </summary>
	Transform selected;
	Transform hovered;
	/// <summary>
	/// Holds the prop copy parented to a type-1 character, while originalMat keeps the body
	/// material saved during a type-2 disguise. Because each is a single field, only one disguise
	/// of each kind is tracked at a time.
	/// </summary>
	Transform prop;
	Material originalMat;
	public GameObject propObj;
	public GameObject cursor;
	public Transform marker;
	GameObject cursorObj;
	public bool control = true;
	public bool clickOnlyList;
	/// <summary>
	/// Set while Fire1 is held after a handled click. Selection, deselection, abilities and the
	/// move sound then run once per press, while move orders repeat on every frame of the hold.
	/// </summary>
	bool mouseDown;

	void Start () 
	{
		source = GetComponent<AudioSource> ();
		// With control false, no cursor instance is created, and Update skips all input handling.
		if (control) 
		{
			cursorObj = Instantiate (cursor, Vector3.zero, Quaternion.identity) as GameObject;
			cursorObj.SetActive(false);

			if (allPlayers.Count == 0) 
			{
				allPlayers.Add(GameObject.FindGameObjectWithTag("Player"));
			}
		}
	}

	void Update () 
	{
		// Reloads the current scene unless it is "menu". Time scale is reset first so slow motion
		// from a death does not carry over. In scene "01" the "_Music" object is destroyed before
		// the reload.
		if (Input.GetAxisRaw ("Reset") == 1) 
		{
			if (SceneManager.GetActiveScene().name != "menu")
			{
				Time.timeScale = 1f;
				source.PlayOneShot (sounds[5]);
				if (SceneManager.GetActiveScene().name == "01")
				{
					Destroy (GameObject.Find ("_Music"));
				}
				SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
			}
		}

		if (selected != null && selected.tag == "Player") 
		{
			float useX = selected.position.x;
			if (constraintX)
			{
				useX = 0;
			}
			// The camera approaches a point 6 units behind the selected Player with lerp factor
			// deltaTime × 2. At 60 fps that is about 3% of the gap per frame. The midpoint case
			// below uses half that rate.
			transform.position = Vector3.Lerp (transform.position, 
				new Vector3 (useX, transform.position.y, selected.position.z - 6), Time.deltaTime * 2);
		} 
		else 
		{
			Vector3 midpoint = Vector3.Lerp(allPlayers[0].transform.position, allPlayers[allPlayers.Count - 1].transform.position, 0.5f);
			if (constraintX)
			{
				midpoint.x = 0;
			}
			transform.position = Vector3.Lerp (transform.position, 
				new Vector3 (midpoint.x, transform.position.y, midpoint.z - 6), Time.deltaTime);
		}

		if (control) 
		{
			RaycastHit hit;
			Ray ray = GetComponent<Camera> ().ScreenPointToRay (Input.mousePosition);
			// The click branch needs a hit on layer mask lm within 100 units and the pointer not
			// over a UI element. Otherwise the frame falls through to hover handling.
			if (Input.GetAxisRaw ("Fire1") == 1 && Physics.Raycast (ray.origin, ray.direction, out hit, 100.0f, lm) && !FindObjectOfType<EventSystem>().IsPointerOverGameObject()) 
			{
				// A move order needs an untagged hit that is not the selected character, and it is
				// refused while the character is shooting. It runs every frame the button is held,
				// so dragging keeps moving the marker.
				if (selected != null && selected.tag == "Player" && hit.transform.tag == "Untagged" && hit.transform != selected && !selected.GetComponent<CharacterMovement> ().shooting) 
				{
					if (!mouseDown)
					{
						source.PlayOneShot (sounds[1]);
					}
					selected.GetComponent<CharacterMovement> ().target = marker;
					selected.GetComponent<CharacterMovement> ().canMove = true;
					cursorObj.SetActive (false);
					marker.position = hit.point;
					marker.gameObject.SetActive (true);
					// A type-1 character whose "H_Male" body is inactive is wearing a prop. Moving
					// drops the prop through Shapeshift with shift false.
					if (!selected.Find ("Male01/H_Male").gameObject.activeSelf && selected.GetComponent<CharacterMovement> ().type == 1) 
					{
						Shapeshift (false, hit.transform, selected.GetComponent<CharacterMovement>().type);
					}
				} 
				else if (!mouseDown && selected != null && hit.transform == selected) 
				{
					Select (false, hit.transform);
				} 
				else if (!mouseDown && selected == null && hit.transform.tag == "Player") 
				{
					if (!clickOnlyList || allPlayers.Contains(hit.transform.gameObject)) 
					{
						Select (true, hit.transform);
						hovered = null;
					}
				}

				// Abilities fire only on the first frame of a press, only on another object, and
				// never while the character is shooting.
				if (!mouseDown && selected != null && hit.transform != selected && !selected.GetComponent<CharacterMovement>().shooting) 
				{
					float hitDist = Vector3.Distance (selected.position, hit.transform.position);
					CharacterMovement cm = selected.GetComponent<CharacterMovement> ();
					
					// The "Guar" prefix matches both "Guard" and "GuardDown" tags, so type 2 can
					// copy standing or downed guards. "Prop" targets need type 1.
					if ((hitDist < cm.maxDist
						&& hit.transform.tag == "Prop" && cm.type == 1)
						|| (hitDist < cm.maxDist
						&& hit.transform.tag.Substring (0, 4) == "Guar" && cm.type == 2))
					{
						RaycastHit sightHit;
						// Line of sight is a ray from 1 unit above the character toward the
						// target's origin. The target must be the first thing hit; otherwise the
						// clip at sounds[2] plays instead.
						if (Physics.Raycast (selected.position + Vector3.up, hit.transform.position - selected.position, out sightHit) && sightHit.transform == hit.transform)
						{
							// A standing guard whose "H_Male" shared material name starts with
							// "male02b" cannot be copied; a "GuardDown" one can.
							if (cm.type != 2 || hit.transform.Find ("Guard01/H_Male").GetComponent<Renderer> ().sharedMaterial.name.Substring (0, 7) != "male02b"
								|| hit.transform.tag == "GuardDown") 
							{
								Shapeshift (true, hit.transform, cm.type);
							}
						} 
						else 
						{
							source.PlayOneShot (sounds[2]);
						}
					} 
					else if (hitDist < cm.maxDist
						&& hit.transform.tag == "Guard" && cm.type == 3)
					{
						RaycastHit sightHit;
						if (Physics.Raycast (selected.position + Vector3.up, hit.transform.position - selected.position, out sightHit) && sightHit.transform == hit.transform)
						{
							ShootGuard (hit.transform, selected);
						} 
						else 
						{
							source.PlayOneShot (sounds[2]);
						}
					}
				}				
				mouseDown = true;
			} 
			else if (Physics.Raycast (ray.origin, ray.direction, out hit, 100.0f, lm) && !FindObjectOfType<EventSystem>().IsPointerOverGameObject())
			{
				if (selected != null) 
				{
					CharacterMovement cm = selected.GetComponent<CharacterMovement> ();
					cursorObj.SetActive (true);
					
					if (hit.transform.tag == "Player" || hit.transform.tag == "Guard" || hit.transform.tag == "GuardDown") 
					{
						cursorObj.SetActive (false);
					}

					if (hit.transform.tag == "Prop" && cm.type == 1) 
					{
						cursorObj.SetActive (false);
					}
					else if (selected.tag == "Player" && cm.target == null)
					{
						cm.target = cursorObj.transform;
						cm.canMove = false;
					}
					
					float hitDist = Vector3.Distance (selected.position, hit.transform.position);
					if (hitDist < cm.maxDist) 
					{
						if (hit.transform.tag == "Prop" && cm.type == 1 && hit.transform != hovered) 
						{
							HoverColor (true, hit.transform, new Color(0, 0.6f, 0, 1f));
						} 
						else if (hovered != null 
							&& (hit.transform.tag != "Prop" && cm.type == 1))
						{
							HoverColor (false, hit.transform, new Color(0, 0.6f, 0, 1f));
						}
						
						// These conditions mirror the click rules, so only objects that a click
						// would act on get the green outline.
						if ((hit.transform.tag == "Guard" 
							|| (hit.transform.tag.Substring (0, 4) == "Guar" && cm.type == 2))
							&& cm.type >= 2
							&& hit.transform != hovered 
							&& (cm.type == 3 || hit.transform.Find ("Guard01/H_Male").GetComponent<Renderer> ().sharedMaterial.name.Substring (0, 7) != "male02b"
							|| hit.transform.tag == "GuardDown")) 
						{
							HoverColor (true, hit.transform, new Color(0, 0.6f, 0, 1f));
						}
						else if (hovered != null 
							&& hit.transform.tag != "Guard" && hit.transform.tag != "GuardDown" && cm.type >= 2)
						{
							HoverColor (false, hit.transform, new Color(0, 0.6f, 0, 1f));
						}
					} 
					else if (hovered != null)
					{
						HoverColor(false, hit.transform, new Color(0, 0.6f, 0, 1f));
					}
					
					cursorObj.transform.position = hit.point;
				} 
				else 
				{
					if (hit.transform.tag == "Player" && hit.transform != hovered) 
					{
						if (!clickOnlyList || allPlayers.Contains(hit.transform.gameObject)) 
						{
							// The outline is the component average of myColor and white, so red
							// (1,0,0,1) becomes (1,0.5,0.5,1).
							HoverColor (true, hit.transform, CombineColors ( hit.transform.GetComponent<CharacterMovement>().myColor, Color.white));
						}
					} 
					
					if (hovered != null && hit.transform.tag != "Player")
					{
						HoverColor(false, hit.transform, new Color(0, 0, 0.7f, 1f));
					}
					cursorObj.SetActive (false);
				}
			} 
			else 
			{	
				cursorObj.SetActive (false);
			}
			
			if (Input.GetAxisRaw ("Fire1") <= 0) 
			{
				mouseDown = false;
			}
			
			// A Fire1 axis value of -1 deselects the current character.
			if (Input.GetAxisRaw ("Fire1") == -1 && selected != null) 
			{
				Select (false, selected);
			}
		}
	}

	void ShootGuard(Transform item, Transform sel)
	{
		source.PlayOneShot (sounds[6]);
		sel.GetComponent<CharacterMovement> ().Shoot (false, item);
	}

	/// <summary>
	/// Deselects first. An Explode object blows up and emits 30 "Explosion" particles. Any other
	/// item emits 30 blood particles from "Blood" if tagged "Guard", or from "Particles/Blood"
	/// otherwise. The marker is hidden in both cases.
	/// </summary>
	public void Kill(Transform item)
	{
		if (selected != null) 
		{
			Select (false, selected);
		}

		if (item.GetComponent<Explode> () != null) 
		{
			item.GetComponent<Explode>().ExplodeSelf();
			item.Find ("Explosion").GetComponent<ParticleSystem> ().Emit (30);
			marker.gameObject.SetActive(false);
			return;
		}

		string partString = "Particles/Blood";
		if (item.tag == "Guard") 
		{
			partString = "Blood";
		}
		item.Find (partString).GetComponent<ParticleSystem> ().Emit (30);

		marker.gameObject.SetActive (false);
		cursorObj.SetActive (false);
	}

	/// <summary>
	/// Undoes any current disguise of the same type, then, when shift is true, applies a new one
	/// and deselects. Type 1 parents a prop copy to the character and hides its body; type 2 stores
	/// the original material in originalMat to restore later.
	/// </summary>
	void Shapeshift(bool shift, Transform propSel, int type)
	{
		if (prop != null && type == 1) 
		{
			selected.GetComponent<CharacterMovement>().canMove = true;
			if (!shift) 
			{
				selected.Find ("Particles").GetComponent<ParticleSystem> ().Emit (20);
			}
			// The body is restored on the prop's parent, which is the character it was attached
			// to, and that may differ from selected.
			prop.parent.Find ("Male01/H_Male").gameObject.SetActive (true);
			Destroy (prop.gameObject);
			prop = null;
		}

		if (originalMat != null && type == 2) 
		{
			if (!shift) 
			{
				selected.Find ("Particles").GetComponent<ParticleSystem> ().Emit (20);
			}
			selected.Find ("Male01").
				GetComponentInChildren<SkinnedMeshRenderer> ().material = originalMat;
			originalMat = null;
		}

		if (shift) 
		{
			source.PlayOneShot (sounds[7]);
			GameObject newProp = null;
			if (type == 1) 
			{
				newProp = Instantiate (propObj, selected.position, propSel.rotation) as GameObject;
				newProp.GetComponent<SkinnedMeshRenderer> ().sharedMesh = propSel.GetComponent<SkinnedMeshRenderer> ().sharedMesh;
				newProp.transform.parent = selected;
				selected.Find ("Male01").GetComponentInChildren<SkinnedMeshRenderer> ().gameObject.SetActive (false);
			}

			if (type == 2) 
			{
				// The material getter returns this renderer's own instance, so saving and
				// restoring it leaves other characters untouched.
				originalMat = selected.Find ("Male01").GetComponentInChildren<SkinnedMeshRenderer> ().material;
				selected.Find ("Male01").
					GetComponentInChildren<SkinnedMeshRenderer> ().material = propSel.Find ("Guard01").
					GetComponentInChildren<SkinnedMeshRenderer> ().material;
			}

			selected.GetComponent<CharacterMovement>().canMove = false;
			selected.GetComponent<CharacterMovement>().target = null;
			selected.Find("Particles").GetComponent<ParticleSystem>().Emit(20);
			marker.gameObject.SetActive(false);
			if (type == 1) 
			{
				prop = newProp.transform;
			}
			selected = null;
		}

	}

	/// <summary>
	/// Entry point for UI selection. The outline set by HoverColor is replaced by myColor in
	/// Select, and hovered is cleared so hover handling starts fresh.
	/// </summary>
	public void SelectChar(GameObject a)
	{
		if (selected != null) 
		{
			Select (false, selected);
		}
		HoverColor (true, a.transform, new Color(0, 0, 0.7f, 1f));
		Select (true, a.transform);
		hovered = null;
	}

	/// <summary>
	/// Deselecting plays sounds[2], drops the target, undoes a type-2 disguise, blackens the
	/// outline and hides the marker. Leaving a type-2 character therefore always ends its guard
	/// disguise.
	/// </summary>
	void Select(bool sel, Transform hit)
	{
		if (!sel)
		{
			source.PlayOneShot (sounds[2]);
			if (selected.GetComponent<CharacterMovement> () != null) 
			{
				selected.GetComponent<CharacterMovement> ().target = null;
			}
			if (selected.GetComponent<CharacterMovement> ().type == 2) 
			{
				Shapeshift (false, selected, 2);
			}
			selected.GetComponentInChildren<SkinnedMeshRenderer> ().material.SetColor ("_OutlineColor", Color.black);
			selected = null;
			marker.gameObject.SetActive (false);
		} else 
		{
			source.PlayOneShot (sounds[0]);
			selected = hit;
			selected.GetComponentInChildren<SkinnedMeshRenderer> ().material.SetColor ("_OutlineColor", selected.GetComponent<CharacterMovement>().myColor);
		}
	}

	/// <summary>
	/// Highlighting enables the first child camera with the "Silhouette Only" replacement shader
	/// and resets the previous hovered outline to black. Clearing ignores hit and col and only acts
	/// when something is hovered.
	/// </summary>
	void HoverColor(bool sel, Transform hit, Color col)
	{
		if (sel) 
		{
			transform.GetChild(0).GetComponent<Camera>().enabled = true;
			transform.GetChild(0).GetComponent<Camera>().SetReplacementShader(Resources.Load("Silhouette Only") as Shader, string.Empty);
			if (hovered != null) 
			{
				hovered.GetComponentInChildren<SkinnedMeshRenderer> ().material.SetColor ("_OutlineColor", Color.black);
			}
			hovered = hit;
			hovered.GetComponentInChildren<SkinnedMeshRenderer> ().material.SetColor ("_OutlineColor", col);
		} 
		else if (hovered != null) 
		{
			hovered.GetComponentInChildren<SkinnedMeshRenderer> ().material.SetColor ("_OutlineColor", Color.black);
			hovered = null;
		}
	}

	/// <summary>
	/// Text "♫" or "♪" means music is playing, so the music is stopped and the text set to "ø". Any
	/// other text starts the music and shows "♪". Nothing happens without a "_Music" object.
	/// </summary>
	public void Music (Text buttonText)
	{
		if (GameObject.Find ("_Music") != null) 
		{
			bool start = true;
			if (buttonText.text == "♫" || buttonText.text == "♪") 
			{
				start = false;
			}

			if (start)
			{
				GameObject.Find ("_Music").GetComponent<MusicScript> ().PlayMusic ();
				buttonText.text = "♪";
			} 
			else 
			{
				GameObject.Find ("_Music").GetComponent<MusicScript> ().StopMusic ();
				buttonText.text = "ø";
			}
		}
	}

	public void SetQuality (int lvl)
	{
		QualitySettings.SetQualityLevel (lvl, true);
	}

	/// <summary>
	/// Averages all four channels, alpha included.
	/// </summary>
	private static Color CombineColors(params Color[] colors)
	{
		Color color = new Color(0f, 0f, 0f, 0f);
		foreach (Color c in colors)
		{
			color += c;
		}
		return color / colors.Length;
    }
}
