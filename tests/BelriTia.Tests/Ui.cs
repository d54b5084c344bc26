using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

// Mono's Windows Forms is not safe to drive from several threads at once.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace BelriTia.Tests
{
    /// <summary>
    /// Drives forms under Xvfb: answers a modal form that a call opens, and finds controls.
    /// </summary>
    static class Ui
    {
        /// <summary>
        /// Runs show, which opens a modal form, and hands that form to act once it is visible.
        /// act must close the form.
        /// </summary>
        public static T Answer<T>(Func<T> show, Action<Form> act)
        {
            var before = new HashSet<Form>(Application.OpenForms.Cast<Form>());
            Exception fault = null;
            int ticks = 0;
            using (var timer = new Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !before.Contains(f) && f.Visible);
                    if (form == null)
                    {
                        if (++ticks > 200)
                            timer.Stop();
                        return;
                    }
                    timer.Stop();
                    try { act(form); }
                    catch (Exception ex) { fault = ex; form.Close(); }
                };
                timer.Start();
                T result = show();
                if (fault != null)
                    throw fault;
                return result;
            }
        }

        public static void Answer(Action show, Action<Form> act)
        {
            Answer(() => { show(); return 0; }, act);
        }

        public static IEnumerable<Control> All(Control parent)
        {
            foreach (Control c in parent.Controls)
            {
                yield return c;
                foreach (Control child in All(c))
                    yield return child;
            }
        }

        public static string Texts(Control parent)
        {
            return string.Join("|", All(parent).Select(c => c.Text));
        }

        public static T Find<T>(Control parent, string text) where T : Control
        {
            return All(parent).OfType<T>().First(c => c.Text == text);
        }

        /// <summary>
        /// Raises the control's KeyDown as a key press would; returns whether it was handled.
        /// </summary>
        public static bool KeyDown(Control control, Keys keys)
        {
            var e = new KeyEventArgs(keys);
            typeof(Control).GetMethod("OnKeyDown", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(control, new object[] { e });
            return e.Handled;
        }

        public static void Click(Form form, string buttonText)
        {
            Find<Button>(form, buttonText).PerformClick();
        }
    }
}
