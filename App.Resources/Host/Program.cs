using BrivaNix;
using System;
using System.Windows;
using System.Windows.Controls;

namespace App.Resources.Host
{
    /// <summary>
    /// Shows the ProjectPreviewer page in a window, after loading the project named on the command
    /// line, if any.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main(string[] args)
        {
            if (args.Length > 0)
                ProjectManager.Instance.LoadProject(args[0]);
            new Application().Run(new Window { Content = new Frame { Content = new ProjectPreviewer() } });
        }
    }
}
