/*
 * Moves a cloud right along its local X axis each frame at the speed given to StartFloating, and
 * destroys it once its local x passes the end position. currentXPos only mirrors that x.
 */
using UnityEngine;

public class CloudScript : MonoBehaviour
{
    [SerializeField]private float _speed;
    [SerializeField] private float _endPosX;
    [SerializeField] private float currentXPos;

    public void StartFloating(float speed, float endPosX)
    {
        _speed = speed;
        _endPosX = endPosX;
    }

    void Update()
    {
        transform.Translate(Vector3.right * (Time.deltaTime * _speed));
        currentXPos = transform.localPosition.x;
        if(transform.localPosition.x > _endPosX)
        {
            Destroy(gameObject);
        }
    }
}
