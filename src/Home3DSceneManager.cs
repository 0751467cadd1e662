/*
 * Exposes the most recently awakened instance and its curves object through a static reference.
 */
using UnityEngine;

public class Home3DSceneManager : MonoBehaviour
{
    public static Home3DSceneManager Instance;

    public GameObject curves;

    void Awake()
    {
        Instance = this;
    }
}
