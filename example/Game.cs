// The example host: it plays the engine's part (builds the "menu" and "01" scenes in code, runs
// frames) and the player's (mouse, keys and UI buttons from a command script).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityStandardAssets.ImageEffects;

public static class Game
{
	/// <summary>
	/// UI actions for the "press" command, keyed by name. Each scene's build refills the table, so
	/// only the current scene's buttons answer.
	/// </summary>
	public static Dictionary<string, Action<string>> buttons = new Dictionary<string, Action<string>>();
	/// <summary>
	/// Set by "point": either an object name or two numbers "x z" on the ground. Every frame puts
	/// the mouse there.
	/// </summary>
	static string aim;

	public static void Start()
	{
		Engine.Reset();
		aim = null;
		Engine.AddScene("menu", BuildMenu);
		Engine.AddScene("01", BuildLevel);
		// LoadScene only marks scene 0, "menu", which was added first. The first frame's end
		// builds it and the second runs its Start methods, so scripts begin on a ready scene.
		SceneManager.LoadScene(0);
		Frame();
		Frame();
	}

	/// <summary>
	/// x and z are local to the parent, because the parent is set before the position.
	/// </summary>
	static GameObject Make(string name, float x, float z, Transform parent = null, string tag = "Untagged")
	{
		GameObject go = new GameObject(name);
		go.tag = tag;
		go.transform.parent = parent;
		go.transform.localPosition = new Vector3(x, 0, z);
		return go;
	}

	static AudioClip[] Clips(params string[] names)
	{
		return names.Select(n => new AudioClip { name = n }).ToArray();
	}

	static T Box<T>(GameObject go, float x, float y, float z) where T : BoxCollider, new()
	{
		T box = go.AddComponent<T>();
		box.size = new Vector3(x, y, z);
		// Lifts the box to sit on the object's origin: a height of 2 gives a center at y 1,
		// spanning y 0 to 2.
		box.center = new Vector3(0, y / 2, 0);
		return box;
	}

	static SkinnedMeshRenderer Skin(GameObject go, string material)
	{
		SkinnedMeshRenderer skin = go.AddComponent<SkinnedMeshRenderer>();
		skin.sharedMaterial = new Material { name = material };
		skin.sharedMesh = new Mesh { name = go.name };
		return skin;
	}

	static void Clips(Animation animation, params string[] names)
	{
		// "Shoot" lasts 0.5 s and every other clip 1 s.
		animation.states = names.Select(n => new AnimationState { name = n, length = n == "Shoot" ? 0.5f : 1 }).ToList();
	}

	static ControlManager MainCamera(bool control)
	{
		GameObject cam = Make("Main Camera", 0, -6);
		// Overrides Make's spot with the world pose: 10 up, 6 back, pitched 60 degrees down.
		cam.transform.position = new Vector3(0, 10, -6);
		cam.transform.rotation = Quaternion.Euler(60, 0, 0);
		cam.AddComponent<Camera>();
		cam.AddComponent<AudioSource>();
		Make("OutlineCamera", 0, 0, cam.transform).AddComponent<Camera>().enabled = false;
		ControlManager cm = cam.AddComponent<ControlManager>();
		cm.control = control;
		cm.sounds = Clips("select", "move", "cancel", "shot", "death", "reset", "fire", "shapeshift", "explosion");
		return cm;
	}

	static Text Label(string name, Transform parent, string text, bool active)
	{
		GameObject go = Make(name, 0, 0, parent);
		go.SetActive(active);
		Text label = go.AddComponent<Text>();
		label.text = text;
		return label;
	}

	static void Buttons(ControlManager cm, Transform canvas)
	{
		// Clearing drops the previous scene's buttons, whose closures hold that scene's removed
		// objects.
		buttons.Clear();
		Text music = Label("MusicButton", canvas, "♪", true);
		buttons["music"] = arg => cm.Music(music);
		// A missing or non-numeric argument throws here, and Press catches and logs it.
		buttons["quality"] = arg => cm.SetQuality(int.Parse(arg));
	}

