/*
 * Spins a rigidbody about its local X axis from the arrow keys and feeds the spin rate to a
 * material's motion property.
 */
using UnityEngine;

public class ExampleWheelController : MonoBehaviour
{
	public float acceleration;
    public Renderer motionVectorRenderer;
    Rigidbody m_Rigidbody;

    void Start()
	{
		m_Rigidbody = GetComponent<Rigidbody>();
		m_Rigidbody.maxAngularVelocity = 100f;
	}

    void Update()
	{
		if(Input.GetKey(KeyCode.UpArrow))
			m_Rigidbody.AddRelativeTorque(new Vector3(-1f * acceleration, 0, 0),ForceMode.Acceleration);
		else if(Input.GetKey(KeyCode.DownArrow))
			m_Rigidbody.AddRelativeTorque(new Vector3(1f * acceleration, 0, 0),ForceMode.Acceleration);

		// Scaled by 1/100 and clamped to ±0.25 below, so an X spin of 10 rad/s gives -0.1 and
		// anything past 25 rad/s saturates.
		float spinWheelOnX = -m_Rigidbody.angularVelocity.x/100;

		if (motionVectorRenderer)
		{
			motionVectorRenderer.material.SetFloat(Uniforms._MotionAmount, Mathf.Clamp(spinWheelOnX, -0.25f, 0.25f));
		}
	}

    static class Uniforms
    {
        internal static readonly int _MotionAmount = Shader.PropertyToID("_MotionAmount");
    }
}
