// Stand-in for Cinemachine 2: the brain puts the camera where the live virtual camera is (following its target, inside its
// confiner); pipeline components and impulse kept as set.
using UnityEngine;

namespace Cinemachine
{
    public interface ICinemachineCamera
    {
        int Priority { get; set; }
        Transform Follow { get; set; }
        Transform LookAt { get; set; }
        GameObject VirtualCameraGameObject { get; }
    }

    public struct LensSettings
    {
        public float OrthographicSize;
    }

    public class NoiseSettings : ScriptableObject
    {
    }

    public class CinemachineVirtualCameraBase : MonoBehaviour, ICinemachineCamera
    {
        static int activations;
        internal int activationStamp;

        [SerializeField] private int m_Priority = 10;
        [SerializeField] private Transform m_Follow, m_LookAt;

        public int Priority { get => m_Priority; set => m_Priority = value; }
        public Transform Follow { get => m_Follow; set => m_Follow = value; }
        public Transform LookAt { get => m_LookAt; set => m_LookAt = value; }
        public GameObject VirtualCameraGameObject => this == null ? null : gameObject;

        // The most recently enabled camera wins among equal priorities.
        protected virtual void OnEnable() => activationStamp = ++activations;
    }

    public class CinemachineVirtualCamera : CinemachineVirtualCameraBase
    {
        public LensSettings m_Lens = new LensSettings { OrthographicSize = 5f };

        // Moves to keep the Follow target at the centre (plus the body's offset, x and y), then inside the confiner's shape.
        internal void UpdatePosition()
        {
            Vector3 p = transform.position;
            if (Follow != null)
            {
                CinemachineFramingTransposer framing = GetComponent<CinemachineFramingTransposer>();
                CinemachineTransposer transposer = GetComponent<CinemachineTransposer>();
                Vector3 offset = framing != null ? framing.m_TrackedObjectOffset : transposer != null ? transposer.m_FollowOffset : Vector3.zero;
                p = new Vector3(Follow.position.x + offset.x, Follow.position.y + offset.y, p.z);
            }
            CinemachineConfiner confiner = GetComponent<CinemachineConfiner>();
            if (confiner != null && confiner.enabled && confiner.m_BoundingShape2D != null)
                p = confiner.Confine(p, m_Lens.OrthographicSize * Screen.width / Screen.height, m_Lens.OrthographicSize);
            transform.position = p;
        }

        public T GetCinemachineComponent<T>() where T : CinemachineComponentBase => GetComponent<T>();

        public T AddCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            DestroyCinemachineComponent<T>();
            return gameObject.AddComponent<T>();
        }

        public void DestroyCinemachineComponent<T>() where T : CinemachineComponentBase
        {
            T c = GetComponent<T>();
            if (c != null) DestroyImmediate(c);
        }
    }

    public class CinemachineBrain : MonoBehaviour
    {
        public enum UpdateMethod { FixedUpdate, LateUpdate, SmartUpdate, ManualUpdate }
        public enum BrainUpdateMethod { FixedUpdate, LateUpdate }

        public UpdateMethod m_UpdateMethod = UpdateMethod.SmartUpdate;
        public BrainUpdateMethod m_BlendUpdateMethod = BrainUpdateMethod.LateUpdate;

        // The enabled virtual camera of highest priority.
        public ICinemachineCamera ActiveVirtualCamera
        {
            get
            {
                CinemachineVirtualCameraBase best = null;
                foreach (CinemachineVirtualCameraBase c in FindObjectsOfType<CinemachineVirtualCameraBase>())
                {
                    if (c == null || !c.isActiveAndEnabled) continue;
                    if (best == null || c.Priority > best.Priority || c.Priority == best.Priority && c.activationStamp > best.activationStamp) best = c;
                }
                return best;
            }
        }

        // After every Update, the camera takes the live virtual camera's place and lens.
        void LateUpdate()
        {
            if (!(ActiveVirtualCamera is CinemachineVirtualCamera live)) return;
            live.UpdatePosition();
            transform.position = live.transform.position;
            Camera cam = GetComponent<Camera>();
            if (cam != null) cam.orthographicSize = live.m_Lens.OrthographicSize;
        }
    }

    public class CinemachineComponentBase : MonoBehaviour
    {
    }

    public class CinemachineTransposer : CinemachineComponentBase
    {
        public Vector3 m_FollowOffset = new Vector3(0f, 0f, -10f);
    }

    public class CinemachineFramingTransposer : CinemachineComponentBase
    {
        public Vector3 m_TrackedObjectOffset;
    }

    public class CinemachineBasicMultiChannelPerlin : CinemachineComponentBase
    {
        public NoiseSettings m_NoiseProfile;
        public float m_AmplitudeGain = 1f;
        public float m_FrequencyGain = 1f;
    }

    public class CinemachineExtension : MonoBehaviour
    {
    }

    public class CinemachineConfiner : CinemachineExtension
    {
        public Collider2D m_BoundingShape2D;

        // The shape is read afresh each frame, so there is no cached path to drop.
        public void InvalidatePathCache()
        {
        }

        // The view's centre moved so that the view (half width, half height) stays inside the shape's box; centred where it is smaller.
        internal Vector3 Confine(Vector3 p, float halfWidth, float halfHeight)
        {
            Bounds b = m_BoundingShape2D.bounds;
            return new Vector3(Within(p.x, b.min.x + halfWidth, b.max.x - halfWidth), Within(p.y, b.min.y + halfHeight, b.max.y - halfHeight), p.z);
        }

        static float Within(float v, float lo, float hi) => lo > hi ? (lo + hi) / 2 : Mathf.Clamp(v, lo, hi);
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulse(float force = 1f)
        {
        }
    }
}

namespace Cinemachine.PostFX
{
    // Placeholder: src imports this namespace without using a type of it.
    internal static class Placeholder
    {
    }
}
