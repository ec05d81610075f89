// Stand-in for the dialog library's confirmation dialogs: plain WPF windows.
using System;
using System.Windows;
using System.Windows.Controls;
using Pelco.Phoenix.Common.Interfaces;
using Pelco.Phoenix.Common.Threading;
using Pelco.Phoenix.Common.Windows;

namespace Pelco.Phoenix.Common.Dialogs
{
    public class DialogButtonModel
    {
        public DialogButtonModel(string label)
        {
            Label = label;
        }

        public string Label { get; }

        /// <summary>
        /// Pressed, or Escape, the dialog answers false.
        /// </summary>
        public bool CancelButton { get; set; }

        /// <summary>
        /// Enter presses it.
        /// </summary>
        public bool DefaultButton { get; set; }
    }

    public class ConfirmationDialogViewModel
    {
        public ConfirmationDialogViewModel(string header, string message, double width, params DialogButtonModel[] buttons)
        {
            Header = header;
            Message = message;
            Width = width;
            Buttons = buttons;
        }

        public string Header { get; }

        public string Message { get; }

        public double Width { get; }

        public DialogButtonModel[] Buttons { get; }
    }

    /// <summary>
    /// ShowDialog answers true for a button that is not a cancel button, else false.
    /// </summary>
    public class ConfirmationDialog : DialogWindow
    {
        public ConfirmationDialog(ConfirmationDialogViewModel model)
        {
            DialogHeader = model.Header;
            DialogMessage = model.Message;
            Width = model.Width;

            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            foreach (var buttonModel in model.Buttons)
            {
                var button = new Button { Content = buttonModel.Label, IsCancel = buttonModel.CancelButton, IsDefault = buttonModel.DefaultButton };
                button.SetResourceReference(StyleProperty, "DialogButtonStyle");
                button.Click += (sender, e) => DialogResult = !buttonModel.CancelButton;
                buttons.Children.Add(button);
            }
            FooterContent = buttons;
        }
    }

    public class AutoDismissConfirmationViewModel
    {
        public AutoDismissConfirmationViewModel(string header, string message, TimeSpan time, SchedulerFactory schedulerFactory)
        {
            Header = header;
            Message = message;
            Time = time;
            SchedulerFactory = schedulerFactory;
        }

        public string Header { get; }

        public string Message { get; }

        public TimeSpan Time { get; }

        public SchedulerFactory SchedulerFactory { get; }
    }

    /// <summary>
    /// Closes itself the given time after it is shown.
    /// </summary>
    public class AutoDismissConfirmationDialog : DialogWindow
    {
        public AutoDismissConfirmationDialog(AutoDismissConfirmationViewModel model)
        {
            DialogHeader = model.Header;
            DialogMessage = model.Message;
            Width = 300;
            Loaded += (sender, e) => model.SchedulerFactory.Schedule(model.Time, Close);
        }
    }

    /// <summary>
    /// A large dialog whose content the deriving window gives; HeaderText and HeaderMessage are
    /// for that content to show.
    /// </summary>
    public class LargeHighVisibilityDialog : Window, ICloseable
    {
        public LargeHighVisibilityDialog()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
        }

        public string HeaderText { get; set; }

        public string HeaderMessage { get; set; }
    }
}
