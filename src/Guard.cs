/*
 * Drives an enemy guard as a three-state machine held in the string lvl: empty means idle turning
 * or patrolling between nodes, "2" means a player is seen and is being chased and shot at, and "1"
 * means sight was lost, so the guard waits and then walks back to its start pose. Update runs
 * every frame and calls CheckView about every 0.3 seconds to pick the nearest visible player and
 * switch state. Update then sets agent speed, rotation and animation for the current state. The
 * state branches and OnGUI share shootTimer, and Death halts every branch by setting dead.
 */
using UnityEngine;

public class Guard : MonoBehaviour
{
    /// <summary>
    /// Set by CheckView to the nearest seen player, and read only in the "2" branch of Update.
    /// </summary>
    private Transform target;

    /// <summary>
    /// Gates the agent each frame: false sets its speed to 0, and true restores baseSpeed.
    /// </summary>
    [System.NonSerialized]public bool canMove = true;
    public bool chase;
    public bool turn;
    private float turnTimer;
    private bool dead;

    private string lvl = string.Empty;
    private float shootTimer;
    public float range = 8;
    public LayerMask lm;
    public GameObject[] nodes;
    private float tick;
    private float baseSpeed;
    private NavMeshAgent agent;
    public float turnTime = 3.5f;
    public float shootTime = 2;
    private GameObject[] players;
    private Vector3 startPos;
    private Quaternion startRot;
    /// <summary>
    /// Start rotation in Euler angles; a turning guard alternates between this and the same angles
    /// plus 180 degrees around Y.
    /// </summary>
    private Vector3 targetAngles;
    private float turnNum;
    public Texture[] textures;

    void Start()
    {
        agent = this.GetComponent<NavMeshAgent>();
        baseSpeed = agent.speed;

        // Players are collected once here, so CheckView only ever considers objects tagged Player
        // at Start.
        players = GameObject.FindGameObjectsWithTag("Player");
        startPos = transform.position;
        startRot = transform.rotation;
        targetAngles = transform.eulerAngles;
    }

    void Update()
    {
        tick += Time.deltaTime;
        // View checks are throttled: at 60 frames per second tick passes 0.3 about every 19
        // frames.
        if (tick > 0.3f && !dead)
        {
            // Search at intervals and check if within view
            CheckView();
            tick = 0;
        }

        Transform guardObj = null;
        if (transform.Find("Guard01") != null)
            guardObj = transform.Find("Guard01");

        // Walk plays at normal rate at 3.5 units per second and at half rate at 1.75.
        guardObj.GetComponent<Animation>()["Walk"].speed = GetComponent<NavMeshAgent>().velocity.magnitude / 3.5f;

        // Change between animations of idle and walk
        if (GetComponent<NavMeshAgent>().velocity.magnitude / 3.5f > 0.1f && !dead)
        {
            guardObj.GetComponent<Animation>().CrossFade("Walk");
        }
        else if (!guardObj.GetComponent<Animation>().IsPlaying("Shoot") && !dead)
        {
            // Each state has its own idle clip: "Idle", "Idle1" or "Idle2".
            guardObj.GetComponent<Animation>().CrossFade("Idle" + lvl);
        }

        if (!canMove || dead)
        {
            agent.speed = 0;
        }
        else
        {
            agent.speed = baseSpeed;
        }

        if (lvl == "2" && !dead)
        {
            // Handle ranged mechanic with Rico
            float dist = Vector3.Distance(transform.position, target.position);

            // Stopping below 5 units and resuming above 6 leaves a gap where canMove keeps its
            // last value; a guard stopped at 4.8 stays put at 5.5. Time toward a shot builds only
            // while stopped or not chasing.
            if (dist < 5 || !chase)
            {
                shootTimer += Time.deltaTime;
                canMove = false;
            }
            else if (dist > 6 && chase)
            {
                canMove = true;
            }

            // With the default shootTime of 2, the target is shot after 2 seconds of standing
            // time, and the timer then restarts.
            if (shootTimer >= shootTime)
            {
                guardObj.GetComponent<Animation>().CrossFade("Shoot");
                shootTimer = 0;
                target.GetComponent<CharacterMovement>().Shoot(true, transform);

                guardObj.Find("metarig").GetComponentInChildren<ParticleSystem>().Emit(1);
                guardObj.Find("metarig").GetComponentInChildren<ParticleSystem>().transform.GetChild(0).GetComponent<ParticleSystem>().Emit(5);
            }

            // Go after and rotate towards chase target
            agent.SetDestination(target.position);

            Vector3 targetDirection = target.position - transform.position;
            // The turn is capped at angularSpeed times deltaTime per frame, and is applied by hand
            // only while standing still.
            float singleStep = agent.angularSpeed * Time.deltaTime;

            Vector3 newDirection = Vector3.RotateTowards(transform.forward, targetDirection, singleStep, 0);
            if (!canMove) transform.rotation = Quaternion.LookRotation(newDirection);
        }
        else if (lvl == string.Empty && !dead)
        {
            // Handle idle (looking in a direction) mechanic
            shootTimer = 0;
            turnTimer += Time.deltaTime;

            if (turn)
            {
                if (turnTimer >= turnTime)
                {
                    // Every turnTime seconds turnNum flips between 0 and 180, so the guard faces
                    // back and forth.
                    if (turnNum == 0)
                    {
                        turnNum = 180;
                    }
                    else
                    {
                        turnNum = 0;
                    }
                    turnTimer = 0;
                }

                Vector3 newRot = targetAngles + turnNum * Vector3.up;
                // Example: a start yaw of 270 plus 180 gives 450, which wraps to 90.
                if (newRot.y > 360)
                    newRot.y -= 360;

                transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, newRot, Time.deltaTime * 2);
            }

            // When the agent is within 1 unit of its path end, it gets a random node, which may be
            // the one it just reached.
            if (nodes.Length > 0)
            {
                // Handle roaming between Nav Points
                canMove = true;
                float dist = Vector3.Distance(transform.position, agent.pathEndPosition);

                if (dist <= 1)
                    agent.SetDestination(nodes[Random.Range(0, nodes.Length)].transform.position);
            }
        }

