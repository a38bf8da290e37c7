/*
 * Code-behind for a Frame-based month cell: the constructor loads its XAML, and a tap passes fixed
 * messages to Bug.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CalraRen
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MonthCellTemplate : Frame
    {
		public MonthCellTemplate()
		{                
			InitializeComponent();
		}

        // Called when this control is tapped      
        void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {           
            try
            {

                Bug("Adding Item To Calendar Day View");

                Bug("Calendar empty Item Tapped: ");
                  
            }
            catch (Exception)
            {
                // Any exception from the calls above ends here, reported as one fixed message.
                Bug("Calendar tap error");
            }
        }

        /// <summary>
        /// With an empty body, each call has no effect.
        /// </summary>
        void Bug(String msg)
        {
        }

    }

}
