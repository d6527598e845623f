/*
 * Mirrors the left arm with opposite signs: the hinge motor spins at 400 when the claw is closed
 * and -400 when open.
 */
using UnityEngine;

public class ClawRightScript : MonoBehaviour {

	ClawHorizontalScript clawScript;

	// Use this for initialization
	void Start() {
		clawScript = GameObject.Find("Sphere").GetComponent<ClawHorizontalScript>();
	}
	
	// Update is called once per frame
	void Update () {
		if(clawScript.isClawClosed)
		{
			JointMotor2D motor;
			motor = new JointMotor2D();
			motor.motorSpeed = 400.0f;
			motor.maxMotorTorque = 8000.0f;
			transform.GetComponent<HingeJoint2D>().motor = motor;
			transform.GetComponent<HingeJoint2D>().useMotor = true;
		}
		else
		{
			JointMotor2D motor;
			motor = new JointMotor2D();
			motor.motorSpeed = -400.0f;
			motor.maxMotorTorque = 8000.0f;
			transform.GetComponent<HingeJoint2D>().motor = motor;
			transform.GetComponent<HingeJoint2D>().useMotor = true;
		}
	}
}
