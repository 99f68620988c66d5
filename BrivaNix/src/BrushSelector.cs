/*
 * Paints point selections in visible point clouds with a circular brush that follows the mouse.
 * Point positions and statuses are copied into per-cloud caches, each with a 16x16x16 VoxelGrid.
 * UpdateCache rebuilds them only after scene, visibility, transform or undo/redo point-status
 * events mark them outdated. A stroke runs StartSelection, then SelectAt for each mouse position,
 * then StopSelection. The first SelectAt that hits points opens a SceneGraph point-status update,
 * and StopSelection closes it. Hits are found by culling voxel blocks against a cone around the
 * mouse ray, then testing each point against that cone and finally its projected pixel distance to
 * the cursor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using FENVOTRO.Util.Primitives;
using OpenTK;

namespace BrivaNix
{
  public class BrushSelector
  {
    #region C# Wrapper
    /// <summary>
    /// Static bounds used by the BrushRadiusInPixel setter, shared by every instance.
    /// </summary>
    public static float BrushRadiusMin = 5;
    public static float BrushRadiusMax = 40;

    private float _brushRadius = 10.0f;
    private BrushMode _brushMode;
    private BrushMode? _brushModePaused;

    private Vector3 _cameraPos = Vector3.Zero;

    private Matrix4 _projMat = Matrix4.Identity;
    private Matrix4 _invProjMat = Matrix4.Identity;
    private Matrix4 _viewMat = Matrix4.Identity;
    private Matrix4 _invViewMat = Matrix4.Identity;

    /// <summary>
    /// One list per entry of _pointClouds, index-aligned with it and with _voxelGrids. Each entry
    /// pairs a point with its status as last known to this selector.
    /// </summary>
    private List<List<Tuple<Point3D, PointStatus>>> ptStatusCache = new List<List<Tuple<Point3D, PointStatus>>>();

    private List<VoxelGrid> _voxelGrids = new List<VoxelGrid>();

    public event EventHandler BrushModeChanged;

    /// <summary>
    /// True from the first SelectAt that hit points until StopSelection, so PointStatusUpdateStart
    /// and PointStatusUpdateStop are each called once per stroke.
    /// </summary>
    bool _pointStatusUpdateOn = false;

    private List<PointCloud> _allPointClouds = new List<PointCloud>();
    private List<PointCloud> _pointClouds = new List<PointCloud>();

    /// <summary>
    /// Starts true so the first UpdateCache builds the caches.
    /// </summary>
    private bool _isCacheOutdated = true;

    public BrushSelector()
    {
      SceneGraph.InstanceChanged += (_, __) => _isCacheOutdated = true;
      SceneGraph.CleanVisiblePointTriggered += (_, __) => _isCacheOutdated = true;
      // Undo or redo of a point-status command changes statuses behind the cache, so those codes
      // mark it outdated just as scene changes do.
      CommandManager.Instance.UndoExecuted += (_, ue) =>
      {
        if (ue.Code == BrivaNixCommandReturnCode.CommandChangePointStatus || ue.Code == BrivaNixCommandReturnCode.CommandChangePointStatusWithUI)
          _isCacheOutdated = true;
      };
      CommandManager.Instance.RedoExecuted += (_, ue) =>
      {
        if (ue.Code == BrivaNixCommandReturnCode.CommandChangePointStatus || ue.Code == BrivaNixCommandReturnCode.CommandChangePointStatusWithUI)
          _isCacheOutdated = true;
      };
    }

    public float BrushRadiusInPixel
    {
      get => _brushRadius;
      set
      {
        // Out-of-range values are ignored rather than clamped: with the default bounds, setting 50
        // leaves the radius unchanged.
        if (value >= BrushRadiusMin && value <= BrushRadiusMax && value != _brushRadius)
          _brushRadius = value;
      }
    }

    public BrushMode BrushMode
    {
      get => _brushMode;
      set
      {
        if (value == _brushMode)
          return;

        _brushMode = value;

        // Refreshes the caches so a brush switched on after scene changes selects against current
        // points.
        UpdateCache();

        BrushModeChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public bool IsPaused => _brushModePaused != null;

    public void Pause()
    {
      _brushModePaused = BrushMode;
      BrushMode = BrushMode.None;
    }

    public void Resume()
    {
      if (_brushModePaused != null)
      {
        // The mode is restored before the paused value is cleared, so BrushModeChanged handlers
        // still see IsPaused as true.
        BrushMode = _brushModePaused.Value;
        _brushModePaused = null;
      }
    }

    public void ToogleAddSubstractMode()
    {
      // Only swaps Add and Substract; any other mode, including None while paused, is left
      // unchanged.
      if (BrushMode == BrushMode.Add)
        BrushMode = BrushMode.Substract;
      else if (BrushMode == BrushMode.Substract)
        BrushMode = BrushMode.Add;
    }

    #endregion

    #region Begin/End Selection

    public void StartSelection()
    {
      _pointStatusUpdateOn = false;
      UpdateCache();
    }

    public void NotifyCacheOutdated() => _isCacheOutdated = true;

    private void UpdateCache()
    {
      if (_isCacheOutdated)
      {
        ptStatusCache.Clear();
        _voxelGrids.Clear();

        // Handlers move from the previous cloud list to the current one, so visibility or
        // transform changes on any cloud, shown or hidden, mark the cache outdated again.
        foreach (PointCloud pc in _allPointClouds)
        {
          pc.OnPropertyChanged -= OnPointCloudPropertyChanged;
        }

        _allPointClouds.Clear();

        _allPointClouds = SceneGraph.Instance.PointClouds;

        foreach (PointCloud pc in _allPointClouds)
        {
          pc.OnPropertyChanged += OnPointCloudPropertyChanged;
        }

        // Only visible clouds with non-cleaned points are cached. Their order defines the index
        // shared by ptStatusCache, _voxelGrids and the selection lists.
        _pointClouds = SceneGraph.Instance.PointClouds.Where(a => a.Visible && a.NonCleanedPointCount > 0).ToList();

        foreach (PointCloud pc in _pointClouds)
        {
          List<Tuple<Point3D, PointStatus>> statusCache = pc.TransformedPoints.ToList();
          ptStatusCache.Add(statusCache);

          _voxelGrids.Add(new VoxelGrid(statusCache.Select(a => a.Item1).ToArray(), 16, 16, 16));
        }

        _isCacheOutdated = false;
        Console.WriteLine("Updating caches");
      }
    }

    private void OnPointCloudPropertyChanged(object sender, ObservablePropertyEventArgs e)
    {
      if (e.Property == ObservableProperty.Visibility || e.Property == ObservableProperty.TransformMat)
        _isCacheOutdated = true;
    }

    public void StopSelection()
    {
      if (_pointStatusUpdateOn)
      {
        SceneGraph.Instance.PointStatusUpdateStop();
        _pointStatusUpdateOn = false;
      }
    }

    public void SelectAt(float x, float y, double screenW, double screenH, Matrix4 projectionMatrix, Matrix4 viewMatrix, Vector3 glCameraPosition)
    {
      if (IsPaused)
        return;

      // _pointClouds is filled only by UpdateCache, so nothing is selected until StartSelection or
      // a BrushMode change has built the cache.
      if (_pointClouds.Count == 0)
        return;

      UpdateCache();

      // Kept in fields for the private SelectAt and the voxel search that follows.
      _projMat = projectionMatrix;
      _invProjMat = Matrix4.Invert(projectionMatrix);
      _viewMat = viewMatrix;
      _invViewMat = Matrix4.Invert(viewMatrix);
      _cameraPos = glCameraPosition;

      List<List<int>> currentSelection = SelectAt(x, y, (float)screenW, (float)screenH, _brushRadius);

      // The point-status update is opened lazily, so a stroke that never hits a point never calls
      // PointStatusUpdateStart.
      if (!_pointStatusUpdateOn)
      {
        if (currentSelection.Sum(a => a.Count) > 0)
        {
          _pointStatusUpdateOn = true;

          SceneGraph.Instance.PointStatusUpdateStart();
        }
        else
          return;
      }

      for (int i = 0; i < _pointClouds.Count; i++)
      {
        if (currentSelection[i].Count <= 0)
          continue;

        PointStatus newPointStatus = PointStatus.Selected_Brush;

        if (_brushMode == BrushMode.Substract)
          newPointStatus = PointStatus.Default;

        _pointClouds[i].UpdatePointStatus(currentSelection[i].ToArray(), newPointStatus, false);

        // Mirrors the new status into the cache so later SelectAt calls in the same stroke skip
        // points already changed, without rebuilding the cache.
        foreach (int pIndex in currentSelection[i])
        {
          if (ptStatusCache[i][pIndex].Item2 != newPointStatus)
            ptStatusCache[i][pIndex] = new Tuple<Point3D, PointStatus>(ptStatusCache[i][pIndex].Item1, newPointStatus);
        }
      }
    }

    #endregion

    #region Point Selection

    private List<List<int>> SelectAt(float x, float y, float screenW, float screenH, float brushRadiusInPixels)
    {
      // Maps pixels to normalized device coordinates and flips y, because screen y grows downward:
      // x = 0 on a width of 800 gives -1, and y = 0 on a height of 600 gives +1.
      float clickX = -1f + (x / screenW) * 2f;
      float clickY = -1f + ((screenH - y) / screenH) * 2f;
      // Unprojecting at depth 0 and then applying the inverse view gives a world point on the
      // mouse ray. Subtracting the camera position and normalizing yields the unit ray direction.
      Vector3 mouseRayStart = Vector3.TransformPosition(new Vector3(clickX, clickY, 0), _invProjMat);
      Vector3 mouseRayEnd = mouseRayStart;
      mouseRayEnd = Vector3.TransformPosition(mouseRayEnd, _invViewMat);
      mouseRayEnd -= _cameraPos;
      mouseRayEnd.Normalize();

      // Full vertical field of view taken from the vertical projection scale. M22 = 1 gives
      // 2*atan(1) = 90 degrees.
      float alpha = (float)Math.Atan(1 / _projMat.M22) * 2;

      // This is world units per pixel at distance 100. With 90 degrees and a height of 1000
      // pixels, tan(45)*100*2/1000 = 0.2, so a 10 pixel brush gives rad = 10*0.2/100 = 0.02, the
      // brush radius per unit of distance along the ray.
      float distRelation = GetWorldDistanceFromScreenDistance(screenH, MathHelper.RadiansToDegrees(alpha), 100);
      float rad = brushRadiusInPixels * distRelation / 100f;

      return GetSelectedPointsViaVoxel(_cameraPos, mouseRayEnd, rad, x, y, screenW, screenH);
    }

    private float GetWorldDistanceFromScreenDistance(double heightPixels, double angleDegree, float distance)
    {
      double scaleOnUnitPlane = Math.Tan(MathHelper.DegreesToRadians((float)(angleDegree * 0.5))) * distance * 2;
      return (float)(scaleOnUnitPlane / heightPixels);
    }

    private List<List<int>> GetSelectedPointsViaVoxel(Vector3 rayO, Vector3 rayE, double brushRadius, float x, float y, float screenW, float screenH)
    {
      foreach (VoxelGrid vg in _voxelGrids)
        vg.ClearSelections();

      List<List<int>> selectedPID = new List<List<int>>();
      for (int cloudIndex = 0; cloudIndex < _voxelGrids.Count; ++cloudIndex)
      {
        // Half the diagonal of a box whose sides are the three resolutions, used as a bounding
        // sphere around each block.
        double blockRadius = Math.Sqrt(_voxelGrids[cloudIndex].VerticalResolution * _voxelGrids[cloudIndex].VerticalResolution +
                                       _voxelGrids[cloudIndex].HorizontalResolution * _voxelGrids[cloudIndex].HorizontalResolution +
                                       _voxelGrids[cloudIndex].DepthResolution * _voxelGrids[cloudIndex].DepthResolution) / 2;

        VoxelGrid vg = _voxelGrids[cloudIndex];
        List<int> selections = new List<int>();
        foreach (VoxelBlock block in vg.AllBlocks)
        {
          Vector3 dir = block.Center - rayO;

          // rayE is unit length, so this length is the block center's distance from the ray. The
          // block is skipped when even a point blockRadius closer would lie outside the cone
          // radius at the center's distance.
          Vector3 b = Vector3.Cross(rayE, dir);
          if (b.Length - blockRadius >= dir.Length * brushRadius)
            continue;

          foreach (int ptIndex in block.PointIndicies)
          {
            // Skips cleaned points and points the current mode would not change, so Add collects
            // only unselected points and Substract only selected ones.
            if (ptStatusCache[cloudIndex][ptIndex].Item2 == PointStatus.Cleaned)
              continue;

            if (_brushMode == BrushMode.Add && ptStatusCache[cloudIndex][ptIndex].Item2 == PointStatus.Selected_Brush)
              continue;

            if (_brushMode == BrushMode.Substract && ptStatusCache[cloudIndex][ptIndex].Item2 == PointStatus.Default)
              continue;

            Point3D pt = ptStatusCache[cloudIndex][ptIndex].Item1;

            // Squared distance of the point from the ray, compared with the squared cone radius at
            // the point's depth along the ray from GetDist.
            Vector3 crossProd = Vector3.Cross(rayE, rayO - pt.Position);
            float brushDist = crossProd.LengthSquared;
            float dist = GetDist(rayO, rayE, pt.Position);
            float brushRadiusAtPoint = (float)(brushRadius * dist);
            if (brushDist > brushRadiusAtPoint * brushRadiusAtPoint)
              continue;

            // The point passed the cone test. It is now projected to pixels with y measured from
            // the bottom, matching the flipped click y, and kept if it lies within _brushRadius
            // pixels of the cursor.
            Vector4 ptViewSpace = new Vector4(ptStatusCache[cloudIndex][ptIndex].Item1.Position);
            ptViewSpace.W = 1;
            Vector4.Transform(ref ptViewSpace, ref _viewMat, out ptViewSpace);
            Vector4.Transform(ref ptViewSpace, ref _projMat, out ptViewSpace);
            ptViewSpace /= ptViewSpace.W;
            ptViewSpace.X += 1;
            ptViewSpace.Y += 1;
            ptViewSpace.X *= 0.5f * screenW;
            ptViewSpace.Y *= 0.5f * screenH;

            float deltaX = ptViewSpace.X - x;
            float deltaY = ptViewSpace.Y - ((screenH) - y);

            float screenDist = deltaX * deltaX + deltaY * deltaY;
            if (screenDist <= _brushRadius * _brushRadius)
              selections.Add(ptIndex);
          }
        }

        selectedPID.Add(selections);
      }

      return selectedPID;
    }

    /// <summary>
    /// Signed distance of p along the ray; this is a distance only because rayE is unit length.
    /// </summary>
    private float GetDist(Vector3 rayO, Vector3 rayE, Vector3 p)
    {
      Vector3 PO = p - rayO;
      float dist = Vector3.Dot(PO, rayE);
      return dist;
    }

    #endregion
  }
}
