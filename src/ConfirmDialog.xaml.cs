/*
 * Shows a modal confirmation overlay that covers its owner window exactly and reports the choice
 * through IsConfirmed and DialogResult. Blank constructor arguments fall back to the default
 * texts. When loaded, the dialog focuses the primary button and snaps to the owner, then follows
 * the owner's moves and resizes through handlers attached in OnSourceInitialized and detached in
 * OnClosed. A primary click or Enter confirms; a secondary click, Escape or a click on the bare
 * overlay cancels, and setting DialogResult closes a dialog shown with ShowDialog.
 */
using System.Windows;
using System.Windows.Input;

namespace DORVOLOR
{
    public partial class ConfirmDialog : Window
    {
        public bool IsConfirmed { get; private set; } = false;

        public ConfirmDialog(string message = "Are you sure?", string primaryText = "OK", string secondaryText = "Cancel")
        {
            InitializeComponent();
            MessageText.Text = string.IsNullOrWhiteSpace(message) ? "Are you sure?" : message;
            BtnPrimary.Content = string.IsNullOrWhiteSpace(primaryText) ? "OK" : primaryText;
            BtnSecondary.Content = string.IsNullOrWhiteSpace(secondaryText) ? "Cancel" : secondaryText;

            PreviewKeyDown += ConfirmDialog_PreviewKeyDown;
            // Focusing the primary button makes Enter confirm by default. Snapping again here
            // repeats the one in OnSourceInitialized once layout has run.
            Loaded += (_, __) => { BtnPrimary.Focus(); SnapToOwnerBounds(); };
        }

        protected override void OnSourceInitialized(System.EventArgs e)
        {
            base.OnSourceInitialized(e);
            if (Owner != null)
            {
                Owner.LocationChanged += Owner_Changed;
                Owner.SizeChanged    += Owner_Changed;
            }
            SnapToOwnerBounds();
        }

        protected override void OnClosed(System.EventArgs e)
        {
            if (Owner != null)
            {
                // The owner outlives the dialog, so without detaching, its events would keep the
                // closed dialog referenced and keep calling into it.
                Owner.LocationChanged -= Owner_Changed;
                Owner.SizeChanged    -= Owner_Changed;
            }
            base.OnClosed(e);
        }

        private void Owner_Changed(object? sender, System.EventArgs e) => SnapToOwnerBounds();

        private void SnapToOwnerBounds()
        {
            if (Owner == null) return;
            // Zero sizes, as before the owner is laid out, are skipped so the dialog keeps its own
            // size instead of collapsing to 0x0.
            if (Owner.ActualWidth > 0 && Owner.ActualHeight > 0)
            {
                Left = Owner.Left; Top = Owner.Top;
                Width  = Owner.ActualWidth;
                Height = Owner.ActualHeight;
            }
        }

        private void BtnPrimary_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = true;
            DialogResult = true;
        }

        private void BtnSecondary_Click(object sender, RoutedEventArgs e)
        {
            IsConfirmed = false;
            DialogResult = false;
        }

        private void OverlayRoot_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // Only clicks landing directly on the overlay root cancel; clicks on child elements
            // such as the buttons or the message do not.
            if (e.OriginalSource == OverlayRoot)
            {
                IsConfirmed = false;
                DialogResult = false;
            }
        }

        private void ConfirmDialog_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter confirms unless the secondary button has keyboard focus, so tabbing to it and
            // pressing Enter cancels; Handled stops the key from also reaching the focused button.
            if (e.Key == Key.Enter) { IsConfirmed = !BtnSecondary.IsKeyboardFocused; DialogResult = IsConfirmed; e.Handled = true; }
            else if (e.Key == Key.Escape) { IsConfirmed = false; DialogResult = false; e.Handled = true; }
        }
    }
}
