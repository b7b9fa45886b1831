using System.Windows;
using WelriRa.Property;
using WPF = System.Windows.Controls;

namespace WelriRa
{
   /// <summary>
   /// Dialog for inputing the number of cylinders
   /// </summary>
   public partial class CylinderCountDialog : Window
   {
      /// <summary>
      /// Used only for centering; it must already have a valid size and position when this dialog
      /// first activates.
      /// </summary>
      private Window parentWindow;
      private bool activatedAtLeastOnce;

      private PpmToRpmConverter ppmToRpmCalculator;

      private IntProperty intProperty;

      /// <summary>
      /// A dialog box that lets the user change the number of cylinders via a spin control
      /// </summary>
      public CylinderCountDialog(Window parentWindow,
                                 PpmToRpmConverter ppmToRpmCalculator)
      {
         InitializeComponent();

         this.parentWindow = parentWindow;
         this.ppmToRpmCalculator = ppmToRpmCalculator;

         // Limits the spin control to 1 through 2000 cylinders.
         intProperty = new IntProperty("CylinderCount",
                                       "Number of Cylinders",
                                       1,
                                       2000,
                                       1);
         // Loads the current cylinder count from the converter, so the spinner opens on the
         // existing value.
         intProperty.InitializeFrom(this.ppmToRpmCalculator);
         // No live update is wanted; the value is written back only when OK is pressed.
         intProperty.AddUIControls(stackPanel, DoNothing);
      }

      protected override void OnActivated(System.EventArgs e)
      {
         base.OnActivated(e);

         //Make sure that the first time we get activated, we center ourselves
         //on the gauge editor form
         if (!activatedAtLeastOnce)
         {
            activatedAtLeastOnce = true;

            //Center ourselves within the parent
            double parentHorizontalCenter = parentWindow.Left + (parentWindow.ActualWidth / 2.0);
            double parentVerticalCenter = parentWindow.Top + (parentWindow.ActualHeight / 2.0);
            // ActualWidth and ActualHeight are known only after layout, which is why this runs on
            // activation rather than in the constructor.
            double thisHorizontalCenter = this.ActualWidth / 2.0;
            double thisVerticalCenter = this.ActualHeight / 2.0;

            this.Left = parentHorizontalCenter - thisHorizontalCenter;
            this.Top = parentVerticalCenter - thisVerticalCenter;
         }
      }

      public void DoNothing()
      {
      }

      public void OnOK( object sender, RoutedEventArgs a )
      {
         // Closing the window any other way skips this, so the converter keeps its old count.
         intProperty.ApplyTo( ppmToRpmCalculator );
         Close();
      }
   }
}
