/*
 * Spins two wheel visuals to match how fast the body really moves. On each physics step it derives
 * velocity from the position change, takes the forward local z component and divides it by the
 * left wheel's radius to get a rotation rate for both visuals.
 */
using UnityEngine;

public class OllieDriver : MonoBehaviour {

    public static OllieDriver Instance;

    public WheelCollider wheelLeft;
    public WheelCollider wheelRight;
    public WheelCollider wheelFrontLeft;
    public WheelCollider wheelFrontRight;

    public Transform wheelVisualsLeft;
    public Transform wheelVisualsRight;

    private float steer;
    private float motor;
    private float brake;


    public float rotationRatio = 1;

    public float steer_max = 20;
    public float motor_max = 10;
    public float brake_max = 100;

    private Vector3 lastPosition = Vector3.zero;

   
    void Awake() {
        Instance = this;
    }

    private void FixedUpdate() {
        // On the first step lastPosition is zero, so this velocity covers the whole distance from
        // the origin.
        Vector3 currentVelocity = (this.transform.position - lastPosition) / Time.fixedDeltaTime;
        lastPosition = this.transform.position;

        Vector3 localVelocity = this.transform.worldToLocalMatrix.MultiplyVector(currentVelocity);

        // For example, moving 2 units per second forward with a radius of 0.5 gives 4, which is
        // then scaled by rotationRatio and the frame time.
        float angularVelocity = localVelocity.z / wheelLeft.radius;

        wheelVisualsLeft.Rotate(angularVelocity * rotationRatio * Time.deltaTime, 0, 0);
        wheelVisualsRight.Rotate(angularVelocity * rotationRatio * Time.deltaTime, 0, 0);

        Debug.Log("localVelocity " + localVelocity.z + " angularVelocity " + angularVelocity);
    }
}
