/*
 * Drives one character on a NavMeshAgent. Each frame it steers toward target, drops the target
 * once the path end is within 1 unit, and switches agent speed between zero and the speed captured
 * in Start according to canMove. ControlManager sets target and canMove from mouse input and calls
 * Shoot to order a shot. Shoot is also how Explode kills the character. While shooting, Update
 * turns the character toward the shot item and a coroutine finishes the shot. The walk animation
 * rate follows agent velocity, and the agent's path corners are drawn every frame with a
 * LineRenderer.
 */
using UnityEngine;
using System.Collections;

public class CharacterMovement : MonoBehaviour 
{
	public Transform target;
	/// <summary>
	/// Selects which ability ControlManager allows: 1 disguises as a "Prop", 2 copies a guard's
	/// material, and 3 shoots "Guard" objects.
	/// </summary>
	public int type = 1;
	float baseSpeed;
	public float maxDist = 4f;
	NavMeshAgent agent;
	bool dead;
	[System.NonSerialized]
	public bool shooting;
	Transform shootItem;
	public Color myColor;
	public bool canMove = true;

	void Start () 
	{
		agent = GetComponent<NavMeshAgent> ();
		// Captured once so Update can restore the original speed after canMove has held it at
		// zero.
		baseSpeed = agent.speed;
	}

	void Update () 
	{
		if (target != null)
		{
			agent.SetDestination (target.position);
		}

		// The same 1-unit test against pathEndPosition appears in DrawPath, so the target is
		// dropped and the drawn line cleared under matching conditions.
		if (target != null && Vector3.Distance(transform.position, agent.pathEndPosition) <= 1f)
		{
			target = null;
		}

		if (!canMove)
		{
			agent.speed = 0f;
		}
		else 
		{
			agent.speed = baseSpeed;
		}

		if (shooting && shootItem != null)
		{
			Vector3 targetDir = shootItem.position - transform.position;
			// The turn per frame is the agent's angular speed times deltaTime, so aiming slows
			// down along with Time.timeScale.
			float step = transform.GetComponent<NavMeshAgent> ().angularSpeed * Time.deltaTime;
			Vector3 newDir = Vector3.RotateTowards (transform.forward, targetDir, step, 0.0F);
			transform.rotation = Quaternion.LookRotation (newDir);
		}

		// maleObj stays null if there is no "Male01" child, and the next line would then throw;
		// every character needs that child.
		Transform maleObj = null;
		if (transform.Find ("Male01") != null) 
		{
			maleObj = transform.Find("Male01");
		}

		// The playback rate is velocity divided by 3.5, so 3.5 units/s plays Walk at normal speed.
		// The Walk crossfade below starts above 0.35 units/s (0.1 × 3.5).
		maleObj.GetComponent<Animation> () ["Walk"].speed = 
			GetComponent<NavMeshAgent> ().velocity.magnitude/3.5f;

		if (GetComponent<NavMeshAgent> ().velocity.magnitude/3.5f > 0.1f && !shooting) 
		{
			maleObj.GetComponent<Animation> ().CrossFade ("Walk");
		} 
		else if (!dead && !shooting)
		{
			maleObj.GetComponent<Animation> ().CrossFade ("Idle");
		}

		// Path drawing
		DrawPath();
	}

	/// <summary>
	/// With isShot true, this character dies: slow motion, control lost, agent off. Otherwise it
	/// aims at item and fires after a delay.
	/// </summary>
	public void Shoot(bool isShot, Transform item)
	{
		ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();

		if (isShot) 
		{
			Time.timeScale = 0.3f;
			cm.source.pitch = Time.timeScale;
			cm.source.PlayOneShot (cm.sounds [3]);
			cm.control = false;
			canMove = false;
			GetComponent<NavMeshAgent> ().enabled = false;
			target = null;
			if (!dead) 
			{
				cm.Kill (transform);
				cm.source.PlayOneShot (cm.sounds [4]);
				transform.Find("Male01").GetComponent<Animation>().Play("Death");
			}
			cm.GetComponent<UnityStandardAssets.ImageEffects.ColorCorrectionCurves> ().enabled = true;
			dead = true;
		}
		else if (!dead)
		{
			shootItem = item;
			canMove = false;
			shooting = true;
			transform.Find("Male01").GetComponent<Animation>().CrossFade("Idle2");
			StartCoroutine (ShootGuard (item));
		}
	}

	/// <summary>
	/// Waits 1.5 scaled seconds and stops if this character died meanwhile. Otherwise it kills item
	/// through ControlManager, which explodes an Explode object; any other item gets Guard.Death
	/// and the shoot animation. Then the muzzle particles fire, and shooting clears after the Shoot
	/// clip length. canMove stays false until a later move order sets it.
	/// </summary>
	IEnumerator ShootGuard(Transform item)
	{
		ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();
		yield return new WaitForSeconds (1.5f);
		if (dead)
		{
			yield break;
		}
		cm.Kill (item);
		if (item.GetComponent<Explode>() == null)
		{
			item.GetComponent<Guard>().Death();
			cm.source.PlayOneShot (cm.sounds [3]);
			transform.Find("Male01").GetComponent<Animation>().CrossFade("Shoot");
		}
		transform.Find("Male01/metarig").GetComponentInChildren<ParticleSystem>().Emit(1);
		transform.Find("Male01/metarig").GetComponentInChildren<ParticleSystem>().transform.GetChild(0).GetComponent<ParticleSystem>().Emit(5);
		yield return new WaitForSeconds (transform.Find ("Male01").GetComponent<Animation> () ["Shoot"].length);
		shooting = false;
	}

	void OnGUI()
	{
		if (dead) 
		{
			GUI.skin.label.alignment = TextAnchor.MiddleCenter;
			GUI.Label (new Rect (Screen.width / 2 - 110, 100, 220, 20), "Press 'R' to restart");
		}
	}

	void DrawPath()
	{
		if (agent == null || agent.path == null)
			return;
		
		var line = GetComponent<LineRenderer>();
		if (line == null)
		{
			line = gameObject.AddComponent<LineRenderer>();
		}
		
		NavMeshPath path = agent.path;
		
		// The count is set from the current corners every frame, so no points from an older,
		// longer path remain.
		line.SetVertexCount(path.corners.Length);

		for (int i = 0; i < path.corners.Length; i++)
		{
			line.SetPosition(i, path.corners[i]);
		}
		
		// Stop painting if we don't have a target anymore or it is too close to us!
		if ((!canMove && target == null) ||
			(GetComponent<NavMeshAgent> ().velocity.magnitude/3.5f <= 0
			&& Vector3.Distance(transform.position, agent.pathEndPosition) <= 1f))
		{
			line.SetVertexCount(0);
		}
	}
}
