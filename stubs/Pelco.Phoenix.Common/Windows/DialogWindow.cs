// Stand-in for the dialog library's window base: a plain WPF window that lays out a dialog's
// header, message and footer, with the properties that the config app sets.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Pelco.Phoenix.Common.Windows
{
    public class DialogWindow : Window
    {
        public DialogWindow()
        {
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            SizeToContent = SizeToContent.Height;
            ResizeMode = ResizeMode.NoResize;
        }

        public bool IsHeaderLineVisible { get; set; }

        public bool IsFooterLineVisible { get; set; } = true;

        public HorizontalAlignment FooterHorizontalAlignment { get; set; } = HorizontalAlignment.Right;

        public Thickness HeaderPadding { get; set; } = new Thickness(10);

        public object FooterContent { get; set; }

        /// <summary>
        /// Set by a dialog that this window lays out; a window with content of its own leaves it
        /// null.
        /// </summary>
        protected string DialogHeader { get; set; }

        protected string DialogMessage { get; set; }

        /// <summary>
        /// Lays the dialog out when it is shown, after its properties are set.
        /// </summary>
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (DialogHeader == null) return;

            var panel = new StackPanel();
            var header = new TextBlock { Text = DialogHeader, Padding = HeaderPadding };
            header.SetResourceReference(StyleProperty, "DialogHeaderTextStyle");
            panel.Children.Add(header);
            if (IsHeaderLineVisible) panel.Children.Add(new Separator());
            panel.Children.Add(new TextBlock { Text = DialogMessage, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(10) });
            if (IsFooterLineVisible) panel.Children.Add(new Separator());
            panel.Children.Add(new ContentControl { Content = FooterContent, HorizontalAlignment = FooterHorizontalAlignment, Margin = new Thickness(10) });
            Content = panel;
        }
    }

    public static class Win32
    {
        /// <summary>
        /// Ends the process at once with the exit code.
        /// </summary>
        public static void ExitProcess(uint exitCode)
        {
            Environment.Exit((int) exitCode);
        }
    }
}
