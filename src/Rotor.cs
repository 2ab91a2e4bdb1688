/*
 * Drives a rotor's hinge motor from the keyboard in each physics step and saves the rotor. Control
 * applies only while the rotor is active, belongs to the current rover's control unit and building
 * mode is off; otherwise the motor is switched off. Once the hinge is gone, the rotor drops its
 * control unit link, and in building mode it removes itself.
 */
using System.Linq;
using UnityEngine;

public class Rotor : BaseRotaryPart
{
    public float Force = 2e4f;
    public const float DefaultSpeed = 200;

    protected override float GetForce()
    {
        return Force;
    }

    private void FixedUpdate()
    {
        if (IsActive)
        {
            if (GameHandler.Instance.CurrentRover != null && ConnectedCU == GameHandler.Instance.CurrentRover.ConnectionUid && !BuildingMode)
            {
                if (IsMotored && Joint != null)
                {
                    Joint.useMotor = true;
                    if (Input.GetKey(GetActionKey(ForwardAction)))
                    {
                        // Forward spins with negative velocity and backward with positive, so at
                        // Speed 200 the targets are -200 and 200; with no key held, the motor
                        // holds at 0.
                        motor.targetVelocity = GetTargetVelocity(-1);
                        Joint.motor = motor;
                        RoverSoundEffects.Instance.PlayMotor();
                    }
                    else if (Input.GetKey(GetActionKey(BackwardAction)))
                    {
                        motor.targetVelocity = GetTargetVelocity(1);
                        Joint.motor = motor;
                        RoverSoundEffects.Instance.PlayMotor();
                    }
                    else
                    {
                        motor.targetVelocity = 0;
                        Joint.motor = motor;
                    }
                }
            }
            else if (Joint != null)
            {
                Joint.useMotor = false;
            }

            // A hinge that has broken or been destroyed compares equal to null here.
            if (Joint == null)
            {
                ConnectedCU = null;
                if (BuildingMode)
                {
                    Destroy(gameObject);
                }
            }
        }
    }

    protected override float GetTargetVelocity(int dir)
    {
        return dir * Speed;
    }

    public override object ToSerializable()
    {
        if (Joint != null)
        {
            // Without a hinge, null is returned instead. Multiplying by the matrix treats the axis
            // as a direction, so Forward is the hinge axis in world space, free of the rotor's
            // position.
            return new SerializableRotor
            {
                Forward = Joint.transform.localToWorldMatrix * Joint.axis,
                Position = transform.position,
                Id = OwnId,
                Actions = actions.Select(a => (int) a).ToArray(),
                Speed = Speed,
                rodJoints = GetComponents<FixedJoint>()
                    .Select(j => new SerializableFixedJoint(OwnId, j.connectedBody.gameObject.GetComponent<BasePart>().OwnId, j.breakForce, j.breakTorque)).ToArray()
            };
        }

        return null;
    }
}
