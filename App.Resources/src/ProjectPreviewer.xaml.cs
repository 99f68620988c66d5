/*
 * For a logged-in session, this exports the current mesh to OBJ and texture files off the UI
 * thread and uploads them with progress reporting. It then polls publishing until the creation
 * reaches state 1, giving up after two minutes. Cancellation ends quietly, HTTP errors below 500
 * show their own message, and other failures are logged and replaced by a generic message. After a
 * successful publish it exports the project contents and offers to open the published page.
 */
using FENVOTRO.Util;
using TalvoTia.UI.Modals;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

namespace App.Resources
{
    public sealed partial class ProjectPreviewer : Page
    {
        private async Task ExportAndOpenWebUIAsync()
        {
            if (!AppSession.Current.LoggedIn)
                return;

            // The token source is kept in a field rather than a local, and the finally block
            // disposes and clears it whatever the outcome.
            _uploadCancellationTokenSource = new CancellationTokenSource();
            IsUploading = true;
            var creation = _meshManager.Creation;
            var progressReporter = new Progress<double>(UploadProgressHandler);

            try
            {
                var toReturn = await Task.Run(GenerateObjForWebUIExport, _uploadCancellationTokenSource.Token);
                await creation.UploadProject(toReturn.ObjPath, toReturn.TexturePath, _uploadCancellationTokenSource.Token, progressReporter);

                // The two-minute timer is linked with the upload token, so polling stops on either
                // signal. The catch filter checks the timer, so only a timeout becomes an error; a
                // plain cancel still reaches the outer handler.
                using (var cts = new CancellationTokenSource(TimeSpan.FromMinutes(2)))
                using (var linkedCts = CancellationTokenSource.CreateLinkedTokenSource(_uploadCancellationTokenSource.Token,
                    cts.Token))
                {
                    var cancellationToken = linkedCts.Token;
                    UploadProgressHandler(-1);
                    // Each pass waits one second and then publishes. A state of -1 after
                    // publishing is raised as a 400 HttpException, so the user sees the resource
                    // text without the error being logged.
                    while (creation.State != 1)
                    {
                        try
                        {
                            await Task.Delay(TimeSpan.FromSeconds(1), cancellationToken);
                            await creation.PublishAndWait(cancellationToken);
                        }
                        catch (OperationCanceledException) when (cts.IsCancellationRequested)
                        {
                            throw new Exception("Webpage generation timed out. Please try again.");
                        }
                        //in case of unforseen problems where PublishAndWait doesn't throw an error and assign error status to the project status
                        if (creation.State == -1)
                            throw new HttpException((int)System.Net.HttpStatusCode.BadRequest, ResourceStrings.GetText020());
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Cancellation from the upload token ends the method without any dialog.
                return;
            }
            catch (HttpException ex) when (ex.GetHttpCode() < 500)
            {
                // Status codes of 500 and above fall through to the general handler, which also
                // logs and reports.
                new MessageDialog
                {
                    Content = ex.Message,
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
                return;
            }
            catch (Exception ex)
            {
                Logger.LogAndReport(ex, LogLevel.Error);
                new MessageDialog
                {
                    Content = ResourceStrings.GetText020(),
                    Owner = Window.GetWindow(this)
                }.ShowDialog();
                return;
            }
            finally
            {
                IsUploading = false;
                _uploadCancellationTokenSource.Dispose();
                _uploadCancellationTokenSource = null;
                UploadProgressHandler(0);
            }
            // This is reached only when no exception occurred, because every catch block returns.
            _meshManager.ExportProjectContents();
            var window = new ConfirmDialog
            {
                Content = ResourceStrings.GetText040(),
                YesButtonText = ResourceStrings.Text093,
                NoButtonText = ResourceStrings.No,
            };
            window.SetDoNotShowKey(Localizer.GetString(-201608834));
            window.DoNotShowBehaviour = ModalWindowDoNotShowBehaviour.DoNotShowNo;
            window.Owner = Window.GetWindow(this);
            if (window.ShowDialog().Value)
            {
                try
                {
                    // A failure to launch the link is logged and reported but not shown to the
                    // user.
                    Process.Start(creation.Href.ToString());
                }
                catch (Exception ex)
                {
                    Logger.LogAndReport(ex, LogLevel.Error);
                }
            }
        }
    }
}
