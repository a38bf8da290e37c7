/*
 * Chooses each inbox row's template from its Classification. Adverts, user replies, no-reply rows
 * and show/hide-reply rows each map to one of the four template properties, and a property left
 * unset yields null.
 */
using Xamarin.Forms;
namespace CalraRen.Helper.LVDataTemplates
{
    public class InboxDataTemplate : DataTemplateSelector
    {
        public DataTemplate AdHeaderTemplate { get; set; }
        public DataTemplate ReplyHeaderTemplate { get; set; }
        public DataTemplate NoReplyHeaderTemplate { get; set; }
        public DataTemplate ShowMoreReplyHeaderTemplate { get; set; }
        public InboxDataTemplate()
        {

        }
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var template = new DataTemplate();
            // Items that are not InboxAdMessages make this cast throw; a classification outside
            // the four cases returns the empty template created above.
            var classificationType = ((Models.InboxAdMessages)item).Classification;
            switch (classificationType)
            {
                case Models.InboxClassification.Advert:
                    template = AdHeaderTemplate;
                    break;
                case Models.InboxClassification.User:
                    template = ReplyHeaderTemplate;
                    break;
                case Models.InboxClassification.NoReply:
                    template = NoReplyHeaderTemplate;
                    break;
                case Models.InboxClassification.ShowHideReply:
                    template = ShowMoreReplyHeaderTemplate;
                    break;
            }
            return template;
        }
    }
}
