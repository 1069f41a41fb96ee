// Stand-in for RootMotion's Final IK (RootMotion.FinalIK): plain components and solvers that hold the values set on
// them; no IK is solved (bones are not moved).
using UnityEngine;

namespace RootMotion.FinalIK
{
    public partial class IKSolver
    {
        public float IKPositionWeight;

        /// <summary>
        /// Empty here, so calling it moves no bones, unlike Final IK, where a solver's Update runs
        /// the solve.
        /// </summary>
        public void Update() { }

        [System.Serializable]
        public partial class Bone
        {
            public Transform transform;
        }
    }

    public partial class IKSolverHeuristic : IKSolver
    {
        public Transform target;
        public Bone[] bones = new Bone[0];
    }

    public partial class IKSolverCCD : IKSolverHeuristic { }

    public partial class IKSolverAim : IKSolverHeuristic { }

    public partial class IKEffector
    {
        public Transform target;
        public float positionWeight;
        public float rotationWeight;
    }

    public partial class IKConstraintBend
    {
        public Transform bendGoal;
        public float weight;
    }

    public partial class FBIKChain
    {
        public float pull;
        public float reach;
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    public partial class IKSolverFullBodyBiped : IKSolver
    {
        public IKEffector leftHandEffector = new IKEffector(), rightHandEffector = new IKEffector();
        public IKEffector leftShoulderEffector = new IKEffector(), rightShoulderEffector = new IKEffector();
        public FBIKChain leftArmChain = new FBIKChain(), rightArmChain = new FBIKChain();
    }

    public abstract partial class IK : MonoBehaviour { }

    public partial class CCDIK : IK
    {
        public IKSolverCCD solver = new IKSolverCCD();
    }

    public partial class AimIK : IK
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public partial class FullBodyBipedIK : IK
    {
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }
}
