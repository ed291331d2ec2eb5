/*
 * On Awake, publishes the target Transform into the shared transformWriter, and does nothing if
 * either reference is unassigned.
 */
using SmartData.SmartTransform;
using UnityEngine;

public class SetSmartTransform : MonoBehaviour
{
    [SerializeField] private TransformWriter transformWriter;
    [SerializeField] private Transform target;

    private void Awake()
    {
        if (transformWriter == null || target == null)
        {
            
            return;
        }

        transformWriter.value = target;
    }
}
