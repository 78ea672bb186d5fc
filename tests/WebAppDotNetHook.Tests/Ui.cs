using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace UiPath.WebAppDotNetHook.Tests
{
    /// <summary>
    /// One WinForms UI thread for the whole run, as in the host application: WebApp.Instance, the
    /// forms and the browsers all live on it, and requests are processed there.
    /// </summary>
    internal static class Ui
    {
        private static readonly Lazy<Control> s_invoker = new Lazy<Control>(StartThread);
        private static Thread s_thread;

        public static Thread Thread
        {
            get
            {
                _ = s_invoker.Value;
                return s_thread;
            }
        }

        public static T Run<T>(Func<T> func)
        {
            return (T)s_invoker.Value.Invoke(func);
        }

        public static void Run(Action action)
        {
            s_invoker.Value.Invoke(action);
        }

        /// <summary>
        /// Starts the task on the UI thread, so its continuations come back there, and waits for it.
        /// </summary>
        public static T Await<T>(Func<Task<T>> func)
        {
            Task<T> task = Run(func);
            Assert.True(task.Wait(TimeSpan.FromSeconds(60)), "timed out");
            return task.Result;
        }

        /// <summary>
        /// Processes one request on the UI thread, as MessagePipe does, after WebApp.CreateInstance().
        /// </summary>
        public static Newtonsoft.Json.Linq.JObject Request(string request)
        {
            string answer = Await(() =>
            {
                WebApp.CreateInstance();
                return new RequestHandler().ProcessRawRequest(request);
            });
            return Newtonsoft.Json.Linq.JObject.Parse(answer);
        }

        private static Control StartThread()
        {
            Control invoker = null;
            var ready = new ManualResetEventSlim();
            s_thread = new Thread(() =>
            {
                invoker = new Control();
                invoker.CreateControl();
                ready.Set();
                Application.Run();
            });
            s_thread.IsBackground = true;
            s_thread.SetApartmentState(ApartmentState.STA);
            s_thread.Start();
            ready.Wait();
            return invoker;
        }
    }
}
