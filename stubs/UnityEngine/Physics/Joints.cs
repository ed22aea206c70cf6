// Stand-in for Unity's 3D and 2D joints and their settings structs/enums: values kept, no simulation.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked, Limited, Free }
    public enum RotationDriveMode { XYAndZ, Slerp }
    public enum JointProjectionMode { None, PositionAndRotation, PositionOnly }

    public struct JointDrive
    {
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
    }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        /// <summary>
        /// breakForce and breakTorque are only stored, so no joint ever breaks in this stub,
        /// whereas Unity breaks it once they are exceeded.
        /// </summary>
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
    }

    public class FixedJoint : Joint { }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public RotationDriveMode rotationDriveMode { get; set; }
        public JointProjectionMode projectionMode { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
        public Vector3 targetPosition { get; set; }
        public Vector3 targetAngularVelocity { get; set; }
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public bool configuredInWorldSpace { get; set; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        /// <summary>
        /// With autoConfigureDistance on, distance still keeps its set value here; Unity measures
        /// it from the bodies' positions.
        /// </summary>
        public float distance { get; set; } = 1f;
        public float frequency { get; set; } = 1f;
        public bool autoConfigureDistance { get; set; } = true;
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool autoConfigureDistance { get; set; } = true;
    }

    public sealed class HingeJoint2D : AnchoredJoint2D { }

}
