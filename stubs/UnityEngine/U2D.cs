// Plain stand-in for the Unity engine's sprite shapes (the engine is not part of this project):
// a spline of points with tangents, and the controller and renderer that hold it.
using System.Collections.Generic;

namespace UnityEngine.U2D
{
    public enum ShapeTangentMode { Linear, Continuous, Broken }

    public class Spline
    {
        struct Point
        {
            public Vector3 position, left, right;
            public ShapeTangentMode mode;
        }

        readonly List<Point> points = new List<Point>();

        public int GetPointCount() { return points.Count; }
        public Vector3 GetPosition(int index) { return points[index].position; }
        public void InsertPointAt(int index, Vector3 point) { points.Insert(index, new Point { position = point }); }
        public void RemovePointAt(int index) { points.RemoveAt(index); }
        public void Clear() { points.Clear(); }
        public Vector3 GetLeftTangent(int index) { return points[index].left; }
        public Vector3 GetRightTangent(int index) { return points[index].right; }
        public void SetLeftTangent(int index, Vector3 tangent) { Point p = points[index]; p.left = tangent; points[index] = p; }
        public void SetRightTangent(int index, Vector3 tangent) { Point p = points[index]; p.right = tangent; points[index] = p; }
        public void SetTangentMode(int index, ShapeTangentMode mode) { Point p = points[index]; p.mode = mode; points[index] = p; }
    }

    public class SpriteShapeRenderer : Renderer
    {
        /// <summary>The box around the spline's points, in the world (one segment).</summary>
        public Bounds[] GetBounds()
        {
            // The box here is grown only from the control points and always contains the object's
            // origin. Unity's box comes from the generated shape mesh.
            SpriteShapeController controller = GetComponent<SpriteShapeController>();
            Bounds b = new Bounds(transform.position, Vector3.zero);
            for (int i = 0; controller != null && i < controller.spline.GetPointCount(); i++)
            {
                b.Encapsulate(transform.position + transform.rotation * Vector3.Scale(controller.spline.GetPosition(i), transform.lossyScale));
            }
            return new[] { b };
        }
    }

    public class SpriteShapeController : Behaviour
    {
        public Spline spline = new Spline();

        public SpriteShapeRenderer spriteShapeRenderer { get { return GetComponent<SpriteShapeRenderer>(); } }
    }
}
