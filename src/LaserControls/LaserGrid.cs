/*
 * When Delay is positive, the grid hides itself once loaded and becomes visible again after Delay
 * milliseconds; the change is made on the application's dispatcher thread.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace LaserControls
{
    public class LaserGrid : Grid
    {
        public int Delay { get; set; }

        public LaserGrid()
        {
            // Removing the handler before adding it keeps it attached only once.
            Loaded -= Loaded_Handler;
            Loaded += Loaded_Handler;
        }

        private void Loaded_Handler(object sender, RoutedEventArgs e)
        {
            if (Delay <= 0) return;
            Visibility = Visibility.Hidden;
            var window = Window.GetWindow(this);
            if (window != null)
            {
                window.Closed -= OnWindowClosed;
                window.Closed += OnWindowClosed;
            }
            Task.Run(() =>
            {
                // The wait runs on a pool thread, so the UI stays responsive.
                System.Threading.Thread.Sleep(Delay);
                Application.Current.Dispatcher.Invoke(delegate { Visibility = Visibility.Visible; });
            });
        }

        private void OnWindowClosed(object s, EventArgs e)
        {
            Window.GetWindow(this).Closed -= OnWindowClosed;
        }
    }
}