	static void BuildMenu()
	{
		ControlManager cm = MainCamera(false);
		cm.allPlayers.Add(Make("Logo", 0, 6));
		GameObject music = Make("_Music", 0, 0);
		AudioSource source = music.AddComponent<AudioSource>();
		source.clip = new AudioClip { name = "theme" };
		music.AddComponent<MusicScript>().source = source;
		GameObject canvas = Make("Canvas", 0, 0);
		Buttons(cm, canvas.transform);
		Door play = Make("PlayButton", 0, 0, canvas.transform).AddComponent<Door>();
		play.sceneCam = cm.transform;
		play.sounds = Clips("click");
		buttons["play"] = arg => play.DoScene();
	}

	static GameObject AddPlayer(string name, int type, float x, float z, Color color, string material)
	{
		GameObject p = Make(name, x, z, null, "Player");
		CapsuleCollider body = p.AddComponent<CapsuleCollider>();
		body.radius = 0.4f;
		body.center = Vector3.up;
		p.AddComponent<NavMeshAgent>();
		CharacterMovement cm = p.AddComponent<CharacterMovement>();
		cm.type = type;
		cm.myColor = color;
		GameObject model = Make("Male01", 0, 0, p.transform);
		Clips(model.AddComponent<Animation>(), "Walk", "Idle", "Idle2", "Shoot", "Death");
		Skin(Make("H_Male", 0, 0, model.transform), material);
		Make("Smoke", 0, 0, Make("metarig", 0, 0, model.transform).transform).AddComponent<ParticleSystem>();
		// Find fetches the metarig made on the line above, so it gets a ParticleSystem of its own
		// besides the one on Smoke.
		model.transform.Find("metarig").gameObject.AddComponent<ParticleSystem>();
		Make("Blood", 0, 0, Make("Particles", 0, 0, p.transform).transform).AddComponent<ParticleSystem>();
		p.transform.Find("Particles").gameObject.AddComponent<ParticleSystem>();
		return p;
	}

	static Guard AddGuard(string name, float x, float z, float yaw, string material, int layers, Texture[] textures)
	{
		GameObject g = Make(name, x, z, null, "Guard");
		g.transform.eulerAngles = new Vector3(0, yaw, 0);
		g.AddComponent<CapsuleCollider>().center = Vector3.up;
		g.AddComponent<NavMeshAgent>().speed = 2;
		Guard guard = g.AddComponent<Guard>();
		guard.lm = layers;
		guard.textures = textures;
		GameObject model = Make("Guard01", 0, 0, g.transform);
		Clips(model.AddComponent<Animation>(), "Walk", "Idle", "Idle1", "Idle2", "Shoot", "Death");
		Skin(Make("H_Male", 0, 0, model.transform), material);
		Make("Flash", 0, 0, Make("metarig", 0, 0, model.transform).transform).AddComponent<ParticleSystem>();
		model.transform.Find("metarig").gameObject.AddComponent<ParticleSystem>();
		Make("Blood", 0, 0, g.transform).AddComponent<ParticleSystem>();
		return guard;
	}

	static SetEnabled Trigger(string name, float x, float z, ControlManager cm)
	{
		GameObject zone = Make(name, x, z);
		zone.layer = 2;
		Box<BoxCollider>(zone, 2, 2, 2).isTrigger = true;
		SetEnabled trigger = zone.AddComponent<SetEnabled>();
		trigger.sceneCam = cm.transform;
		trigger.sounds = Clips("blip");
		return trigger;
	}

