// Stand-in for the Puppet2D plugin: a sorting-layer marker component.
using UnityEngine;

public class Puppet2D_SortingLayer : MonoBehaviour
{
}
