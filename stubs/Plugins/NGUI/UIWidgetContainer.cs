// Stand-in for NGUI: UIWidgetContainer (base of interactive containers).
using UnityEngine;

public abstract class UIWidgetContainer : MonoBehaviour
{
}
