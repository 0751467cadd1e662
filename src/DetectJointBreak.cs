/*
 * On a joint break, logs it and runs connectingRod's DeleteRod coroutine here.
 */
using UnityEngine;

public class DetectJointBreak : MonoBehaviour {
    public ConnectingRod connectingRod;

    void OnJointBreak(float breakForce)
    {
        Debug.Log("joint broken on " + this.name);
        this.StartCoroutine(connectingRod.DeleteRod());
    }
}
