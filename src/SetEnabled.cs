/*
 * A trigger zone that reacts to a qualifying entry by switching objs on or off after delay,
 * optionally adding one of objs to ControlManager.allPlayers and playing a dialogue sequence.
 * Entries are filtered by tag, by CharacterMovement.type and by material name. With takeAll it
 * counts players inside and acts only once all are in. The set flag stops any further reaction
 * once an action or the cutscene starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class SetEnabled : MonoBehaviour
{
    public Transform sceneCam;
    private ControlManager cm;

    public float delay = 1;
    public string targetTag = "Player";
    public Material targetMat;
    /// <summary>
    /// Counts Player-tagged colliders inside; it is updated only until set becomes true.
    /// </summary>
    private int inside;
    public bool takeAll;

    public string targetType = string.Empty;

    public GameObject[] objs;
    private GameObject[] players;
    public string[] messages;
    public AudioClip[] sounds;

    private bool set;
    public bool switchObjTo = true;

    public int switchPlayerIndex = -1;
    public float secString = 5;

    void Start()
    {
        cm = sceneCam.GetComponent<ControlManager>();
        players = GameObject.FindGameObjectsWithTag("Player");
    }

    void OnTriggerEnter(Collider other)
    {
        // Check if target has been set and final trigger is characters
        if (!set && other.tag == targetTag)
        {
            // type is compared through its string form, so targetType must match it exactly as
            // text.
            if (targetType != string.Empty && other.tag == "Player" && targetType != string.Empty + other.GetComponent<CharacterMovement>().type)
            {
                return;
            }

            // A prefix match lets material names with a suffix added after targetMat's name still
            // match.
            if (targetMat != null && other.tag == "Player" && !other.transform.Find("Male01").GetComponentInChildren<Renderer>().material.name.StartsWith(targetMat.name, System.StringComparison.Ordinal))
            {
                return;
            }

            if (other.tag == "Player")
            {
                // Handle multiple triggers events
                inside++;

                // With three players found at Start, all three must be inside at once.
                if (inside >= players.Length && takeAll)
                {
                    StartCoroutine(DoAction(-1, switchObjTo, 0));
                }
            }

            if (objs.Length > 0 && !takeAll)
            {
                // Handle other events
                StartCoroutine(DoAction(-1, switchObjTo, 0));

                if (switchPlayerIndex != -1)
                {
                    // The player is added at once, not after delay.
                    cm.allPlayers.Add(objs[switchPlayerIndex]);
                }
            }

            if (messages.Length > 0)
            {
                // Handle cutscene events
                StartCoroutine(Cutscene(messages, secString, 1));
                // DoAction sets set before its first wait, so a started action also blocks further
                // entries.
                set = true;
            }
        }
    }

    void OnTriggerExit(Collider other)
    {
        // Handle multiple triggers events
        if (!set && other.tag == targetTag && other.tag == "Player")
        {
            inside--;
        }
    }

    IEnumerator DoAction(int index, bool active, int soundIndex)
    {
        set = true;

        if (sounds.Length > 0)
        {
            // soundIndex picks the sound; all callers pass 0.
            cm.source.PlayOneShot(sounds[soundIndex]);
        }

        yield return new WaitForSeconds(delay);

        if (index == -1)
        {
            foreach (GameObject obj in objs)
            {
                obj.SetActive(active);
            }
        }
        else
        {
            objs[index].SetActive(active);
        }
    }

    IEnumerator Cutscene(string[] msgs, float sec, float firstSec)
    {
        // Show the dialogue lines one after another
        yield return new WaitForSeconds(firstSec);
        string canvasPath = "Canvas/Panel/";

        // Each line waits sec seconds and plays sounds[0], so any zone with messages needs at
        // least one sound.
        for (int i = 0; i <= msgs.Length - 1; i++)
        {
            yield return new WaitForSeconds(sec);
            cm.source.PlayOneShot(sounds[0]);

            GameObject.Find(canvasPath + "0_Dialouge").SetActive(false);
            GameObject.Find(canvasPath + "1_Dialouge").SetActive(false);
            GameObject.Find(canvasPath + "2_Dialouge").SetActive(false);

            // The first character picks the box and the rest is its text: "1Hello" shows "Hello"
            // in 1_Dialouge.
            string boxName = msgs[i].Substring(0, 1) + "_Dialouge";

            Text boxText = GameObject.Find(canvasPath + boxName).GetComponent<Text>();
            boxText.text = msgs[i].Substring(1, msgs[i].Length - 1);
            boxText.gameObject.SetActive(true);
        }

        // The last line stays for twice sec. With a first wait of 1, three lines and a sec of 5,
        // the boxes clear after 1 + 15 + 10 = 26 seconds.
        yield return new WaitForSeconds(sec * 2);
        GameObject.Find(canvasPath + "0_Dialouge").SetActive(false);
        GameObject.Find(canvasPath + "1_Dialouge").SetActive(false);
        GameObject.Find(canvasPath + "2_Dialouge").SetActive(false);
    }
}
