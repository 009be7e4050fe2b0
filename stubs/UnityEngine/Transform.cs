// Stand-in for the Unity engine, written for this project: a 2D transform (rotation about z only)
// with a parent chain.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// World values walk the parent chain, and only a z angle is kept, so Rotate ignores x and y,
    /// unlike Unity's full 3D rotation.
    /// </summary>
    public sealed class Transform : Component
    {
        readonly List<Transform> children = new List<Transform>();
        Transform parentTransform;

        public Vector3 localPosition;
        public Vector3 localScale = Vector3.one;
        [SerializeField]
        float localAngle;

        public Transform parent
        {
            get { return parentTransform; }
            set { SetParent(value, true); }
        }

        public int childCount
        {
            get { return children.Count; }
        }

        public Transform GetChild(int index)
        {
            return children[index];
        }

        float worldAngle
        {
            get { return parentTransform is null ? localAngle : parentTransform.worldAngle + localAngle; }
        }

        public Vector3 position
        {
            get { return parentTransform is null ? localPosition : parentTransform.TransformPoint(localPosition); }
            set { localPosition = parentTransform is null ? value : parentTransform.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return Quaternion.AngleAxis(worldAngle, Vector3.forward); }
            set { localAngle = value.zAngle - (parentTransform is null ? 0f : parentTransform.worldAngle); }
        }

        public Vector3 lossyScale
        {
            get { return parentTransform is null ? localScale : Vector3.Scale(parentTransform.lossyScale, localScale); }
        }

        public Vector3 right
        {
            get { return Rotate(Vector3.right, worldAngle); }
            set { rotation = Quaternion.AngleAxis(Mathf.Atan2(value.y, value.x) * Mathf.Rad2Deg, Vector3.forward); }
        }

        public void Rotate(Vector3 eulers)
        {
            localAngle += eulers.z;
        }

        public void Translate(Vector3 translation)
        {
            position += Rotate(translation, worldAngle);
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = localPosition + Rotate(Vector3.Scale(localScale, point), localAngle);
            return parentTransform is null ? p : parentTransform.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            if (!(parentTransform is null))
                point = parentTransform.InverseTransformPoint(point);
            Vector3 p = Rotate(point - localPosition, -localAngle);
            return new Vector3(p.x / localScale.x, p.y / localScale.y, p.z / localScale.z);
        }

        public void SetParent(Transform newParent, bool worldPositionStays)
        {
            bool was = gameObject.activeInHierarchy;
            Vector3 worldPos = position;
            float angle = worldAngle;
            if (!(parentTransform is null))
                parentTransform.children.Remove(this);
            parentTransform = newParent;
            if (!(newParent is null))
                newParent.children.Add(this);
            // With worldPositionStays the world position and angle are restored but localScale is
            // left as it was, unlike Unity, which also adjusts it to keep the world scale.
            if (worldPositionStays)
            {
                position = worldPos;
                localAngle = angle - (newParent is null ? 0f : newParent.worldAngle);
            }
            EngineLoop.ActivationChanged(gameObject, was);
        }

        static Vector3 Rotate(Vector3 v, float degrees)
        {
            float rad = degrees * Mathf.Deg2Rad;
            float c = Mathf.Cos(rad), s = Mathf.Sin(rad);
            return new Vector3(v.x * c - v.y * s, v.x * s + v.y * c, v.z);
        }
    }
}
