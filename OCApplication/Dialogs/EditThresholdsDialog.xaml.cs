/*
 * Code-behind for a dialog that edits the threshold list held by the passed-in model. Create and
 * delete change Model.Thresholds directly through the collection view, so the model holds every
 * change as soon as it is made. Cancel only closes the dialog and does not undo those changes,
 * while Save closes it with a true result. A size handler keeps the single column as wide as the
 * list.
 */
using OCApplication.Controls;
using OCApplication.Dialogs.Models;
using OCApplication.Types;
using Pelco.Phoenix.Common.Dialogs;
using Prism.Commands;
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace OCApplication.Dialogs
{
	/// <summary>
	/// Interaction logic for EditThresholdsDialog.xaml
	/// </summary>
	internal partial class EditThresholdsDialog : HighVisibilityDialog
	{
		/// <summary>
		/// The collection view's current item, or null when nothing is current.
		/// </summary>
		private ThresholdItemControl SelectedItem => Thresholds.CurrentItem as ThresholdItemControl;

		public DelegateCommand DeleteThresholdCmd { get; }
		public DelegateCommand CreateThresholdCmd { get; }
		public DelegateCommand CancelCmd { get; }
		public DelegateCommand SaveCmd { get; }

		public EditThresholdsModel Model { get; }
		public ICollectionView Thresholds { get; }

		public EditThresholdsDialog(EditThresholdsModel model)
		{
			InitializeComponent();
			DataContext = this;

			Model = model;
			CreateThresholdCmd = new DelegateCommand(OnCreateThreshold);
			DeleteThresholdCmd = new DelegateCommand(OnDeleteThreshold);
			CancelCmd = new DelegateCommand(OnCancel);
			SaveCmd = new DelegateCommand(OnSave);

			Thresholds = CollectionViewSource.GetDefaultView(Model.Thresholds);

			SizeChanged += EditThresholdsDialogSizeChanged;
		}

		private void OnCreateThreshold()
		{
			// A new control with default values is appended at the end of the list.
			var item = new ThresholdItemControl();
			Model.Thresholds.Add(item);
		}

		private void OnDeleteThreshold()
		{
			var item = SelectedItem;
			// Does nothing when no item is current.
			if (item == null) { return; }

			Model.Thresholds.Remove(item);
		}

		private void OnCancel()
		{
			Close();
		}

		private void OnSave()
		{
			DialogResult = true;
		}

		private void EditThresholdsDialogSizeChanged(object sender, SizeChangedEventArgs e)
		{
			if (double.IsNaN(thresholdsListView.ActualWidth))
			{
				thresholdsListView.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			}

			var sv = thresholdsListView.GetChildOfType<ScrollViewer>();
			// Width is the list width less 10, less 10 more with a visible vertical scrollbar,
			// never below zero.
			var w = thresholdsListView.ActualWidth - 10;
			w -= sv.ComputedVerticalScrollBarVisibility == Visibility.Visible ? 10 : 0;
			w = Math.Max(0, w);
			thresholdsColumn.Width = w;
		}
	}
}
