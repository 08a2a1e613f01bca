// Stand-in of the RuntimeGizmos transform gizmo: keeps its mode (nothing is drawn or dragged headless).
using UnityEngine;

namespace RuntimeGizmos
{
    public enum TransformType { Move, Rotate, Scale }

    public class TransformGizmo : MonoBehaviour
    {
        public TransformType transformType = TransformType.Move;
    }
}
