// Stand-in for the engine: game objects and components, the frame loop with coroutines, time,
// random numbers, animator, audio and physics queries. No level geometry, no rendering, no sound.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    //the frame loop the host drives; stands in for the engine's player loop
    public static class Engine
    {
        static readonly List<GameObject> objects = new List<GameObject>();
        static readonly List<Coroutine> coroutines = new List<Coroutine>();
        internal static float time;

        //unloads the scene, so a new round starts from nothing
        public static void Clear()
        {
            objects.Clear();
            coroutines.Clear();
        }

        //one frame: Start once, then Update on each behaviour, then coroutines, agents and animators
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            time += deltaTime;
            // Start and Update reach every MonoBehaviour, enabled or not; Unity calls them only on
            // enabled ones.
            foreach (MonoBehaviour behaviour in Components<MonoBehaviour>())
            {
                if (!behaviour.started)
                {
                    behaviour.started = true;
                    Send(behaviour, "Start");
                }
                Send(behaviour, "Update");
            }
            foreach (Coroutine coroutine in coroutines.ToArray())
            {
                coroutine.Resume();
            }
            coroutines.RemoveAll(coroutine => coroutine.done);
            foreach (AI.NavMeshAgent agent in Components<AI.NavMeshAgent>())
            {
                if (agent.enabled)
                {
                    agent.Move(deltaTime);
                }
            }
            foreach (Animator animator in Components<Animator>())
            {
                // Every state counts as one second long here, so normalizedTime rises by one a
                // second at speed 1; in Unity it grows by deltaTime over the clip's length.
                animator.normalizedTime += deltaTime * animator.speed;
            }
        }

        internal static void Add(GameObject gameObject) => objects.Add(gameObject);
        internal static IEnumerable<GameObject> Objects => objects;
        internal static T[] Components<T>() => objects.SelectMany(o => o.components).OfType<T>().ToArray();

        internal static Coroutine Run(IEnumerator routine)
        {
            Coroutine coroutine = new Coroutine(routine);
            coroutines.Add(coroutine);
            coroutine.Resume();
            return coroutine;
        }

        internal static void Stop(IEnumerator routine)
        {
            foreach (Coroutine coroutine in coroutines.Where(c => c.routine == routine))
            {
                coroutine.done = true;
            }
        }

        //engine messages (Awake, Start, Update) are found by name, as the engine does
        internal static void Send(object target, string message)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DoNotWrapExceptions;
            target.GetType().GetMethod(message, flags, null, Type.EmptyTypes, null)?.Invoke(target, flags, null, null, null);
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public static class Random
    {
        static readonly System.Random random = new System.Random();

        public static int Range(int minInclusive, int maxExclusive)
        {
            return random.Next(minInclusive, maxExclusive);
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class GameObject
    {
        public string tag;
        public readonly Transform transform;
        internal readonly List<Component> components = new List<Component>();

        public GameObject()
        {
            transform = new Transform { gameObject = this };
            Engine.Add(this);
        }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        //the engine calls Awake as the component is added
        public Component AddComponent(Type type)
        {
            Component component = (Component)Activator.CreateInstance(type);
            component.gameObject = this;
            components.Add(component);
            // Only Awake is sent; Unity also sends OnEnable to an enabled component.
            Engine.Send(component, "Awake");
            return component;
        }

        public T GetComponent<T>()
        {
            return components.OfType<T>().FirstOrDefault();
        }

        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            // Any tag works and an unknown one gives an empty array; Unity throws for a tag not
            // defined in the project.
            return Engine.Objects.Where(o => o.tag == tag).ToArray();
        }
    }

    public class Component
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;
    }

    //a child keeps its local offset and turn, so it moves and turns with its parent
    public class Transform : Component
    {
        /// <summary>
        /// Setting parent keeps localPosition, so the world position moves with the new parent;
        /// Unity's parent setter keeps the world position.
        /// </summary>
        public Transform parent;
        public Vector3 localPosition;
        public Vector3 localScale = new Vector3(1f, 1f, 1f);
        Quaternion localRotation;

        public Vector3 position
        {
            // localScale is not applied to children's positions, unlike Unity.
            get => parent == null ? localPosition : parent.position + parent.rotation * localPosition;
            set => localPosition = parent == null ? value : Quaternion.Inverse(parent.rotation) * (value - parent.position);
        }

        public Quaternion rotation
        {
            get => parent == null ? localRotation : parent.rotation * localRotation;
            set => localRotation = parent == null ? value : Quaternion.Inverse(parent.rotation) * value;
        }

        public Vector3 eulerAngles => rotation.eulerAngles;
        public Vector3 forward => rotation * Vector3.forward;

        public void LookAt(Vector3 worldPosition)
        {
            rotation = Quaternion.LookRotation(worldPosition - position);
        }
    }

    public class Behaviour : Component
    {
        public bool enabled = true;
    }

    public class MonoBehaviour : Behaviour
    {
        internal bool started;

        //runs to the first yield at once, then on with the frames
        public Coroutine StartCoroutine(IEnumerator routine)
        {
            return Engine.Run(routine);
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine.done = true;
        }

        //stops only coroutines started with this same enumerator
        public void StopCoroutine(IEnumerator routine)
        {
            Engine.Stop(routine);
        }
    }

    public class Coroutine
    {
        internal readonly IEnumerator routine;
        internal bool done;
        float resumeAt;

        internal Coroutine(IEnumerator routine)
        {
            this.routine = routine;
        }

        internal void Resume()
        {
            if (done || Engine.time < resumeAt)
            {
                return;
            }
            // Only WaitForSeconds delays; any other yielded value, a nested IEnumerator or
            // Coroutine included, resumes on the next frame, whereas Unity waits for a nested
            // routine to finish.
            if (!routine.MoveNext())
            {
                done = true;
            }
            else if (routine.Current is WaitForSeconds wait)
            {
                resumeAt = Engine.time + wait.seconds;
            }
        }
    }

    public class WaitForSeconds
    {
        internal readonly float seconds;

        public WaitForSeconds(float seconds)
        {
            this.seconds = seconds;
        }
    }

    public class Camera : Behaviour
    {
    }

    public class Collider : Component
    {
    }

    //the controller is art: the host plays a state by name, and a trigger stays set as no
    //transition takes it
    public class Animator : Behaviour
    {
        public float speed = 1f;
        readonly Dictionary<string, bool> parameters = new Dictionary<string, bool>();
        string state = "";
        internal float normalizedTime;

        public void SetBool(string name, bool value)
        {
            parameters[name] = value;
        }

        public bool GetBool(string name)
        {
            return parameters.TryGetValue(name, out bool value) && value;
        }

        public void SetTrigger(string name)
        {
            parameters[name] = true;
        }

        public void Play(string stateName)
        {
            state = stateName;
            normalizedTime = 0f;
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(state, normalizedTime);
        }
    }

    public struct AnimatorStateInfo
    {
        readonly string name;
        public readonly float normalizedTime;

        internal AnimatorStateInfo(string name, float normalizedTime)
        {
            this.name = name;
            this.normalizedTime = normalizedTime;
        }

        public bool IsName(string name)
        {
            return this.name == name;
        }
    }

    public class AudioClip
    {
        public string name;
    }

    //no sound: a source keeps the clips it is asked to play
    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float volume = 1f;
        public readonly List<AudioClip> played = new List<AudioClip>();

        public void Play()
        {
            played.Add(clip);
        }

        public void PlayOneShot(AudioClip clip)
        {
            played.Add(clip);
        }

        //nothing is sounding, so nothing is cut off
        public void Stop()
        {
        }
    }

    public struct RaycastHit
    {
        public Vector3 point;
        public Vector3 normal;
    }

    //no level geometry: rays, lines and spheres hit nothing; a box finds the colliders inside it
    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = default;
            return false;
        }

        public static bool Linecast(Vector3 start, Vector3 end, int layerMask)
        {
            return false;
        }

        public static bool CheckSphere(Vector3 position, float radius, int layerMask)
        {
            return false;
        }

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation, int layerMask)
        {
            // Each collider is treated as the point of its transform and layerMask is ignored;
            // Unity tests the collider's shape against the box and filters by layer.
            return Engine.Components<Collider>().Where(collider =>
            {
                Vector3 local = Quaternion.Inverse(orientation) * (collider.transform.position - center);
                return Math.Abs(local.x) <= halfExtents.x && Math.Abs(local.y) <= halfExtents.y && Math.Abs(local.z) <= halfExtents.z;
            }).ToArray();
        }
    }
}
