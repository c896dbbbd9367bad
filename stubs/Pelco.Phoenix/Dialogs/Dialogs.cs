// Stand-in for Phoenix's windows and dialogs: a regular window and high-visibility dialogs themed from the global
// theme's brushes, and a confirmation dialog whose buttons close it (cancel: false, others: true).
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelco.Phoenix.Common.Dialogs
{
    public class RegularWindow : Window
    {
        public RegularWindow()
        {
            SetResourceReference(BackgroundProperty, "RegularBackgroundBrush");
            SetResourceReference(ForegroundProperty, "RegularForegroundBrush");
        }
    }

    public class HighVisibilityDialog : Window
    {
        public HighVisibilityDialog()
        {
            Width = 600;
            Height = 400;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            SetResourceReference(BackgroundProperty, "HighVisibilityBackgroundBrush");
            SetResourceReference(ForegroundProperty, "HighVisibilityForegroundBrush");
        }
    }

    public class LargeHighVisibilityDialog : HighVisibilityDialog
    {
        public LargeHighVisibilityDialog()
        {
            Width = 900;
            Height = 600;
        }
    }

    public class DialogButtonModel
    {
        public DialogButtonModel(string text, ICommand command, object commandParameter, bool isDefault, bool isCancel)
        {
            Text = text;
            Command = command;
            CommandParameter = commandParameter;
            IsDefault = isDefault;
            IsCancel = isCancel;
        }

        public string Text { get; }
        public ICommand Command { get; }
        public object CommandParameter { get; }
        public bool IsDefault { get; }
        public bool IsCancel { get; }
    }

    public class ConfirmationDialogViewModel
    {
        public ConfirmationDialogViewModel(string title, string text, params DialogButtonModel[] buttons)
        {
            Title = title;
            Text = text;
            Buttons = buttons;
        }

        public string Title { get; }
        public string Text { get; }
        public IEnumerable<DialogButtonModel> Buttons { get; }
    }

    public class ConfirmationDialog : HighVisibilityDialog
    {
        public ConfirmationDialog(ConfirmationDialogViewModel viewModel)
        {
            Title = viewModel.Title;
            SizeToContent = SizeToContent.WidthAndHeight;
            var buttons = new StackPanel {Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right};
            foreach (var model in viewModel.Buttons)
            {
                var button = new Button {Content = model.Text, IsDefault = model.IsDefault, IsCancel = model.IsCancel, MinWidth = 75, Margin = new Thickness(4)};
                button.Click += (s, e) =>
                {
                    model.Command?.Execute(model.CommandParameter);
                    DialogResult = !model.IsCancel;
                };
                buttons.Children.Add(button);
            }
            Content = new StackPanel {Margin = new Thickness(12), Children = {new TextBlock {Text = viewModel.Text, TextWrapping = TextWrapping.Wrap, MaxWidth = 400}, buttons}};
        }
    }
}
