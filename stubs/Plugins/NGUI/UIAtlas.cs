// Stand-in for NGUI: UIAtlas (holder; no sprite data).
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
	public Texture texture;
}