	static void BuildLevel()
	{
		ControlManager cm = MainCamera(true);
		// Every layer but 2, where the Talk, Cell and Exit zones sit. ~(1 << 2) is ~4 = -5, with
		// all bits set except bit 2.
		int layers = ~(1 << 2);
		cm.lm = layers;
		cm.clickOnlyList = true;
		cm.gameObject.AddComponent<ColorCorrectionCurves>().enabled = false;
		// Prefab takes these out of the scene, so they appear only through copies.
		cm.cursor = Engine.Prefab(Make("Cursor", 0, 0));
		cm.propObj = Engine.Prefab(Make("PropCopy", 0, 0));
		Skin(cm.propObj, "prop");
		cm.marker = Make("Marker", 0, 0).transform;
		cm.marker.gameObject.SetActive(false);
		Make("EventSystem", 0, 0).AddComponent<EventSystem>();
		// 40 wide and 80 deep, centred at z 20 so it covers z -20 to 60, and lowered so its top is
		// at y 0.
		Box<BoxCollider>(Make("Ground", 0, 20), 40, 1, 80).center = new Vector3(0, -0.5f, 0);
		Box<BoxCollider>(Make("Wall", -5, 11), 6, 3, 0.5f);

		cm.allPlayers.Add(AddPlayer("Hider", 1, -2, 0, new Color(0, 0.8f, 0, 1), "male01a"));
		cm.allPlayers.Add(AddPlayer("Mimic", 2, 0, 0, new Color(0, 0.4f, 1, 1), "male01b"));
		cm.allPlayers.Add(AddPlayer("Shooter", 3, 2, 0, new Color(1, 0.2f, 0, 1), "male01c"));
		GameObject prisoner = AddPlayer("Prisoner", 1, 9, 1, new Color(1, 0.8f, 0, 1), "male01d");
		// Starts hidden; the Cell trigger below is handed it in objs.
		prisoner.SetActive(false);

		GameObject crate = Make("Crate", -4, 2, null, "Prop");
		Box<BoxCollider>(crate, 1, 2, 1);
		Skin(crate, "crate");

		Texture[] timer = { new Texture { name = "timer bar" }, new Texture { name = "timer frame" } };
		Guard patrol = AddGuard("Patrol", -6, 18, 180, "male02a", layers, timer);
		patrol.chase = true;
		patrol.nodes = new[] { Make("NavPoint1", -9, 16), Make("NavPoint2", -3, 20), Make("NavPoint3", -6, 24) };
		AddGuard("Sentry", 6, 12, 0, "male02b", layers, timer).turn = true;

		GameObject barrel = Make("Barrel", 4, 11, null, "Guard");
		Explode explode = barrel.AddComponent<Explode>();
		explode.control = cm;
		explode.lm = layers;
		barrel.AddComponent<SphereCollider>().radius = 3;
		// The radius-3 sphere starts off, leaving only the 1 x 1.5 x 1 box active.
		barrel.GetComponent<SphereCollider>().enabled = false;
		Box<MeshCollider>(barrel, 1, 1.5f, 1);
		Skin(barrel, "barrel");
		Make("Explosion", 0, 0, barrel.transform).AddComponent<ParticleSystem>();

		GameObject exit = Make("Exit", 8, 28);
		exit.layer = 2;
		Box<BoxCollider>(exit, 6, 2, 2).isTrigger = true;
		Door door = exit.AddComponent<Door>();
		door.sceneCam = cm.transform;
		door.scene = "menu";
		door.obj = Make("ExitLight", 8, 30);
		door.obj.SetActive(false);
		door.switchObjTo = true;
		door.sounds = Clips("door open", "door close");

		SetEnabled talk = Trigger("Talk", -2, 5, cm);
		talk.messages = new[] { "0Guards patrol ahead.", "1Stay out of their sight.", "2Or go in disguise." };
		talk.secString = 2;
		SetEnabled cell = Trigger("Cell", 8, 3, cm);
		cell.objs = new[] { prisoner };
		cell.switchPlayerIndex = 0;

		GameObject canvas = Make("Canvas", 0, 0);
		GameObject panel = Make("Panel", 0, 0, canvas.transform);
		for (int i = 0; i < 3; i++)
		{
			// Three hidden, empty labels, 0_Dialouge to 2_Dialouge.
			Label(i + "_Dialouge", panel.transform, "", false);
		}
		Buttons(cm, canvas.transform);
		// Find gives null for a name that is not active in the scene.
		buttons["select"] = arg => cm.SelectChar(GameObject.Find(arg));
	}

	public static void Frame()
	{
		// An object name that is found wins; otherwise two words are read as ground x and z.
		GameObject target = aim == null ? null : GameObject.Find(aim);
		string[] ground = aim == null ? new string[0] : aim.Split(' ');
		GameObject cam = GameObject.Find("Main Camera");
		if (cam != null && (target != null || ground.Length == 2))
		{
			// An object is aimed at one unit above its origin, and a ground point at y 0.
			Vector3 point = target != null ? target.transform.position + Vector3.up : new Vector3(Number(ground[0]), 0, Number(ground[1]));
			// Set before Engine.Frame so this frame's scripts read the new mouse position.
			Input.mousePosition = cam.GetComponent<Camera>().WorldToScreenPoint(point);
		}
		Engine.Frame();
	}

