/*
 * Builds a yellow wireframe cylinder as line segments around the Y axis through the origin. A
 * 16-sided ring sits at BottomHeight and another at TopHeight, joined by vertical edges. Setting
 * Radius, TopHeight or BottomHeight to a new value rebuilds all lines; setting the current value
 * does nothing.
 */
using System;
using OpenTK;

namespace BrivaNix
{
  public class Cylinder : Lines
  {
    /// <summary>
    /// Kept as a double so t / _numLines in Update divides in floating point.
    /// </summary>
    private double _numLines = 16; //Circle with 16 sides
    private float _radius;
    private float _topHeight;
    private float _bottomHeight;
    private Vector4 _highlightColor = new Vector4(0.8f, 0.8f, 0, 1);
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
    /// Each step t adds 3 lines, so 16 steps make 48 lines.
    /// </summary>
    private void Update()
    {
      Clear();
      for (double t = 0; t < _numLines; t++)
      {
        // Vertices t and t+1 are consecutive corners of the ring: t = 4 gives an angle of
        // 2*pi*4/16 = pi/2, so x1 = 0 and z1 = radius.
        float x1 = _radius * (float)Math.Cos(2 * Math.PI * t / _numLines);
        float z1 = _radius * (float)Math.Sin(2 * Math.PI * t / _numLines);
        float x2 = _radius * (float)Math.Cos(2 * Math.PI * (t + 1) / _numLines);
        float z2 = _radius * (float)Math.Sin(2 * Math.PI * (t + 1) / _numLines);
        AddLine(new Vector3(x1, _bottomHeight, z1), new Vector3(x2, _bottomHeight, z2), _highlightColor);
        AddLine(new Vector3(x1, _topHeight, z1), new Vector3(x2, _topHeight, z2), _highlightColor);
        // One vertical edge per corner, from the bottom ring to the top ring.
        AddLine(new Vector3(x1, _bottomHeight, z1), new Vector3(x1, _topHeight, z1), _highlightColor);
      }
    }
  }
}
