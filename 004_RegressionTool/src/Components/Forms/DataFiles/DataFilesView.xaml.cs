/*
 * Holds an editable copy of a step's data files in an observable collection bound to the grid, so
 * adds and removes show at once. ShowDialog builds the view, stores the apply callback and opens
 * it in a fixed 600 by 400 window. Nothing reaches the caller until Apply hands over the list and
 * closes the window. Cancel closes without calling back.
 */
using Microsoft.Win32;
using RegressionTool.Components.Controls.Forms;
using RegressionTool.Components.Helpers;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace RegressionTool.Components.Forms.DataFiles
{
    /// <summary>Edits the data files of a step: local files (static) or names of files in the region (dynamic).</summary>
    public partial class DataFilesView : UserControl
    {
        private readonly ObservableCollection<DataFile> _Files;
        /// <summary>
        /// Set only through ShowDialog. A view built with the public constructor alone has no
        /// callback, and Apply then just closes the window.
        /// </summary>
        private Action<IEnumerable<DataFile>> _Apply;

        public DataFilesView(IEnumerable<DataFile> files)
        {
            InitializeComponent();
            // A null list starts the view empty. The collection is a new one, so adding or
            // removing rows never changes the caller's sequence.
            _Files = new ObservableCollection<DataFile>(files ?? Enumerable.Empty<DataFile>());
            FilesGrid.ItemsSource = _Files;
        }

        public static void ShowDialog(IEnumerable<DataFile> files, Action<IEnumerable<DataFile>> apply, string title)
        {
            var form = new DataFilesView(files) { _Apply = apply };
            DialogService.ShowDialog(form, new WindowOptions { Title = title, SizeType = WindowOptions.SizeTypeEnum.Absolute, Width = 600, Height = 400 });
        }

        private void AddFiles_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Multiselect = true };
            // ShowDialog returns a nullable bool, and only true adds files. Picked files are added
            // as they come, with no check against entries already listed.
            if (dialog.ShowDialog() == true)
                foreach (var file in dialog.FileNames)
                    _Files.Add(new DataFile(new FileInfo(file)));
        }

        private void AddName_Click(object sender, RoutedEventArgs e)
        {
            var name = NameBox.Text.Trim();
            // Blank input is ignored, and a name already present as a dynamic entry is not added
            // twice. For example, "  a.csv " trims to "a.csv" and is skipped if that name is
            // listed. The box is cleared in every case.
            if (name.Length > 0 && !_Files.Any(x => x.Type == FileType.Dynamic && x.Name == name))
                _Files.Add(new DataFile(name));
            NameBox.Clear();
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // SelectedItems is copied first because removing rows from the bound collection
            // changes the selection while it is being enumerated.
            foreach (var file in FilesGrid.SelectedItems.Cast<DataFile>().ToList())
                _Files.Remove(file);
        }

        private void Apply_Click(object sender, RoutedEventArgs e)
        {
            // ToList hands the callback a snapshot of the rows as they are at this moment.
            _Apply?.Invoke(_Files.ToList());
            Window.GetWindow(this)?.Close();
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this)?.Close();
        }
    }
}