        // shootTimer doubles here as a wait timer: the guard stands for shootTime times 2 seconds,
        // 4 by default, before heading to startPos.
        if (lvl == "1" && !dead)
        {
            // Handle giving up mechanic
            shootTimer += Time.deltaTime;

            canMove = false;

            if (shootTimer >= shootTime * 2)
            {
                agent.SetDestination(startPos);
                canMove = true;
            }

            float dist = Vector3.Distance(transform.position, startPos);
            // On arrival the guard snaps to its start rotation and returns to the empty state.
            if (dist <= 0.1f)
            {
                canMove = false;
                transform.rotation = startRot;
                lvl = string.Empty;
                shootTimer = 0;
            }
        }
    }

    void OnGUI()
    {
        // The countdown bar is drawn only in state "2" and while ControlManager.control is true.
        if (lvl == "2" && !dead && GameObject.Find("Main Camera").GetComponent<ControlManager>().control)
        {
            // Handle shoot timer display
            Camera cam = GameObject.Find("Main Camera").GetComponent<Camera>();
            Vector3 pos = cam.WorldToScreenPoint(transform.position);

            // Screen y is flipped because WorldToScreenPoint counts from the bottom and GUI from
            // the top. The fill is 60 pixels times the remaining fraction: with shootTimer at 0.5
            // of 2 it is 45 pixels, and the label reads 1.5.
            GUI.DrawTexture(new Rect(pos.x - 32, Screen.height - pos.y - 6, 64, 12), textures[1]);
            GUI.DrawTexture(new Rect(pos.x - 30, Screen.height - pos.y - 4, ((shootTime - shootTimer) / shootTime) * 60, 8), textures[0]);
            GUI.Label(new Rect(pos.x - 30, (Screen.height - pos.y) + 1, 60, 20), string.Empty + Mathf.Round(10 * (shootTime - shootTimer)) / 10);
        }
    }

    void CheckView()
    {
        Transform curTarget = null;
        float minDist = 30;

        foreach (GameObject p in players)
        {
            Vector3 dirToPlayer = p.transform.position - transform.position;
            float angle = Vector3.Angle(dirToPlayer, transform.forward);

            // Only players within 60 degrees of forward, a 120-degree cone, are ray-tested.
            if (angle < 60)
            {
                // If within angle
                Ray r = new Ray(transform.position + Vector3.up, dirToPlayer);
                RaycastHit hit;

                if (Physics.Raycast(r, out hit, range, lm))
                {
                    // If hit player within range
                    if (hit.transform.gameObject == p && hit.transform.tag == p.tag &&
                        hit.transform.Find("Male01/H_Male").gameObject.activeSelf &&
                        hit.transform.Find("Male01/H_Male").GetComponent<SkinnedMeshRenderer>().material.name[5] != '2' &&
                        Vector3.Distance(p.transform.position, transform.position) < minDist)
                    {
                        minDist = Vector3.Distance(transform.position, p.transform.position);
                        curTarget = p.transform;
                    }
                }
            }
        }

        if (curTarget != null)
        {
            // Only entering state "2" resets shootTimer and plays sound 6, so repeated sightings
            // keep the countdown running.
            if (lvl != "2")
            {
                shootTimer = 0;
                ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();
                cm.source.PlayOneShot(cm.sounds[6]);
            }
            lvl = "2";
            target = curTarget;
        }
        else
        {
            // Losing sight moves "2" to "1", keeps the empty state empty, and leaves "1" and its
            // target untouched.
            if (lvl != "1")
            {
                if (lvl == "2")
                {
                    lvl = "1";
                }

                target = null;
            }
        }
    }

    public void Death()
    {
        ControlManager cm = GameObject.Find("Main Camera").GetComponent<ControlManager>();

        // The sound and Death clip play only on the first call; later calls repeat only the
        // collider and tag changes.
        if (!dead)
        {
            cm.source.PlayOneShot(cm.sounds[4]);
            transform.Find("Guard01").GetComponent<Animation>().Play("Death");
        }

        GetComponent<CapsuleCollider>().isTrigger = true;
        tag = "GuardDown";

        dead = true;
    }
}
