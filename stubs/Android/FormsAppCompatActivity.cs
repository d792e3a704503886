// Stands in for Xamarin.Forms.Platform.Android.FormsAppCompatActivity and the renderers' part of the platform:
// the shown page realized, platform-enabled and sent Appearing/Disappearing, dialogs answered, lifecycle passed on.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.OS;
using Xamarin.Forms.Internals;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        /// <summary>The buttons the next dialogs are answered with (by their text); when empty an alert is
        /// accepted and an action sheet gets its first choice.</summary>
        public static readonly Queue<string> DialogAnswers = new Queue<string>();

        Application _application;
        Shell _shell;
        Page _shown;
        bool _started, _paused;

        protected void LoadApplication(Application application)
        {
            _application = application;
            MessagingCenter.Subscribe<Page, AlertArguments>(this, "Xamarin.SendAlert", OnAlert);
            MessagingCenter.Subscribe<Page, ActionSheetArguments>(this, "Xamarin.ShowActionSheet", OnActionSheet);
            application.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Application.MainPage)) Looper.Post(ShowMainPage); };
            Looper.Post(ShowMainPage); // the first layout, after OnStart and OnResume, as on a phone
        }

        protected override void OnStart()
        {
            if (!_started) _application?.SendStart();
            _started = true;
        }

        protected override void OnPause()
        {
            _paused = true;
            _application?.SendSleep();
        }

        protected override void OnResume()
        {
            if (_paused) _application?.SendResume();
            _paused = false;
        }

        public override void OnBackPressed()
        {
            // When no page handles back, this only logs it; FormsAppCompatActivity instead falls
            // through to Android's default handling, which finishes the activity.
            if (_application?.MainPage?.SendBackButtonPressed() != true)
                Console.WriteLine("back: nothing to go back to");
        }

        void ShowMainPage()
        {
            var main = _application.MainPage;
            if (main == null) return;
            // No native views are built: the page is only marked platform-enabled and sent
            // Appearing, whereas Xamarin.Forms creates renderers and lays it out.
            main.IsPlatformEnabled = true;
            if (main is Shell shell && shell != _shell)
            {
                _shell = shell;
                shell.Navigated += (s, e) => Looper.Post(ShowCurrentPage);
                shell.PropertyChanged += (s, e) => { if (e.PropertyName == nameof(Shell.CurrentItem)) Looper.Post(ShowCurrentPage); };
            }
            main.SendAppearing();
            ShowCurrentPage();
        }

        /// <summary>Creates the current Shell content's page, enables the pages on its stacks, and moves
        /// Appearing/Disappearing to the page now on screen.</summary>
        void ShowCurrentPage()
        {
            Page page = _application.MainPage;
            if (page is Shell shell && shell == _shell)
            {
                if (shell.CurrentItem?.CurrentItem?.CurrentItem is IShellContentController content)
                    content.GetOrCreateContent().IsPlatformEnabled = true;
                foreach (var p in shell.Navigation.NavigationStack.Concat(shell.Navigation.ModalStack).Where(p => p != null))
                    p.IsPlatformEnabled = true;
                page = shell.Navigation.ModalStack.LastOrDefault() ?? shell.CurrentPage;
            }
            if (page == _shown) return;
            _shown?.SendDisappearing();
            _shown = page;
            page?.SendAppearing();
        }

        /// <summary>
        /// Prints the alert instead of showing an Android dialog; the result is set on a later
        /// UI-thread turn.
        /// </summary>
        static void OnAlert(Page page, AlertArguments alert)
        {
            string answer = DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : alert.Accept ?? alert.Cancel;
            string buttons = string.Join("/", new[] { alert.Accept, alert.Cancel }.Where(b => b != null));
            Console.WriteLine($"alert: {alert.Title}: {alert.Message} [{buttons}] -> {answer}");
            Looper.Post(() => alert.SetResult(alert.Accept != null && answer == alert.Accept));
        }

        static void OnActionSheet(Page page, ActionSheetArguments sheet)
        {
            var buttons = (sheet.Buttons ?? Enumerable.Empty<string>()).ToList();
            string answer = DialogAnswers.Count > 0 ? DialogAnswers.Dequeue() : buttons.FirstOrDefault() ?? sheet.Cancel;
            Console.WriteLine($"action sheet: {sheet.Title} [{string.Join("/", buttons.Append(sheet.Destruction).Append(sheet.Cancel).Where(b => b != null))}] -> {answer}");
            Looper.Post(() => sheet.SetResult(answer));
        }
    }
}
