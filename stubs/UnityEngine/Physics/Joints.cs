// Stand-in for Unity's 3D and 2D joints and their settings structs/enums: values kept, no simulation.
namespace UnityEngine
{
    public enum ConfigurableJointMotion { Locked, Limited, Free }
    public enum RotationDriveMode { XYAndZ, Slerp }
    public enum JointProjectionMode { None, PositionAndRotation, PositionOnly }
    public enum JointLimitState2D { Inactive, LowerLimit, UpperLimit, EqualLimits }

    public struct JointDrive
    {
        public float positionSpring { get; set; }
        public float positionDamper { get; set; }
        public float maximumForce { get; set; }
    }

    public struct SoftJointLimit
    {
        public float limit { get; set; }
        public float bounciness { get; set; }
        public float contactDistance { get; set; }
    }

    public struct SoftJointLimitSpring
    {
        public float spring { get; set; }
        public float damper { get; set; }
    }

    public struct JointSpring { public float spring; public float damper; public float targetPosition; }
    public struct JointMotor { public float targetVelocity; public float force; public bool freeSpin; }
    public struct JointLimits { public float min; public float max; public float bounciness; }
    public struct JointMotor2D { public float motorSpeed { get; set; } public float maxMotorTorque { get; set; } }
    public struct JointAngleLimits2D { public float min { get; set; } public float max { get; set; } }

    public class Joint : Component
    {
        public Rigidbody connectedBody { get; set; }
        public Vector3 anchor { get; set; }
        public Vector3 connectedAnchor { get; set; }
        public Vector3 axis { get; set; } = Vector3.right;
        public bool autoConfigureConnectedAnchor { get; set; } = true;
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public bool enableCollision { get; set; }
        public bool enablePreprocessing { get; set; } = true;
        public float massScale { get; set; } = 1f;
        public float connectedMassScale { get; set; } = 1f;
        public Vector3 currentForce => Vector3.zero;
        public Vector3 currentTorque => Vector3.zero;
    }

    public class FixedJoint : Joint { }

    public class HingeJoint : Joint
    {
        public bool useSpring { get; set; }
        public JointSpring spring { get; set; }
        public bool useMotor { get; set; }
        public JointMotor motor { get; set; }
        public bool useLimits { get; set; }
        public JointLimits limits { get; set; }
        public float angle => 0f;
        public float velocity => 0f;
    }

    public class SpringJoint : Joint
    {
        public float spring { get; set; } = 10f;
        public float damper { get; set; } = 0.2f;
        public float minDistance { get; set; }
        public float maxDistance { get; set; }
        public float tolerance { get; set; } = 0.025f;
    }

    public class ConfigurableJoint : Joint
    {
        public ConfigurableJointMotion xMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion yMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion zMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularXMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularYMotion { get; set; } = ConfigurableJointMotion.Free;
        public ConfigurableJointMotion angularZMotion { get; set; } = ConfigurableJointMotion.Free;
        public SoftJointLimit linearLimit { get; set; }
        public SoftJointLimitSpring linearLimitSpring { get; set; }
        public SoftJointLimit lowAngularXLimit { get; set; }
        public SoftJointLimit highAngularXLimit { get; set; }
        public SoftJointLimit angularYLimit { get; set; }
        public SoftJointLimit angularZLimit { get; set; }
        public JointDrive xDrive { get; set; }
        public JointDrive yDrive { get; set; }
        public JointDrive zDrive { get; set; }
        public JointDrive angularXDrive { get; set; }
        public JointDrive angularYZDrive { get; set; }
        public JointDrive slerpDrive { get; set; }
        public RotationDriveMode rotationDriveMode { get; set; }
        public JointProjectionMode projectionMode { get; set; }
        public float projectionDistance { get; set; } = 0.1f;
        public float projectionAngle { get; set; } = 180f;
        public Vector3 targetPosition { get; set; }
        public Vector3 targetVelocity { get; set; }
        public Quaternion targetRotation { get; set; } = Quaternion.identity;
        public Vector3 targetAngularVelocity { get; set; }
        public Vector3 secondaryAxis { get; set; } = Vector3.up;
        public bool configuredInWorldSpace { get; set; }
        public bool swapBodies { get; set; }
    }

    public class Joint2D : Behaviour
    {
        public Rigidbody2D connectedBody { get; set; }
        public bool enableCollision { get; set; }
        public float breakForce { get; set; } = float.PositiveInfinity;
        public float breakTorque { get; set; } = float.PositiveInfinity;
        public Rigidbody2D attachedRigidbody => GetComponent<Rigidbody2D>();
        public Vector2 reactionForce => Vector2.zero;
        public float reactionTorque => 0f;
        public Vector2 GetReactionForce(float timeStep) => Vector2.zero;
        public float GetReactionTorque(float timeStep) => 0f;
    }

    public class AnchoredJoint2D : Joint2D
    {
        public Vector2 anchor { get; set; }
        public Vector2 connectedAnchor { get; set; }
        public bool autoConfigureConnectedAnchor { get; set; } = true;
    }

    public sealed class SpringJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public float dampingRatio { get; set; }
        public float frequency { get; set; } = 1f;
        public bool autoConfigureDistance { get; set; } = true;
    }

    public sealed class DistanceJoint2D : AnchoredJoint2D
    {
        public float distance { get; set; } = 1f;
        public bool maxDistanceOnly { get; set; }
        public bool autoConfigureDistance { get; set; } = true;
    }

    public sealed class HingeJoint2D : AnchoredJoint2D
    {
        public bool useMotor { get; set; }
        public JointMotor2D motor { get; set; }
        public bool useLimits { get; set; }
        public JointAngleLimits2D limits { get; set; }
        public JointLimitState2D limitState => JointLimitState2D.Inactive;
        public float jointAngle => 0f;
        public float jointSpeed => 0f;
    }

    public sealed class FixedJoint2D : AnchoredJoint2D
    {
        public float dampingRatio { get; set; }
        public float frequency { get; set; }
    }
}
