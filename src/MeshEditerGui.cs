/*
 * Empty MonoBehaviour that can be attached to a GameObject but defines no behaviour.
 */
using UnityEngine;

public class MeshEditerGui : MonoBehaviour
{
}
