/*
 * Builds a shown Form holding a Panel with a Button on Ui's thread before each test, then
 * exercises window helpers. It checks tools lookup from a nested handle, ancestor direction,
 * process top-level windows and a browser search that finds nothing. Every handle is read through
 * Ui.Run, so the windows are created and owned by that thread.
 */
using System;
using System.Windows.Forms;
using Xunit;

namespace UiPath.WebAppDotNetHook.Tests
{
    /// <summary>
    /// Window walks through the Windows API stand-in, on a Form with nested controls and no browser.
    /// </summary>
    public class Win32Tests : IDisposable
    {
        private readonly Form _form;
        private readonly Button _button;

        public Win32Tests()
        {
            // The form is made in its own call so the next lambda can add controls to it.
            _form = Ui.Run(() => new Form());
            _button = Ui.Run(() =>
            {
                var button = new Button { Left = 5, Top = 5 };
                var panel = new Panel { Left = 10, Top = 10, Width = 200, Height = 100 };
                panel.Controls.Add(button);
                _form.Controls.Add(panel);
                // Showing makes the form a live top-level window of this process.
                _form.Show();
                return button;
            });
        }

        public void Dispose()
        {
            // xUnit builds a new instance per test and disposes it afterwards, so each test's form
            // is closed before the next test builds its own.
            Ui.Run(() => _form.Close());
        }

        [Fact]
        public void ToolsForANestedControlAreMadeForTheFormWindow()
        {
            // The button sits two levels below the form, yet the tools must report the form's
            // window, not the panel's.
            IFrameworkTools tools = Ui.Run(() => FrameworkToolsFactory.CreateTools(_button.Handle));

            Assert.IsType<WinFormsTools>(tools);
            Assert.Equal(Ui.Run(() => _form.Handle), tools.ToolsWindow);
        }

        [Fact]
        public void AncestorIsFoundUpwardsOnly()
        {
            IntPtr formWindow = Ui.Run(() => _form.Handle);
            IntPtr buttonWindow = Ui.Run(() => _button.Handle);

            Assert.True(Win32NativeHelpers.IsAncestor(buttonWindow, formWindow));
            Assert.False(Win32NativeHelpers.IsAncestor(formWindow, buttonWindow));
        }

        [Fact]
        public void ProcessTopLevelWindowsHoldTheFormWindow()
        {
            IntPtr formWindow = Ui.Run(() => _form.Handle);

            var windows = Win32NativeHelpers.GetProcessTopLevelWindows(Win32Native.GetCurrentProcessId());

            // IsAncestor(formWindow, w) holds when w lies above the form, so this accepts the form
            // window or one of its ancestors.
            Assert.Contains(windows, w => w == formWindow || Win32NativeHelpers.IsAncestor(formWindow, w));
        }

        [Fact]
        public void NoBrowserIsFoundOnAFormWithoutBrowsers()
        {
            Assert.Empty(Ui.Run(() => WebApp.CreateInstance().FindAllBrowsersInApp()));
        }
    }
}
