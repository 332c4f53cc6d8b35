/*
 * Keeps a single music player across scene loads: a second instance with dontDestroy set destroys
 * itself before playing.
 */
using UnityEngine;

public class MusicScript : MonoBehaviour
{
    public AudioSource source;
    public bool dontDestroy = true;

    void Awake()
    {
        if (dontDestroy && FindObjectsOfType<MusicScript>().Length > 1)
        {
            Destroy(gameObject);
            return;
        }
        if (dontDestroy)
            DontDestroyOnLoad(this.gameObject);
        source.Play();
    }

    void Start()
    {
    }

    void Update()
    {
    }

    public void PlayMusic()
    {
        source.Play();
    }

    public void StopMusic()
    {
        // The clip is paused rather than stopped, so PlayMusic resumes it where it left off.
        source.Pause();
    }
}
