/*
 * Runs the engine's project, scene and command layers against small project files written to a
 * temporary folder. Every engine call goes through EngineThread's single thread. Most tests use
 * WithProject, which puts the text after a "bevelproject 1" header, loads it, passes
 * SceneGraph.Instance to the test and unloads it in every case, so no loaded project carries over
 * between tests. The inputs are traced through saving and reloading, undo and redo order, brush
 * selection, cropping, noise marking and cleaning, export, the align, mesh and texture tasks, and
 * a few helper types.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using BrivaNix;
using FENVOTRO.Util.Primitives;
using OpenTK;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The tests that touch the engine's global state (ProjectManager, SceneGraph, CommandManager)
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("Engine", DisableParallelization = true)]
    public class EngineCollection
    {
    }

    /// <summary>
    /// Runs engine calls on one thread. Graphic raises property changes through the dispatcher of
    /// the thread that built the first Graphic, and that waits for ever when another thread fires
    /// them: every test that builds Graphics runs its body here.
    /// </summary>
    public static class EngineThread
    {
        /// <summary>
        /// Work items for the engine thread, run in the order they are added.
        /// </summary>
        private static readonly BlockingCollection<Action> Queue = new BlockingCollection<Action>();

        /// <summary>
        /// Starts the one consumer when the class is first used; as a background thread it does not
        /// keep the test process alive.
        /// </summary>
        static EngineThread()
        {
            new Thread(() => { foreach (var action in Queue.GetConsumingEnumerable()) action(); }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Blocks the caller until body has run on the engine thread, then rethrows any exception
        /// here with its original stack, so the failure is reported on the test. body must not call
        /// Run itself: the single consumer would then wait on its own work.
        /// </summary>
        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Queue.Add(() =>
                {
                    // finally sets done even when body throws, so Wait returns.
                    try { body(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }
    }

    [Collection("Engine")]
    public class BrivaNixTests
    {
        /// <summary>
        /// Created once and shared by all tests; TempFile gives every file a new GUID name, so no
        /// two tests write the same path.
        /// </summary>
        private static readonly string Dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "BrivaNixTests")).FullName;
        private static ProjectManager Projects => ProjectManager.Instance;

        private static string TempFile(string extension) => Path.Combine(Dir, Guid.NewGuid() + extension);

        /// <summary>
        /// A cloud in the project format of the engine stand-in (stubs/BevelComponents/Project.cpp);
        /// each point is x, y, z and its status.
        /// </summary>
        private static string Cloud(string name, string lines, IEnumerable<(float x, float y, float z, int status)> points)
        {
            var list = points.ToList();
            // ToList makes the count and the lines come from one enumeration, and Invariant keeps
            // '.' as the decimal mark in any culture. Cloud("a", "", Column(2)) gives "cloud
            // a\npoints 2\n0 0 0 0\n0 1 0 0\n".
            return $"cloud {name}\n{lines}points {list.Count}\n" + string.Concat(list.Select(p => FormattableString.Invariant($"{p.x} {p.y} {p.z} {p.status}\n")));
        }

        /// <summary>
        /// Points stacked along y at heights 0 to count - 1, with x = z = 0 and status 0.
        /// </summary>
        private static IEnumerable<(float, float, float, int)> Column(int count) => Enumerable.Range(0, count).Select(y => (0f, (float)y, 0f, 0));

        /// <summary>
        /// Loads the project on the engine thread, runs the test and unloads it.
        /// </summary>
        internal static void WithProject(string body, Action<SceneGraph> test) => EngineThread.Run(() =>
        {
            string path = TempFile(".bevel");
            // The header comes first, so body holds only clouds, images and meshes.
            File.WriteAllText(path, "bevelproject 1\n" + body);
            try
            {
                Assert.Equal(BrivaNixErrorCode.No_Error, Projects.LoadProject(path));
                test(SceneGraph.Instance);
            }
            finally
            {
                // Unloading in finally leaves no project behind when an assertion fails.
                Projects.UnloadProject();
            }
        });

        [Fact]
        public void ProjectIsCreatedSavedUnloadedAndLoaded() => EngineThread.Run(() =>
        {
            string path = TempFile(".bevel");
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.CreateProject(path, "Demo"));
            var scene = SceneGraph.Instance;
            Assert.Equal("Demo", scene.Name);
            Assert.Equal(path, Projects.CurrentFilePath);
            Assert.True(Projects.HasArchivePath);
            Assert.True(Directory.Exists(Projects.TempFolderPath));
            // A new project has nothing to save until something is added to it.
            Assert.False(Projects.ProjectNeedSaving);

            scene.AddPointCloud("cloud");
            scene.AddMesh("mesh");
            Assert.True(Projects.ProjectNeedSaving);
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.SaveProject());
            Assert.False(Projects.ProjectNeedSaving);
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.UnloadProject());
            // Once unloaded, there is no scene at all.
            Assert.Null(SceneGraph.Instance);

            // The new project took the logo as its thumbnail.
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.GetThumbnailOnlyFromProjectFile(path, out Bitmap thumbnail));
            Assert.Equal(Color.White.ToArgb(), thumbnail.GetPixel(128, 128).ToArgb());
            string name = null;
            // The name and thumbnail are read from the file while no project is loaded.
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.GetProjectNameFromProjectPath(path, ref name));
            Assert.Equal("Demo", name);

            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.LoadProject(path));
            Assert.Equal("cloud", SceneGraph.Instance.PointClouds.Single().Name);
            Assert.Equal("mesh", SceneGraph.Instance.Meshes.Single().Name);
            // The folder for moved does not exist yet; the save is expected to succeed and make
            // that file the current path.
            string moved = Path.Combine(Dir, Guid.NewGuid().ToString(), "moved.bevel");
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.SaveProject(moved));
            Assert.Equal(moved, Projects.CurrentFilePath);
            Assert.True(File.Exists(moved));
            Projects.UnloadProject();
        });

        [Fact]
        public void ProjectErrorsLeaveTheCurrentProject() => EngineThread.Run(() =>
        {
            string missing = TempFile(".bevel"), broken = TempFile(".bevel");
            // missing is not a folder yet, so no project can be created inside it.
            Assert.Equal(BrivaNixErrorCode.File_Creation_Error, Projects.CreateProject(Path.Combine(missing, "a.bevel"), "a"));
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.CreateProject(TempFile(".bevel"), "a"));
            var scene = SceneGraph.Instance;

            Assert.Equal(BrivaNixErrorCode.File_Read_Error, Projects.LoadProject(missing));
            // One vertex, but the face uses index 1, which is out of range.
            File.WriteAllText(broken, "bevelproject 1\nmesh m\nvertices 1\n0 0 0\nfaces 1\n0 0 1\n");
            Assert.Equal(BrivaNixErrorCode.File_Read_Error, Projects.LoadProject(broken));
            // A points block with no cloud line before it.
            File.WriteAllText(broken, "bevelproject 1\npoints 1\n0 0 0 0\n");
            Assert.Equal(BrivaNixErrorCode.File_Read_Error, Projects.LoadProject(broken));
            // None of the failed loads replaced the current project.
            Assert.Same(scene, SceneGraph.Instance);
            string name = null;
            Assert.Equal(BrivaNixErrorCode.File_Read_Error, Projects.GetProjectNameFromProjectPath(missing, ref name));
            Assert.Equal(BrivaNixErrorCode.File_Read_Error, Projects.GetThumbnailOnlyFromProjectFile(missing, out _));

            // broken is now a file, so nothing can be created under it.
            Assert.Equal(BrivaNixErrorCode.File_Creation_Error, Projects.SaveProject(Path.Combine(broken, "a.bevel")));
            // Dir is a folder, so writing a project to that path fails.
            Assert.Equal(BrivaNixErrorCode.File_Write_Error, Projects.SaveProject(Dir));

            // Loaded from the copy in its temporary folder, the project has no file to save to.
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.LoadProjectFromTempFolder(Projects.TempFolderPath));
            Assert.Equal("a", SceneGraph.Instance.Name);
            Assert.False(Projects.HasArchivePath);
            Assert.Equal(BrivaNixErrorCode.File_Write_Error, Projects.SaveProject());
            Assert.Equal(BrivaNixErrorCode.No_Error, Projects.UnloadProject());
            // A second unload finds no scene.
            Assert.Equal(BrivaNixErrorCode.SceneGraph_NoSceneGraph, Projects.UnloadProject());
        });

        [Fact]
        public void ProjectFileCarriesCloudsImagesAndMeshes()
        {
            // The transform's last four numbers, 1 2 3 1, are expected to form Column3, so the
            // point (1, 1, 1) lands at (2, 3, 4); its status 4 reads as Cleaned, which leaves one
            // uncleaned point. On the image line the test checks width 4, camera normal 0 0 -1, fy
            // 501, last coefficient 0.8 and the first three data bytes. The 1 by 1 texture
            // ff000080 comes back as blue 255 and alpha 128, so its bytes are read as blue, green,
            // red, alpha.
            string body = Cloud("scan", "aligned 1\ntransform 1 0 0 0 0 1 0 0 0 0 1 0 1 2 3 1\n", new[] { (0f, 0f, 0f, 0), (1f, 1f, 1f, 4) })
                + "image 4 1 0 0 5 0 0 -1 0 1 0 500 501 2 0.5 0.1 0.2 0.3 0.4 0.5 0.6 0.7 0.8 0a0b0c000000000000000000\n"
                + "mesh m\nvisible 0\nvertices 3\n0 0 0\n1 0 0\n0 1 0\nfaces 1\n0 1 2\nuvs 3\n0 0\n1 0\n0 1\ntexture 1 1 ff000080\n";
            // The same check runs on the loaded project and on the saved-and-reloaded one, so
            // every asserted field must survive a save.
            Action<SceneGraph> check = scene =>
            {
                var cloud = scene.PointClouds.Single();
                Assert.True(cloud.IsAligned);
                Assert.Equal(new Vector3(1, 2, 3), cloud.Transform.Column3.Xyz);
                var point = cloud.TransformedPoints[1];
                Assert.Equal(new Vector3(2, 3, 4), point.Item1.Position);
                Assert.Equal(PointStatus.Cleaned, point.Item2);
                Assert.Equal(1, cloud.NonCleanedPointCount);
                var image = cloud.AcquiredImages.Single();
                Assert.Equal(4, image.Width);
                Assert.Equal(new byte[] { 10, 11, 12 }, image.Image.Take(3));
                Assert.Equal(new Vector3(0, 0, -1), image.CameraNormal);
                Assert.Equal(501, image.Fy);
                Assert.Equal(0.8f, image.K6);

                var mesh = scene.Meshes.Single();
                Assert.False(mesh.Visible);
                Assert.Equal(1, mesh.Vertices[1].x);
                Assert.Equal(2, mesh.Faces.Single().C.Index);
                Assert.Equal(1, mesh.UVs[2].Y);
                Assert.True(mesh.HasTexture);
                mesh.GetTexture(out Bitmap texture);
                Assert.Equal(Color.FromArgb(0x80, 0, 0, 0xff).ToArgb(), texture.GetPixel(0, 0).ToArgb());
            };
            string saved = TempFile(".bevel");
            WithProject(body, scene =>
            {
                check(scene);
                Assert.Equal(BrivaNixErrorCode.No_Error, Projects.SaveProject(saved));
            });
            // Strips the header that WithProject adds again; this relies on the saved file
            // starting with exactly that line.
            WithProject(File.ReadAllText(saved).Substring("bevelproject 1\n".Length), check);
        }

        [Fact]
        public void VisibilityNameAndDeletionUndoAndRedo()
        {
            WithProject(Cloud("a", "", Column(3)) + "mesh m\n", scene =>
            {
                var commands = CommandManager.Instance;
                // A project that has just been loaded has nothing to undo.
                Assert.Equal(BrivaNixCommandReturnCode.NoUndoPossible, commands.Undo().Code);
                var cloud = scene.PointClouds[0];
                // With false as the second argument, and with a transform change that moves
                // nothing, no undoable step is expected.
                cloud.SetVisible(false, false);
                cloud.TransformChangeStart();
                cloud.TransformChangeStop();
                Assert.False(commands.CanUndo);

                cloud.SetVisible(true, true);
                cloud.Name = "b";
                // A translation, a new position and a whole matrix between start and stop are one move.
                cloud.TransformChangeStart();
                cloud.Translate(1, 0, 0);
                cloud.SetPosition(cloud.Transform.M14, 2, 0);
                var moved = cloud.Transform;
                moved.M34 = 3;
                cloud.Transform = moved;
                cloud.TransformChangeStop();
                // The point (0, 1, 0) plus the final translation: Translate gives x = 1,
                // SetPosition keeps that x and sets y = 2, and M34 sets z = 3, which gives (1, 3,
                // 3).
                Assert.Equal(new Vector3(1, 3, 3), cloud.TransformedPoints[1].Item1.Position);
                scene.RemoveMesh(scene.Meshes[0]);
                Assert.Empty(scene.Meshes);
                // Undo goes in reverse order (deletion, the single transform step, name,
                // visibility), and each call returns the kind of change it undid.
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicDelete, commands.Undo().Code);
                Assert.Equal("m", scene.Meshes.Single().Name);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicTransform, commands.Undo().Code);
                Assert.Equal(Matrix4.Identity, cloud.Transform);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicName, commands.Undo().Code);
                Assert.Equal("a", cloud.Name);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicVisibility, commands.Undo().Code);
                Assert.False(cloud.Visible);
                Assert.False(commands.CanUndo);

                // Redo replays the changes in their original order.
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicVisibility, commands.Redo().Code);
                Assert.True(cloud.Visible);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicName, commands.Redo().Code);
                Assert.Equal("b", cloud.Name);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicTransform, commands.Redo().Code);
                Assert.Equal(moved, cloud.Transform);
                // A new change drops what could be redone.
                cloud.Name = "c";
                Assert.Equal(BrivaNixCommandReturnCode.NoRedoPossible, commands.Redo().Code);

                // Removing with false records nothing, so the next undo is the rename to "c".
                scene.RemovePointCloud(cloud, false);
                Assert.Empty(scene.PointClouds);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangeGraphicName, commands.Undo().Code);
                // A name with a space is valid; a slash or an empty name is not.
                Assert.True(Graphic.IsNameValid("scan 2"));
                Assert.False(Graphic.IsNameValid("a/b"));
                Assert.False(Graphic.IsNameValid(""));
            });
        }

        [Fact]
        public void PropertyChangeReachesListener()
        {
            WithProject(Cloud("a", "", Column(3)), scene =>
            {
                var cloud = scene.PointClouds[0];
                var changes = new List<ObservableProperty>();
                EventHandler<ObservablePropertyEventArgs> listener = (_, e) => changes.Add(e.Property);
                // Only the two changes made while subscribed are expected, in the order they were
                // made.
                cloud.OnPropertyChanged += listener;
                cloud.SetVisible(false, true);
                cloud.Name = "b";
                cloud.OnPropertyChanged -= listener;
                cloud.SetVisible(true, true);
                Assert.Equal(new List<ObservableProperty> { ObservableProperty.Visibility, ObservableProperty.Name }, changes);
            });
        }

        [Fact]
        public void BrushSelectsAndDeselectsPointsUnderTheCursor()
        {
            // A 7 x 7 grid one unit apart, moved to z = 1, 49 units before the camera: a unit is
            // about 8 pixels on a view 480 wide and 800 high with a 90 degree vertical field of view.
            // Read from the horizontal scale, that field would be 62 degrees and the brush too small.
            var grid = from x in Enumerable.Range(-3, 7) from y in Enumerable.Range(-3, 7) select ((float)x, (float)y, 0f, 0);
            WithProject(Cloud("grid", "transform 1 0 0 0 0 1 0 0 0 0 1 0 0 0 1 1\n", grid), scene =>
            {
                var cloud = scene.PointClouds[0];
                var eye = new Vector3(0, 0, 50);
                // The aspect 0.6 is 480 / 800; the 800 pixel height spans 2 * 49 * tan 45° = 98
                // units, about 8.2 pixels a unit.
                var projection = Matrix4.CreatePerspectiveFieldOfView(MathHelper.PiOver2, 0.6f, 1, 1000);
                var view = Matrix4.LookAt(eye, Vector3.Zero, Vector3.UnitY);
                var selector = new BrushSelector { BrushMode = BrushMode.Add };
                Action<float> stroke = x =>
                {
                    selector.StartSelection();
                    // Every stroke is at y = 400, the vertical middle, so x = 240 is the grid's
                    // centre.
                    selector.SelectAt(x, 400, 480, 800, projection, view, eye);
                    selector.StopSelection();
                };

                // x = 5 lies 235 pixels, about 29 units, left of centre, beyond the grid's edge at
                // 3 units; a stroke that selects nothing leaves nothing to undo.
                stroke(5);
                Assert.Equal(0, cloud.SelectedPointCount);
                Assert.False(CommandManager.Instance.CanUndo);

                // A 10 pixel brush takes the centre and its four neighbours.
                stroke(240);
                Assert.Equal(5, cloud.SelectedPointCount);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangePointStatus, CommandManager.Instance.Undo().Code);
                Assert.Equal(0, cloud.SelectedPointCount);
                CommandManager.Instance.Redo();

                selector.BrushRadiusInPixel = BrushSelector.BrushRadiusMax + 1;
                // A radius above the maximum is clamped; the test expects 10.
                Assert.Equal(10, selector.BrushRadiusInPixel);
                selector.BrushRadiusInPixel = BrushSelector.BrushRadiusMin;
                selector.ToogleAddSubstractMode();
                // The smallest brush reaches only the centre point, so subtracting drops one point
                // of five.
                stroke(240);
                Assert.Equal(4, cloud.SelectedPointCount);

                selector.Pause();
                Assert.Equal(BrushMode.None, selector.BrushMode);
                // While paused, a stroke changes nothing; Resume brings back Substract.
                stroke(248);
                Assert.Equal(4, cloud.SelectedPointCount);
                selector.Resume();
                Assert.Equal(BrushMode.Substract, selector.BrushMode);
                // x = 248 is 8 pixels right of centre, on the neighbour at about 8.2 pixels, which
                // is deselected.
                stroke(248);
                Assert.Equal(3, cloud.SelectedPointCount);
                // Unloads while selector is still in scope; GC.KeepAlive keeps selector reachable
                // up to this point, and WithProject's own unload afterwards finds no scene, with
                // its result unchecked.
                Projects.UnloadProject();
                GC.KeepAlive(selector);
            });
        }

        [Fact]
        public void CropNoiseAndCleanWithUndo()
        {
            // The point at height 10 is brush-selected, which a crop keeps.
            string body = Cloud("a", "", Column(10).Append((0f, 10f, 0f, 1))) + Cloud("hidden", "visible 0\n", new[] { (100f, 100f, 100f, 0) });
            WithProject(body, scene =>
            {
                var cloud = scene.PointClouds[0];
                var hidden = scene.PointClouds[1];
                // Reads the statuses again on every call, indexed as in the file.
                var statuses = new Func<PointStatus[]>(() => cloud.TransformedPoints.Select(p => p.Item2).ToArray());

                // Heights 0 to 10: those above 8 and below 2 are cropped.
                scene.PointStatusUpdateStart(0, 1, 0, 1);
                scene.MarkSelectedOutsideRelativeBBRangeInVisiblePointCloud(0.8f, 0.2f, 1);
                scene.PointStatusUpdateStop(0, 0.8f, 0.2f, 1);
                // The 0.8 and 0.2 fractions of heights 0 to 10 are 8 and 2: heights 0, 1 and 9 are
                // cropped, 10 keeps its brush status, so 4 points are selected and none in the
                // hidden cloud.
                Assert.Equal(new[] { 0, 1, 9 }, Enumerable.Range(0, 11).Where(i => statuses()[i] == PointStatus.Selected_Cropped));
                Assert.Equal(PointStatus.Selected_Brush, statuses()[10]);
                Assert.Equal(4, scene.CountVisibleSelectedPoints());
                Assert.Equal(0, hidden.SelectedPointCount);
                // Undo and redo return the crop top for display, 1 before the crop and 0.8 after;
                // each result is disposed once read.
                using (var undone = (CommandResultWithUIValues)CommandManager.Instance.Undo())
                    Assert.Equal(1, undone.CropTop);
                Assert.Equal(1, cloud.SelectedPointCount);
                using (var redone = (CommandResultWithUIValues)CommandManager.Instance.Redo())
                    Assert.Equal(0.8f, redone.CropTop);
                Assert.Equal(4, cloud.SelectedPointCount);

                bool cleanedEvent = false;
                EventHandler onClean = (_, __) => cleanedEvent = true;
                SceneGraph.CleanVisiblePointTriggered += onClean;
                // Cleaning raises CleanVisiblePointTriggered and turns the 4 selected points into
                // cleaned ones, which leaves 11 - 4 = 7.
                scene.MarkSelectedPointsInVisiblePointCloudsAsCleaned();
                SceneGraph.CleanVisiblePointTriggered -= onClean;
                Assert.True(cleanedEvent);
                Assert.Equal(7, cloud.NonCleanedPointCount);
                Assert.Equal(0, cloud.SelectedPointCount);
                Assert.Equal(BrivaNixCommandReturnCode.CommandChangePointStatus, CommandManager.Instance.Undo().Code);
                Assert.Equal(11, cloud.NonCleanedPointCount);
                CommandManager.Instance.Redo();

                // Of the seven left (heights 2 to 8), the two farthest from their centre are noisy,
                // but the brush-selected one keeps its status; marking again first clears the
                // earlier marks.
                cloud.UpdatePointStatus(new[] { 8 }, PointStatus.Selected_Brush, false);
                // After 100 and then 30, only height 2 is expected to be noisy: it is 3 from the
                // centre 5, and height 8, equally far, is brush-selected.
                scene.MarkNoisyPointsThreaded(100);
                scene.MarkNoisyPointsThreaded(30);
                Assert.Equal(new[] { 2 }, Enumerable.Range(0, 11).Where(i => statuses()[i] == PointStatus.Selected_Noisy));
                // With 0 the earlier mark is cleared and nothing new is marked, so height 2 is
                // Default again.
                scene.MarkNoisyPointsThreaded(0);
                Assert.Equal(PointStatus.Default, statuses()[2]);
                Assert.Equal(PointStatus.Selected_Brush, statuses()[8]);
                Assert.Equal(PointStatus.Default, hidden.TransformedPoints[0].Item2);
            });
        }

        [Fact]
        public void VisiblePointCloudsExportToPlyAndXyz()
        {
            // Moved by 1000.0625, which takes all its 8 digits to be written.
            string body = Cloud("a", "transform 1 0 0 0 0 1 0 0 0 0 1 0 1000.0625 0 0 1\n", new[] { (0f, 0f, 0f, 0), (1f, 2f, 3f, 1), (5f, 5f, 5f, 4) })
                + Cloud("hidden", "visible 0\n", new[] { (9f, 9f, 9f, 0) });
            WithProject(body, scene =>
            {
                string ply = TempFile(".ply"), xyz = TempFile(".xyz"), stopped = TempFile(".xyz");
                // Join waits and returns the task's code. The cleaned point and the hidden cloud
                // are left out, which gives 2 vertices; the brush-selected point is kept, and x
                // gains 1000.0625.
                Assert.Equal(BrivaNixErrorCode.No_Error, FileExporter.ExportVisiblePointCloudsThreaded(scene, ExportFileType.PLY, ply).Join());
                var lines = File.ReadAllLines(ply);
                Assert.Equal(new[] { "ply", "format ascii 1.0", "element vertex 2" }, lines.Take(3));
                // Skip(6) passes over the three header lines after the vertex count, which are not
                // checked.
                Assert.Equal(new[] { "end_header", "1000.0625 0 0", "1001.0625 2 3" }, lines.Skip(6));
                Assert.Equal(BrivaNixErrorCode.No_Error, FileExporter.ExportVisiblePointCloudsThreaded(scene, ExportFileType.XYZ, xyz).Join());
                Assert.Equal(new[] { "1000.0625 0 0", "1001.0625 2 3" }, File.ReadAllLines(xyz));

                var task = FileExporter.ExportVisiblePointCloudsThreaded(scene, ExportFileType.XYZ, stopped);
                // Stopped at once, the task is expected to report cancellation and to leave no
                // file.
                task.Stop();
                Assert.Equal(BrivaNixErrorCode.MFTask_TaskCancelled, task.Join());
                Assert.False(File.Exists(stopped));
                // OBJ is not accepted for point cloud export and throws.
                Assert.Throws<Exception>(() => FileExporter.ExportVisiblePointCloudsThreaded(scene, ExportFileType.OBJ, ply));
            });
        }

        [Fact]
        public void AlignMeshAndTexturizeTasks()
        {
            // Three rings of eight points, one of them cleaned.
            var rings = from h in Enumerable.Range(0, 3) from k in Enumerable.Range(0, 8)
                        select ((float)Math.Cos(k * Math.PI / 4) * 5, (float)h, (float)Math.Sin(k * Math.PI / 4) * 5, h + k == 0 ? 4 : 0);
            // 3 rings of 8 give 24 points; the one with h = 0 and k = 0 has status 4, cleaned, so
            // 23 mesh vertices are expected, and the hidden column adds none.
            WithProject(Cloud("rings", "", rings) + Cloud("hidden", "visible 0\n", Column(5)), scene =>
            {
                var cloud = scene.PointClouds[0];
                Assert.Equal(BrivaNixErrorCode.No_Error, scene.ToggleAlignCloudByUID(cloud.UID).Join());
                Assert.True(cloud.IsAligned);
                // An unknown UID fails alignment, and texturing fails while no mesh exists.
                Assert.Equal(BrivaNixErrorCode.MFTask_AlignmentFailed, scene.ToggleAlignCloudByUID(ulong.MaxValue).Join());
                Assert.Equal(BrivaNixErrorCode.MFTask_TexturingFailed, scene.TexturizeMesh().Join());

                Assert.Equal(BrivaNixErrorCode.No_Error, scene.MeshVisiblePointClouds(8).Join());
                var mesh = scene.Meshes.Single();
                Assert.Equal(23, mesh.VerticesCount);
                Assert.True(mesh.FacesCount >= 23);
                // Every face corner must index one of the 23 vertices.
                Assert.All(mesh.Faces, f => Assert.All(new[] { f.A, f.B, f.C }, c => Assert.InRange(c.Index, 0, 22)));

                Assert.Equal(BrivaNixErrorCode.No_Error, scene.TexturizeMesh().Join());
                Assert.True(mesh.HasTexture);
                Assert.All(mesh.UVs, uv => { Assert.InRange(uv.X, 0, 1); Assert.InRange(uv.Y, 0, 1); });

                cloud.SetVisible(false, false);
                // With both clouds hidden there is nothing left to mesh.
                Assert.Equal(BrivaNixErrorCode.MFTask_MeshingFailed, scene.MeshVisiblePointClouds(8).Join());
            });
        }

        [Fact]
        public void FuncTaskReportsItsOutcome()
        {
            // A function that returns true ends with No_Error; one that throws ends with some
            // other code.
            Assert.Equal(BrivaNixErrorCode.No_Error, new FileExporter.FuncAsIMFTask(_ => true).Join());
            Assert.NotEqual(BrivaNixErrorCode.No_Error, new FileExporter.FuncAsIMFTask(_ => throw new IOException()).Join());
            // The function throws once its token is cancelled, so a stop before it runs is
            // expected to end in MFTask_TaskCancelled.
            var task = new FileExporter.FuncAsIMFTask(ct => { ct.ThrowIfCancellationRequested(); return true; });
            task.Stop();
            Assert.Equal(BrivaNixErrorCode.MFTask_TaskCancelled, task.Join());
        }

        [Fact]
        public void VoxelGridSortsPointsIntoCells()
        {
            var points = new[] { new Point3D(1, 1, 1), new Point3D(9, 9, 9), new Point3D(9, 1, 1), new Point3D(0, 0, 0), null };
            var grid = new VoxelGrid(points, 2, 2, 2);
            // Padded by one unit, x runs from 0 to 10 in cells 5 wide; the point at the origin and the null are left out.
            Assert.Equal(5, grid.HorizontalResolution, 5);
            // (1, 1, 1) falls in cell [0][0][0], (9, 9, 9) in [1][1][1] and (9, 1, 1) in
            // [1][0][0], so three blocks hold points, each listing indices into the given array.
            Assert.Equal(3, grid.AllBlocks.Count);
            Assert.Equal(new[] { 2 }, grid.Blocks[1][0][0].PointIndicies);
            Assert.Equal(new[] { 1 }, grid.Blocks[1][1][1].PointIndicies);
            // Zero cells on an axis throws, and so does a grid whose only point is left out.
            Assert.Throws<Exception>(() => new VoxelGrid(points, 0, 2, 2));
            Assert.Throws<Exception>(() => new VoxelGrid(new[] { new Point3D(0, 0, 0) }, 2, 2, 2));
        }

        [Fact]
        public void LaserPointsAreDrawnOverTheLaserImages()
        {
            Bitmap Filled(Color color)
            {
                var bitmap = new Bitmap(8, 8);
                using (var g = Graphics.FromImage(bitmap)) g.Clear(color);
                return bitmap;
            }
            var output = new Bitmap(8, 8);
            var laserA = Filled(Color.FromArgb(50, 50, 50));
            var laserB = Filled(Color.FromArgb(50, 50, 50));
            // Only the second laser image has a bright pixel, at (6, 6).
            laserB.SetPixel(6, 6, Color.FromArgb(200, 200, 200));
            // (20, 3) lies outside the 8 by 8 output; the call is expected to go through.
            LaserVisualizer.DrawPoints(output, new[] { new Position2D(1, 1), new Position2D(20, 3) }, laserA,
                new[] { new Position2D(5, 5) }, laserB);
            // The first list's points are drawn red and the second's lime; other pixels show the
            // laser images, including laserB's 200 at (6, 6).
            Assert.Equal(Color.Red.ToArgb(), output.GetPixel(1, 1).ToArgb());
            Assert.Equal(Color.Lime.ToArgb(), output.GetPixel(5, 5).ToArgb());
            Assert.Equal(Color.FromArgb(200, 200, 200).ToArgb(), output.GetPixel(6, 6).ToArgb());
            Assert.Equal(Color.FromArgb(50, 50, 50).ToArgb(), output.GetPixel(0, 0).ToArgb());
        }
    }
}
