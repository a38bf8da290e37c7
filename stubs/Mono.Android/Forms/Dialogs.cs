// Stands in for the alert, action sheet and prompt dialogs Xamarin.Forms' Android platform shows: each is kept pending until the phone answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class PendingDialog
    {
        readonly Action<string> answer;

        internal PendingDialog(string kind, string title, string message, IEnumerable<string> buttons, Action<string> answer)
        {
            Kind = kind;
            Title = title;
            Message = message;
            Buttons = buttons.Where(b => !string.IsNullOrEmpty(b)).ToList();
            this.answer = answer;
        }

        public string Kind { get; }

        public string Title { get; }

        public string Message { get; }

        public IReadOnlyList<string> Buttons { get; }

        public string Text { get; set; }

        // Taps a button (or, for a prompt, sends its text with OK); null dismisses it as the back key does.
        public void Answer(string button)
        {
            answer(button);
        }
    }

    public static class Dialogs
    {
        static readonly List<PendingDialog> pending = new List<PendingDialog>();
        static readonly object subscriber = new object();

        public static IReadOnlyList<PendingDialog> Pending => pending;

        public static int Shown { get; private set; }

        internal static void Subscribe()
        {
            // No Android dialog is built; each request waits in Pending until Answer is called.
            MessagingCenter.Subscribe<Page, AlertArguments>(subscriber, Page.AlertSignalName, (page, a) =>
            {
                Add(new PendingDialog("alert", a.Title, a.Message, new[] { a.Cancel, a.Accept }, null), choice => a.SetResult(choice != null && choice == a.Accept));
            });
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(subscriber, Page.ActionSheetSignalName, (page, a) =>
            {
                var buttons = new List<string> { a.Destruction };
                buttons.AddRange(a.Buttons ?? Enumerable.Empty<string>());
                buttons.Add(a.Cancel);
                Add(new PendingDialog("actions", a.Title, null, buttons, null), choice => a.SetResult(choice ?? a.Cancel));
            });
            MessagingCenter.Subscribe<Page, PromptArguments>(subscriber, Page.PromptSignalName, (page, a) =>
            {
                PendingDialog dialog = null;
                dialog = Add(new PendingDialog("prompt", a.Title, a.Message, new[] { a.Cancel, a.Accept }, null), choice => a.SetResult(choice == null || choice == a.Cancel ? null : choice == a.Accept ? dialog.Text ?? a.InitialValue ?? "" : choice));
                dialog.Text = a.InitialValue;
            });
        }

        /// <summary>
        /// Answering removes the dialog from Pending before the page gets its result.
        /// </summary>
        static PendingDialog Add(PendingDialog shown, Action<string> complete)
        {
            PendingDialog dialog = null;
            dialog = new PendingDialog(shown.Kind, shown.Title, shown.Message, shown.Buttons, choice =>
            {
                pending.Remove(dialog);
                complete(choice);
            });
            pending.Add(dialog);
            Shown++;
            return dialog;
        }
    }
}
