/*
 * Wraps MessageBoxEx in static OK, OK/Cancel, Yes/No and Yes/No/Cancel prompts, each colored from
 * the shared static color fields. Each short overload passes an empty title and INFORMATION to the
 * full overload, which builds the box, adds its buttons in order and maps the returned button
 * value to a bool or an int. When m_autoResponseEnable is set, no box is shown and each prompt
 * returns at once, answering from m_autoResponse. These settings are global, so changing them
 * affects every later prompt.
 */
using System.Windows.Forms;
using System.Drawing;
using Utils.MessageBoxExLib;

namespace BelriTia
{
    /// <summary>
    /// Static only, so the colors and the auto-response settings are shared by all callers.
    /// </summary>
    public class MsgBox
    {
        /// <summary>
        /// These are the values for iconType. The shorter overloads pass INFORMATION.
        /// </summary>
        public const int INFORMATION = 0;
        public const int WARNING =  1;
        public const int ERROR =  2;
        public const int QUESTION = 3;

        /// <summary>
        /// Read on every call, so a change applies to the next box shown.
        /// </summary>
        public static Color m_backColor = Color.Beige;
        public static Color m_foreColor = Color.Black;
        public static Color m_buttonBackColor = Color.Beige;
        public static Color m_buttonForeColor = Color.Black;

        /// <summary>
        /// When true, prompts return without any user interaction.
        /// </summary>
        public static bool m_autoResponseEnable = false;
        /// <summary>
        /// The answer given in auto-response mode: true means OK or Yes, false means Cancel or No.
        /// </summary>
        public static bool m_autoResponse = true;


        private static MessageBoxExIcon GetIcon(int type)
        {

            switch (type)
            {
                case QUESTION:
                    return MessageBoxExIcon.Question;

                case WARNING:
                    return MessageBoxExIcon.Warning;

                case ERROR:
                    return MessageBoxExIcon.Error;

                case INFORMATION:
                    return MessageBoxExIcon.Information;

                // Unknown type values fall back to the Information icon instead of failing.
                default:
                    return MessageBoxExIcon.Information;

            }


        }

        public static void OK(string msg)
        {
            OK(msg, "", INFORMATION);
        }

        public static void OK(string msg, string title)
        {
            OK(msg, title, INFORMATION);
        }

        /// <summary>
        /// In auto-response mode nothing is shown and m_autoResponse is not used.
        /// </summary>
        public static void OK(string msg, string title, int iconType)
        {
            if (m_autoResponseEnable)
                return;

            // The cast picks the string-taking overload of CreateMessageBox for the null argument.
            MessageBoxEx oMessageBox = MessageBoxExManager.CreateMessageBox((string)null);
            oMessageBox.Caption = title;
            oMessageBox.Text = msg;
            oMessageBox.Icon = GetIcon(iconType);
            oMessageBox.BackColor = m_backColor;
            oMessageBox.ForeColor = m_foreColor;

            // A new 10-point font is built on every call.
            oMessageBox.Font = new Font("Microsoft Sans Serif", 10);
            MessageBoxExButton oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "OK";
            oMessageBoxButton.Value = "OK";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;

            oMessageBox.AddButton(oMessageBoxButton);
            oMessageBox.Show();
        }

        public static bool OKCancel(string msg)
        {
            return OKCancel(msg, "", INFORMATION);
        }

        public static bool OKCancel(string msg, string title)
        {
            return OKCancel(msg, title, INFORMATION);
        }

        /// <summary>
        /// Returns true only when the returned value is OK; any other value, including Cancel,
        /// gives false.
        /// </summary>
        public static bool OKCancel(string msg, string title, int iconType)
        {
            if (m_autoResponseEnable)
                return m_autoResponse;

            MessageBoxEx oMessageBox = MessageBoxExManager.CreateMessageBox((string)null);
            oMessageBox.Caption = title;
            oMessageBox.Text = msg;
            oMessageBox.Icon = GetIcon(iconType);
            oMessageBox.BackColor = m_backColor;
            oMessageBox.ForeColor = m_foreColor;

            oMessageBox.Font = new Font("Microsoft Sans Serif", 10);
            MessageBoxExButton oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "OK";
            oMessageBoxButton.Value = "OK";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;

            oMessageBox.AddButton(oMessageBoxButton);
            oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "Cancel";
            oMessageBoxButton.Value = "Cancel";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            // Marking Cancel as the cancel button lets the box be dismissed with it rather than
            // with OK.
            oMessageBoxButton.IsCancelButton = true;
            oMessageBox.AddButton(oMessageBoxButton);
            string value = oMessageBox.Show();

            return value == "OK";
        }

