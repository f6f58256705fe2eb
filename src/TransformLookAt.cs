/*
 * Turns this object to face target on every physics step.
 */
using UnityEngine;

public class TransformLookAt : MonoBehaviour
{

    public Transform target;

    private void FixedUpdate()
    {
        transform.LookAt(target);
    }

}
