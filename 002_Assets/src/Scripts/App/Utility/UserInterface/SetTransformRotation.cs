/*
 * Holds the object at a fixed world rotation, taken from the inspector Euler angles and applied
 * again after each frame's updates.
 */
using UnityEngine;
public class SetTransformRotation : MonoBehaviour
{
    [SerializeField] private Vector3 m_WorldRotationEuler;
    public Quaternion worldRotation { get; set; }

    private void Awake()
    {
        worldRotation = Quaternion.Euler(m_WorldRotationEuler);
        transform.rotation = worldRotation;
    }
    private void LateUpdate()
    {
        transform.rotation = worldRotation;
    }
}
