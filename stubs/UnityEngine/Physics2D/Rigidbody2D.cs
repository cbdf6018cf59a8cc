// Stand-in for Unity's Rigidbody2D: settings kept, MovePosition moves the transform (no dynamics).
namespace UnityEngine
{
    public enum RigidbodyType2D { Dynamic, Kinematic, Static }

    public class Rigidbody2D : Component
    {
        public RigidbodyType2D bodyType;
        public float gravityScale = 1f;
        public bool simulated = true;
        public Vector2 velocity;

        public bool isKinematic
        {
            get => bodyType == RigidbodyType2D.Kinematic;
            set => bodyType = value ? RigidbodyType2D.Kinematic : RigidbodyType2D.Dynamic;
        }

        public Vector2 position
        {
            get => transform.position;
            set => transform.position = new Vector3(value.x, value.y, transform.position.z);
        }

        /// <summary>
        /// Sets the transform at once, while Unity moves the body during the next physics step.
        /// </summary>
        public void MovePosition(Vector2 position) => this.position = position;
    }
}
