/*
 * Helpers that the UI tests use to read private fields, find a loopback port, wait on the message
 * loop and answer modal dialogs. ModalAnswers relies on a WinForms timer, whose ticks run only
 * while messages are pumped. That is why answers reach dialogs opened inside a blocking ShowDialog
 * call, whose modal loop pumps, as well as dialogs opened while PumpUntil is running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

namespace PaintDotNet.Tests
{
    internal static class TestSupport
    {
        private const BindingFlags AnyInstance = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        /// <summary>
        /// Walks from the runtime type up through its base classes with DeclaredOnly, because
        /// GetField does not return private fields that a base class declares. Throws
        /// MissingFieldException naming the runtime type when no class has the field, and
        /// InvalidCastException when the value is not a T.
        /// </summary>
        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, AnyInstance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return (T)field.GetValue(target);
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        /// <summary>
        /// A TCP port of 127.0.0.1 that nothing listens on.
        /// </summary>
        public static int FreePort()
        {
            // Port 0 lets the operating system pick an unused port, which is read back and
            // released.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>
        /// Runs the window messages until the condition holds; fails after the timeout.
        /// </summary>
        public static void PumpUntil(Func<bool> condition, int timeoutMilliseconds = 15000)
        {
            // The condition is tested before each round, so one that already holds returns at
            // once; each round handles the pending messages and then sleeps 10 ms.
            DateTime end = DateTime.Now.AddMilliseconds(timeoutMilliseconds);
            while (!condition())
            {
                if (DateTime.Now > end)
                {
                    throw new TimeoutException("condition not met in time");
                }
                Application.DoEvents();
                Thread.Sleep(10);
            }
        }
    }

    /// <summary>
    /// Answers, in order, the modal dialogs and message boxes that a test's action opens, and
    /// keeps the message boxes' texts.
    /// </summary>
    internal sealed class ModalAnswers : IDisposable
    {
        /// <summary>
        /// Consumed first in, first out, one answer for each modal form.
        /// </summary>
        private readonly Queue<Action<Form>> answers;
        /// <summary>
        /// Forms already answered, so a form still open on a later tick is not answered twice.
        /// </summary>
        private readonly List<Form> answered = new List<Form>();
        private readonly System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        public readonly List<string> Messages = new List<string>();

        public ModalAnswers(params Action<Form>[] answers)
        {
            this.answers = new Queue<Action<Form>>(answers);
            // Ticks on the UI thread every 50 ms while messages are pumped.
            this.timer.Interval = 50;
            this.timer.Tick += Answer;
            this.timer.Start();
        }

        public static Action<Form> Press(DialogResult result)
        {
            return form => form.DialogResult = result;
        }

        private void Answer(object sender, EventArgs e)
        {
            // ToList copies the open forms, because an answer can close a form and change the
            // collection during the loop.
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
            {
                // Only visible modal forms not yet answered are handled, and none once the queue
                // is empty, so any extra dialogs stay open.
                if (!form.Modal || !form.Visible || this.answered.Contains(form) || this.answers.Count == 0)
                {
                    continue;
                }
                this.answered.Add(form);
                // Message boxes are recognised by their type name, and their text is read from a
                // private field before the answer closes them.
                if (form.GetType().Name == "MessageBoxForm")
                {
                    this.Messages.Add(TestSupport.Field<string>(form, "msgbox_text"));
                }
                this.answers.Dequeue()(form);
            }
        }

        public void Dispose()
        {
            // Stops further ticks; any answers still in the queue are never used.
            this.timer.Dispose();
        }
    }
}
