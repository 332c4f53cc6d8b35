/*
 * Plays the example game through its own text commands and then checks the engine's objects and
 * log. Play wraps Game.Run for a list of commands, searches Engine.lines for printed events, and
 * moves or reads scene objects by path. Each test begins with Game.Start, most of them through
 * Play.Level, and then alternates commands with assertions. Tests run one at a time because the
 * Engine they drive keeps its state in static fields.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Drives the example's scenes as a player would: the example's own commands, then checks.
static class Play
{
	/// <summary>
	/// These are the same two commands that MusicPausesResumesAndOutlivesTheMenu follows with a
	/// check that scene "01" is active.
	/// </summary>
	public static void Level()
	{
		Game.Start();
		Do("press play", "wait 1.2");
	}

	public static void Do(params string[] commands)
	{
		foreach (string command in commands)
		{
			Game.Run(command);
		}
	}

	public static bool Heard(string what)
	{
		// Engine.Log writes "[time] message", so Heard("sound fire") matches "[0.36] sound fire"
		// but not "[0.36] sound fire2". Every line still kept in Engine.lines counts, including an
		// earlier event from the same test.
		return Engine.lines.Any(l => l.EndsWith("] " + what));
	}

	public static GameObject Put(string name, float x, float z)
	{
		// The name must exist, or Find gives null and the next line throws.
		GameObject go = GameObject.Find(name);
		// Sets the world position with y 0; for a child object the Transform setter turns it into
		// a local position.
		go.transform.position = new Vector3(x, 0, z);
		return go;
	}

	public static Material Skin(string path)
	{
		// Reads sharedMaterial, because the material getter would make the renderer copy its
		// material on first use.
		return GameObject.Find(path).GetComponent<Renderer>().sharedMaterial;
	}

	public static Color Outline(string path)
	{
		// Throws KeyNotFoundException if _OutlineColor was never set on that material.
		return Skin(path).colors["_OutlineColor"];
	}
}

public class JobTests
{
	[Fact]
	public void HoverSelectsAndDeselects()
	{
		Play.Level();
		Play.Do("point Hider", "wait 0.1");
		// Colours compare exactly, field by field, so these must be the very floats the game set.
		Assert.Equal(new Color(0.5f, 0.9f, 0.5f, 1), Play.Outline("Hider/Male01/H_Male"));
		Play.Do("click");
		Assert.True(Play.Heard("sound select"));
		Assert.Equal(new Color(0, 0.8f, 0, 1), Play.Outline("Hider/Male01/H_Male"));
		Play.Do("point 0 5", "rightclick");
		Assert.True(Play.Heard("sound cancel"));
		Assert.Equal(Color.black, Play.Outline("Hider/Male01/H_Male"));
		Play.Do("point Hider", "click", "click", "point 0 5", "click");
		Assert.False(Play.Heard("sound move"));
		Play.Do("press select Mimic");
		Assert.Equal(new Color(0, 0.4f, 1, 1), Play.Outline("Mimic/Male01/H_Male"));
	}

	[Fact]
	public void MoveOrderWalksThereAndCameraFollows()
	{
		Play.Level();
		Play.Do("press select Hider", "point -2 8", "wait 0.2");
		Assert.NotEmpty(GameObject.Find("Hider").GetComponent<LineRenderer>().points);
		// Instantiate names each copy after the original plus "(Clone)", so this finds the
		// cursor's copy.
		Assert.NotNull(GameObject.Find("Cursor(Clone)"));
		// Pointing alone must leave the hider at z 0.
		Assert.Equal(0, GameObject.Find("Hider").transform.position.z);
		Play.Do("click", "wait 0.5");
		Assert.True(Play.Heard("sound move"));
		Assert.Equal("Walk", GameObject.Find("Hider/Male01").GetComponent<Animation>().current);
		Play.Do("wait 3");
		float left = Vector3.Distance(GameObject.Find("Hider").transform.position, new Vector3(-2, 0, 8));
		Assert.InRange(left, 0, 1);
		Assert.Equal(0, GameObject.Find("Main Camera").transform.position.x);
		Assert.InRange(GameObject.Find("Main Camera").transform.position.z, -2, 1.5f);
	}

	[Fact]
	public void PropDisguiseTakenAndDroppedByAMove()
	{
		Play.Level();
		BoxCollider low = GameObject.Find("Crate").GetComponent<BoxCollider>();
		// A box 1.2 high centred at 0.6 spans y 0 to 1.2 from the crate's origin.
		low.size = new Vector3(1, 1.2f, 1);
		low.center = new Vector3(0, 0.6f, 0);
		Play.Do("press select Hider", "point Crate", "click");
		Assert.True(Play.Heard("sound shapeshift"));
		Assert.False(GameObject.Find("Hider").transform.Find("Male01/H_Male").gameObject.activeSelf);
		// Engine.Copy clones components member by member, so the copy's renderer refers to the
		// same Mesh object as the crate's.
		Assert.Same(GameObject.Find("Crate").GetComponent<SkinnedMeshRenderer>().sharedMesh, GameObject.Find("Hider/PropCopy(Clone)").GetComponent<SkinnedMeshRenderer>().sharedMesh);
		Play.Do("point Hider", "click", "point -2 4", "click", "wait 0.1");
		Assert.True(GameObject.Find("Hider").transform.Find("Male01/H_Male").gameObject.activeSelf);
		Assert.Null(GameObject.Find("Hider/PropCopy(Clone)"));
	}

	[Fact]
	public void GuardDisguiseTakenAndDroppedOnDeselect()
	{
		Play.Level();
		Transform patrol = GameObject.Find("Patrol").transform;
		// Places the mimic 3 units along x from the patrol guard.
		Play.Put("Mimic", patrol.position.x + 3, patrol.position.z);
		Play.Do("press select Mimic", "point Patrol", "click");
		// StartsWith allows for the " (Instance)" suffix that Renderer.material adds when it
		// copies a material, as in "male02a (Instance)".
		Assert.StartsWith("male02a", Play.Skin("Mimic/Male01/H_Male").name);
		Play.Do("point Mimic", "click", "click");
		Assert.StartsWith("male01b", Play.Skin("Mimic/Male01/H_Male").name);
	}

	[Fact]
	public void ShotGuardDiesAfterTheDelay()
	{
		Play.Level();
		GameObject shooter = Play.Put("Shooter", 6, 9);
		Play.Do("press select Shooter", "point Sentry", "click", "wait 1.3");
		Assert.True(Play.Heard("sound fire"));
		Assert.Equal("Guard", GameObject.Find("Sentry").tag);
		// A forward z above 0.99 means the shooter faces +z to within about 8 degrees, since acos
		// 0.99 is about 8.1 degrees.
		Assert.True(shooter.transform.forward.z > 0.99f);
		Play.Do("wait 0.3");
		GameObject sentry = GameObject.Find("Sentry");
		Assert.Equal("GuardDown", sentry.tag);
		Assert.True(sentry.GetComponent<CapsuleCollider>().isTrigger);
		Assert.Equal("Death", sentry.transform.Find("Guard01").GetComponent<Animation>().current);
		// Emit adds up its counts, so 30 is the total of every Emit call on Blood.
		Assert.Equal(30, sentry.transform.Find("Blood").GetComponent<ParticleSystem>().emitted);
		Assert.True(Play.Heard("sound death") && Play.Heard("sound shot"));
		Assert.Equal(1, shooter.transform.Find("Male01/metarig").GetComponent<ParticleSystem>().emitted);
	}

	[Fact]
	public void ShotExplosiveBlastsGuardsInItsRadius()
	{
		Play.Level();
		Play.Put("Shooter", 0.4f, 11);
		Play.Put("Hider", 4, 13);
		Play.Do("press select Shooter", "point Barrel", "click", "wait 1.6");
		GameObject barrel = GameObject.Find("Barrel");
		Assert.True(Play.Heard("sound explosion"));
		Assert.False(barrel.GetComponent<SkinnedMeshRenderer>().enabled);
		Assert.False(barrel.GetComponent<MeshCollider>().enabled);
		Assert.Equal(30, barrel.transform.Find("Explosion").GetComponent<ParticleSystem>().emitted);
		Assert.Equal("GuardDown", GameObject.Find("Sentry").tag);
		Assert.Equal("Guard", GameObject.Find("Patrol").tag);
		Assert.Equal("Death", GameObject.Find("Hider/Male01").GetComponent<Animation>().current);
		Assert.Equal("Idle2", GameObject.Find("Shooter/Male01").GetComponent<Animation>().current);
	}

	[Fact]
	public void GuardSpotsCountsDownAndShoots()
	{
		Play.Level();
		Play.Put("Shooter", 6, 16);
		Play.Do("wait 0.4");
		// Engine.Show logs an OnGUI label under the drawing object's name with its '#' index cut
		// off: the key "Sentry#0" prints as Sentry shows "2".
		Assert.True(Play.Heard("sound fire") && Play.Heard("Sentry shows \"2\""));
		Play.Do("wait 2");
		// An exact float match, so the game must set timeScale to 0.3f.
		Assert.Equal(0.3f, Time.timeScale);
		Assert.True(Play.Heard("sound shot") && Play.Heard("sound death"));
		Assert.Equal("Death", GameObject.Find("Shooter/Male01").GetComponent<Animation>().current);
		Assert.False(GameObject.Find("Main Camera").GetComponent<ControlManager>().control);
		Assert.True(GameObject.Find("Main Camera").GetComponent<ColorCorrectionCurves>().enabled);
		Assert.True(Play.Heard("Shooter shows \"Press 'R' to restart\""));
	}

	[Fact]
	public void RestartReloadsTheLevelWithoutItsMusic()
	{
		Play.Level();
		Play.Put("Shooter", 6, 16);
		Play.Do("wait 2.5", "key R");
		Assert.True(Play.Heard("sound reset"));
		Assert.Equal(1, Time.timeScale);
		Assert.Null(GameObject.Find("_Music"));
		// Exactly 2 after the reload, not the 6 that Put gave before it.
		Assert.Equal(2, GameObject.Find("Shooter").transform.position.x);
		Assert.Equal("01", SceneManager.GetActiveScene().name);
	}

	[Fact]
	public void ExitDoorLoadsItsSceneOnceAllAreIn()
	{
		Play.Level();
		Play.Put("Hider", 8, 28);
		Play.Put("Mimic", 7, 28);
		Play.Do("wait 1.1");
		Assert.True(GameObject.Find("Main Camera").GetComponent<ControlManager>().control);
		Assert.NotNull(GameObject.Find("ExitLight"));
		Play.Put("Shooter", 9, 28);
		Play.Do("wait 0.1");
		// With the third player at the exit, control switches off.
		Assert.False(GameObject.Find("Main Camera").GetComponent<ControlManager>().control);
		Play.Do("wait 1");
		Assert.Equal("menu", SceneManager.GetActiveScene().name);
		Assert.True(Play.Heard("sound door open"));
	}

	[Fact]
	public void TriggersSwitchObjectsAddPlayersAndShowDialogue()
	{
		Play.Level();
		// Replaces the Cell's messages with one entry; the test later expects its text without the
		// leading 1, in the panel named 1_Dialouge.
		GameObject.Find("Cell").GetComponent<SetEnabled>().messages = new[] { "1Thanks." };
		Play.Put("Mimic", 8, 3);
		Play.Do("wait 1.1");
		GameObject prisoner = GameObject.Find("Prisoner");
		Assert.Contains(prisoner, GameObject.Find("Main Camera").GetComponent<ControlManager>().allPlayers);
		Play.Do("wait 5");
		Assert.Equal("Thanks.", GameObject.Find("Canvas/Panel/1_Dialouge").GetComponent<Text>().text);
		Play.Put("Hider", -2, 5);
		Play.Do("wait 3.1");
		Assert.Equal("Guards patrol ahead.", GameObject.Find("Canvas/Panel/0_Dialouge").GetComponent<Text>().text);
		Play.Do("wait 4");
		Assert.Equal("Or go in disguise.", GameObject.Find("Canvas/Panel/2_Dialouge").GetComponent<Text>().text);
		// The 0 panel is hidden by the time the 2 panel shows its line.
		Assert.False(GameObject.Find("Canvas/Panel/0_Dialouge").activeSelf);
		Play.Do("wait 4");
		Assert.False(GameObject.Find("Canvas/Panel/2_Dialouge").activeSelf);
	}

	[Fact]
	public void MusicPausesResumesAndOutlivesTheMenu()
	{
		Game.Start();
		AudioSource music = GameObject.Find("_Music").GetComponent<AudioSource>();
		Play.Do("press music");
		Assert.False(music.isPlaying);
		// The music button reads "ø" while the music is paused.
		Assert.Equal("ø", GameObject.Find("Canvas/MusicButton").GetComponent<Text>().text);
		Play.Do("press music", "press play", "wait 1.2");
		Assert.True(music.isPlaying);
		Assert.Equal("01", SceneManager.GetActiveScene().name);
		// The same AudioSource is found after the scene change; EndFrame removes only root objects
		// without the keep flag that DontDestroyOnLoad sets.
		Assert.Same(music, GameObject.Find("_Music").GetComponent<AudioSource>());
	}

	[Fact]
	public void QualityButtonSetsTheLevel()
	{
		Game.Start();
		Play.Do("press quality 2");
		// SetQualityLevel stores the index in QualitySettings.level.
		Assert.Equal(2, QualitySettings.level);
	}
}
