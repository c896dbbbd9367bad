/*
 * Code-behind for a dialog that shows the counters picked from a checkable tree. The tree and the
 * picked counters are both shown through sorted default views of collections owned by the
 * passed-in model. Every rebuild of the picked list goes through CheckBoxClicked, which re-reads
 * the whole tree. Init runs it once after the model reports it is loaded, and the check boxes call
 * it on each click. A size handler keeps the single column of the selected list as wide as the
 * list.
 */
using OCApplication.Dialogs.Models;
using OCApplication.Dialogs.Types;
using OCApplication.Models;
using OCApplication.Types;
using OCCommon.Extensions;
using TaskExtensions = OCCommon.Extensions.TaskExtensions;
using Pelco.Phoenix.Common.Dialogs;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OCApplication.Dialogs
{
	/// <summary>
	/// Interaction logic for EditCountersDialog.xaml
	/// </summary>
	internal partial class EditCountersDialog : LargeHighVisibilityDialog
	{
		public DelegateCommand CancelCmd { get; }
		public DelegateCommand SaveCmd { get; }

		public EditCountersModel Model { get; }
		public ICollectionView TreeItems { get; }
		public ICollectionView Counters { get; }

		public EditCountersDialog(EditCountersModel model)
		{
			InitializeComponent();
			DataContext = this;
			Model = model;
			CancelCmd = new DelegateCommand(OnCancel);
			SaveCmd = new DelegateCommand(OnSave);

			TreeItems = CollectionViewSource.GetDefaultView(Model.TreeItems);
			TreeItems.SortDescriptions.Add(new SortDescription("Name", ListSortDirection.Ascending));

			Counters = CollectionViewSource.GetDefaultView(Model.Counters);
			// Nested property paths sort counters by camera name first, then by counter name
			// within the same camera.
			Counters.SortDescriptions.Add(new SortDescription("Camera.Name", ListSortDirection.Ascending));
			Counters.SortDescriptions.Add(new SortDescription("Counter.Name", ListSortDirection.Ascending));

            SizeChanged += EditCountersDialogSizeChanged;

			// Init is started without being awaited, so the constructor returns before the model
			// has loaded.
			Init().RunAsync();
        }

		private async Task Init()
		{
			// Waits with a 30-second limit for Model.IsLoaded, so the first rebuild sees the
			// loaded tree.
			await TaskExtensions.WaitForTruth(() => Model.IsLoaded, TimeSpan.FromSeconds(30));
			// Called with null arguments, which CheckBoxClicked never reads.
			CheckBoxClicked(null, null);
		}

		private void OnCancel()
		{
			// Closes without setting DialogResult, so a ShowDialog caller does not get true.
			Close();
		}

		private void OnSave()
		{
			// When the window is shown with ShowDialog, setting DialogResult closes it and returns
			// true to the caller.
			DialogResult = true;
		}

		private void EditCountersDialogSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (double.IsNaN(selectedListView.ActualWidth))
			{
				selectedListView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}

			var sv = selectedListView.GetChildOfType<ScrollViewer>();
			// Leaves a 10-unit margin and takes off 10 more when the vertical scrollbar shows,
			// floored at zero; for example, 300 wide with a scrollbar gives 280.
			var w = selectedListView.ActualWidth - 10;
			w -= sv.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 10 : 0;
			w = Math.Max(0, w);
			selectedColumn.Width = w;
		}

		private void CheckBoxClicked(object sender, RoutedEventArgs e)
		{
			// Flattens every root and its descendants so that checked items at any depth count.
			var selectedItems = from t in Model.TreeItems.SelectMany(t => t.DescendantsAndSelf())
								where t.IsChecked
								select t;

			// Rebuilds from scratch on each click rather than tracking single changes.
			Model.Counters.Clear();
			Model.SelectedLines = 0;

			foreach (var item in selectedItems)
			{
				// Checked nodes whose Data is not a CounterModel are skipped; for example, 3
				// checked nodes of which 2 hold counters give SelectedLines 2.
				if (item.Data is CounterModel counter)
				{
					++Model.SelectedLines;
					Model.Counters.Add(counter);
				}
			}
		}
	}
}
