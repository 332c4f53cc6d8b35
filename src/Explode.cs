/*
 * An explosive prop. ControlManager.Kill calls ExplodeSelf, which plays a sound, hides the mesh
 * and its collider, enables the sphere collider and sets a flag. On the next Update the sphere
 * overlap on lm kills each "Guard" tagged object, calling Death when one is present, and each
 * "Player", through Shoot with true. Then the collider and flag are cleared, so each call to
 * ExplodeSelf triggers one blast.
 */
using UnityEngine;

public class Explode : MonoBehaviour 
{
	public ControlManager control;
	SphereCollider col;
	bool explode;
	public LayerMask lm;
	
	void Start () 
	{
		col = GetComponent<SphereCollider> ();
	}
	
	void Update () 
	{
		if (explode) 
		{
			// The blast reuses the sphere collider's radius value as the overlap radius.
			Collider[] hits = Physics.OverlapSphere(transform.position, col.radius, lm.value);
			if (hits.Length > 0) 
			{
				foreach(Collider c in hits)
				{
					if (c.transform.tag == "Guard" && c.transform != transform)
					{
						print (c.transform + " " + transform);
						control.Kill(c.transform);
						if (c.transform.GetComponent<Guard>() != null)
						{
							c.transform.GetComponent<Guard>().Death();
						}
					}
					if (c.transform.tag  == "Player")
					{
						control.Kill(c.transform);
						// Shoot with true starts the Player's death, slow motion and input lock.
						c.transform.GetComponent<CharacterMovement>().Shoot(true, transform);
					}
				}
			}


			col.enabled = false;
			explode = false;
		}
	}

	public void ExplodeSelf()
	{
		control.source.PlayOneShot (control.sounds[8]);
		col.enabled = true;
		GetComponent<SkinnedMeshRenderer> ().enabled = false;
		GetComponent<MeshCollider> ().enabled = false;
		explode = true;
	}
}