	static float Number(string text)
	{
		// Invariant culture, so "1.5" reads the same in any locale.
		return float.Parse(text, CultureInfo.InvariantCulture);
	}

	/// <summary>
	/// Holds the axis for one frame and releases it for one, so each click takes two frames (0.04 s
	/// at the default step).
	/// </summary>
	static void Hold(string axis, float value)
	{
		Input.axes[axis] = value;
		Frame();
		Input.axes[axis] = 0;
		Frame();
	}

	public static void Run(string line)
	{
		// Text after '#' is a comment. The first word is the command and the rest is one argument.
		string[] words = line.Split('#')[0].Trim().Split(new[] { ' ' }, 2);
		string arg = words.Length > 1 ? words[1].Trim() : null;
		switch (words[0])
		{
			case "":
				return;
			case "point":
				aim = arg;
				break;
			case "click":
				Hold("Fire1", 1);
				break;
			case "rightclick":
				// A right click is Fire1 at -1.
				Hold("Fire1", -1);
				break;
			case "key":
				Hold("Reset", 1);
				break;
			case "wait":
				// Runs one frame per step. The 1e-4 margin keeps float drift from adding a frame,
				// so "wait 1" is 50 frames at 0.02 s.
				for (float t = 0; t < Number(arg) - 1e-4f; t += Engine.step)
				{
					Frame();
				}
				break;
			case "press":
				Press(arg.Split(new[] { ' ' }, 2));
				break;
			case "look":
				Look();
				break;
			default:
				Engine.Log("unknown command: " + line);
				break;
		}
	}

	static void Press(string[] button)
	{
		if (!buttons.ContainsKey(button[0]))
		{
			Engine.Log("no button \"" + button[0] + "\" here");
			return;
		}
		// Marks the pointer as over UI for the action and for the click after it, and that click
		// still happens when the action throws.
		EventSystem.pointerOverUI = true;
		try
		{
			buttons[button[0]](button.Length > 1 ? button[1] : null);
		}
		catch (Exception e)
		{
			Engine.Log("error: " + e.Message);
		}
		Hold("Fire1", 1);
		EventSystem.pointerOverUI = false;
	}

	static void Look()
	{
		// Top-level active objects only; Shows walks their children.
		foreach (GameObject go in Engine.objects.Where(g => g.activeInHierarchy && g.transform.parent == null))
		{
			string tag = go.tag == "Untagged" ? "" : " [" + go.tag + "]";
			Console.WriteLine("  " + go.name + tag + " " + go.transform.position + Shows(go.transform, ""));
		}
	}

	// What an object and its active children show: material, outline, clip, particles, text.
	static string Shows(Transform t, string path)
	{
		List<string> shows = new List<string>();
		foreach (Component c in t.gameObject.components)
		{
			Renderer r = c as Renderer;
			Color outline;
			if (r is LineRenderer)
			{
				shows.Add(((LineRenderer)r).points.Length > 0 ? "path line" : null);
			}
			else if (r != null)
			{
				shows.Add((r.enabled ? "" : "hidden ") + r.sharedMaterial.name);
				shows.Add(r.sharedMaterial.colors.TryGetValue("_OutlineColor", out outline) ? "outline " + outline : null);
			}
			shows.Add(c is Animation ? "clip " + ((Animation)c).current : null);
			shows.Add(c is ParticleSystem && ((ParticleSystem)c).emitted > 0 ? ((ParticleSystem)c).emitted + " particles" : null);
			shows.Add(c is Text ? "text \"" + ((Text)c).text + "\"" : null);
			shows.Add(c is ColorCorrectionCurves && ((Behaviour)c).enabled ? "colour correction on" : null);
		}
		// Each component adds one entry per kind, null where that kind does not apply; the nulls
		// are dropped here.
		shows.RemoveAll(s => s == null);
		// The path arrives with a trailing slash: "Male01/H_Male/" prints as " Male01/H_Male:
		// male01a;", and the root prints with no prefix.
		string line = shows.Count == 0 ? "" : " " + path.TrimEnd('/') + (path == "" ? "" : ": ") + string.Join(", ", shows) + ";";
		// Checking activeSelf is enough, because the walk starts at an active root and goes only
		// through active children.
		foreach (Transform child in t.children.Where(c => c.gameObject.activeSelf))
		{
			line += Shows(child, path + child.name + "/");
		}
		return line;
	}
}
