// Stand-in for the Amazing Wireframe Generator plugin: a marker component (there is no renderer to draw wireframes with).
using UnityEngine;

public class TheAmazingWireframeGenerator : MonoBehaviour
{
}