        public static bool YesNo(string msg)
        {
            return YesNo(msg, "", INFORMATION);
        }

        public static bool YesNo(string msg, string title)
        {
            return YesNo(msg, title, INFORMATION);
        }

        /// <summary>
        /// Returns true only when the user picks Yes; No, or any other returned value, gives false.
        /// </summary>
        public static bool YesNo(string msg, string title, int iconType)
        {
            if (m_autoResponseEnable)
                return m_autoResponse;

            MessageBoxEx oMessageBox = MessageBoxExManager.CreateMessageBox((string)null);
            oMessageBox.Caption = title;
            oMessageBox.Text = msg;
            oMessageBox.Icon = GetIcon(iconType);
            oMessageBox.BackColor = m_backColor;
            oMessageBox.ForeColor = m_foreColor;

            oMessageBox.Font = new Font("Microsoft Sans Serif", 10);
            MessageBoxExButton oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "Yes";
            oMessageBoxButton.Value = "Yes";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            oMessageBox.AddButton(oMessageBoxButton);
            oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "No";
            oMessageBoxButton.Value = "No";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            // No is flagged as the cancel button, so the cancel path counts as No.
            oMessageBoxButton.IsCancelButton = true;
            oMessageBox.AddButton(oMessageBoxButton);
            string value = oMessageBox.Show();

            return value == "Yes";
        }

        public static int YesNoCancel(string msg)
        {
            return YesNoCancel(msg, "", INFORMATION);
        }

        public static int YesNoCancel(string msg, string title)
        {
            return YesNoCancel(msg, title, INFORMATION);
        }

        /// <summary>
        /// Returns 1 for Yes, 0 for No and 2 for anything else. In auto-response mode only 0 or 1
        /// can result, because there is no automatic Cancel.
        /// </summary>
        public static int YesNoCancel(string msg, string title, int iconType)
        {
            if (m_autoResponseEnable)
            {
                if (!m_autoResponse)
                    return 0;
                else
                    return 1;
            }

            MessageBoxEx oMessageBox = MessageBoxExManager.CreateMessageBox((string)null);
            oMessageBox.Caption = title;
            oMessageBox.Text = msg;
            oMessageBox.Icon = GetIcon(iconType);
            oMessageBox.BackColor = m_backColor;
            oMessageBox.ForeColor = m_foreColor;

            oMessageBox.Font = new Font("Microsoft Sans Serif", 10);
            MessageBoxExButton oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "Yes";
            oMessageBoxButton.Value = "Yes";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            oMessageBox.AddButton(oMessageBoxButton);
            oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "No";
            oMessageBoxButton.Value = "No";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            // No and Cancel are both flagged as cancel buttons; any value other than Yes or No
            // maps to 2 below.
            oMessageBoxButton.IsCancelButton = true;
            oMessageBox.AddButton(oMessageBoxButton);
            oMessageBoxButton = new MessageBoxExButton();
            oMessageBoxButton.Text = "Cancel";
            oMessageBoxButton.Value = "Cancel";
            oMessageBoxButton.BackColor = m_buttonBackColor;
            oMessageBoxButton.ForeColor = m_buttonForeColor;
            oMessageBoxButton.IsCancelButton = true;
            oMessageBox.AddButton(oMessageBoxButton);
            string value = oMessageBox.Show();

            // No is checked before Yes; the order does not matter, since the values are distinct
            // strings.
            if (value == "No")
                return 0;

            if (value == "Yes")
                return 1;

            // Any value that is neither Yes nor No, including Cancel, is reported as 2.
            return 2;
        }
    }
}
