/*
 * Drives the real LoginForm to check how a remembered user name is offered and how a locked log-in
 * shows it. Answer arms a Windows Forms timer just before the blocking GetCredential call. The
 * timer polls for the visible form, records what it shows, fills it in and clicks OK. The
 * remembered name lives in an ApplicationRegistry entry, which each test sets first and clears in
 * finally so it does not leak into other tests.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using ElvaVio.Connection;
using ElvaVio.OfficeConnect.Clients.Interfaces;
using ElvaVio.OfficeConnect.Common;
using ElvaVio.OfficeConnect.Windows;
using ElvaVio.OfficeConnect.Windows.Configuration;
using Xunit;

namespace ElvaVio.OfficeConnect.Clients.Windows.Tests
{
    /// <summary>
    /// The log-in form as the log-in asks for a user name and password (Windows Forms: needs an X
    /// display, DISPLAY=:99 with Xvfb).
    /// </summary>
    public class LoginViewClientTests
    {
        [Fact]
        public void ARememberedUserNameIsOfferedAgainAndALockedLogInKeepsTheLastUser()
        {
            // Initializes the registry for Excel before its entries are read or written.
            ApplicationRegistry.Initialize(ProductIdentity.Excel, null);
            // Clears the remembered name so the first form opens empty.
            ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, string.Empty);
            try
            {
                // NoSizes keeps no window size, so the form opens at its own size.
                var client = new LoginViewClient(new NoSizes());
                var provider = new UserLoginProvider();

                // First log-in: an empty form; OK stays off until both boxes hold text.
                FormState first = Answer(form =>
                {
                    // OK starts disabled on the empty form.
                    Assert.False(OkButton(form).Enabled);
                    form.UserName = "analyst";
                    Assert.False(OkButton(form).Enabled);
                    PasswordBox(form).Text = "secret";
                    Assert.True(OkButton(form).Enabled);
                    // Ticking remember is what makes the next form offer "analyst".
                    form.RememberUserName = true;
                });
                // The timer armed by Answer ticks on this thread, so it can act only while this
                // call keeps window messages flowing.
                LoginResult result = client.GetCredential(provider, false);
                // The first form showed an empty name, remember off, and an editable name box.
                Assert.Equal(new FormState(string.Empty, false, true), first.Seen);
                Assert.Equal("analyst", ((UserCredential)result.Credential).UserName);

                // The next log-in offers the remembered name.
                FormState second = Answer(form => PasswordBox(form).Text = "secret");
                client.GetCredential(provider, false);
                // The second form offers the saved name with remember ticked.
                Assert.Equal(new FormState("analyst", true, true), second.Seen);

                // A locked log-in (the session of the same user ran out) shows the last user, unchangeable.
                FormState locked = Answer(form => PasswordBox(form).Text = "secret");
                // Passing true locks the log-in, so the name box must be disabled.
                client.GetCredential(provider, true);
                Assert.Equal("analyst", locked.Seen.UserName);
                Assert.False(locked.Seen.UserNameEnabled);
            }
            finally
            {
                ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, string.Empty);
            }
        }

        [Fact]
        public void ALockedLogInBeforeAnyOtherOffersTheRememberedUser()
        {
            ApplicationRegistry.Initialize(ProductIdentity.Excel, null);
            // Presets the remembered name before any form has been shown.
            ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, "analyst");
            try
            {
                var client = new LoginViewClient(new NoSizes());

                // Without a name OK stays off, so the form is closed instead.
                FormState locked = Answer(form =>
                {
                    PasswordBox(form).Text = "secret";
                    // If OK stays disabled, the form is closed instead of confirmed.
                    if (!OkButton(form).Enabled)
                    {
                        form.Close();
                    }
                });
                LoginResult result = client.GetCredential(new UserLoginProvider(), true);

                Assert.Equal("analyst", locked.Seen.UserName);
                Assert.False(locked.Seen.UserNameEnabled);
                // Even on this path the returned credential carries the remembered name.
                Assert.Equal("analyst", ((UserCredential)result.Credential).UserName);
            }
            finally
            {
                ApplicationRegistry.SetStringValue(ApplicationRegistry.Entry.AdaptivePlanningUserName, string.Empty);
            }
        }

        /// <summary>
        /// Plays the user at the next log-in form: notes what it shows, fills it in and presses OK.
        /// </summary>
        private static FormState Answer(Action<LoginForm> fill)
        {
            // Only Seen matters on this holder. It is returned before the form appears, so callers
            // read Seen after GetCredential returns.
            var state = new FormState(null, false, false);
            // Every 50 ms, checked on the UI thread.
            var timer = new Timer { Interval = 50 };
            timer.Tick += (sender, e) =>
            {
                LoginForm form = Application.OpenForms.OfType<LoginForm>().FirstOrDefault();
                // Keeps polling until a LoginForm exists and is visible.
                if (form == null || !form.Visible)
                {
                    return;
                }

                // Stopped and disposed first, so one form is answered once.
                timer.Stop();
                timer.Dispose();
                // Recorded before fill changes any box.
                state.Seen = new FormState(form.UserName, form.RememberUserName, UserNameBox(form).Enabled);
                fill(form);
                OkButton(form).PerformClick();
            };
            timer.Start();
            return state;
        }

        /// <summary>
        /// The form's AcceptButton is its OK button.
        /// </summary>
        private static Button OkButton(LoginForm form) => (Button)form.AcceptButton;

        /// <summary>
        /// The password box is the only text box that masks input; Single throws if the form has
        /// none or several.
        /// </summary>
        private static TextBox PasswordBox(LoginForm form) => form.Controls.OfType<TextBox>().Single(t => t.UseSystemPasswordChar);

        private static TextBox UserNameBox(LoginForm form) => form.Controls.OfType<TextBox>().Single(t => !t.UseSystemPasswordChar);

        private sealed class FormState : IEquatable<FormState>
        {
            public FormState(string userName, bool remember, bool userNameEnabled)
            {
                this.UserName = userName;
                this.Remember = remember;
                this.UserNameEnabled = userNameEnabled;
            }

            public string UserName { get; }

            public bool Remember { get; }

            public bool UserNameEnabled { get; }

            public FormState Seen { get; set; }

            /// <summary>
            /// Compares the three shown values and ignores Seen.
            /// </summary>
            public bool Equals(FormState other) => other != null && other.UserName == this.UserName && other.Remember == this.Remember && other.UserNameEnabled == this.UserNameEnabled;

            public override bool Equals(object obj) => this.Equals(obj as FormState);

            /// <summary>
            /// A constant hash keeps GetHashCode consistent with Equals.
            /// </summary>
            public override int GetHashCode() => 0;

            /// <summary>
            /// Gives readable values when an equality assertion fails.
            /// </summary>
            public override string ToString() => $"{this.UserName}, remember {this.Remember}, editable {this.UserNameEnabled}";
        }

        /// <summary>
        /// Tracks no sizes: every lookup gives (0, 0), and updates and clears do nothing.
        /// </summary>
        private sealed class NoSizes : IWebBrowserSizeTracker
        {
            public void ClearSize(Uri url)
            {
            }

            public void CompleteTracking()
            {
            }

            public (double Width, double Height) GetSize(Uri url) => (0, 0);

            public void UpdateSize(Uri url, double width, double height)
            {
            }
        }
    }
}
