/*
 * Holds references to a hero's anchor points, such as head, hands, back, base, aura and facial
 * parts, for other code to use.
 */
using UnityEngine;

public class Hero : MonoBehaviour
{
    public Transform headTransform;
    public Transform backTransform;
    public Transform rightHandTransform;
    public Transform leftHandTransform;
    public Transform baseTransform;
    public Transform auraTransform;
    public Transform hairTransform;
    public Transform eyeTransform;
    public Transform noseTransform;
    public Transform mouthTransform;
    public Transform earTransform;
    public Transform beardTransform;
}
