// Stand-in for Microsoft.WindowsMobile.Forms.ChooseContactDialog, the device's contact picker.
// ShowDialog lists the contacts of the PocketOutlook stand-in in a small form (skipped when
// ChoosePropertyOnly is set); when RequiredProperties asks for AllPhone, a second pass lists the
// chosen contact's phone numbers and the one picked becomes SelectedPropertyValue.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Microsoft.WindowsMobile.PocketOutlook;

namespace Microsoft.WindowsMobile.Forms
{
    public class ChooseContactDialog
    {
        private bool choosePropertyOnly = false;
        private ContactProperty[] requiredProperties = null;
        private Contact selectedContact = null;
        private string selectedPropertyValue = null;

        public bool ChoosePropertyOnly
        {
            get { return choosePropertyOnly; }
            set { choosePropertyOnly = value; }
        }

        public ContactProperty[] RequiredProperties
        {
            get { return requiredProperties; }
            set { requiredProperties = value; }
        }

        public Contact SelectedContact
        {
            get { return selectedContact; }
        }

        public string SelectedPropertyValue
        {
            get { return selectedPropertyValue; }
        }

        public DialogResult ShowDialog()
        {
            if (!choosePropertyOnly)
            {
                List<Contact> contacts = new List<Contact>();
                foreach (Contact c in new OutlookSession().Contacts.Items)
                {
                    contacts.Add(c);
                }
                List<string> names = new List<string>();
                foreach (Contact c in contacts)
                {
                    names.Add(c.ToString());
                }
                int i = Pick("Choose contact", names);
                if (i < 0)
                {
                    return DialogResult.Cancel;
                }
                selectedContact = contacts[i];
            }
            // Only AllPhone is acted on here, and only the work, mobile and home numbers are
            // offered; the device dialog lists all of the contact's phone numbers.
            if (requiredProperties != null && Array.IndexOf(requiredProperties, ContactProperty.AllPhone) >= 0)
            {
                List<string> numbers = new List<string>();
                List<string> lines = new List<string>();
                AddPhone(numbers, lines, "Work", selectedContact.BusinessTelephoneNumber);
                AddPhone(numbers, lines, "Mobile", selectedContact.MobileTelephoneNumber);
                AddPhone(numbers, lines, "Home", selectedContact.HomeTelephoneNumber);
                int i = Pick(selectedContact.ToString(), lines);
                if (i < 0)
                {
                    return DialogResult.Cancel;
                }
                selectedPropertyValue = numbers[i];
            }
            return DialogResult.OK;
        }

        private static void AddPhone(List<string> numbers, List<string> lines, string kind, string number)
        {
            if (number.Length > 0)
            {
                numbers.Add(number);
                lines.Add(kind + ": " + number);
            }
        }

        // A form with a list and OK/Cancel; gives the chosen index, or -1 on Cancel.
        private static int Pick(string title, List<string> items)
        {
            Form f = new Form();
            f.Text = title;
            f.ClientSize = new Size(240, 260);
            ListBox list = new ListBox();
            list.Dock = DockStyle.Fill;
            list.Items.AddRange(items.ToArray());
            if (items.Count > 0)
            {
                list.SelectedIndex = 0;
            }
            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.SetBounds(10, 5, 100, 25);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.SetBounds(130, 5, 100, 25);
            Panel buttons = new Panel();
            buttons.Dock = DockStyle.Bottom;
            buttons.Height = 35;
            buttons.Controls.Add(ok);
            buttons.Controls.Add(cancel);
            f.Controls.Add(list);
            f.Controls.Add(buttons);
            f.AcceptButton = ok;
            f.CancelButton = cancel;
            int result = f.ShowDialog() == DialogResult.OK ? list.SelectedIndex : -1;
            f.Dispose();
            return result;
        }
    }
}
