// Stand-in for Cinemachine 2: virtual cameras, brain, pipeline components, impulse and confiner kept as set.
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

        public void InvalidatePathCache()
        {
        }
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
