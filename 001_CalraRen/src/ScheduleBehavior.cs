/*
 * Attaches to a content page and, on attach, finds the page's control named schedule.
 */
using Xamarin.Forms;

namespace CalraRen
{
	internal class ScheduleBehavior : Behavior<ContentPage>
	{
		/// <summary>
		/// Set only in OnAttachedTo, so it is unset before the behavior is attached.
		/// </summary>
		Syncfusion.SfSchedule.XForms.SfSchedule schedule;

		protected override void OnAttachedTo(ContentPage bindable)
		{
			base.OnAttachedTo(bindable);
			schedule = bindable.FindByName<Syncfusion.SfSchedule.XForms.SfSchedule>("schedule");
		}
	}
}
