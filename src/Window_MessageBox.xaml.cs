/*
 * A message dialog that shows the given text in a label; its button sets DialogResult to true and
 * closes it, and pressing the left mouse button on the window drags it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace BackupUtility
{
    public partial class Window_MessageBox : Window
    {
        public Window_MessageBox(string message)
        {
            InitializeComponent();
            textBlockMessage.Content = message;
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            this.DialogResult = true;
            this.Close();
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }

    }
}
