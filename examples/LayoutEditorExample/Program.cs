using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using LayoutEditor;

namespace LayoutEditorExample
{
    /// <summary>
    /// A window hosting the layout editor: it gives the editor its data, loads the profile, and saves the transforms.
    /// </summary>
    public static class Program
    {
        [STAThread]
        public static void Main()
        {
            ExampleLayoutEditorData data = new ExampleLayoutEditorData(AppDomain.CurrentDomain.BaseDirectory);
            LayoutEditorControl editor = new LayoutEditorControl();
            editor.LayoutEditorData = data;
            editor.MaxActionCount = 50;

            Window window = new Window() { Title = "Layout editor example", Width = 1100, Height = 750 };
            editor.PreModifyHandler = (sender, e) => window.Title = "Layout editor example (modified)";

            Button saveButton = new Button() { Content = "Save transforms", HorizontalAlignment = HorizontalAlignment.Left };
            saveButton.Click += (sender, e) =>
            {
                LayoutEditorControl.SaveTransformsForLayouts.SaveTransforms();
                window.Title = "Layout editor example";
            };

            DockPanel panel = new DockPanel();
            DockPanel.SetDock(saveButton, Dock.Top);
            panel.Children.Add(saveButton);
            panel.Children.Add(editor);
            window.Content = panel;
            window.Loaded += (sender, e) => LayoutEditorControl.ListsRefresher.Refresh();

            new Application().Run(window);
        }
    }
}
