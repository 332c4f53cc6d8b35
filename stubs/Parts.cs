// Stand-in for the game engine's components and assets that src/ calls: renderers and materials,
// sound, animation, particles, the straight-line nav agent, the camera, the immediate-mode GUI
// and UI text. Nothing is drawn or played; what a player would see or hear is printed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Mesh : Object
	{
	}

	public class Shader : Object
	{
	}

	public class Texture : Object
	{
	}

	public class AudioClip : Object
	{
	}

	public class Material : Object
	{
		public Dictionary<string, Color> colors = new Dictionary<string, Color>();

		public void SetColor(string propertyName, Color color)
		{
			colors[propertyName] = color;
		}
	}

	public class Renderer : Component
	{
		public bool enabled = true;
		Material assigned;
		bool own;

		public Material sharedMaterial
		{
			get { return assigned; }
			set
			{
				assigned = value;
				own = false;
			}
		}

		public Material material
		{
			get
			{
				if (!own && assigned != null)
				{
					assigned = new Material { name = assigned.name + " (Instance)", colors = new Dictionary<string, Color>(assigned.colors) };
				}
				own = true;
				return assigned;
			}
			set
			{
				assigned = value;
				own = true;
			}
		}
	}

	public class SkinnedMeshRenderer : Renderer
	{
		public Mesh sharedMesh;
	}

	public class LineRenderer : Renderer
	{
		public Vector3[] points = new Vector3[0];

		public void SetVertexCount(int count)
		{
			Array.Resize(ref points, count);
		}

		public void SetPosition(int index, Vector3 position)
		{
			points[index] = position;
		}
	}

	public class ParticleSystem : Component
	{
		public int emitted;

		public void Emit(int count)
		{
			emitted += count;
		}
	}

	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float pitch = 1;
		/// <summary>
		/// Stays true after Play until Pause; Unity clears it when the clip ends.
		/// </summary>
		public bool isPlaying;

		public void PlayOneShot(AudioClip clip)
		{
			Engine.Log("sound " + clip.name);
		}

		public void Play()
		{
			isPlaying = true;
			Engine.Log("music plays " + clip.name);
		}

		public void Pause()
		{
			isPlaying = false;
			Engine.Log("music paused");
		}
	}

	public class AnimationState
	{
		public string name;
		public float speed = 1;
		public float length = 1;
	}

	public class Animation : Behaviour
	{
		public List<AnimationState> states = new List<AnimationState>();
		public string current;
		float startedAt;

		public AnimationState this[string name]
		{
			get { return states.FirstOrDefault(s => s.name == name); }
		}

		public void Play(string animation)
		{
			current = animation;
			startedAt = Time.time;
		}

		/// <summary>
		/// Switches at once with no blend, and only when another animation is current; Unity fades
		/// between the two over a time span.
		/// </summary>
		public void CrossFade(string animation)
		{
			if (current != animation)
			{
				Play(animation);
			}
		}

		public bool IsPlaying(string name)
		{
			return current == name && Time.time - startedAt < this[name].length;
		}
	}

	public class NavMeshPath
	{
		public Vector3[] corners = new Vector3[0];
	}

	public class NavMeshAgent : Behaviour
	{
		public float speed = 3.5f;
		/// <summary>
		/// Never read here: Tick faces the agent along its way at once, where Unity turns it at
		/// most this many degrees per second.
		/// </summary>
		public float angularSpeed = 120;
		Vector3 moved;
		bool hasDestination;
		Vector3 destination;

		public Vector3 velocity
		{
			get { return enabled ? moved : Vector3.zero; }
		}

		public Vector3 pathEndPosition
		{
			get { return hasDestination ? destination : transform.position; }
		}

		public NavMeshPath path
		{
			get { return new NavMeshPath { corners = hasDestination ? new[] { transform.position, destination } : new Vector3[0] }; }
		}

		public bool SetDestination(Vector3 target)
		{
			destination = new Vector3(target.x, transform.position.y, target.z);
			hasDestination = true;
			return true;
		}

		internal override void Tick()
		{
			Vector3 way = pathEndPosition - transform.position;
			float move = Math.Min(speed * Time.deltaTime, way.magnitude);
			moved = Time.deltaTime > 0 ? way.normalized * move / Time.deltaTime : Vector3.zero;
			if (move > 0)
			{
				transform.position += way.normalized * move;
				transform.rotation = Quaternion.LookRotation(way);
			}
		}
	}

	public class Camera : Behaviour
	{
		public float fieldOfView = 60;
		public Shader replacementShader;

		float Scale
		{
			get { return (float)Math.Tan(fieldOfView * Math.PI / 360); }
		}

		public Ray ScreenPointToRay(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = new Vector3((2 * position.x / Screen.width - 1) * aspect * Scale, (2 * position.y / Screen.height - 1) * Scale, 1);
			return new Ray(transform.position, transform.rotation * local);
		}

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			float aspect = (float)Screen.width / Screen.height;
			Vector3 local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
			return new Vector3((local.x / local.z / (aspect * Scale) + 1) * Screen.width / 2, (local.y / local.z / Scale + 1) * Screen.height / 2, local.z);
		}

		/// <summary>
		/// The tag is ignored here; Unity uses it to choose which shaders are replaced.
		/// </summary>
		public void SetReplacementShader(Shader shader, string replacementTag)
		{
			replacementShader = shader;
		}
	}

	public enum TextAnchor
	{
		MiddleCenter
	}

	public class GUIStyle
	{
		public TextAnchor alignment;
	}

	public class GUISkin
	{
		public GUIStyle label = new GUIStyle();
	}

	public static class GUI
	{
		public static GUISkin skin = new GUISkin();

		static void Draw(string shows)
		{
			string who = Engine.drawing.name + "#";
			Engine.drawn[who + Engine.drawn.Keys.Count(k => k.StartsWith(who))] = shows;
		}

		public static void Label(Rect position, string text)
		{
			Draw(text);
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Draw(image.name);
		}
	}
}

namespace UnityEngine.UI
{
	public class Text : Behaviour
	{
		public string text = "";
	}
}

namespace UnityEngine.EventSystems
{
	public class EventSystem : Behaviour
	{
		public static bool pointerOverUI;

		/// <summary>
		/// Returns a static flag set from outside, where Unity checks what lies under the pointer.
		/// </summary>
		public bool IsPointerOverGameObject()
		{
			return pointerOverUI;
		}
	}
}

namespace UnityStandardAssets.ImageEffects
{
	public class ColorCorrectionCurves : UnityEngine.Behaviour
	{
	}
}
