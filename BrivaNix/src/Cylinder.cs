using System;
using OpenTK;

namespace BrivaNix
{
  /// <summary>
  /// Wireframe cylinder around the Y axis, drawn as a 16-sided ring at each height plus one
  /// vertical edge per side.
  /// </summary>
  public class Cylinder : Lines
  {
    private double _numLines = 16; //Circle with 16 sides
    private float _radius;
    private float _topHeight;
    private float _bottomHeight;
    private Vector4 _highlightColor = new Vector4(new Vector4(0.8f, 0.8f, 0, 1));
    public Cylinder(float radius, float bottomHeight, float topHeight, bool visible) : base(visible)
    {
      _radius = radius;
      _topHeight = topHeight;
      _bottomHeight = bottomHeight;
      Update();
    }

    public override float Width => 1.8f;

    public float Radius
    {
      get => _radius;
      set
      {
        // Equal values skip the rebuild, since Update clears and regenerates every line.
        if (value == _radius)
          return;

        _radius = value;
        Update();
      }
    }

    public float TopHeight
    {
      get => _topHeight;
      set
      {
        if (value == _topHeight)
          return;

        _topHeight = value;
        Update();
      }
    }

    public float BottomHeight
    {
      get => _bottomHeight;
      set
      {
        if (value == _bottomHeight)
          return;

        _bottomHeight = value;
        Update();
      }
    }

    /// <summary>
    /// Each step t adds 3 lines, so 16 steps make 48 lines. The names angle..angle4 hold X/Z
    /// coordinates, not angles.
    /// </summary>
    private void Update()
    {
      Clear();
      for (double t = 0; t < _numLines; t++)
      {
        float angle = _radius * (float)Math.Cos(2 * Math.PI * t / _numLines);
        float angle2 = _radius * (float)Math.Sin(2 * Math.PI * t / _numLines);
        // At t = 15, t+1 = 16 gives the same point as t = 0, which closes the ring.
        float angle3 = _radius * (float)Math.Cos(2 * Math.PI * (t + 1) / _numLines);
        float angle4 = _radius * (float)Math.Sin(2 * Math.PI * (t + 1) / _numLines);
        AddLine(new Vector3(angle, _bottomHeight, angle2), new Vector3(angle3, _bottomHeight, angle4), _highlightColor);
        AddLine(new Vector3(angle, _topHeight, angle2), new Vector3(angle3, _topHeight, angle4), _highlightColor);
        AddLine(new Vector3(angle, _bottomHeight, angle2), new Vector3(angle, _topHeight, angle2), _highlightColor);
      }
    }
  }
}
